/*
 * Turns committed Council snapshots and raw gift or reaction codes into GameSound cues.
 * CouncilChanges compares a previous and a current snapshot and collects cues from new chat
 * messages, seat and membership changes, timers and activity starts. It uses Gift and Reaction for
 * message cues and Started for each game activity, then appends the cues from
 * CouncilGameSoundCues.Changes.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Maps authoritative social events to exactly one sound cue; delegates pure-game activities to <see cref="CouncilGameSoundCues"/>.</summary>
public static class SocialSoundCues
{
    /// <summary>Resolves a gift catalogue item and currency to the most celebratory available cue.</summary>
    public static GameSound Gift(string? currency, string? item = null)
        => GiftSoundCatalog.ForGift(item)
           ?? (item is "heart" or "hjarta" ? GameSound.SocialGiftHeart :
               item is "castle" or "slott" ? GameSound.SocialGiftCastle :
               currency == "premium" ? GameSound.SocialGiftSpecial : GameSound.SocialGift);

    /// <summary>Resolves the exact central Council reaction code to its direct social cue.</summary>
    public static GameSound? Reaction(string? code) => code switch
    {
        "applause" => GameSound.SocialApplause,
        "cheer" => GameSound.SocialCheer,
        "laugh" => GameSound.SocialLaugh,
        "hello" => GameSound.SocialHello,
        "thanks" => GameSound.SocialThanks,
        "smile" => GameSound.SocialSmile,
        "heart" => GameSound.SocialHeart,
        "wow" => GameSound.SocialWow,
        _ => null,
    };

    /// <summary>Computes the committed Council changes that deserve a cue; the Shell compares committed snapshots, never a selected intent.</summary>
    public static GameSound[] CouncilChanges(CouncilSnapshot? previous, CouncilSnapshot current)
    {
        // A missing previous snapshot, a different room or viewer, or a lower room version makes
        // the two snapshots incomparable.
        if (previous is null || previous.Room.Id != current.Room.Id ||
            previous.ViewerId != current.ViewerId || current.Room.Version < previous.Room.Version)
        {
            // Returning no cues here avoids replaying a whole room's history on first load or
            // after a room switch.
            return [];
        }

        var cues = new List<GameSound>();
        // Only messages after both cleared-through marks and after the previous snapshot's highest
        // sequence count as new. For example, cleared marks 3 and 5 with previous messages up to 7
        // give last = 7, so only sequence 8 and above are cued.
        var last = Math.Max(Math.Max(previous.ClearedThrough, current.ClearedThrough),
            previous.Messages.Select(static message => message.Sequence).DefaultIfEmpty(0).Max());
        foreach (var message in current.Messages.Where(message => message.Sequence > last)
                     .OrderBy(static message => message.Sequence))
        {
            if (message.Kind == "gift")
            {
                // The viewer's own gift always gets SocialGiftSent. Any other gift takes its
                // currency from the current gift list whose Id matches the message item; no match
                // passes a null currency to Gift.
                cues.Add(message.PlayerId == current.ViewerId ? GameSound.SocialGiftSent :
                    Gift(current.Gifts.FirstOrDefault(gift => gift.Id == message.Item)?.Currency, message.Item));
            }
            else if (message.Kind == "reaction" && Reaction(message.Item) is { } sound)
            {
                // Reaction codes outside the known set give null and add nothing.
                cues.Add(sound);
            }
        }

        // Only the owner hears seat requests, and only for a requested seat index that the same
        // player had not already requested before.
        if (current.IsOwner && current.Members.Any(member =>
                member.RequestedSeat && member.RequestedSeatIndex is not null &&
                !previous.Members.Any(old => old.PlayerId == member.PlayerId &&
                    old.RequestedSeat && old.RequestedSeatIndex == member.RequestedSeatIndex)))
        {
            cues.Add(GameSound.SocialSeat);
        }
        // A member counts only if the previous snapshot lists them with a different seat, so
        // someone absent before does not trigger this.
        if (current.Members.Any(member => member.Seat is not null &&
                previous.Members.Any(old => old.PlayerId == member.PlayerId && old.Seat != member.Seat)))
        {
            cues.Add(GameSound.SocialSeated);
        }
        // When the current list is truncated, a previously seated member counts only if they still
        // appear, so dropping out of a partial list is not taken as leaving a seat.
        if (previous.Members.Any(member => member.Seat is not null &&
                !current.Members.Any(next => next.PlayerId == member.PlayerId && next.Seat is not null) &&
                (!current.MembersTruncated || current.Members.Any(next => next.PlayerId == member.PlayerId))))
        {
            cues.Add(GameSound.SocialSeatLeft);
        }
        // Join and leave checks need both lists complete and ignore the viewer.
        if (!current.MembersTruncated && !previous.MembersTruncated &&
            current.Members.Any(member => member.PlayerId != current.ViewerId &&
                !previous.Members.Any(old => old.PlayerId == member.PlayerId)))
        {
            cues.Add(GameSound.SocialMemberJoin);
        }
        if (!current.MembersTruncated && !previous.MembersTruncated &&
            previous.Members.Any(member => member.PlayerId != current.ViewerId &&
                !current.Members.Any(next => next.PlayerId == member.PlayerId)))
        {
            cues.Add(GameSound.SocialMemberLeave);
        }

        if (current.Activities is { } nextActivity && previous.Activities is { } oldActivity)
        {
            var clock = nextActivity.Clock;
            // The cue needs the same clock Id, a previous phase of "thinking", and now phase
            // "running" in mode "thinking".
            if (clock is { Phase: "running", Mode: "thinking" } && oldActivity.Clock is
                { Phase: "thinking" } expired && clock.Id == expired.Id)
            {
                cues.Add(GameSound.SocialTimerEnded);
            }
            // Because && binds tighter than ||, the poll branch needs an unfinished poll whose Id
            // differs from the previous poll's, including when there was no previous poll.
            if (nextActivity.Poll is { Finished: false } poll && poll.Id != oldActivity.Poll?.Id ||
                Started(oldActivity.TicTacToe?.Id, oldActivity.TicTacToe?.Phase,
                    nextActivity.TicTacToe?.Id, nextActivity.TicTacToe?.Phase) ||
                Started(oldActivity.Spy?.Id, oldActivity.Spy?.Phase, nextActivity.Spy?.Id, nextActivity.Spy?.Phase) ||
                Started(oldActivity.Guess?.Id, oldActivity.Guess?.Phase, nextActivity.Guess?.Id, nextActivity.Guess?.Phase) ||
                Started(oldActivity.Crocodile?.Id, oldActivity.Crocodile?.Phase,
                    nextActivity.Crocodile?.Id, nextActivity.Crocodile?.Phase) ||
                Started(oldActivity.Bomb?.Id, oldActivity.Bomb?.Phase, nextActivity.Bomb?.Id, nextActivity.Bomb?.Phase) ||
                Started(oldActivity.Fruit?.Id, oldActivity.Fruit?.Phase, nextActivity.Fruit?.Id, nextActivity.Fruit?.Phase) ||
                Started(oldActivity.Surprise?.Id, oldActivity.Surprise?.Phase,
                    nextActivity.Surprise?.Id, nextActivity.Surprise?.Phase))
            {
                cues.Add(GameSound.SocialActivityStarted);
            }
        }

        // Game-specific cues are appended after the social ones.
        cues.AddRange(CouncilGameSoundCues.Changes(previous.Activities, current.Activities, current.ViewerId));
        // Distinct keeps one copy of each cue, so several joins in one update give a single
        // SocialMemberJoin.
        return [.. cues.Distinct()];
    }

    /// <summary>
    /// True when an activity is now "active" and either its Id changed or it was not active before.
    /// The same Id going from "lobby" to "active" gives true, while staying "active" gives false.
    /// </summary>
    private static bool Started(Guid? previous, string? previousPhase, Guid? current, string? currentPhase)
        => current is not null && currentPhase == "active" && (previous != current || previousPhase != "active");
}
