using Microsoft.AspNetCore.SignalR;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>A queue ticket and the player who holds it.</summary>
public sealed class Ticket(Guid player, QueueTicketSnapshot snapshot)
{
    public Guid Player { get; } = player;
    public QueueTicketSnapshot Snapshot { get; set; } = snapshot;
}

/// <summary>A match made from the queue or a private table: its seats, and the table chat and reactions said at it. Its starting position is held apart (src/Matches.cs).</summary>
public sealed class Match(Guid id, string rulesVersion, Guid[] players)
{
    public Guid Id { get; } = id;
    public string RulesVersion { get; } = rulesVersion;
    public Guid[] Players { get; } = players;
    public DateTimeOffset StartedAt { get; } = DateTimeOffset.UtcNow;
    public HashSet<Guid> Withdrawn { get; } = [];
    public List<TableChatMessage> Chat { get; } = [];
    public List<TableReaction> Reactions { get; } = [];
}

public sealed partial class Store
{
    readonly Dictionary<Guid, Ticket> _tickets = [];
    readonly Dictionary<Guid, Guid> _currentTicket = [];
    readonly Dictionary<Guid, Match> _matches = [];
    readonly Dictionary<Guid, int> _connections = [];

    /// <summary>Counts the player's hub connections by <paramref name="change"/>: a player is online while their app holds one.</summary>
    public int Connections(Guid player, int change)
    {
        var count = _connections.GetValueOrDefault(player) + change;
        if (count > 0) _connections[player] = count;
        else _connections.Remove(player);
        return count;
    }

    Ticket? CurrentTicket(Guid player) => _currentTicket.TryGetValue(player, out var id) ? _tickets[id] : null;

    static QueueResult Found(Ticket? ticket) => ticket is null
        ? new(QueueOutcome.NotFound, null, "not_found")
        : new(QueueOutcome.Succeeded, ticket.Snapshot, null);

    /// <summary>Queues the player; once as many players as the game seats wait with the same preferences, they become one match.</summary>
    public QueueResult Join(Guid player, JoinQueueRequest request, out Guid[] seated)
    {
        seated = [];
        if (_tickets.TryGetValue(request.TicketId, out var known))
            return known.Player == player ? Found(known) : new(QueueOutcome.TicketConflict, null, "ticket_conflict");
        if (CurrentTicket(player) is { Snapshot.Status: QueueTicketStatus.Waiting } waiting)
            return new(QueueOutcome.AlreadyActive, waiting.Snapshot, "already_active");
        var preferences = request.Preferences;
        if (preferences.PlayerCount is < 2 or > 4 || string.IsNullOrWhiteSpace(preferences.RulesVersion))
            return new(QueueOutcome.InvalidRequest, null, "invalid_request");
        var ticket = new Ticket(player, new(request.TicketId, QueueTicketStatus.Waiting, preferences, DateTimeOffset.UtcNow,
            null, null, null, 1, 0) { Revision = 1, ManualDominoDraw = request.ManualDominoDraw });
        _tickets[request.TicketId] = ticket;
        _currentTicket[player] = request.TicketId;
        var seats = _tickets.Values.Where(t => t.Snapshot.Status == QueueTicketStatus.Waiting && t.Snapshot.Preferences == preferences)
            .OrderBy(t => t.Snapshot.JoinedAt).Take(preferences.PlayerCount).ToArray();
        if (seats.Length == preferences.PlayerCount)
        {
            var match = new Match(Guid.NewGuid(), preferences.RulesVersion, seats.Select(t => t.Player).ToArray());
            _matches[match.Id] = match;
            foreach (var seat in seats)
                seat.Snapshot = seat.Snapshot with { Status = QueueTicketStatus.Matched, MatchId = match.Id, HumanCount = seats.Length, Revision = seat.Snapshot.Revision + 1 };
            seated = match.Players;
        }
        return Found(ticket);
    }

    Ticket? Held(Guid player, Guid? ticketId) => ticketId is not { } id ? CurrentTicket(player)
        : _tickets.GetValueOrDefault(id) is { } ticket && ticket.Player == player ? ticket : null;

    public QueueResult Status(Guid player, Guid? ticketId) => Found(Held(player, ticketId));

    public QueueResult Cancel(Guid player, Guid? ticketId)
    {
        var ticket = Held(player, ticketId);
        if (ticket?.Snapshot.Status == QueueTicketStatus.Waiting)
            ticket.Snapshot = ticket.Snapshot with { Status = QueueTicketStatus.Cancelled, Revision = ticket.Snapshot.Revision + 1 };
        return Found(ticket);
    }

    /// <summary>The player's ticket of a match made earlier, so the app can resume it.</summary>
    public QueueResult Resume(Guid player) => Found(CurrentTicket(player) is { Snapshot.MatchId: not null } ticket ? ticket : null);

