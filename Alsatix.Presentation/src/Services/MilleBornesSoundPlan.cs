/*
 * Turns the change between two Mille Bornes views into an ordered list of sound steps. For takes
 * the new actions from MilleBornesActionHistory and adds a draw, discard or play cue per action,
 * plus a card cue for plays. It then adds finish and outcome cues when the match has just
 * completed, or an own-turn cue when the turn passes to the viewer. Actions by or against the
 * viewer's seat or a teammate's play at full volume, and the rest play at Others.
 */
namespace Alsatix.Presentation.Services;

using Alsatix.Contracts;

public static class MilleBornesSoundPlan
{
    public const double Others = 0.7;
    /// <summary>
    /// Holds the enum members whose values lie between MilleBornesDrive25A and MilleBornesDiscard2,
    /// so it depends on how the enum numbers them, plus four shared cues.
    /// </summary>
    public static readonly GameSound[] Bank =
    [
        .. Enum.GetValues<GameSound>().Where(sound => sound >= GameSound.MilleBornesDrive25A && sound <= GameSound.MilleBornesDiscard2),
        GameSound.OwnTurn, GameSound.Win, GameSound.Lose, GameSound.CueFinish
    ];

    public static IReadOnlyList<GameSoundStep> For(
        MilleBornesView before,
        MilleBornesView after)
    {
        var actions = MilleBornesActionHistory.Since(before, after);
        // With no new action there are no sounds at all, even if status or turn changed.
        if (actions.Count == 0)
            return [];
        var steps = new List<GameSoundStep>();
        foreach (var action in actions)
            Add(steps, after, action);
        if (after.Status == MilleBornesMatch.StatusCompleted)
        {
            // Completion was already visible before, so action cues play but the finish and
            // outcome cues are not repeated.
            if (before.Status == MilleBornesMatch.StatusCompleted)
                return steps;
            // The finish cue plays at full volume only when some player's distance reached the
            // target.
            var finisher = after.Players.Any(player => player.Distance >= after.TargetDistance);
            if (finisher)
                steps.Add(At(GameSound.MilleBornesFinish, 1));
            // A draw, or a viewer without a seat, gets the neutral CueFinish; otherwise the viewer
            // hears Win or Lose depending on membership in WinnerIds.
            var sound = IsDraw(after) || !after.Players.Any(player => player.ParticipantId == after.ViewerId)
                ? GameSound.CueFinish
                : after.WinnerIds.Contains(after.ViewerId) ? GameSound.Win : GameSound.Lose;
            steps.Add(new GameSoundStep(sound, 500));
            return steps;
        }
        var from = TurnPlayer(before);
        var to = TurnPlayer(after);
        // OwnTurn plays only when the turn holder changes to the viewer, and a completed phase
        // counts as having no turn holder.
        if (from != to && to == after.ViewerId)
            steps.Add(new GameSoundStep(GameSound.OwnTurn, 500));
        return steps;
    }

    private static void Add(List<GameSoundStep> steps, MilleBornesView view, MilleBornesLastActionView action)
    {
        // When no seated player matches the viewer, IsSeat returns true, so every action plays at
        // full volume.
        var own = IsSeat(view, action.Player)
            || (action.Play?.TargetPlayer is { } target && IsSeat(view, target));
        var volume = own ? 1 : Others;
        // Odd sequences pick the second variant so consecutive actions alternate: sequence 7 gives
        // Draw2 and sequence 8 gives Draw1.
        var second = action.Sequence % 2 == 1;
        if (action.Kind == nameof(MilleBornesActionKind.Discard))
        {
            steps.Add(At(second ? GameSound.MilleBornesDiscard2 : GameSound.MilleBornesDiscard1, volume));
            return;
        }
        if (action.Kind == nameof(MilleBornesActionKind.Draw))
        {
            steps.Add(At(second ? GameSound.MilleBornesDraw2 : GameSound.MilleBornesDraw1, volume));
            return;
        }
        // Play and blind discard share the play cue and add the card's cue at the same volume;
        // other kinds add nothing.
        if (action.Kind is nameof(MilleBornesActionKind.Play) or MilleBornesActionKinds.BlindDiscard)
        {
            steps.Add(At(second ? GameSound.MilleBornesPlay2 : GameSound.MilleBornesPlay1, volume));
            if (action.CardKind is { } card)
                steps.Add(At(Card(card, second), volume));
        }
    }

