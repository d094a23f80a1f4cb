/*
 * Works out which sounds to play for the change between two snapshots of one match, and returns
 * them in play order, or an empty array when nothing new happened. NinetyNine, Scopa, Estimation,
 * Splendor and Farkle gate on Advanced, which needs the same match id and a strictly higher
 * last-action sequence. Investigation is handed the new actions and the viewer's private result
 * directly. Each method first adds sounds for the move itself. It then adds a result cue through
 * ResultCue if the match is completed, or otherwise a round or turn cue, with PushTurnCue
 * appending OwnTurn last.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Decides which short sounds accompany a newly observed transition in an
/// additional game's state, comparing consecutive versioned snapshots.
/// </summary>
public static class AdditionalGameSoundPlan
{
    /// <summary>
    /// The spread takes every enum value from FarkleSingleOne through SplendorGem3 inclusive,
    /// so it depends on declaration order: a value declared between those two joins this list
    /// automatically.
    /// </summary>
    public static readonly GameSound[] Bank =
        [
            GameSound.JackarooCard,
            GameSound.JackarooDeal,
            GameSound.JackarooDiscard,
            GameSound.BackgammonStep,
            GameSound.JackarooBonus,
            GameSound.Dice,
            GameSound.DominoPass,
            GameSound.Win,
            GameSound.Lose,
            GameSound.OwnTurn,
            GameSound.CuePenalty,
            GameSound.CueScore,
            GameSound.MagicDice,
            GameSound.CueRound,
            GameSound.CueFinish,
            GameSound.CueReserve,
            GameSound.CueBank,
            GameSound.CueHotDice,
            .. Enum.GetValues<GameSound>().Where(static sound => sound is >= GameSound.FarkleSingleOne and <= GameSound.SplendorGem3),
            GameSound.NinetyNineReverse,
        ];

    /// <summary>
    /// Indexed by action sequence modulo 3, so successive banks rotate; for example, sequence 7
    /// gives index 1, FarkleBank2.
    /// </summary>
    private static readonly GameSound[] FarkleBanks =
        [GameSound.FarkleBank1, GameSound.FarkleBank2, GameSound.FarkleBank3];

    /// <summary>
    /// Rotated the same way by the Splendor action sequence; sequence 9 gives index 0,
    /// SplendorGem1.
    /// </summary>
    private static readonly GameSound[] SplendorGems =
        [GameSound.SplendorGem1, GameSound.SplendorGem2, GameSound.SplendorGem3];

    /// <summary>
    /// The range spread is inclusive and follows enum declaration order, like the display range in
    /// Bank.
    /// </summary>
    public static readonly GameSound[] InvestigationBank =
        [
            GameSound.JackarooDeal,
            GameSound.JackarooDiscard,
            GameSound.CueRound,
            GameSound.CueFinish,
            GameSound.Win,
            GameSound.Lose,
            GameSound.OwnTurn,
            .. Enum.GetValues<GameSound>().Where(static sound => sound is >= GameSound.InvestigationDistribute and <= GameSound.InvestigationReveal),
        ];

    /// <summary>
    /// Static initializers run in textual order, so InvestigationBank must stay declared above this
    /// field, or it is still null when this runs.
    /// </summary>
    public static readonly GameSound[] InvestigationShared =
        InvestigationBank.Where(static sound => !InvestigationSoundCatalog.AllCaseSounds.Contains(sound)).ToArray();

    /// <summary>Win/loss cue for a seated viewer of a single-winner game; otherwise a neutral round chime.</summary>
    private static void ResultCue(List<GameSoundStep> steps, IReadOnlyList<Guid> winners, Guid viewerId, bool viewerSeated)
        => steps.Add(!viewerSeated || winners.Count > 1
            ? SupplementalSoundCatalog.Step(GameSound.CueRound)
            : SupplementalSoundCatalog.Step(winners.Contains(viewerId) ? GameSound.Win : GameSound.Lose));

    /// <summary>
    /// Layers sounds in a fixed order: the card play, then a reverse if direction flipped, then a
    /// loss tier, then either the result or the round and turn cues.
    /// </summary>
    public static GameSoundStep[] NinetyNine(NinetyNineView before, NinetyNineView after)
    {
        if (!Advanced(before.MatchId, after.MatchId, before.LastAction?.Sequence, after.LastAction?.Sequence))
            return [];

        // The null-forgiving access holds because Advanced is false whenever the after sequence is
        // null.
        var action = after.LastAction!;
        var steps = new List<GameSoundStep>();

        if (action.Play is not null)
            steps.Add(new(GameSound.JackarooCard, 700));

        // The reverse sound needs both a played card and a direction change, so a direction change
        // without a play stays silent.
        if (action.Play is not null && after.Direction != before.Direction)
            steps.Add(GameBoardSoundCatalog.Step(GameSound.NinetyNineReverse));

        if (action.Losses is { } losses && losses.Any(static loss => loss > 0))
        {
            // Gives -1 when the viewer is not a player. Losses are read by the same position in
            // Players order.
            var viewerSeat = after.Players.ToList().FindIndex(player => player.ParticipantId == after.ViewerId);
            var loss = viewerSeat >= 0 && viewerSeat < losses.Length ? losses[viewerSeat] : 0;
            // The viewer's own loss picks the tier first: 2 or more is heavy, 1 is light. If the
            // viewer lost nothing or is unseated, the table maximum decides. For example, losses
            // [0,3] with the viewer at seat 0 give loss 0 and max 3, so NinetyNineLoseTwo.
            steps.Add(GameBoardSoundCatalog.Step(loss >= 2 ? GameSound.NinetyNineLoseTwo : loss == 1 ? GameSound.NinetyNineLoseYou : losses.Max() >= 2 ? GameSound.NinetyNineLoseTwo : GameSound.NinetyNineLoseOther));
        }

        if (after.Status == MatchStatus.Completed)
        {
            ResultCue(steps, after.WinnerIds, after.ViewerId, after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        else
        {
            // The deal sound goes before the turn cue, so a new round is heard before OwnTurn.
            if (action.RoundEnded) steps.Add(new(GameSound.JackarooDeal, 700));
            PushTurnCue(steps, before.TurnPlayerId, after.TurnPlayerId, after.ViewerId);
        }

        return [.. steps];
    }

    /// <summary>
    /// The completed, round-ended and ongoing branches exclude each other, so a finishing play
    /// never also gets a deal or turn cue.
    /// </summary>
    public static GameSoundStep[] Scopa(ScopaView before, ScopaView after)
    {
        if (!Advanced(before.MatchId, after.MatchId, before.LastAction?.Sequence, after.LastAction?.Sequence))
            return [];

        var action = after.LastAction!;
        var steps = new List<GameSoundStep>();

        if (action.Play is { } play)
        {
            steps.Add(new(GameSound.JackarooCard, 700));
            // A sweep replaces the capture cue rather than adding to it; a Capture of zero means
            // no capture sound.
            if (action.Sweep) steps.Add(new(GameSound.JackarooBonus, 700));
            else if (play.Capture != 0) steps.Add(SupplementalSoundCatalog.Step(GameSound.CueScore));
        }

        if (after.Status == MatchStatus.Completed)
        {
            ResultCue(steps, after.WinnerIds, after.ViewerId, after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        else if (action.RoundEnded)
        {
            steps.Add(SupplementalSoundCatalog.Step(GameSound.CueRound));
        }
        else
        {
            // A deal is detected either by action kind or by the total hand count growing, for
            // example from 0 cards to 12.
            if (action.Kind == Alsatix.Presentation.ViewModels.Actions.Deal || after.Players.Sum(static player => player.HandCount) > before.Players.Sum(static player => player.HandCount))
                steps.Add(new(GameSound.JackarooDeal, 700));
            PushTurnCue(steps, before.TurnPlayerId, after.TurnPlayerId, after.ViewerId);
        }

        return [.. steps];
    }

    public static GameSoundStep[] Estimation(EstimationView before, EstimationView after)
    {
        if (!Advanced(before.MatchId, after.MatchId, before.LastAction?.Sequence, after.LastAction?.Sequence))
            return [];

        var action = after.LastAction!;
        var steps = new List<GameSoundStep>();

        if (action.Move is { } move)
        {
            // Any move kind other than Estimate or Call falls back to the step sound.
            steps.Add(move.Kind switch
            {
                EstimationMoveKind.Estimate => new(GameSound.DominoPass, 450),
                EstimationMoveKind.Call => new(GameSound.JackarooCard, 450),
                _ => new(GameSound.BackgammonStep, 450),
            });
            // CallerSet and TrickWinner add cues only when the action also carries a move.
            if (action.CallerSet) steps.Add(SupplementalSoundCatalog.Step(GameSound.CueReserve));
            if (action.TrickWinner.HasValue) steps.Add(SupplementalSoundCatalog.Step(GameSound.CueScore));
        }

        if (after.Status == MatchStatus.Completed)
        {
            ResultCue(steps, after.WinnerIds, after.ViewerId, after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        else if (action.RoundEnded)
        {
            steps.Add(SupplementalSoundCatalog.Step(GameSound.CueRound));
        }
        else
        {
            if (action.Kind == Alsatix.Presentation.ViewModels.Actions.Deal)
                steps.Add(new(GameSound.JackarooDeal, 700));
            PushTurnCue(steps, before.TurnPlayerId, after.TurnPlayerId, after.ViewerId);
        }

        return [.. steps];
    }

    /// <summary>
    /// Has no sequence check; the caller passes only the new actions. Sounds are deduplicated by
    /// the local Add, so an action sound already queued is skipped.
    /// </summary>
    public static GameSoundStep[] Investigation(
        InvestigationView before,
        InvestigationView after,
        IReadOnlyList<InvestigationLastActionView> actions,
        InvestigationPrivateResult? own)
    {
        // Nothing is produced across a match change, or when there are neither actions nor a
        // private result.
        if (before.MatchId != after.MatchId || (actions.Count == 0 && own is null))
            return [];
        // The seat index is -1 for a non-seated viewer. It drives volume, the score lookup and the
        // seated flag passed to ResultCue.
        var viewer = after.Players.FirstOrDefault(player => player.ParticipantId == after.ViewerId)?.SeatIndex ?? -1;
        var sounds = new List<GameSoundStep>();
        foreach (var action in actions) switch (action.Kind)
        {
            case Alsatix.Presentation.ViewModels.Actions.InvestigationDraw:
                // Draw sounds rotate through the catalog's draw list by action sequence modulo its
                // length.
                Add(InvestigationStep(InvestigationSoundCatalog.Draws[(int)(action.Sequence % InvestigationSoundCatalog.Draws.Length)]), action);
                break;
            case Alsatix.Presentation.ViewModels.Actions.InvestigationEvidence:
                Add(new(GameSound.JackarooDeal, 450), action);
                break;
            case Alsatix.Presentation.ViewModels.Actions.InvestigationTool:
                // A tool-less action maps to Bait only when it is the viewer's own and the private
                // result is a peek. Otherwise it falls through to null and the discard sound.
                GameSound? card = action.Tool switch
                {
                    InvestigationToolKind.Search => GameSound.InvestigationSearch,
                    InvestigationToolKind.Interrogation => GameSound.InvestigationInterrogation,
                    InvestigationToolKind.Surveillance => GameSound.InvestigationSurveillance,
                    InvestigationToolKind.Obstruction => GameSound.InvestigationObstruction,
                    InvestigationToolKind.TipOff => GameSound.InvestigationTipOff,
                    null when action.Player == viewer && own?.Kind == Alsatix.Presentation.ViewModels.Actions.InvestigationPeek => GameSound.InvestigationBait,
                    _ => null,
                };
                Add(card is { } known ? InvestigationStep(known) : new(GameSound.JackarooDiscard, 450), action);
                if (action.Blocked) Add(InvestigationStep(GameSound.InvestigationShield), action);
                break;
            // The when clause means a record action without an event adds no sound. An event with
            // no scenario sound falls back to the round chime.
            case Alsatix.Presentation.ViewModels.Actions.InvestigationRecord when action.Event is { } eventKind:
                Add(InvestigationSoundCatalog.Event(after.Scenario, eventKind) is { } eventSound
                    ? InvestigationStep(eventSound)
                    : SupplementalSoundCatalog.Step(GameSound.CueRound), action);
                break;
            case Alsatix.Presentation.ViewModels.Actions.InvestigationAccuse:
                Add(InvestigationStep(GameSound.InvestigationConfront), action);
                // A refused accusation stops after the refusal sound. An accepted one adds the
                // point cue, and adds the first-exposed cue only if the earlier snapshot had no
                // Liars announcement.
                if (!action.Accepted) { Add(InvestigationStep(GameSound.InvestigationRefused), action); break; }
                Add(InvestigationStep(GameSound.InvestigationPointGained), action);
                if (!before.Announcements.Any(static fact => fact.Kind == InvestigationFactKind.Liars))
                    Add(InvestigationStep(GameSound.InvestigationFirstExposed), action);
                break;
            case Alsatix.Presentation.ViewModels.Actions.InvestigationExpose:
                Add(InvestigationStep(GameSound.InvestigationSeal), action);
                break;
            case Alsatix.Presentation.ViewModels.Actions.InvestigationFinalAccuse:
                Add(InvestigationStep(GameSound.InvestigationAccuse), action);
                break;
            case Alsatix.Presentation.ViewModels.Actions.InvestigationGuardianAccuse:
                Add(InvestigationStep(GameSound.InvestigationAccusing), action);
                break;
        }
        // Fires only on the transition into Completed. The list returned here skips the four-sound
        // cap, and its entries bypass Add's deduplication.
        if (after.Status == MatchStatus.Completed && before.Status != MatchStatus.Completed)
        {
            sounds.Add(InvestigationSoundCatalog.Step(GameSound.InvestigationReveal));
            if (after.Truth is { } truth && InvestigationSoundCatalog.Method(after.Scenario, truth.Method) is { } method)
                sounds.Add(InvestigationSoundCatalog.Step(method));
            // Each nonzero score part adds one cue, positive as correct and negative as miss. For
            // example, Culprit 1, Motive 0, Method -1 and Seal 0 give Correct then Miss.
            if (after.Scores.FirstOrDefault(score => score.Seat == viewer) is { } score)
                foreach (var part in new[] { score.Culprit, score.Motive, score.Method, score.Seal }.Where(static part => part != 0))
                    sounds.Add(InvestigationSoundCatalog.Step(part > 0 ? GameSound.CalibrationCorrect : GameSound.CalibrationMiss));
            ResultCue(sounds, after.WinnerIds, after.ViewerId, viewer >= 0);
            return sounds.ToArray();
        }
        if (after.Status == MatchStatus.Active) PushTurnCue(sounds, before.TurnPlayerId, after.TurnPlayerId, after.ViewerId);
        // The turn cue is appended last, so Take(4) drops it when four action sounds are already
        // queued.
        return sounds.Take(4).ToArray();

        void Add(GameSoundStep step, InvestigationLastActionView action)
        {
            // The first step with a given sound wins and later duplicates are ignored. Volume is 1
            // for the viewer's own action and .7 for anyone else's.
            if (!sounds.Any(existing => existing.Sound == step.Sound))
                sounds.Add(step with { Volume = action.Player == viewer ? 1 : .7 });
        }
    }

    public static GameSoundStep[] Splendor(SplendorView before, SplendorView after)
    {
        if (!Advanced(before.MatchId, after.MatchId, before.LastAction?.Sequence, after.LastAction?.Sequence))
            return [];

        var steps = new List<GameSoundStep>();
        if (after.LastAction!.Play is { } play)
        {
            // Gem takes rotate through three gem sounds by sequence; reserving and buying play the
            // card sound.
            steps.Add(play.Kind is SplendorMoveKind.Take
                ? GameBoardSoundCatalog.Step(SplendorGems[(int)(after.LastAction.Sequence % SplendorGems.Length)])
                : new(GameSound.JackarooCard, 700));
            if (play.Kind == SplendorMoveKind.Reserve) steps.Add(SupplementalSoundCatalog.Step(GameSound.CueReserve));
            if (play.Kind == SplendorMoveKind.Buy) steps.Add(SupplementalSoundCatalog.Step(GameSound.CueScore));
        }
        // A noble counts as new when it is missing from the same participant's earlier list, with
        // null lists treated as empty. Before [A] and after [A,B] plays the bonus.
        if (after.Players.Any(player => (player.Nobles ?? []).Except(before.Players.FirstOrDefault(p => p.ParticipantId == player.ParticipantId)?.Nobles ?? []).Any()))
            steps.Add(new(GameSound.JackarooBonus, 700));
        if (after.Status == MatchStatus.Completed)
        {
            ResultCue(steps, after.WinnerIds, after.ViewerId, after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        else
        {
            // The final-round chime plays once, on the snapshot where FinalRound first turns true.
            if (after.FinalRound && !before.FinalRound) steps.Add(SupplementalSoundCatalog.Step(GameSound.CueRound));
            PushTurnCue(steps, before.TurnPlayerId, after.TurnPlayerId, after.ViewerId);
        }
        return [.. steps];
    }

    public static GameSoundStep[] Farkle(FarkleView before, FarkleView after)
    {
        if (!Advanced(before.MatchId, after.MatchId, before.LastAction?.Sequence, after.LastAction?.Sequence))
            return [];

        var action = after.LastAction!;
        var steps = new List<GameSoundStep>();
        if (action.Play?.Kind == FarkleMoveKind.Roll)
        {
            // A golden roll swaps in MagicDice and passes 2000 instead of 700.
            steps.Add(new(action.Golden ? GameSound.MagicDice : GameSound.Dice, action.Golden ? 2000 : 700));
            if (action.Farkled) steps.Add(GameBoardSoundCatalog.Step(GameSound.FarkleBust));
        }
        else if (action.Play is not null)
        {
            // Select asks the catalog for a sound from the after-state dice and the kept mask. Every
            // other non-roll kind, including Bank, plays the step sound.
            steps.Add(action.Play.Kind == FarkleMoveKind.Select
                ? GameBoardSoundCatalog.Step(GameBoardSoundCatalog.FarkleSet(after.Dice, action.Play.Mask))
                : new(GameSound.BackgammonStep, 450));
            if (action.Play.Kind == FarkleMoveKind.Bank)
                steps.Add(GameBoardSoundCatalog.Step(FarkleBanks[(int)(action.Sequence % FarkleBanks.Length)]));
            if (action.Play.Kind == FarkleMoveKind.Select && action.HotDice) steps.Add(GameBoardSoundCatalog.Step(GameSound.FarkleHotDice));
        }
        if (after.Status == MatchStatus.Completed)
        {
            ResultCue(steps, after.WinnerIds, after.ViewerId, after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        else
        {
            PushTurnCue(steps, before.TurnPlayerId, after.TurnPlayerId, after.ViewerId);
        }
        return [.. steps];
    }

    /// <summary>
    /// The lifted comparison is false when afterSequence is null. A missing earlier sequence counts
    /// as 0, so a first action with sequence 1 qualifies, while 5 to 5 or a different match id does
    /// not.
    /// </summary>
    private static bool Advanced(Guid before, Guid after, long? beforeSequence, long? afterSequence)
        => before == after && afterSequence > (beforeSequence ?? 0);

    private static void PushTurnCue(List<GameSoundStep> steps, Guid? previous, Guid? current, Guid viewerId)
    {
        // Plays only when the turn has just moved to the viewer; a null current turn never
        // matches, and keeping the turn across actions stays silent.
        if (current == viewerId && previous != current)
            steps.Add(new(GameSound.OwnTurn, 900));
    }

    /// <summary>
    /// Exposed internally so investigation steps share the catalog's step settings.
    /// </summary>
    internal static GameSoundStep InvestigationStep(GameSound sound)
        => InvestigationSoundCatalog.Step(sound);
}