    public QueueResult Withdraw(Guid player, Guid? matchId)
    {
        if (matchId is not { } id || !_matches.TryGetValue(id, out var match) || !match.Players.Contains(player)) return Found(null);
        match.Withdrawn.Add(player);
        var ticket = _tickets.Values.First(t => t.Player == player && t.Snapshot.MatchId == id);
        if (ticket.Snapshot.Status == QueueTicketStatus.Matched)
            ticket.Snapshot = ticket.Snapshot with { Status = QueueTicketStatus.Cancelled, Revision = ticket.Snapshot.Revision + 1 };
        return Found(ticket);
    }

    /// <summary>The match the player sits at (not withdrawn), if any.</summary>
    Match? Seat(Guid player, Guid matchId) =>
        _matches.TryGetValue(matchId, out var match) && match.Players.Contains(player) && !match.Withdrawn.Contains(player) ? match : null;

    TableMatchBinding Binding(Match match, Guid viewer) => new(match.Id, match.RulesVersion, MatchVersion, viewer, "playing",
        match.Players.Select((p, seat) => new TableParticipantView(p, seat, false, true, match.Withdrawn.Contains(p), false, Find(p)?.UserName)).ToArray());

    public TableChatSnapshot? ChatSnapshot(Guid player, Guid matchId, long after) => Seat(player, matchId) is { } match
        ? new(Binding(match, player), match.Chat.Count, match.Chat.Where(m => m.Sequence > after).ToArray())
        : null;

    public TableChatResult Chat(Guid player, TableChatRequest request, out Guid[] table)
    {
        table = [];
        if (Seat(player, request.MatchId) is not { } match) return new(TableChatOutcome.Forbidden, request.RequestId);
        if (match.Chat.FirstOrDefault(m => m.RequestId == request.RequestId) is { } said)
            return said.SenderId == player ? new(TableChatOutcome.Replayed, request.RequestId, said) : new(TableChatOutcome.RequestConflict, request.RequestId);
        if (!TableChatRules.ValidText(request.Text)) return new(TableChatOutcome.InvalidRequest, request.RequestId);
        var message = new TableChatMessage(match.Chat.Count + 1, request.RequestId, match.Id, player, Find(player)!.UserName, request.Text, DateTimeOffset.UtcNow);
        match.Chat.Add(message);
        table = match.Players;
        return new(TableChatOutcome.Accepted, request.RequestId, message);
    }

    public TableReactionSnapshot? ReactionSnapshot(Guid player, Guid matchId, long after) => Seat(player, matchId) is { } match
        ? new(Binding(match, player), match.Reactions.Count, match.Reactions.Where(r => r.Sequence > after).ToArray())
        : null;

    public TableReactionResult React(Guid player, TableReactionRequest request, out Guid[] table)
    {
        table = [];
        if (Seat(player, request.MatchId) is not { } match) return new(TableReactionOutcome.Forbidden, request.RequestId);
        if (match.Reactions.FirstOrDefault(r => r.RequestId == request.RequestId) is { } sent)
            return sent.SenderId == player ? new(TableReactionOutcome.Replayed, request.RequestId, sent) : new(TableReactionOutcome.RequestConflict, request.RequestId);
        if (!TableReactions.Supports(request.Code)) return new(TableReactionOutcome.InvalidRequest, request.RequestId);
        var reaction = new TableReaction(match.Reactions.Count + 1, request.RequestId, match.Id, player, request.Code, DateTimeOffset.UtcNow);
        match.Reactions.Add(reaction);
        table = match.Players;
        return new(TableReactionOutcome.Accepted, request.RequestId, reaction);
    }
}

/// <summary>The platform hub at <see cref="AlsatixRoutes.Hub"/>, its methods named by the client's own constants.</summary>
public sealed partial class PlatformHub(Store store) : Hub
{
    public const int KeepAliveSeconds = 10;

    Guid Me => (Guid)Context.Items[nameof(Me)]!;

    public override async Task OnConnectedAsync()
    {
        if (store.Locked(() => store.Player(Context.GetHttpContext()!)) is not { } player) { Context.Abort(); return; }
        Context.Items[nameof(Me)] = player.Id;
        store.Locked(() => store.Connections(player.Id, 1));
        await Groups.AddToGroupAsync(Context.ConnectionId, player.Id.ToString());
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        if (Context.Items.ContainsKey(nameof(Me))) store.Locked(() => store.Connections(Me, -1));
        return base.OnDisconnectedAsync(exception);
    }

    /// <summary>Tells these players' connections that something they show has changed.</summary>
    Task Announce(IEnumerable<Guid> players, string change) =>
        Clients.Groups(players.Where(p => p != Me).Select(p => p.ToString()).ToArray()).SendAsync(AlsatixRoutes.EventServerChanged, change);

    [HubMethodName(AlsatixRoutes.MethodTicks)] public int Ticks() => Environment.TickCount;
    [HubMethodName(PlatformHubMethods.GetProtocolVersion)] public int GetProtocolVersion() => 1;
    [HubMethodName(PlatformHubMethods.GetKeepAliveInterval)] public int GetKeepAliveInterval() => KeepAliveSeconds;
    [HubMethodName(HubMethods.GetCommunicationVersion)] public int GetCommunicationVersion() => 1;

