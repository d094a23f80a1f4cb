/*
 * Turns a pair of authoritative game views, taken before and after an update, into an ordered list
 * of sound steps for five games. Each public planner first asks NewAction whether the match is
 * unchanged and the last action's sequence has grown; if not, it returns nothing. It then adds
 * cues for the move itself and for its side effects, such as sweeps, penalties, nobles or busts.
 * It ends with either a result cue from AddResult when the match has completed, or an own-turn cue
 * from AddOwnTurn. Steps play in the order they are added to the list.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Sound planning for the Group B games' authoritative views.</summary>
public static class AdditionalGameSoundPlan
{
    /// <summary>The complete sound bank the game-board service pre-synthesises.</summary>
    public static readonly GameSound[] Bank =
        [GameSound.JackarooCard, GameSound.JackarooDeal, GameSound.BackgammonStep,
        GameSound.JackarooBonus, GameSound.Dice, GameSound.DominoPass,
        GameSound.Win, GameSound.Lose, GameSound.OwnTurn,
        GameSound.CuePenalty, GameSound.CueScore, GameSound.MagicDice,
        GameSound.CueRound, GameSound.CueFinish, GameSound.CueReserve,
        GameSound.CueBank, GameSound.CueHotDice,
        .. Enum.GetValues<GameSound>()
            .Where(sound => sound >= GameSound.FarkleRoll && sound <= GameSound.SplendorGem3),
        GameSound.NinetyNineReverse];

    /// <summary>
    /// Bank variants chosen by action sequence modulo 3, so consecutive banks rotate; sequence 7
    /// gives index 1, FarkleBank2.
    /// </summary>
    private static readonly GameSound[] FarkleBanks =
        [GameSound.FarkleBank1, GameSound.FarkleBank2, GameSound.FarkleBank3];

    /// <summary>
    /// Gem variants rotate the same way; a token move with sequence 5 gives index 2, SplendorGem3.
    /// </summary>
    private static readonly GameSound[] SplendorGems =
        [GameSound.SplendorGem1, GameSound.SplendorGem2, GameSound.SplendorGem3];

    public static GameSoundStep[] NinetyNine(
        NinetyNineView before,
        NinetyNineView after)
    {
        // A repeated refresh of the same action, or a view from another match, yields no sounds.
        if (!NewAction(before.MatchId, after.MatchId,
            before.LastAction?.Sequence, after.LastAction?.Sequence))
        {
            return [];
        }

        // NewAction is false when the after sequence is null, so LastAction is non-null here.
        var action = after.LastAction!;
        List<GameSoundStep> steps = [];
        if (action.Play is not null)
        {
            steps.Add(new GameSoundStep(GameSound.JackarooCard, 700));
        }

        if (action.Play is not null && after.Direction != before.Direction)
        {
            // The reverse cue follows the card sound only when a play actually changed the turn
            // direction.
            steps.Add(GameBoardSoundCatalog.Step(GameSound.NinetyNineReverse));
        }

        if (action.Losses is
        {
            Length: > 0,
        }
        losses
            && losses.Any(loss => loss > 0))
        {
            // Losses are indexed by seat order in Players; a viewer who is not seated gets index
            // -1 and is treated as losing 0.
            int playerIndex = after.Players.ToList().FindIndex(
                player => player.ParticipantId == after.ViewerId);
            int loss = playerIndex >= 0 && playerIndex < losses.Length
                ? losses[playerIndex]
                : 0;
            // UX 16: the viewer's own penalty is the richer sting; another
            // player's loss is the lighter cue.
            GameSound punishment = loss >= 2
                ? GameSound.CuePenalty
                : loss == 1
                    ? GameSound.JackarooHit
                    : losses.Max() >= 2
                        ? GameSound.CuePenalty
                        : GameSound.JackarooNudge;
            // With losses [0,1,3], the viewer at index 1 loses 1 and hears JackarooHit, while the
            // viewer at index 0 loses nothing but hears CuePenalty because the maximum is 3. With
            // losses [0,1], the viewer at index 0 hears JackarooNudge.
            steps.Add(GameBoardSoundCatalog.Step(punishment));
        }

        if (after.Status == GameMatchStatusView.Completed)
        {
            // A completed match skips the deal and turn cues; spectators get the neutral finish
            // cue.
            AddResult(
                steps,
                after.WinnerIds,
                after.ViewerId,
                after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        else
        {
            if (action.RoundEnded)
            {
                // The deal sound comes before the own-turn cue so a new round is heard first.
                steps.Add(new GameSoundStep(GameSound.JackarooDeal, 700));
            }

            AddOwnTurn(
                steps,
                before.TurnPlayerId,
                after.TurnPlayerId,
                after.ViewerId);
        }

        return [.. steps];
    }

    public static GameSoundStep[] Scopa(ScopaView before, ScopaView after)
    {
        if (!NewAction(before.MatchId, after.MatchId,
            before.LastAction?.Sequence, after.LastAction?.Sequence))
        {
            return [];
        }

        var action = after.LastAction!;
        List<GameSoundStep> steps = [];
        // A sweep replaces the capture score cue rather than adding to it; a play with Capture 0
        // gets only the card sound.
        if (action.Play is { } play)
        {
            steps.Add(new GameSoundStep(GameSound.JackarooCard, 700));
            if (action.Sweep)
            {
                steps.Add(new GameSoundStep(GameSound.JackarooBonus, 700));
            }
            else if (play.Capture != 0)
            {
                steps.Add(SupplementalSoundCatalog.Step(GameSound.CueScore));
            }
        }

        if (after.Status == GameMatchStatusView.Completed)
        {
            AddResult(
                steps,
                after.WinnerIds,
                after.ViewerId,
                after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        // UX 16: the end of a round is marked with a chime.
        else if (action.RoundEnded)
        {
            steps.Add(SupplementalSoundCatalog.Step(GameSound.CueRound));
        }
        else
        {
            // Deal sound after any play, or when the total cards in hands grew, meaning a fresh
            // deal happened without a round ending.
            if (action.Kind == ScopaActionKind.Play
                || after.Players.Sum(player => player.HandCount)
                    > before.Players.Sum(player => player.HandCount))
            {
                steps.Add(new GameSoundStep(GameSound.JackarooDeal, 700));
            }

            AddOwnTurn(
                steps,
                before.TurnPlayerId,
                after.TurnPlayerId,
                after.ViewerId);
        }

        return [.. steps];
    }

    public static GameSoundStep[] Estimation(EstimationView before, EstimationView after)
    {
        if (!NewAction(before.MatchId, after.MatchId,
            before.LastAction?.Sequence, after.LastAction?.Sequence))
        {
            return [];
        }

        var action = after.LastAction!;
        List<GameSoundStep> steps = [];
        if (action.Move is { } move)
        {
            // Bids and trump calls have their own sounds; every other move kind falls back to the
            // step sound, all at 450.
            steps.Add(move.Kind switch
            {
                EstimationMoveKind.Bid => new GameSoundStep(GameSound.DominoPass, 450),
                EstimationMoveKind.CallTrump => new GameSoundStep(GameSound.JackarooCard, 450),
                _ => new GameSoundStep(GameSound.BackgammonStep, 450),
            });
            // UX 16: a set caller reads as a reservation, a won trick as a score.
            if (action.CallerSet)
            {
                steps.Add(SupplementalSoundCatalog.Step(GameSound.CueReserve));
            }

            if (action.TrickWinner is not null)
            {
                steps.Add(SupplementalSoundCatalog.Step(GameSound.CueScore));
            }
        }

        if (after.Status == GameMatchStatusView.Completed)
        {
            AddResult(
                steps,
                after.WinnerIds,
                after.ViewerId,
                after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        // UX 16: the end of a hand is a round beat.
        else if (action.RoundEnded)
        {
            steps.Add(SupplementalSoundCatalog.Step(GameSound.CueRound));
        }
        else
        {
            // Outside a round end, a play action also gets the deal sound before any own-turn cue.
            if (action.Kind == EstimationActionKind.Play)
            {
                steps.Add(new GameSoundStep(GameSound.JackarooDeal, 700));
            }

            AddOwnTurn(
                steps,
                before.TurnPlayerId,
                after.TurnPlayerId,
                after.ViewerId);
        }

        return [.. steps];
    }

    public static GameSoundStep[] Splendor(SplendorView before, SplendorView after)
    {
        if (!NewAction(before.MatchId, after.MatchId,
            before.LastAction?.Sequence, after.LastAction?.Sequence))
        {
            return [];
        }

        List<GameSoundStep> steps = [];
        if (after.LastAction!.Play is { } play)
        {
            // Token takes and returns use a rotating gem sound; reserve and purchase moves use the
            // card sound, followed by their own cue.
            steps.Add(
                play.Kind is SplendorMoveKind.TakeTokens or SplendorMoveKind.ReturnTokens
                    ? GameBoardSoundCatalog.Step(SplendorGems[
                        (int)(after.LastAction.Sequence % SplendorGems.Length)])
                    : new GameSoundStep(GameSound.JackarooCard, 700));
            // UX 16: a reservation keeps its ownership voice, a purchase
            // scores, and a won noble pays off.
            if (play.Kind == SplendorMoveKind.Reserve)
            {
                steps.Add(SupplementalSoundCatalog.Step(GameSound.CueReserve));
            }

            if (play.Kind == SplendorMoveKind.Purchase)
            {
                steps.Add(SupplementalSoundCatalog.Step(GameSound.CueScore));
            }
        }

        // A noble counts as new when a player's after list holds one absent from that player's
        // before list. Null lists and players missing from the before view are treated as empty,
        // so all their nobles count as new.
        if (after.Players.Any(player => (player.Nobles ?? []).Except(
                before.Players.FirstOrDefault(
                    other => other.ParticipantId == player.ParticipantId)?.Nobles ?? []).Any()))
        {
            steps.Add(new GameSoundStep(GameSound.JackarooBonus, 700));
        }

        if (after.Status == GameMatchStatusView.Completed)
        {
            AddResult(
                steps,
                after.WinnerIds,
                after.ViewerId,
                after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        else
        {
            // The final-round cue fires only on the step where the final round begins, not on
            // every later action.
            if (after.FinalRound && !before.FinalRound)
            {
                steps.Add(SupplementalSoundCatalog.Step(GameSound.CueRound));
            }

            AddOwnTurn(
                steps,
                before.TurnPlayerId,
                after.TurnPlayerId,
                after.ViewerId);
        }

        return [.. steps];
    }

    public static GameSoundStep[] Farkle(FarkleView before, FarkleView after)
    {
        if (!NewAction(before.MatchId, after.MatchId,
            before.LastAction?.Sequence, after.LastAction?.Sequence))
        {
            return [];
        }

        var action = after.LastAction!;
        List<GameSoundStep> steps = [];
        if (action.Play?.Kind == FarkleMoveKind.Cash)
        {
            // A golden cash uses the longer 2000 magic sound instead of the 700 cash sound, and a
            // bust cue can follow either.
            steps.Add(new GameSoundStep(
                action.Golden ? GameSound.MagicDice : GameSound.AceCashLarge,
                action.Golden ? 2_000 : 700));
            if (action.Farkled)
            {
                steps.Add(GameBoardSoundCatalog.Step(GameSound.FarkleBust));
            }
        }
        else if (action.Play is not null)
        {
            // A Score move's sound is picked by FarkleSet from the current dice and the move's
            // mask; other non-cash moves use the step sound.
            steps.Add(
                action.Play.Kind == FarkleMoveKind.Score
                    ? GameBoardSoundCatalog.Step(GameBoardSoundCatalog.FarkleSet(
                        after.Dice, action.Play.Mask))
                    : new GameSoundStep(GameSound.BackgammonStep, 450));
            if (action.Play.Kind == FarkleMoveKind.Bank)
            {
                // A Bank move adds a rotating bank sound after its step sound.
                steps.Add(GameBoardSoundCatalog.Step(FarkleBanks[
                    (int)(action.Sequence % FarkleBanks.Length)]));
            }

            if (action.Play.Kind == FarkleMoveKind.Score && action.HotDice)
            {
                steps.Add(GameBoardSoundCatalog.Step(GameSound.FarkleHotDice));
            }
        }

        if (after.Status == GameMatchStatusView.Completed)
        {
            AddResult(
                steps,
                after.WinnerIds,
                after.ViewerId,
                after.Players.Any(player => player.ParticipantId == after.ViewerId));
        }
        else
        {
            AddOwnTurn(
                steps,
                before.TurnPlayerId,
                after.TurnPlayerId,
                after.ViewerId);
        }

        return [.. steps];
    }

    private static bool NewAction(
        Guid beforeMatch,
        Guid afterMatch,
        long? before,
        long? after)
    {
        // A lifted comparison with a null after sequence is false, and a null before counts as 0.
        // So 4 then 5 is new, 5 then 5 is not, and a first action must have a sequence above 0.
        return beforeMatch == afterMatch && after > (before ?? 0);
    }

    private static void AddOwnTurn(
        List<GameSoundStep> steps,
        Guid? before,
        Guid? after,
        Guid viewer)
    {
        // Fires only when the turn moves to the viewer; a null after turn never matches, and
        // keeping the turn adds nothing.
        if (after == viewer && before != after)
        {
            steps.Add(new GameSoundStep(GameSound.OwnTurn, 900));
        }
    }

    private static void AddResult(
        List<GameSoundStep> steps,
        IReadOnlyList<Guid> winners,
        Guid viewer,
        bool participant)
    {
        // Spectators and shared wins with more than one winner get the finish cue. A participant
        // otherwise hears Win if listed, else Lose, which includes an empty winner list.
        steps.Add(SupplementalSoundCatalog.Step(
            !participant || winners.Count > 1 ? GameSound.CueFinish :
                winners.Contains(viewer) ? GameSound.Win : GameSound.Lose));
    }
}
