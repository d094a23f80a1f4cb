using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Matchmaking.Presentation;

/// <summary>One announcement of the lobby presenter; the key names the event it reports.</summary>
public sealed record PresentationAnnouncement(string Key, string Text);

/// <summary>The lobby's view of one queue search: what it says, what it allows and what it announces.</summary>
public sealed class MatchmakingPresenter
{
    private readonly List<PresentationAnnouncement> _announcements = [];
    private bool _cancelling;

    public JoinQueueRequest? Request { get; private set; }
    public QueueTicketSnapshot? Snapshot { get; private set; }
    public bool IsConnected { get; private set; } = true;
    public bool NeedsRefresh { get; private set; }

    public bool CanBeginRequest => IsConnected && !NeedsRefresh
        && (Request is null || Snapshot?.Status is QueueTicketStatus.Cancelled or QueueTicketStatus.Expired);

    public bool CanCancel => IsConnected && !_cancelling && Request is not null
        && Snapshot?.Status is null or QueueTicketStatus.Waiting;

    public string StatusText => !IsConnected ? L.MatchmakingState_Disconnected
        : NeedsRefresh ? L.MatchmakingState_Restoring
        : Request is null ? L.MatchmakingState_Idle
        : Snapshot is null ? L.MatchmakingState_Submitting
        : _cancelling ? L.MatchmakingState_Cancelling
        : Snapshot.Status switch
        {
            QueueTicketStatus.Waiting => L.MatchmakingState_Waiting,
            QueueTicketStatus.Matched => L.MatchmakingState_Formation(Snapshot.HumanCount, Snapshot.BotCount),
            QueueTicketStatus.Cancelled => L.MatchmakingState_Cancelled,
            _ => L.MatchmakingState_Expired,
        };

    public JoinQueueRequest BeginRequest(Guid ticketId, int playerCount, bool allowBots)
    {
        Request = new(ticketId, new MatchmakingPreferences(playerCount, DominoRules.Version, allowBots));
        Snapshot = null;
        _cancelling = false;
        Announce("submitting", L.MatchmakingState_Submitting);
        return Request;
    }

    public bool BeginCancel()
    {
        if (!CanCancel) return false;
        _cancelling = true;
        Announce("cancel", L.MatchmakingState_CancelPending);
        return true;
    }

    /// <summary>Shows a ticket snapshot of this search; an older revision is ignored unless the view is being restored.</summary>
    public void ApplySnapshot(QueueTicketSnapshot snapshot, bool refreshRequired)
    {
        if (!IsConnected || Request is null || snapshot.TicketId != Request.TicketId) return;
        if (Snapshot is { } shown && snapshot.Revision < shown.Revision && !refreshRequired) return;
        var restored = NeedsRefresh;
        var changed = Snapshot is null || Snapshot.Status != snapshot.Status || Snapshot.HumanCount != snapshot.HumanCount
            || Snapshot.BotCount != snapshot.BotCount;
        NeedsRefresh = false;
        Snapshot = snapshot;
        if (snapshot.Status != QueueTicketStatus.Waiting) _cancelling = false;
        if (restored) Announce("restored", L.MatchmakingState_Restored(StatusText));
        else if (changed) Announce(snapshot.Status + ":" + snapshot.HumanCount + ":" + snapshot.BotCount, StatusText);
    }

    public void SetConnected(bool connected)
    {
        if (connected == IsConnected) return;
        IsConnected = connected;
        if (!connected)
        {
            NeedsRefresh = Request is not null;
            Announce("disconnected", L.MatchmakingState_DisconnectedNotice);
        }
        else Announce("reconnected", NeedsRefresh ? L.MatchmakingState_ReconnectedCheck : L.MatchmakingState_Reconnected);
    }

    public string DescribeWait(DateTimeOffset now)
    {
        if (Snapshot is not { } ticket) return L.MatchmakingState_WaitState;
        if (ticket.Status == QueueTicketStatus.Matched)
            return ticket.BotCount > 0 ? L.MatchmakingState_StartedBots(ticket.BotCount) : L.MatchmakingState_StartedHumans(ticket.HumanCount);
        if (ticket.Status != QueueTicketStatus.Waiting) return L.MatchmakingState_WaitState;
        if (!ticket.Preferences.AllowBots || ticket.BotEligibleAt is not { } bots)
            return ticket.ExpiresAt is { } expires && expires > now
                ? L.MatchmakingState_HumanOnly + L.MatchmakingState_Remaining(Seconds(expires - now))
                : L.MatchmakingState_WaitDeadline;
        return bots <= now ? L.MatchmakingState_BotsEligible : L.MatchmakingState_Remaining(Seconds(bots - now));
    }

    public IReadOnlyList<PresentationAnnouncement> DrainAnnouncements()
    {
        var drained = _announcements.ToArray();
        _announcements.Clear();
        return drained;
    }

    private void Announce(string key, string text) =>
        _announcements.Add(new((Request?.TicketId.ToString("N") ?? "") + ":" + key, text));

    private static string Seconds(TimeSpan span) =>
        Math.Ceiling(span.TotalSeconds).ToString(UiText.Culture);
}
