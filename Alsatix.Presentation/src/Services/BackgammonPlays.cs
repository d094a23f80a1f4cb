using Alsatix.Backgammon;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>
/// One playable unit: a single move, or one man carried through several
/// dice in a row, <c>Steps</c> holding every move of it. <c>Via</c> names
/// the first landing point when more than one distinct chain joins the
/// same two points in the same number of steps.
/// </summary>
public sealed record BackgammonPlay(
    int From,
    int To,
    IReadOnlyList<BackgammonMove> Steps,
    int? Via = null)
{
    public bool Combined => Steps.Count > 1;

    /// <summary>
    /// The dice the play was made with, in order played.
    /// </summary>
    public string DiceKey =>
        string.Join('-', Steps.Select(step => step.Die));
}

public static class BackgammonPlays
{
    /// <summary>
    /// Every playable way out of this view: the moves the rules engine
    /// lists on their own, then the chains that carry one man on through
    /// further dice — by number of steps, then start, then destination.
    /// </summary>
    public static IReadOnlyList<BackgammonPlay> For(BackgammonView view)
    {
        // Every legal move is a play on its own.
        var singles = view.LegalMoves.Select(move =>
            new BackgammonPlay(move.From, move.To, [move])).ToList();

        if (view.Status != "active"
            || view.RemainingDice.Length < 2
            || singles.Count == 0)
        {
            return singles;
        }

        BackgammonGame opening;
        try { opening = BackgammonGame.Restore(OpeningSaved(view)); }
        catch (ArgumentException) { return singles; }

        // The copy must agree with what is on the glass before its
        // continuations mean anything.
        var unplayed = opening.LegalMoves().ToHashSet();
        if (!unplayed.SetEquals(view.LegalMoves)) return singles;

        var player = opening.CurrentPlayer;
        var found = new List<(BackgammonMove[] Steps, string Reached)>();

        void Extend(BackgammonGame game, BackgammonMove[] steps)
        {
            var copy = BackgammonGame.Restore(game.Save());
            // A step the rules engine refuses ends the chain.
            if (!copy.Move(steps[^1]).Accepted) return;

            if (steps.Length > 1)
                found.Add((steps, PositionKey(copy)));

            // A chain that bore a man off, won the game, ended the opening
            // or passed the turn to the other player goes no further.
            if (steps[^1].To == 25
                || copy.Winner is not null
                || copy.Opening
                || copy.CurrentPlayer != player)
            {
                return;
            }

            foreach (var next in copy.LegalMoves().Where(move => move.From == steps[^1].To))
            {
                var longer = new BackgammonMove[steps.Length + 1];
                steps.CopyTo(longer, 0);
                longer[^1] = next;
                Extend(copy, longer);
            }
        }

        foreach (var move in view.LegalMoves)
            Extend(opening, [move]);

        // Chains joining the same two points in the same number of steps
        // that reach the same position are one play; the one starting with
        // the higher die is kept.
        var chains = found
            .GroupBy(chain => (chain.Steps[0].From, chain.Steps[^1].To, chain.Steps.Length))
            .SelectMany(group =>
            {
                var distinct = group
                    .GroupBy(chain => chain.Reached)
                    .Select(same => same.OrderByDescending(chain => chain.Steps[0].Die).First())
                    .ToArray();
                return distinct.Select(chain => new BackgammonPlay(
                    chain.Steps[0].From,
                    chain.Steps[^1].To,
                    chain.Steps,
                    distinct.Length > 1 ? chain.Steps[0].To : null));
            })
            .OrderBy(play => play.Steps.Count)
            .ThenBy(play => play.From)
            .ThenBy(play => play.To);

        return [.. singles, .. chains];
    }

    private static string PositionKey(BackgammonGame game) =>
        string.Join(',', game.Points) + "|"
        + string.Join(',', game.Bar) + "|"
        + string.Join(',', game.Off) + "|"
        + string.Join(',', game.Locked);

    private static BackgammonSavedState OpeningSaved(BackgammonView view)
    {
        int[] ToArray(IEnumerable<int> source) => source.ToArray();
        var points = ToArray(view.Points);
        var bar = ToArray(view.Bar);

        var off = ToArray(view.Off);
        var player = view.CurrentPlayer;
        var dice = ToArray(view.Dice);
        var remaining = ToArray(view.RemainingDice);
        var rulesVersion = view.RulesVersion;
        var locked = view.Locked is null ? null : ToArray(view.Locked);
        var scores = view.Scores is null ? null : ToArray(view.Scores);

        return new BackgammonSavedState(
            Points: points,
            Bar: bar,
            Off: off,
            CurrentPlayer: player,
            Dice: dice,
            RemainingDice: remaining,
            Opening: false,
            Winner: null,
            WinPoints: 0,
            Seed: new byte[32],
            RollCounter: 0,
            TurnNumber: 1,
            RulesVersion: rulesVersion,
            Locked: locked,
            Scores: scores,
            Round: view.Round);
    }
}