    private static Guid? TurnPlayer(MilleBornesView view) =>
        view.Phase == MilleBornesMatch.PhaseCompleted ? null : view.TurnPlayerId;

    /// <summary>
    /// Distance, roll and accident cards switch variants with second, other cards have one sound,
    /// and unknown kinds fall back to MilleBornesPlay1.
    /// </summary>
    public static GameSound Card(MilleBornesCardKind card, bool second = false) => card switch
    {
        MilleBornesCardKind.Distance25 => second ? GameSound.MilleBornesDrive25B : GameSound.MilleBornesDrive25A,
        MilleBornesCardKind.Distance50 => second ? GameSound.MilleBornesDrive50B : GameSound.MilleBornesDrive50A,
        MilleBornesCardKind.Distance75 => second ? GameSound.MilleBornesDrive75B : GameSound.MilleBornesDrive75A,
        MilleBornesCardKind.Distance100 => second ? GameSound.MilleBornesDrive100B : GameSound.MilleBornesDrive100A,
        MilleBornesCardKind.Distance200 => second ? GameSound.MilleBornesDrive200B : GameSound.MilleBornesDrive200A,
        MilleBornesCardKind.Roll => second ? GameSound.MilleBornesRoll2 : GameSound.MilleBornesRoll1,
        MilleBornesCardKind.Stop => GameSound.MilleBornesStop,
        MilleBornesCardKind.SpeedLimit => GameSound.MilleBornesLimit,
        MilleBornesCardKind.EndOfLimit => GameSound.MilleBornesLimitEnd,
        MilleBornesCardKind.OutOfFuel => GameSound.MilleBornesStall,
        MilleBornesCardKind.Fuel => GameSound.MilleBornesFuel,
        MilleBornesCardKind.FlatTire => GameSound.MilleBornesFlat,
        MilleBornesCardKind.SpareTire => GameSound.MilleBornesSpare,
        MilleBornesCardKind.Accident => second ? GameSound.MilleBornesCrash2 : GameSound.MilleBornesCrash1,
        MilleBornesCardKind.Repairs => GameSound.MilleBornesRepair,
        MilleBornesCardKind.RightOfWay => GameSound.MilleBornesRightOfWay,
        MilleBornesCardKind.ExtraTank => GameSound.MilleBornesExtraTank,
        MilleBornesCardKind.PunctureProof => GameSound.MilleBornesPunctureProof,
        MilleBornesCardKind.DrivingAce => GameSound.MilleBornesDrivingAce,
        _ => GameSound.MilleBornesPlay1
    };

    /// <summary>
    /// Takes the catalog's step for the sound and overrides only its volume.
    /// </summary>
    private static GameSoundStep At(GameSound sound, double volume) =>
        GameBoardSoundCatalog.Step(sound) with { Volume = volume };

    private static bool IsSeat(MilleBornesView view, int seat)
    {
        var player = view.Players.FirstOrDefault(player => player.ParticipantId == view.ViewerId);
        if (player is null)
            return true;
        if (player.SeatIndex == seat)
            return true;
        return view.TeamPlay && view.Players.FirstOrDefault(player => player.SeatIndex == seat)?.Team == player.Team;
    }

    public static bool IsDraw(MilleBornesView view)
    {
        if (!view.TeamPlay)
            return view.WinnerIds.Count > 1;
        return view.Players.Where(player => view.WinnerIds.Contains(player.ParticipantId))
            .Select(player => player.Team)
            .Distinct()
            .Count() > 1;
    }
}
