/*
 * Rebuilds, from two successive views of the same domino match, a timed list of intermediate views
 * for animation, plus spoken summaries. Create replays the logged actions between the two views on
 * copies of the earlier hand, board, players and stock. It adds one step per draw, play or pass,
 * then returns null unless the replayed state matches the later view. A new round is handled by
 * rebuilding the freshly dealt view and recursing on the actions after Ready.
 * OpponentActionSummary separately announces the latest opponent play or pass.
 */
using Alsatix.Contracts;
using Alsatix.Domino;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Private cards and common public actions; opponent drawn tiles are never revealed.</summary>
public sealed record DominoPlayback(
    IReadOnlyList<DominoPlaybackStep> Steps,
    string DrawSummary)
{
    /// <summary>
    /// Returns an empty string for mismatched match or viewer, or when no opponent play or pass
    /// qualifies.
    /// </summary>
    public static string OpponentActionSummary(DominoView before, DominoView after)
    {
        if (before.MatchId != after.MatchId || before.ViewerId != after.ViewerId) return "";
        // Within a round, only actions after the earlier view count. Across rounds, the boundary
        // is the last Ready action, so the previous round is not announced. Without a Ready,
        // after.ActionSequence leaves nothing to announce.
        long boundary = before.RoundNumber == after.RoundNumber
            ? before.ActionSequence
            : after.LastActions?.LastOrDefault(d => d.Kind == DominoActionKind.Ready)
                ?.Sequence ?? after.ActionSequence;
        // LastOrDefault means that when two opponents acted, only the later one is spoken.
        var action = after.LastActions?.LastOrDefault(d => d.Sequence > boundary && d.PlayerId != after.ViewerId
                                                            && d.Kind is DominoActionKind.Play or DominoActionKind.Pass);
        if (action is null) return "";
        string name = after.Players.FirstOrDefault(p => p.ParticipantId == action.PlayerId)?.Label
                       ?? L.DominoSpeech_Opponent;
        // A Play action with no Placed tile gives an empty string.
        return action.Kind == DominoActionKind.Pass
            ? L.DominoSpeech_Pass(name)
            : action.Placed is { } tile
                ? L.DominoSpeech_Play(name,
                    GameNumberSpeech.DominoPair(tile.Left, tile.Right), DominoText.EndName(action.End))
                : "";
    }

    /// <summary>
    /// Null means no consistent playback could be derived from the two views.
    /// </summary>
    public static DominoPlayback? Create(DominoView before, DominoView after)
    {
        if (before.MatchId != after.MatchId || before.ViewerId != after.ViewerId
            || after.ActionSequence < before.ActionSequence) return null;
        var drawn = (after.LastActions ?? []).Where(d => d.Sequence > before.ActionSequence).ToArray();
        // The log must cover every new sequence number in order without gaps. For example, before
        // at 10 and after at 13 needs exactly actions 11, 12 and 13. Runs longer than 24 actions
        // are refused.
        if (drawn.Length > 24 || drawn.Length != after.ActionSequence - before.ActionSequence
            || drawn.Where((d, i) => d.Sequence != before.ActionSequence + i + 1).Any()) return null;
        var steps = new List<DominoPlaybackStep>();
        if (drawn.Any(d => d.Kind == DominoActionKind.Ready))
        {
            // A round change needs exactly one Ready, placed first. The round number must rise by
            // exactly one and the match must be active.
            if (after.RoundNumber != before.RoundNumber + 1 || drawn[0].Kind != DominoActionKind.Ready
                || drawn.Count(d => d.Kind == DominoActionKind.Ready) != 1 || after.Status != DominoStatus.Active)
                return null;
            var later = drawn.Skip(1).ToArray();
            // The dealt hand is the later hand minus the tiles the viewer drew after Ready.
            var dealt = after.Hand.Where(t => !later.Any(d => d.Kind == DominoActionKind.Draw
                && d.PlayerId == after.ViewerId && d.DrawnTile?.Id == t.Id)).ToArray();
            // Tiles the viewer played after Ready could not be put back into the dealt hand, so
            // such runs are refused.
            if (later.Any(d => d.Kind == DominoActionKind.Play && d.PlayerId == after.ViewerId)) return null;
            // Undoes everything after Ready to get the deal moment. The board is empty, and the
            // stock gains back the drawn tiles. Scores lose later points, including a teammate's
            // points when seat parity matches. Hand counts gain back plays and lose draws.
            var view = after with {
                ActionSequence = drawn[0].Sequence,
                Board = [],
                Hand = dealt,
                StockCount = after.StockCount + later.Count(d => d.Kind == DominoActionKind.Draw),
                TurnPlayerId = drawn[0].PlayerId,
                Players = after.Players.Select(p => p with {
                    Score = p.Score - later.Where(d => d.Points > 0 && (d.PlayerId == p.ParticipantId
                        || after.TeamPlay && after.Players.Any(q => q.ParticipantId == d.PlayerId
                            && q.SeatIndex % 2 == p.SeatIndex % 2))).Sum(d => d.Points),
                    HandCount = p.HandCount + later.Count(d => d.PlayerId == p.ParticipantId && d.Kind == DominoActionKind.Play)
                        - later.Count(d => d.PlayerId == p.ParticipantId && d.Kind == DominoActionKind.Draw)})
                    .ToArray()};
            // At the deal every player must hold 0 or 7 tiles, and the viewer's hand must match
            // their count.
            if (view.Players.Any(p => p.HandCount is not (0 or 7))
                || view.Hand.Count != (view.Players.FirstOrDefault(p => p.ParticipantId == after.ViewerId)?.HandCount ?? 0))
                return null;
            // The dealt view shares after's round number, so the recursive call takes the
            // same-round path for the remaining actions.
            var replay = later.Length == 0 ? null : Create(view, after);
            if (later.Length != 0 && replay is null) return null;
            steps.Add(new DominoPlaybackStep(view, DominoCue.Deal, 2000));
            if (replay is not null) steps.AddRange(replay.Steps);
            else steps.Add(new DominoPlaybackStep(after,
                after.TurnPlayerId == after.ViewerId ? DominoCue.OwnTurn : DominoCue.Turn, 180));
            // The whole playback, including the 2000 ms deal, must fit in 8500 ms.
            return steps.Sum(s => s.Milliseconds) <= 8500
                ? new DominoPlayback(steps, replay?.DrawSummary ?? "") : null;
        }
        if (before.RoundNumber != after.RoundNumber) return null;

        // Mutable working copies, advanced one action at a time.
        var hand = before.Hand.ToList();
        var board = before.Board.ToList();
        var players = before.Players.ToArray();
        int stock = before.StockCount;
        foreach (var action in drawn)
        {
            int index = Array.FindIndex(players, p => p.ParticipantId == action.PlayerId);
            if (index < 0) return null;
            bool own = action.PlayerId == before.ViewerId;
            switch (action.Kind)
            {
                case DominoActionKind.Draw:
                    // A draw needs stock left. The viewer's own draw must name a tile not already
                    // held. Opponent tiles never enter the hand.
                    if (stock <= 0 || own && (action.DrawnTile is null
                        || hand.Any(t => t.Id == action.DrawnTile.Id))) return null;
                    if (own) hand.Add(action.DrawnTile!);
                    stock--;
                    players[index] = players[index] with {HandCount = players[index].HandCount + 1};
                    // Each step snapshots fresh arrays, so later changes to the working lists do
                    // not alter earlier steps.
                    steps.Add(new DominoPlaybackStep(
                        before with {Hand = hand.ToArray(), Board = board.ToArray(),
                            Players = players.ToArray(), StockCount = stock, TurnPlayerId = action.PlayerId},
                        DominoCue.Draw, 280));
                    break;
                case DominoActionKind.Play:
                    // The tile must not already be on the board, and the player must hold at least
                    // one tile.
                    if (action.Placed is not { } tile || board.Any(p => p.TileId == tile.TileId)
                        || players[index].HandCount <= 0) return null;
                    // An own play must remove exactly one matching tile from the hand.
                    if (own && hand.RemoveAll(t => t.Id == tile.TileId) != 1) return null;
                    DominoTable.Insert(board, tile, action.End);
                    players[index] = players[index] with {HandCount = players[index].HandCount - 1};
                    // Points go to the player and, in team play, to every seat of the same parity.
                    // For example, a play from seat 2 also scores seat 0.
                    if (action.Points > 0)
                        players = players
                            .Select(p => p.ParticipantId == action.PlayerId
                                || (before.TeamPlay && p.SeatIndex % 2 == players[index].SeatIndex % 2)
                                    ? p with {Score = p.Score + action.Points} : p)
                            .ToArray();
                    steps.Add(new DominoPlaybackStep(
                        before with {Hand = hand.ToArray(), Board = board.ToArray(),
                            Players = players.ToArray(), StockCount = stock, TurnPlayerId = action.PlayerId},
                        DominoCue.Play, 340));
                    // With one tile left and play continuing, a LastTile cue repeats the play's
                    // view.
                    if (players[index].HandCount == 1 && after.Status == DominoStatus.Active)
                        steps.Add(new DominoPlaybackStep(steps[^1].View, DominoCue.LastTile, 420));
                    break;
                case DominoActionKind.Pass:
                    steps.Add(new DominoPlaybackStep(before with {Hand = hand.ToArray(),
                        Board = board.ToArray(), Players = players.ToArray(),
                        StockCount = stock, TurnPlayerId = action.PlayerId}, DominoCue.Pass, 420));
                    break;
                // Ready cannot reach here, since that case returned earlier. Any other kind is
                // refused.
                default: return null;
            }
        }
        // Hand, board, stock and every hand count must equal the later view. Scores are not
        // compared.
        if (!hand.SequenceEqual(after.Hand) || !board.SequenceEqual(after.Board)
            || stock != after.StockCount
            || players.Any(p => after.Players.FirstOrDefault(q => q.ParticipantId == p.ParticipantId)?.HandCount != p.HandCount))
            return null;
        bool closed = after.Status is DominoStatus.RoundCompleted or DominoStatus.Completed;
        // A result cue is shown when the round or match closed during this change or when actions
        // were replayed.
        if (closed && (before.Status != after.Status || drawn.Length > 0))
        {
            // -1 marks a viewer without a seat, which yields the Finished cue.
            int ownSeat = after.Players.FirstOrDefault(p => p.ParticipantId == after.ViewerId)?.SeatIndex ?? -1;
            var winnerId = after.Status == DominoStatus.Completed
                ? after.WinnerId : after.LastRoundResult?.WinnerId;
            // In team play, the viewer wins with a winner whose seat parity matches their own.
            bool winner = winnerId == after.ViewerId || (after.TeamPlay && winnerId is { } id
                && after.Players.Any(p => p.ParticipantId == id && p.SeatIndex % 2 == ownSeat % 2));
            // Otherwise, an active match with new actions, or with a turn change, ends on a turn
            // cue.
            steps.Add(new DominoPlaybackStep(after, winnerId is null ? DominoCue.Tie
                : ownSeat < 0 ? DominoCue.Finished : winner ? DominoCue.Win : DominoCue.Lose, 650));
        }
        else if (drawn.Length > 0 && after.Status == DominoStatus.Active
                  && (drawn.Any(d => d.Kind is DominoActionKind.Ready or DominoActionKind.Play or DominoActionKind.Pass)
                  || after.TurnPlayerId != before.TurnPlayerId))
            steps.Add(new DominoPlaybackStep(after,
                after.TurnPlayerId == after.ViewerId ? DominoCue.OwnTurn : DominoCue.Turn, 180));
        // A playback with no steps, or longer than 8500 ms in total, is refused.
        if (steps.Count == 0 || steps.Sum(s => s.Milliseconds) > 8500) return null;
        var ownDraws = drawn.Where(d => d.PlayerId == before.ViewerId && d.Kind == DominoActionKind.Draw).ToArray();
        string total = L.DominoSpeech_TileCount(ownDraws.Length);
        // The own draw summary gives the count. While active, it then names the last drawn tile
        // that has a legal end, or else the stock-empty phrase.
        string? drawSummary = ownDraws.Length == 0 ? "" : L.DominoSpeech_Drawn(total)
            + (after.Status == DominoStatus.Active
                ? after.Hand.LastOrDefault(t => ownDraws.Any(d => d.DrawnTile?.Id == t.Id)
                    && DominoTable.LegalEnds(after.Board, t, after.RulesVersion).Count > 0) is { } playable
                    ? L.DominoSpeech_Playable(GameNumberSpeech.DominoPair(playable.A, playable.B))
                    : L.DominoSpeech_StockEmpty : "");
        // Each opponent who drew gets one phrase with their draw count and current hand size.
        foreach (var group in drawn.Where(d => d.Kind == DominoActionKind.Draw && d.PlayerId != before.ViewerId)
                                   .GroupBy(d => d.PlayerId))
        {
            var player = after.Players.First(p => p.ParticipantId == group.Key);
            drawSummary += L.DominoSpeech_OpponentDraw(player.Label, group.Count(), player.HandCount);
        }
        return new DominoPlayback(steps, drawSummary);
    }
}
