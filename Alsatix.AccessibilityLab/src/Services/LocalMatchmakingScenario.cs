using Alsatix.Contracts;

namespace Alsatix.Matchmaking.Presentation;

/// <summary>How far a simulated match has come after its lineup was filled.</summary>
public enum SimulatedMatchStage
{
    None,
    AwaitingStart,
    Starting,
    Cancelled
}

/// <summary>A queue simulated on this device, on a clock moved by hand, so the lobby presenter can be exercised
/// without a server or render timing.</summary>
public sealed class LocalMatchmakingScenario(DateTimeOffset now)
{
    private static readonly TimeSpan BotDelay = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan Expiry = TimeSpan.FromMinutes(5);

    public DateTimeOffset Now { get; private set; } = now;
    public QueueTicketSnapshot? Current { get; private set; }
    public QueueTicketSnapshot? OriginalJoinResponse { get; private set; }
    public int CompatibleHumans { get; private set; }
    public SimulatedMatchStage MatchStage { get; private set; }
    public bool ViewerReady { get; private set; }
    public bool OtherHumansReady { get; private set; }
    public int ReadyHumans => (ViewerReady ? 1 : 0) + (OtherHumansReady ? Math.Max(0, (Current?.HumanCount ?? 1) - 1) : 0);

    public void Begin(JoinQueueRequest request)
    {
        CompatibleHumans = 1;
        MatchStage = SimulatedMatchStage.None;
        ViewerReady = OtherHumansReady = false;
        Current = OriginalJoinResponse = new(request.TicketId, QueueTicketStatus.Waiting, request.Preferences, Now,
            request.Preferences.AllowBots ? Now + BotDelay : null, Now + Expiry, null, 1, 0) { Revision = 1 };
        Fill(true);
    }

    public void CancelQueue()
    {
        if (Current is { Status: QueueTicketStatus.Waiting } ticket)
            Current = ticket with { Status = QueueTicketStatus.Cancelled, Revision = ticket.Revision + 1 };
    }

    public void AddCompatibleHuman()
    {
        if (Current is not { Status: QueueTicketStatus.Waiting } ticket) return;
        CompatibleHumans++;
        Current = ticket with { HumanCount = CompatibleHumans, Revision = ticket.Revision + 1 };
        Fill(true);
    }

    /// <summary>Moves the clock; bots fill the lineup only while the client is connected.</summary>
    public void Advance(TimeSpan elapsed, bool connected)
    {
        Now += elapsed;
        if (Current is not { Status: QueueTicketStatus.Waiting } ticket) return;
        if (ticket.ExpiresAt <= Now)
            Current = ticket with { Status = QueueTicketStatus.Expired, Revision = ticket.Revision + 1 };
        else
            Fill(connected);
    }

    public void MarkViewerReady()
    {
        if (MatchStage != SimulatedMatchStage.AwaitingStart) return;
        ViewerReady = true;
        Start();
    }

    public void MarkOtherHumansReady()
    {
        if (MatchStage != SimulatedMatchStage.AwaitingStart) return;
        OtherHumansReady = true;
        Start();
    }

    public void CancelUnstartedMatch()
    {
        if (MatchStage == SimulatedMatchStage.AwaitingStart) MatchStage = SimulatedMatchStage.Cancelled;
    }

    private void Start()
    {
        if (ViewerReady && (OtherHumansReady || Current?.HumanCount == 1)) MatchStage = SimulatedMatchStage.Starting;
    }

    private void Fill(bool connected)
    {
        if (Current is not { Status: QueueTicketStatus.Waiting } ticket) return;
        var seats = ticket.Preferences.PlayerCount;
        var bots = ticket.HumanCount >= seats ? 0
            : connected && ticket.BotEligibleAt <= Now ? seats - ticket.HumanCount : -1;
        if (bots < 0) return;
        Current = ticket with
        {
            Status = QueueTicketStatus.Matched, MatchId = Guid.NewGuid(), HumanCount = Math.Min(ticket.HumanCount, seats),
            BotCount = bots, Revision = ticket.Revision + 1
        };
        MatchStage = SimulatedMatchStage.AwaitingStart;
    }
}
