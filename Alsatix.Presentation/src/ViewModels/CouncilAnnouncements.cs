/*
 * Turns two successive council snapshots into localized announcement strings that describe what
 * changed between them. Every entry point returns an empty result when there is no previous
 * snapshot or when the room or viewer differs, so announcements are only built for consecutive
 * views of the same room by the same viewer. Changes gathers its list in a fixed order: chat,
 * gifts, joins and leaves, seating, seat requests, invite replies, activities, rocket, then
 * tic-tac-toe. IncomingMessages, SeatRequests and TicTacToeChanges are reused by Changes and can
 * also be called on their own. The speech mode groups repeated items or, with Important, drops
 * chat, gifts, joins, leaves and rocket news.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public static class CouncilAnnouncements
{
    /// <summary>
    /// Maximum number of gift bursts spoken one by one outside Grouped mode; with four bursts, one
    /// summary sentence carrying the total amount is spoken instead.
    /// </summary>
    public const int GiftSentences = 3;

    /// <summary>
    /// Line endings become spaces so a multi-line chat message is read as a single announcement.
    /// </summary>
    public static string MessageText(CouncilMessage message)
        => L.LoungeAnnouncement_Message(message.Name, message.Text.ReplaceLineEndings(" "));

    public static CouncilMessage[] IncomingMessages(CouncilSnapshot? previous, CouncilSnapshot current)
    {
        if (previous is null || previous.Room.Id != current.Room.Id || previous.ViewerId != current.ViewerId) return [];
        // The cutoff is the higher of the cleared-through mark and the newest sequence the
        // previous snapshot held; DefaultIfEmpty yields 0 when it held none. Example: cleared
        // through 40 with messages up to 37 gives a cutoff of 40, so only sequence 41 and later
        // count.
        var last = Math.Max(previous.ClearedThrough, previous.Messages.Select(d => d.Sequence).DefaultIfEmpty().Max());
        return current.Messages
            .Where(a => a.Sequence > last && a.PlayerId != current.ViewerId && a.Kind == CouncilMessageKinds.Chat)
            .OrderBy(a => a.Sequence)
            .ToArray();
    }

    /// <summary>
    /// Only the owner hears requests. A member is reported when the previous snapshot did not show
    /// that same member requesting the same seat index, so switching to another seat is announced
    /// again. The index is spoken 1-based.
    /// </summary>
    public static string[] SeatRequests(CouncilSnapshot? previous, CouncilSnapshot current)
    {
        if (!current.IsOwner || previous is null || previous.Room.Id != current.Room.Id || previous.ViewerId != current.ViewerId) return [];
        return current.Members.Where(a =>
                a.RequestedSeat && a.PlayerId != current.ViewerId &&
                !previous.Members.Any(m => m.PlayerId == a.PlayerId && m.RequestedSeat && m.RequestedSeatIndex == a.RequestedSeatIndex))
            .Select(m => L.LoungeAnnouncement_SeatRequest(m.Name, m.RequestedSeatIndex!.Value + 1))
            .ToArray();
    }

    public static string[] Changes(
        CouncilSnapshot? previous,
        CouncilSnapshot current,
        bool includeTicTacToe = true,
        bool includeSeatRequests = true,
        CouncilSpeech speech = CouncilSpeech.All)
    {
        if (previous is null || previous.Room.Id != current.Room.Id || previous.ViewerId != current.ViewerId) return [];
        var result = new List<string>();
        var messages = IncomingMessages(previous, current);
        // In Grouped mode a single message is still read in full, while several give a count plus
        // the last message. Important matches neither branch, so no chat is spoken.
        if (speech == CouncilSpeech.All || speech == CouncilSpeech.Grouped && messages.Length == 1)
            foreach (var message in messages) result.Add(MessageText(message));
        else if (speech == CouncilSpeech.Grouped && messages.Length > 1)
            result.Add(L.LoungeAnnouncement_Comments(messages.Length, MessageText(messages[^1])));
        var lastMessage = Math.Max(previous.ClearedThrough, previous.Messages.Select(d => d.Sequence).DefaultIfEmpty().Max());
        // Gifts from others after the same cutoff are grouped by sender, item and target, and
        // their quantities are summed. Example: sends of 1, 1 and 5 of one item to one target make
        // one burst of 7.
        var bursts = current.Messages
            .Where(a => a.Sequence > lastMessage && a.Kind == CouncilMessageKinds.Gift && a.PlayerId != current.ViewerId)
            .OrderBy(a => a.Sequence)
            .GroupBy(a => (a.PlayerId, a.Item, a.Target))
            .Select(g => (Message: g.First(), Amount: g.Sum(a => a.Quantity)))
            .ToArray();
        if (speech == CouncilSpeech.Important) bursts = [];
        // Grouped collapses as soon as there are two bursts; other modes collapse only above
        // GiftSentences.
        if (bursts.Length > (speech == CouncilSpeech.Grouped ? 1 : GiftSentences))
            result.Add(L.LoungeAnnouncement_GiftBurst(bursts.Sum(a => a.Amount)));
        else
            foreach (var (message, amount) in bursts)
            {
                var gift = current.Gifts.FirstOrDefault(g => g.Id == message.Item);
                var giftName = gift is null ? L.LoungeAnnouncement_UnknownGift : GrowthCatalogText.Gift(gift);
                // A missing or blank target name selects the untargeted wording, and an amount
                // above 1 selects the plural form.
                var targetName = current.Members.FirstOrDefault(a => a.PlayerId == message.Target)?.Name;
                result.Add(string.IsNullOrWhiteSpace(targetName) ? amount > 1 ? L.LoungeAnnouncement_Gifts(message.Name, giftName, amount) : L.LoungeAnnouncement_Gift(message.Name, giftName)
                    : amount > 1 ? L.LoungeAnnouncement_GiftsTo(message.Name, giftName, amount, targetName) : L.LoungeAnnouncement_GiftTo(message.Name, giftName, targetName));
            }
        var oldMembers = previous.Members.Select(a => a.PlayerId).ToHashSet();
        var newMembers = current.Members.Select(a => a.PlayerId).ToHashSet();
        // If either snapshot marks its member list as truncated, no one is reported as joined or
        // left. The viewer is never reported.
        var joined = current.Members.Where(a => !current.MembersTruncated && !previous.MembersTruncated && a.PlayerId != current.ViewerId && !oldMembers.Contains(a.PlayerId)).ToArray();
        var left = previous.Members.Where(a => !current.MembersTruncated && !previous.MembersTruncated && a.PlayerId != current.ViewerId && !newMembers.Contains(a.PlayerId)).ToArray();
        if (speech == CouncilSpeech.Important) { joined = []; left = []; }
        // The club suffix is added only for a lit club at level 10 or higher.
        if (speech == CouncilSpeech.Grouped && joined.Length > 1) result.Add(L.LoungeAnnouncement_EnteredMany(joined.Length));
        else foreach (var member in joined) result.Add(L.LoungeAnnouncement_Entered(member.Name) + (member.Club is { Level: >= 10, Lit: true } club ? L.LoungeAnnouncement_Club(club.Level, CouncilDisplayText.Badge(club.Level, club.Badge)) : ""));
        if (speech == CouncilSpeech.Grouped && left.Length > 1) result.Add(L.LoungeAnnouncement_LeftMany(left.Length));
        else foreach (var member in left) result.Add(L.LoungeAnnouncement_Left(member.Name));
        var oldViewer = previous.Members.FirstOrDefault(a => a.PlayerId == current.ViewerId);
        var viewer = current.Members.FirstOrDefault(a => a.PlayerId == current.ViewerId);
        // Only a change to a non-null seat is spoken, so standing up says nothing here. The seat
        // is spoken 1-based.
        if (oldViewer is not null && viewer is not null && oldViewer.Seat != viewer.Seat && viewer.Seat is { } seat)
            result.Add(L.LoungeAnnouncement_Seated(seat + 1));
        if (includeSeatRequests) result.AddRange(SeatRequests(previous, current));
        // A non-owner whose pending request vanished without getting a seat is told the request
        // ended.
        if (!current.IsOwner && oldViewer?.RequestedSeat == true && viewer is not null && !viewer.RequestedSeat && viewer.Seat is null)
            result.Add(L.LoungeAnnouncement_RequestEnded);
        result.AddRange(CouncilInvites.Replies(previous, current));
        var activity = current.Activities;
        var oldActivity = previous.Activities;
        // Activity changes are compared only when both snapshots carry activities.
        if (activity is not null && oldActivity is not null)
        {
            // A new poll id takes precedence. An end is reported only for an unchanged poll whose
            // Finished flag went from false to true.
            if (activity.Poll is { } poll && (poll.Id != oldActivity.Poll?.Id)) result.Add(L.LoungeAnnouncement_PollStarted(poll.Title));
            else if (activity.Poll is { Finished: true } ended && oldActivity.Poll is { Finished: false }) result.Add(L.LoungeAnnouncement_PollEnded(ended.Title));
            // A visible topic is re-announced when its id or its revision changes.
            if (activity.Topic is { Visible: true } topic && (topic.Id != oldActivity.Topic?.Id || topic.Revision != oldActivity.Topic.Revision)) result.Add(L.LoungeAnnouncement_Topic(topic.Text));
            if (activity.Singing?.Current is { } singer && singer.PlayerId != oldActivity.Singing?.Current?.PlayerId)
                result.Add(singer.PlayerId == current.ViewerId ? L.LoungeAnnouncement_YourSingingTurn : L.LoungeAnnouncement_Singer(singer.Name));
            // Only a Running to Stopped transition is spoken; the clock mode picks the timer or
            // stopwatch wording.
            if (activity.Clock is { Phase: CouncilActivityPhases.Stopped } clock && oldActivity.Clock is { Phase: CouncilActivityPhases.Running })
                result.Add(clock.Mode == CouncilClockModes.Timer ? L.LoungeAnnouncement_TimerEnded : L.LoungeAnnouncement_StopwatchEnded);
        }
        if (speech != CouncilSpeech.Important && current.Rocket is { } rocket && previous.Rocket is { } oldRocket)
        {
            // Only the first chest whose id appears in neither old list is announced, even if
            // several are new.
            var known = oldRocket.Chests.Concat(oldRocket.Discover).Select(a => a.Id).ToHashSet();
            if (rocket.Chests.Concat(rocket.Discover).FirstOrDefault(a => !known.Contains(a.Id)) is { } chest)
                result.Add(L.LoungeAnnouncement_Rocket(chest.LauncherName, chest.RoomName));
        }
        if (includeTicTacToe) result.AddRange(TicTacToeChanges(previous, current));
        return result.ToArray();
    }

    /// <summary>
    /// Needs previous activities and a current game. A previous game may be absent, in which case
    /// old is null and only a new registration can be announced.
    /// </summary>
    public static string[] TicTacToeChanges(CouncilSnapshot? previous, CouncilSnapshot current)
    {
        if (previous is null || previous.Room.Id != current.Room.Id || previous.ViewerId != current.ViewerId
            || previous.Activities is null || current.Activities?.TicTacToe is not { } game) return [];
        var result = new List<string>();
        var old = previous.Activities.TicTacToe;
        if (game.Phase == CouncilTicTacToePhases.Registration && game.Id != old?.Id)
            result.Add(L.LoungeAnnouncement_TicTacToeRegistration);
        // Player slots may be null. This fires when the viewer newly appears among the players of
        // the same game while registration is still open.
        if (game.Phase == CouncilTicTacToePhases.Registration && game.Id == old?.Id && game.Players.Any(a => a?.PlayerId == current.ViewerId)
            && !old.Players.Any(a => a?.PlayerId == current.ViewerId))
            result.Add(L.LoungeAnnouncement_TicTacToeSelected);
        // Because of the else-if chain, at most one of start, move or win is spoken per call. A
        // move is detected when the cell at LastMove differs from the old board, and it is spoken
        // 1-based.
        if (game.Id == old?.Id && game.Phase == CouncilTicTacToePhases.Playing && old.Phase == CouncilTicTacToePhases.Registration)
            result.Add(L.LoungeAnnouncement_TicTacToeStarted(CouncilTicTacToeText.Status(game, current.ViewerId)));
        else if (game.Id == old?.Id && game.LastMove is { } move && old.Board[move] != game.Board[move])
            result.Add(L.LoungeAnnouncement_TicTacToeMove(CouncilTicTacToeText.Symbol(game.Board[move]), move + 1, CouncilTicTacToeText.Status(game, current.ViewerId)));
        else if (game.Id == old?.Id && game.Phase == CouncilTicTacToePhases.Won && old.Phase != CouncilTicTacToePhases.Won)
            result.Add(CouncilTicTacToeText.Status(game, current.ViewerId));
        return result.ToArray();
    }
}
