/*
 * Turns snapshots of the council's activities into sound cues for one viewer. IsViewerTurn and
 * OwnDeadline read a single snapshot to see whether the viewer is the one to act, and a deadline
 * from OwnDeadline can feed LastSeconds for a five-to-one countdown. Changes compares two
 * snapshots game by game, acting only where a game keeps its Id and its Revision grows, and
 * gathers cues in one list. A bite or explosion sets a flag that mutes the finish cue of games
 * checked after it in the same call.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Derives the play cues of the council's live games from a pair of snapshots: accepted
/// moves, the viewer's turn arriving, and games reaching their end.</summary>
public static class CouncilGameSoundCues
{
    /// <summary>Whether the viewer owes the next move in the current activity snapshot.</summary>
    public static bool IsViewerTurn(CouncilActivitiesSnapshot? a, Guid viewer)
    {
        // Tic-tac-toe looks up the player at index Turn; ElementAtOrDefault yields null for an
        // index outside the list, so a bad turn falls through instead of throwing. A null snapshot
        // fails every check and ends as false.
        if (a?.TicTacToe is { Phase: ActivityPhase.Open } t && t.Players.ElementAtOrDefault(t.Turn)?.PlayerId == viewer) return true;
        // Spy is the one game checked in its Spying phase rather than Open.
        if (a?.Spy is { Phase: ActivityPhase.Spying } s && s.Speaker == viewer) return true;
        if (a?.Guess is { Phase: ActivityPhase.Open } g && g.Describer == viewer) return true;
        if (a?.Crocodile is { Phase: ActivityPhase.Open } c && c.Current == viewer) return true;
        if (a?.Bomb is { Phase: ActivityPhase.Open } b && b.Holder == viewer) return true;
        if (a?.Fruit is { Phase: ActivityPhase.Open } f && f.Chooser == viewer) return true;
        if (a?.Surprise is { Phase: ActivityPhase.Open } z && z.Current?.PlayerId == viewer) return true;
        // Singing has no phase, so its Open flag decides instead.
        return a?.Singing is { Open: true } n && n.Current?.PlayerId == viewer;
    }

    /// <summary>The current turn's clocked deadline, when the viewer owes it.</summary>
    public static DateTimeOffset? OwnDeadline(CouncilActivitiesSnapshot? a, Guid viewer)
    {
        // Only five games carry a clock here, so bomb, surprise and singing turns return null even
        // where IsViewerTurn is true; if several games match, the first in this order wins.
        if (a?.TicTacToe is { Phase: ActivityPhase.Open } t && t.Players.ElementAtOrDefault(t.Turn)?.PlayerId == viewer) return t.TurnEndsAt;
        if (a?.Crocodile is { Phase: ActivityPhase.Open } c && c.Current == viewer) return c.EndsAt;
        if (a?.Spy is { Phase: ActivityPhase.Spying } s && s.Speaker == viewer) return s.EndsAt;
        if (a?.Guess is { Phase: ActivityPhase.Open } g && g.Describer == viewer) return g.EndsAt;
        if (a?.Fruit is { Phase: ActivityPhase.Open } f && f.Chooser == viewer) return f.EndsAt;
        return null;
    }

    /// <summary>The whole seconds left before a deadline, from five down to one. Null outside that
    /// range.</summary>
    public static int? LastSeconds(DateTimeOffset deadline, DateTimeOffset now)
    {
        // Ceiling rounds a partial second up: 4.2 s left gives 5 and 0.3 s gives 1, while 5.01 s
        // gives 6 and a passed deadline gives 0 or less, both null.
        var seconds = (int)Math.Ceiling((deadline - now).TotalSeconds);
        return seconds is >= 1 and <= 5 ? seconds : null;
    }

    /// <summary>The cues for what changed between two snapshots of the same games: accepted moves,
    /// the viewer's turn being handed over, and games finishing. A finish stays silent when a bite or
    /// an explosion has already ended the game. Each cue appears at most once.</summary>
    public static GameSound[] Changes(CouncilActivitiesSnapshot? before, CouncilActivitiesSnapshot? after, Guid viewer)
    {
        // A missing snapshot, such as the first one received, leaves nothing to compare and yields
        // no cues.
        if (before is null || after is null) return [];
        var cues = new List<GameSound>();
        // Set by a crocodile bite or bomb explosion; tic-tac-toe, spy and guess are checked
        // earlier, so their finish cues are never muted by it.
        var scene = false;

        // The turn passing to the viewer rings once, on the snapshot that hands it over.
        void TurnChanged(Guid? was, Guid? now)
        {
            // Rings only when the holder changes to the viewer; staying holder across revisions,
            // or a null holder, stays silent.
            if (now == viewer && was != now) cues.Add(GameSound.OwnTurn);
        }

        // A game reaching its end closes with the finish cue, unless its own ending sound already played.
        void PhaseChanged(string was, string now)
        {
            if (was != now && now == ActivityPhase.Finished && !scene) cues.Add(GameSound.CueFinish);
        }

        // Each block needs the same Id and a strictly higher Revision, so a replaced game or a
        // stale or repeated snapshot adds no cues.
        if (before.TicTacToe is { } ticBefore && after.TicTacToe is { } tic && tic.Id == ticBefore.Id && tic.Revision > ticBefore.Revision)
        {
            // A changed board plays a mark; the sound is Mark2 when the LastMove square holds 2,
            // and Mark1 otherwise, including when LastMove is missing.
            if (!before.TicTacToe.Board.SequenceEqual(tic.Board))
                cues.Add(tic.LastMove is { } square && tic.Board.ElementAtOrDefault(square) == 2
                    ? GameSound.SalonXoMark2 : GameSound.SalonXoMark1);
            PhaseChanged(ticBefore.Phase, tic.Phase);
            // The previous holder counts as null unless the game was already open, so the first
            // turn of a just-opened game still rings for the viewer.
            if (tic.Phase == ActivityPhase.Open)
                TurnChanged(ticBefore.Phase == ActivityPhase.Open ? ticBefore.Players.ElementAtOrDefault(ticBefore.Turn)?.PlayerId : null,
                    tic.Players.ElementAtOrDefault(tic.Turn)?.PlayerId);
        }

        if (before.Spy is { } spyBefore && after.Spy is { } spy && spy.Id == spyBefore.Id && spy.Revision > spyBefore.Revision)
        {
            if (spy.Clues.Length > spyBefore.Clues.Length) cues.Add(GameSound.CueMove);
            // Entering any phase but Finished or Waiting plays a sound: leaving Spying plays the
            // invite, any other source plays the reveal; Finished is left to PhaseChanged.
            if (spy.Phase != spyBefore.Phase && spy.Phase != ActivityPhase.Finished && spy.Phase != ActivityPhase.Waiting)
                cues.Add(spyBefore.Phase == ActivityPhase.Spying ? GameSound.SalonSpyInvite : GameSound.SalonSpyRevealed);
            // A fresh elimination, per round and runoff.
            if (spy.LastResult is { Eliminated: not null } result && (spyBefore.LastResult is not { } prior
                                                                      || prior.Round != result.Round || prior.Runoff != result.Runoff))
                cues.Add(GameSound.SalonSpyOut);
            PhaseChanged(spyBefore.Phase, spy.Phase);
            TurnChanged(spyBefore.Speaker, spy.Speaker);
        }

        if (before.Guess is { } gBefore && after.Guess is { } guess && guess.Id == gBefore.Id && guess.Revision > gBefore.Revision)
        {
            // An attempt is new when there was none before or its Step or Number differs; Correct
            // then picks the right or wrong sound.
            if (guess.Attempt is { } tried && !(tried.Step == gBefore.Attempt?.Step && tried.Number == gBefore.Attempt?.Number))
                cues.Add(tried.Correct ? GameSound.SalonGuessRight : GameSound.SalonGuessWrong);
            else
            {
                // Without a new attempt, raised points still mark a right guess.
                if (guess.Players.Any(p => p.Points > (gBefore.Players.FirstOrDefault(b => b.PlayerId == p.PlayerId)?.Points ?? p.Points)))
                    cues.Add(GameSound.SalonGuessRight);
            }
            if (guess.Clues.Length > gBefore.Clues.Length) cues.Add(GameSound.CueMove);
            PhaseChanged(gBefore.Phase, guess.Phase);
            TurnChanged(gBefore.Describer, guess.Describer);
        }

        if (before.Crocodile is { } croBefore && after.Crocodile is { } croc && croc.Id == croBefore.Id && croc.Revision > croBefore.Revision)
        {
            // The earlier Step defaults to -1, so a first move at step 0 still counts.
            if (croc.LastMove is { } crocMove && crocMove.Step > (croBefore.LastMove?.Step ?? -1))
            {
                if (crocMove.Result == CrocodileActivity.Bite) { cues.Add(GameSound.SalonCrocodileBite); scene = true; }
                else cues.Add(crocMove.Tooth is not null ? GameSound.SalonCrocodileTooth : GameSound.CrocodileFeed);
            }
            PhaseChanged(croBefore.Phase, croc.Phase);
            TurnChanged(croBefore.Current, croc.Current);
        }

        if (before.Bomb is { } bombBefore && after.Bomb is { } bomb && bomb.Id == bombBefore.Id && bomb.Revision > bombBefore.Revision)
        {
            // The explosion and the fuse are exclusive in one call: a newly set Loser wins over a
            // newer pass.
            if (bomb.Loser is not null && bombBefore.Loser is null)
                { cues.Add(GameSound.SalonBombExplosion); scene = true; }
            else if (bomb.LastPass is { } passed && passed.Step > (bombBefore.LastPass?.Step ?? -1)) cues.Add(GameSound.SalonBombFuse);
            PhaseChanged(bombBefore.Phase, bomb.Phase);
            TurnChanged(bombBefore.Holder, bomb.Holder);
        }

        if (before.Fruit is { } fruitBefore && after.Fruit is { } fruit && fruit.Id == fruitBefore.Id && fruit.Revision > fruitBefore.Revision)
        {
            if (fruit.LastCut is { } cut && cut.Step > (fruitBefore.LastCut?.Step ?? -1)) cues.Add(GameSound.SalonFruitCut);
            PhaseChanged(fruitBefore.Phase, fruit.Phase);
            TurnChanged(fruitBefore.Chooser, fruit.Chooser);
        }

        if (before.Surprise is { } surpriseBefore && after.Surprise is { } surprise && surprise.Id == surpriseBefore.Id && surprise.Revision > surpriseBefore.Revision)
        {
            // A box counts when it is open now and the box with the same Index was closed before;
            // boxes absent from the earlier snapshot are ignored.
            if (surprise.Boxes.Any(b => b.Opened && surpriseBefore.Boxes.Any(box => box.Index == b.Index && !box.Opened)))
                cues.Add(GameSound.CueScore);
            PhaseChanged(surpriseBefore.Phase, surprise.Phase);
            TurnChanged(surpriseBefore.Current?.PlayerId, surprise.Current?.PlayerId);
        }

        // Dice produce only the roll sound, with no phase or turn cue.
        if (before.Dice is { } diceBefore && after.Dice is { } dice && dice.Id == diceBefore.Id && dice.Revision > diceBefore.Revision)
        {
            if (dice.LastRoll is { } rolled && rolled.Step > (diceBefore.LastRoll?.Step ?? -1)) cues.Add(GameSound.Dice);
        }

        if (before.Poll is { } pollBefore && after.Poll is { } poll && poll.Id == pollBefore.Id && poll.Revision > pollBefore.Revision)
        {
            // The poll's finish bypasses PhaseChanged, so the scene flag does not mute it; votes
            // are summed across options and only a rise while unfinished plays a move.
            if (poll.Finished && !pollBefore.Finished) cues.Add(GameSound.CueFinish);
            else if (!poll.Finished && poll.Options.Sum(b => b.Votes) > pollBefore.Options.Sum(b => b.Votes)) cues.Add(GameSound.CueMove);
        }

        if (before.Singing is { } singBefore && after.Singing is { } singing && singing.Id == singBefore.Id && singing.Revision > singBefore.Revision)
        {
            // Singing contributes only the turn cue, and only while open.
            if (singing.Open) TurnChanged(singBefore.Current?.PlayerId, singing.Current?.PlayerId);
        }

        // Distinct keeps the first occurrence of each cue in order, so two games finishing
        // together yield one finish cue.
        return cues.Distinct().ToArray();
    }
}
