/*
 * Replays a batch of race-game actions (Ludo or Snakes) against a copy of the starting token
 * positions to build timed animation steps, and returns null whenever an action does not fit the
 * running board. Create checks each action, records a before and after snapshot plus any captured
 * tokens per step, then confirms that the replayed board matches the supplied after-state. It also
 * rejects batches whose estimated playback runs past six seconds. Each step works out its own cell
 * path, roll sound and durations from its action.
 */
using Alsatix.Contracts;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;
using RaceTokenView = Alsatix.Presentation.ViewModels.RaceTokenView;

namespace Alsatix.Presentation.Services;

public sealed record LudoPlaybackStep(RaceLastActionView Action, IReadOnlyList<RaceTokenView> Before, IReadOnlyList<RaceTokenView> After, IReadOnlyList<RaceTokenView> Captured, RaceGameKind Kind = RaceGameKind.Ludo)
{
    public bool IsRocket => Kind == RaceGameKind.Ludo && (Action.Kind is nameof(RaceActionKind.RocketMove) or nameof(RaceActionKind.Rocket));
    /// <summary>
    /// A token entering from base (From below zero) takes a flat 260 ms; otherwise each path cell
    /// takes CellMilliseconds, so From 3 to 7 gives 4 cells and 700 ms. Rocket moves last at least
    /// as long as the launch sound.
    /// </summary>
    public int MovementMilliseconds => Math.Max(Action.From < 0 ? 260 : Path.Count * LudoPlayback.CellMilliseconds, IsRocket ? SupplementalSoundCatalog.Step(GameSound.RocketLaunch).Milliseconds : 0);
    public bool Rolls => Action.Kind is nameof(RaceActionKind.Roll) or nameof(RaceActionKind.GoldenRoll) or nameof(RaceActionKind.ColourRoll);
    public GameSound RollSound => Action.Kind == nameof(RaceActionKind.GoldenRoll) ? GameSound.MagicDice : GameSound.Dice;
    public int RollMilliseconds => Action.Kind == nameof(RaceActionKind.GoldenRoll) ? 2000 : 500;
    public IReadOnlyList<int> Path
    {
        get
        {
            if (Action.Token is null || Action.NoMove)
                return Array.Empty<int>();
            // Snakes animates up to the landing square before any jump, while Ludo animates up to
            // To. A token entering from base shows the single cell 0.
            return Action.From >= 0 ? Enumerable.Range(Action.From + 1, Math.Max(0, (Kind == RaceGameKind.Snakes ? Action.Landing : Action.To) - Action.From)).ToArray() : [0];
        }
    }
}

public sealed record LudoPlayback(IReadOnlyList<LudoPlaybackStep> Steps, int NextPlayer, bool Completed, bool OwnNextTurn, string ActingPlayer, bool? ViewerWon, RaceGameKind Kind = RaceGameKind.Ludo, IReadOnlyList<int>? Colours = null)
{
    public const int CellMilliseconds = 175;

    public Action? Landed { get; init; }

