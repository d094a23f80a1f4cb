namespace Alsatix.Presentation.Services;

using Alsatix.Contracts;

/// <summary>
/// Derives the sound a local game client may make from an existing server-filtered
/// snapshot pair. Only a contiguous, bounded run of new actions in the same match
/// and for the same viewer produces action cues, and the whole schedule is capped.
/// </summary>
public static class JackarooSoundPlan
{
    public static IReadOnlyList<GameSoundStep> Create(JackarooView before, JackarooView after)
    {
        /*
         * A different match or viewer, no new action, or a gap of more than
         * 16 actions produces no cues at all.
         */
        var previous = before.LastAction?.Sequence ?? 0;
        var next = after.LastAction?.Sequence ?? 0;
        if(before.MatchId != after.MatchId || before.ViewerId != after.ViewerId ||
            next <= previous || next - previous > 16)
            return [];

        var newActions = after.RecentActions.Where(action => action.Sequence > previous).ToArray();

        /*
         * The new actions must be exactly the contiguous run between the two
         * sequences; a missing or duplicated entry silences the schedule.
         */
        if(newActions.Length != next - previous ||
            newActions.Where((action, index) => action.Sequence != previous + index + 1).Any())
            return [];

        var sounds = new List<GameSoundStep>();
        foreach(var action in newActions)
        {
            if(action.Kind == "discard")
            {
                sounds.Add(new GameSoundStep(GameSound.JackarooDiscard, 100));
                continue;
            }

            var play = action.Play;
            if(play is null) continue;
            var cardSelection = play.Kind is JackarooPlayKind.Swap or JackarooPlayKind.Burn;
            sounds.Add(new GameSoundStep(
                cardSelection ? GameSound.JackarooCard : GameSound.JackarooCard, 150));
            if(play.Kind == JackarooPlayKind.Swap)
            {
                /*
                 * A swap is one whole exchange, so it gets a single cue
                 * instead of per-step sounds.
                 */
                sounds.Add(new GameSoundStep(GameSound.JackarooSwap, 1620));
            }
            else if(play.Kind is JackarooPlayKind.Move or JackarooPlayKind.Split)
            {
                var total = Math.Abs(play.Steps) + Math.Abs(play.OtherSteps);
                for(int count = 0; count < Math.Clamp(total, 1, 13); count++)
                    sounds.Add(new GameSoundStep(GameSound.JackarooStep, 180));
            }
            if(action.Captured > 0) sounds.Add(new GameSoundStep(GameSound.Capture, 650));
            if(action.Bonus) sounds.Add(new GameSoundStep(GameSound.JackarooBonus, 220));
        }

        // A piece that has just reached home.
        if(after.Tokens.Any(t =>
            t.Progress >= after.TrackLength && before.Tokens.Any(o => o.Id == t.Id && o.Progress < before.TrackLength)))
            sounds.Add(new GameSoundStep(GameSound.Home, 650));

        /*
         * A new deal (identified by the monotonically increasing deal number),
         * or leaving WaitingForDeal, gets the shuffle and deal cues once play
         * is under way.
         */
        if(after.DealNumber > before.DealNumber || before.Status == "WaitingForDeal")
        {
            if(after.Status == "Playing")
            {
                sounds.Add(new GameSoundStep(GameSound.JackarooShuffle, 1250));
                sounds.Add(new GameSoundStep(GameSound.JackarooDeal, 2510));
            }
        }

        /*
         * A finished match gives a neutral cue to a viewer who is not a
         * player, and victory or defeat to a player.
         */
        if(after.Status == "Finished" && before.Status != "Finished")
        {
            var listener = !after.Players.Any(p => p.ParticipantId == after.ViewerId);
            sounds.Add(new GameSoundStep(listener ? GameSound.CueFinish :
                after.WinnerIds.Contains(after.ViewerId) ? GameSound.Win : GameSound.Lose, 1000));
        }
        else if(after.Status == "Playing" && sounds.Count > 0)
        {
            var myTurn = after.TurnPlayerId.HasValue && after.TurnPlayerId == after.ViewerId;
            sounds.Add(new GameSoundStep(myTurn ? GameSound.OwnTurn : GameSound.Turn, 200));
        }

        /*
         * A schedule longer than ten seconds is dropped entirely rather than
         * played late.
         */
        return sounds.Sum(sound => sound.Milliseconds) <= 10_000 ? sounds : [];
    }
}
