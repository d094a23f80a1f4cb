/*
 * Picks a move for the viewer from a domino game view: each hand tile is tried on every legal end,
 * the candidates are ranked, and the best becomes a Play action; with no candidate it draws or
 * passes.
 */
using System;
using System.Linq;

namespace Alsatix.Domino;

public static class DominoBot
{
    public static Alsatix.Contracts.DominoAction Choose(Alsatix.Contracts.DominoView view)
    {
        ArgumentNullException.ThrowIfNull(view);

        // Rejects the call unless the game is in progress and the viewer holds the turn.
        if (view.Status != "playing" || view.TurnPlayerId != view.ViewerId)
        {
            throw new DominoRuleException("NotYourTurn");
        }

        var allFives = DominoTable.IsAllFives(view.RulesVersion);

        // Ranks candidates by whether they empty the hand, then points scored, then follow-up
        // plays, then tile pips, with Id and end as tie-breaks.
        var options = view.Hand
            .SelectMany(tile => DominoTable.LegalEnds(view.Board, tile, view.RulesVersion).Select(end =>
            {
                var addedPips = 0;
                // Only all-fives rules score a placement; otherwise AddedPips stays 0.
                if (allFives)
                {
                    var withScore = view.Board.ToList();
                    DominoTable.Place(withScore, tile, end, view.RulesVersion);
                    addedPips = DominoTable.Score(withScore, view.RulesVersion);
                }

                var next = view.Board.ToList();
                DominoTable.Place(next, tile, end, view.RulesVersion);
                // Excludes the placed tile by Id, then counts remaining tiles still playable
                // afterward.
                var rest = view.Hand.Where(t => t.Id != tile.Id).ToArray();
                var playable = rest.Count(t => DominoTable.LegalEnds(next, t, view.RulesVersion).Count > 0);
                return (Tile: tile, End: end, AddedPips: addedPips, Playable: playable, Finishing: rest.Length == 0);
            }))
            .OrderByDescending(o => o.Finishing)
            .ThenByDescending(o => o.AddedPips)
            .ThenByDescending(o => o.Playable)
            .ThenByDescending(o => o.Tile.Pips)
            .ThenBy(o => o.Tile.Id)
            .ThenBy(o => o.End)
            .ToArray();

        var first = options.FirstOrDefault();
        // An empty ranking yields a default tuple whose Tile is null.
        if (first.Tile is not null)
        {
            return new Alsatix.Contracts.DominoAction(Alsatix.Contracts.DominoActionKind.Play, first.Tile.Id, first.End);
        }

        // These rule flags with an empty board force Pass instead of Draw.
        var blocked = Alsatix.Contracts.DominoRules.RoundThirtyOne(view.RulesVersion)
            && !Alsatix.Contracts.DominoRules.OpeningDraws(view.RulesVersion)
            && view.Board.Count == 0;

        return new Alsatix.Contracts.DominoAction(
            blocked ? Alsatix.Contracts.DominoActionKind.Pass : view.StockCount > 0 ? Alsatix.Contracts.DominoActionKind.Draw : Alsatix.Contracts.DominoActionKind.Pass,
            null,
            Alsatix.Contracts.DominoEnd.Right);
    }
}