    public static LudoPlayback? Create(
        IReadOnlyList<RaceTokenView> before,
        IReadOnlyList<RaceTokenView> after,
        IReadOnlyList<RaceLastActionView> actions,
        int playerCount,
        int nextPlayer,
        bool completed,
        bool ownNextTurn,
        string actingPlayer,
        bool? viewerWon = null,
        RaceGameKind kind = RaceGameKind.Ludo,
        IReadOnlyList<int>? colours = null,
        IReadOnlyDictionary<int, int>? jumps = null)
    {
        // Between one and six actions are accepted. Ludo has four tokens per player and other
        // kinds have one, and the after list must be the same size as the before list.
        if (actions.Count is 0 or > 6 || before.Count != playerCount * (kind == RaceGameKind.Ludo ? 4 : 1) || after.Count != before.Count)
            return null;
        jumps ??= SnakesGame.Jumps;
        // Replaying mutates this copy, so the caller's list is left as it was; Legal is cleared so
        // the snapshots show no selectable tokens.
        var board = before.Select(a => a with { Legal = false }).ToArray();
        var steps = new List<LudoPlaybackStep>();
        foreach (var action in actions)
        {
            if (action.Kind == nameof(RaceActionKind.Resign))
            {
                // A resignation moves nothing, so its before and after snapshots are the same.
                steps.Add(new LudoPlaybackStep(action, board.ToArray(), board.ToArray(), Array.Empty<RaceTokenView>(), kind));
                continue;
            }
            if (action.Kind is not (nameof(RaceActionKind.Roll) or nameof(RaceActionKind.GoldenRoll) or nameof(RaceActionKind.ColourRoll) or nameof(RaceActionKind.Move) or nameof(RaceActionKind.RocketMove) or nameof(RaceActionKind.Rocket)))
                return null;
            // Rocket actions are Ludo-only, may carry a die of 0, and must advance between 1 and 8
            // cells from the track; every other action needs a die from 1 to 6.
            if (action.Kind is nameof(RaceActionKind.RocketMove) or nameof(RaceActionKind.Rocket)
                ? kind != RaceGameKind.Ludo || action.Die is < 0 or > 6 || action.From < 0 || action.To - action.From is < 1 or > 8 || action.NoMove
                : action.Die is < 1 or > 6)
                return null;
            // Snapshot taken before the move; it becomes the step's Before list.
            var captured = board.ToArray();
            var capturedViews = new List<RaceTokenView>();
            if (action.Token is { } number)
            {
                // The token is matched by its owner, which can differ from the acting player, and
                // it must sit exactly where the action says it started.
                int owner = action.TokenPlayer ?? action.Player, index = Array.FindIndex(board, a => a.Player == owner && a.Number == number);
                if (index < 0 || board[index].Progress != action.From)
                    return null;
                if (kind == RaceGameKind.Snakes)
                {
                    // A roll past square 100 leaves the token in place: From 97 with Die 5 gives
                    // landing 97, and the action must then be marked NoMove. Otherwise a snake or
                    // ladder in jumps sets the final square.
                    var overshot = action.From + action.Die > 100;
                    var landing = overshot ? action.From : action.From + action.Die;
                    var to = !overshot && jumps.TryGetValue(landing, out var jumped) ? jumped : landing;
                    if (action.Kind is not (nameof(RaceActionKind.Roll) or nameof(RaceActionKind.GoldenRoll)) || action.From is < 0 or >= 100 || action.Landing != landing || action.To != to || action.NoMove != overshot || action.Captured != 0)
                        return null;
                }
                else if (action.To is < 0 or > 56 || action.From >= action.To || (action.From < 0 && action.To != 0))
                    return null;
                board[index] = board[index] with { Progress = action.To };
                if (action.Captured > 0)
                {
                    // Captures are only possible on the shared track, progress 0 to 50.
                    if (action.To > 50)
                        return null;
                    int track = LudoBoard.TrackIndex(owner, action.To, playerCount, colours);
                    for (int i = 0; i < board.Length; i++)
                    {
                        var other = board[i];
                        // Opponents on the same absolute track cell go back to base (-1); the
                        // number sent back must equal the action's Captured count.
                        if (other.Player != owner && other.Progress is >= 0 and <= 50 && LudoBoard.TrackIndex(other.Player, other.Progress, playerCount, colours) == track)
                        {
                            capturedViews.Add(other);
                            board[i] = other with { Progress = -1 };
                        }
                    }
                    if (capturedViews.Count != action.Captured)
                        return null;
                }
            }
            else if (action.Captured != 0 || action.Kind is nameof(RaceActionKind.Move) or nameof(RaceActionKind.RocketMove) or nameof(RaceActionKind.Rocket))
                return null;
            steps.Add(new LudoPlaybackStep(action, captured, board.ToArray(), capturedViews, kind));
        }
        // Every replayed token must appear in the after list with the same progress.
        if (board.Any(t => !after.Any(a => a.Player == t.Player && a.Number == t.Number && a.Progress == t.Progress)))
            return null;
        // Estimated duration per step: roll time, movement time if there is a path, 650 ms for a
        // capture, and the length of any arrival sound.
        if (steps.Sum(a => (a.Rolls ? a.RollMilliseconds : 0) + (a.Path.Count > 0 ? a.MovementMilliseconds : 0) + (a.Captured.Count > 0 ? 650 : 0) + (BoardEventSoundPlan.LudoArrival(a.Action, playerCount, kind, colours) is { } rocket ? BoardSoundCatalog.Step(rocket).Milliseconds : 0)) > 6000)
            return null;
        return new(steps, nextPlayer, completed, ownNextTurn, actingPlayer, viewerWon, kind, colours);
    }
}