    [HubMethodName(PlatformEndpointContract.JoinQueue)]
    public async Task<QueueResult> JoinQueue(JoinQueueRequest request)
    {
        Guid[] seated = [];
        var result = store.Locked(() => store.Join(Me, request, out seated));
        await Announce(seated, "snapshot:changed");
        return result;
    }

    [HubMethodName(SessionActionNames.GetQueueStatus)] public QueueResult GetQueueStatus(Guid? ticketId) => store.Locked(() => store.Status(Me, ticketId));
    [HubMethodName(SessionActionNames.Heartbeat)] public QueueResult Heartbeat(Guid? ticketId) => store.Locked(() => store.Status(Me, ticketId));
    [HubMethodName(PlatformEndpointContract.Cancel)] public QueueResult Cancel(Guid? ticketId) => store.Locked(() => store.Cancel(Me, ticketId));
    [HubMethodName(PlatformEndpointContract.AcknowledgeQueueCancellation)] public QueueResult AcknowledgeQueueCancellation(Guid? ticketId) => store.Locked(() => store.Resume(Me));
    [HubMethodName(PlatformEndpointContract.Withdraw)] public QueueResult Withdraw(Guid? matchId) => store.Locked(() => store.Withdraw(Me, matchId));
    // No command is ever held, so a resumed seat has nothing to replay.
    [HubMethodName(HubMethods.ResumeTableMatchSession)] public bool ResumeTableMatchSession(Guid matchId) => false;

    [HubMethodName(PlatformHubMethods.GetTableChatSnapshot)] public TableChatSnapshot? GetTableChatSnapshot(Guid matchId, long after) => store.Locked(() => store.ChatSnapshot(Me, matchId, after));
    [HubMethodName(AlsatixHubContract.GetTableReactions)] public TableReactionSnapshot? GetTableReactions(Guid matchId, long after) => store.Locked(() => store.ReactionSnapshot(Me, matchId, after));

    [HubMethodName(PlatformHubMethods.SendTableChat)]
    public async Task<TableChatResult> SendTableChat(TableChatRequest request)
    {
        Guid[] table = [];
        var result = store.Locked(() => store.Chat(Me, request, out table));
        await Announce(table, "chat:changed");
        return result;
    }

    [HubMethodName(PlatformHubMethods.SendTableReaction)]
    public async Task<TableReactionResult> SendTableReaction(TableReactionRequest request)
    {
        Guid[] table = [];
        var result = store.Locked(() => store.React(Me, request, out table));
        await Announce(table, "chat:changed");
        return result;
    }

    // The stand-in forms no team and plays no move: a held match answers its starting position (src/Matches.cs), the other games "none", the client's not-found path.
    [HubMethodName(AlsatixHubContract.ReadTeam)] public LudoTeamResult ReadTeam() => new(LudoTeamOutcome.NotFound, null, "not_found");
    [HubMethodName(HubMethods.GetSnapshot)] public DominoSnapshot? GetSnapshot(Guid matchId) => store.Locked(() => store.Snapshot<DominoSnapshot>(Me, matchId));
    [HubMethodName(HubMethods.GetChess)] public ChessSnapshot? GetChess(Guid matchId) => store.Locked(() => store.Snapshot<ChessSnapshot>(Me, matchId));
    [HubMethodName(HubMethods.GetRace)] public RaceSnapshot? GetRace(Guid matchId) => null;
    [HubMethodName(HubMethods.GetJackaroo)] public JackarooSnapshot? GetJackaroo(Guid matchId) => store.Locked(() => store.Snapshot<JackarooSnapshot>(Me, matchId));
    [HubMethodName(HubMethods.GetNinetyNine)] public NinetyNineSnapshot? GetNinetyNine(Guid matchId) => null;
    [HubMethodName(HubMethods.GetScopa)] public ScopaSnapshot? GetScopa(Guid matchId) => null;
    [HubMethodName(HubMethods.GetEstimation)] public EstimationSnapshot? GetEstimation(Guid matchId) => null;
    [HubMethodName(HubMethods.GetMilleBornes)] public MilleBornesSnapshot? GetMilleBornes(Guid matchId) => store.Locked(() => store.Snapshot<MilleBornesSnapshot>(Me, matchId));
    [HubMethodName(HubMethods.GetSplendor)] public SplendorSnapshot? GetSplendor(Guid matchId) => store.Locked(() => store.Snapshot<SplendorSnapshot>(Me, matchId));
    [HubMethodName(HubMethods.GetFarkle)] public FarkleSnapshot? GetFarkle(Guid matchId) => store.Locked(() => store.Snapshot<FarkleSnapshot>(Me, matchId));
    [HubMethodName(HubMethods.GetBackgammon)] public BackgammonSnapshot? GetBackgammon(Guid matchId) => null;
    [HubMethodName(HubMethods.GetInvestigation)] public InvestigationSnapshot? GetInvestigation(Guid matchId) => null;
}
