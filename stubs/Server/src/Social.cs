using System.Text.Json;
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>A private table one player opened for friends; its start begins a match (src/Matches.cs).</summary>
public sealed class PrivateTable(Guid id, Guid host, CreatePrivateTable settings)
{
    public Guid Id { get; } = id;
    public Guid Host { get; } = host;
    public CreatePrivateTable Settings { get; } = settings;
    public string Status { get; set; } = "Open";
    public DateTimeOffset ExpiresAt { get; } = DateTimeOffset.UtcNow.AddHours(1);
    public List<PrivateTableMember> Members { get; } = [];
    public long Revision { get; set; }
    public Guid? MatchId { get; set; }
}

/// <summary>A lounge: its settings and who is present in it.</summary>
public sealed partial class Lounge(Guid id, long number, Guid owner, CouncilSettings settings)
{
    public Guid Id { get; } = id;
    public long Number { get; } = number;
    public Guid Owner { get; } = owner;
    public CouncilSettings Settings { get; set; } = settings;
    public Dictionary<Guid, DateTimeOffset> Present { get; } = [];
}

public sealed partial class Store
{
    readonly Dictionary<(Guid, Guid), List<PrivateMessage>> _messages = [];
    readonly Dictionary<(Guid Reader, Guid Other), long> _readThrough = [];
    readonly Dictionary<Guid, PrivateTable> _tables = [];
    readonly Dictionary<Guid, Lounge> _lounges = [];

    static (Guid, Guid) Pair(Guid a, Guid b) => a.CompareTo(b) < 0 ? (a, b) : (b, a);
    static bool Blocks(Account a, Account b) => a.Blocked.Contains(b.Id) || b.Blocked.Contains(a.Id);
    AccountProfile[] Profiles(IEnumerable<Guid> ids) => ids.Select(id => _accounts[id].Profile).ToArray();
    long ReadThrough(Guid reader, Guid other) => _readThrough.GetValueOrDefault((reader, other));

    public SocialSnapshot Social(Account me)
    {
        var partners = _messages.Keys.Where(k => k.Item1 == me.Id || k.Item2 == me.Id).Select(k => k.Item1 == me.Id ? k.Item2 : k.Item1).ToArray();
        var people = me.Friends.Concat(me.Incoming).Concat(me.Outgoing).Concat(partners).Distinct()
            .Select(id => Person(_accounts[id])).ToArray();
        var conversations = partners.Select(other => (other, list: _messages[Pair(me.Id, other)]))
            .Select(c => new PrivateConversation(c.other, c.list[^1].Text, c.list[^1].SentAt,
                c.list.Count(m => m.Sender == c.other && m.Sequence > ReadThrough(me.Id, c.other)))).ToArray();
        return new(Profiles(me.Friends), Profiles(me.Incoming), Profiles(me.Outgoing), Profiles(me.Blocked),
            _tables.Values.Where(t => t.Members.Any(m => m.Player.PlayerId == me.Id)).Select(TableSnapshot).ToArray(),
            new CommunitySnapshot(me.PublicNumber, people, [], conversations, []));
    }

    /// <summary>A player as others see them: online while their app holds a hub connection and their privacy choice shows presence,
    /// then playing at the held match they sit at and in the lounge they are present in.</summary>
    SocialPerson Person(Account a)
    {
        if (!_connections.ContainsKey(a.Id) || !Privacy(a).ShowPresence) return new(a.Id, a.PublicNumber, a.UserName, a.UserName, "", 1, "", false);
        var match = _matches.Values.Where(m => Seat(a.Id, m.Id) is not null).MaxBy(m => m.StartedAt);
        var lounge = _lounges.Values.FirstOrDefault(l => People(l).Any(p => p.PlayerId == a.Id));
        return new(a.Id, a.PublicNumber, a.UserName, a.UserName, "", 1, "", false, lounge?.Id, lounge?.Settings.Name, Online: true,
            PlayingRules: match?.RulesVersion, MatchId: match?.Id);
    }

    public SocialBadges Badges(Account me) => new(Social(me).Community!.Conversations.Sum(c => c.Unread), 0, me.Incoming.Count,
        me.Invitations.Count(i => !i.Read), 0);

    public PlayerSearchPage Search(Account me, string query)
    {
        var found = _accounts.Values.Where(a => a.Id != me.Id && !Blocks(me, a)
                && (PlayerSearch.Matches(a.UserName, query) || PlayerSearch.Number(query) == a.PublicNumber))
            .OrderBy(a => a.PublicNumber).Take(PlayerSearch.Limit + 1).ToArray();
        return new(found.Take(PlayerSearch.Limit).Select(a => new PlayerSearchResult(a.Id, a.PublicNumber, a.UserName, "", "",
            me.Friends.Contains(a.Id) ? "Friend" : me.Incoming.Contains(a.Id) ? "IncomingRequest" : me.Outgoing.Contains(a.Id) ? "OutgoingRequest" : null!)).ToArray(),
            found.Length > PlayerSearch.Limit);
    }

    /// <summary>A friend request by player id or by name; a request to someone who already asked makes both friends.</summary>
    public IResult RequestFriend(Account me, JsonElement body)
    {
        var other = body.TryGetProperty("playerId", out var id) ? Find(id.GetGuid())
            : body.TryGetProperty("userName", out var name) ? _names.GetValueOrDefault(name.GetString() ?? "") : null;
        if (other is null || other.Id == me.Id) return Results.NotFound();
        if (Blocks(me, other)) return Results.StatusCode(StatusCodes.Status403Forbidden);
        if (me.Incoming.Contains(other.Id)) Befriend(me, other);
        else if (!me.Friends.Contains(other.Id)) { me.Outgoing.Add(other.Id); other.Incoming.Add(me.Id); }
        return Results.Ok(Social(me));
    }

    public IResult FriendAction(Account me, Guid playerId, string action)
    {
        if (Find(playerId) is not { } other || other.Id == me.Id) return Results.NotFound();
        switch (action)
        {
            case "accept" when me.Incoming.Contains(other.Id): Befriend(me, other); break;
            case "cancel": me.Outgoing.Remove(other.Id); other.Incoming.Remove(me.Id); break;
            case "decline": me.Incoming.Remove(other.Id); other.Outgoing.Remove(me.Id); break;
            case "remove": me.Friends.Remove(other.Id); other.Friends.Remove(me.Id); break;
            case "block": Unlink(me, other); me.Blocked.Add(other.Id); break;
            case "unblock": me.Blocked.Remove(other.Id); break;
            default: return Results.NotFound();
        }
        return Results.Ok(Social(me));
    }

    static void Befriend(Account a, Account b)
    {
        Unlink(a, b);
        a.Friends.Add(b.Id);
        b.Friends.Add(a.Id);
    }

    static void Unlink(Account a, Account b)
    {
        foreach (var (x, y) in new[] { (a, b), (b, a) })
        {
            x.Friends.Remove(y.Id);
            x.Incoming.Remove(y.Id);
            x.Outgoing.Remove(y.Id);
        }
    }

    /// <summary>Sends a private message, moves the read or delivered mark or invites to a lounge; other community actions are not held here.</summary>
    public IResult Community(Account me, CommunityCommand command)
    {
        if (command.Action is CommunityAction.InviteCouncil or CommunityAction.InviteCouncilMany) return InviteToLounge(me, command);
        if (Find(command.Target) is not { } other || other.Id == me.Id) return Results.NotFound();
        if (command.Action == CommunityAction.Read)
            _readThrough[(me.Id, other.Id)] = Math.Max(ReadThrough(me.Id, other.Id), command.Through);
        else if (command.Action == CommunityAction.Delivered) Delivered(me.Id, other.Id, command.Through);
        else if (command.Action == CommunityAction.Message)
        {
            if (Blocks(me, other)) return Results.StatusCode(StatusCodes.Status403Forbidden);
            if (string.IsNullOrWhiteSpace(command.Text) || command.Text.Length > CommunityLimits.MessageLength) return Results.BadRequest();
            var list = _messages.TryGetValue(Pair(me.Id, other.Id), out var known) ? known : _messages[Pair(me.Id, other.Id)] = [];
            list.Add(new(list.Count + 1, me.Id, other.Id, command.Text, DateTimeOffset.UtcNow));
        }
        else return Results.NotFound();
        return Results.Ok(Social(me));
    }

    public PrivateMessagePage Messages(Account me, Guid other, long? before)
    {
        var page = (_messages.GetValueOrDefault(Pair(me.Id, other)) ?? []).Where(m => before is null || m.Sequence < before).TakeLast(50).ToArray();
        var read = ReadThrough(other, me.Id);
        return new(page, page.Length > 0 && page[0].Sequence > 1 ? page[0].Sequence : null, read, Math.Max(read, DeliveredThrough(other, me.Id)));
    }

    public InvitationInbox Inbox(Account me, Guid? only = null) =>
        new(me.Invitations.Where(i => only is null || i.Id == only).ToArray(), me.Invitations.Count(i => !i.Read));

    public IResult Invitation(Account me, Guid id, string action)
    {
        if (me.Invitations.FirstOrDefault(i => i.Id == id) is not { } invitation || action is not ("accept" or "dismiss")) return Results.NotFound();
        if (action == "accept" && invitation.Kind == "table" && _tables.TryGetValue(invitation.TargetId, out var table))
        {
            var joined = TableAction(me, table.Id, "accept");
            if (joined is not IStatusCodeHttpResult { StatusCode: StatusCodes.Status200OK }) return joined;
        }
        me.Invitations.Remove(invitation);
        return Results.Ok(Inbox(me));
    }

    public NotificationPreferences Notifications(Account me, NotificationPreference? change = null)
    {
        if (change is not null) me.Notifications[change.Category] = change.Enabled;
        var categories = new Dictionary<string, bool>(me.Notifications);
        return new(categories, categories.Remove(NotificationKinds.Preview, out var preview) && preview);
    }

    PrivateTableSnapshot TableSnapshot(PrivateTable table) => new(table.Id, _accounts[table.Host].Profile, table.Settings.PlayerCount,
        table.Status, table.ExpiresAt, table.MatchId, table.Members.ToArray(), table.Settings.RulesVersion, table.Settings.TimeControl, table.Revision);

    public IResult CreateTable(Account me, CreatePrivateTable input)
    {
        if (_tables.TryGetValue(input.TableId, out var known)) return known.Host == me.Id ? Results.Ok(Social(me)) : Results.Conflict();
        if (input.PlayerCount is < 2 or > 4) return Results.BadRequest();
        var table = new PrivateTable(input.TableId, me.Id, input);
        table.Members.Add(new(me.Profile, "Joined", 0));
        _tables[table.Id] = table;
        return Results.Ok(Social(me));
    }

    public IResult InviteToTable(Account me, Guid tableId, InvitePrivatePlayer input)
    {
        if (!_tables.TryGetValue(tableId, out var table) || Find(input.PlayerId) is not { } guest) return Results.NotFound();
        if (table.Host != me.Id || table.Status != "Open" || guest.Id == me.Id || Blocks(me, guest)) return Results.StatusCode(StatusCodes.Status403Forbidden);
        if (table.Members.All(m => m.Player.PlayerId != guest.Id))
        {
            table.Members.Add(new(guest.Profile, "Invited"));
            table.Revision++;
            guest.Invitations.Add(new(Guid.NewGuid(), "table", table.Id, me.Id, me.UserName, table.Settings.RulesVersion,
                DateTimeOffset.UtcNow, table.ExpiresAt, false, false));
        }
        return Results.Ok(Social(me));
    }

    /// <summary>accept and decline answer an invitation to the table; cancel closes it, start and start-bots begin its match (host only).</summary>
    public IResult TableAction(Account me, Guid tableId, string action)
    {
        if (!_tables.TryGetValue(tableId, out var table)) return Results.NotFound();
        var index = table.Members.FindIndex(m => m.Player.PlayerId == me.Id);
        switch (action)
        {
            case "accept" or "decline" when index < 0 || table.Members[index].Status != "Invited" || table.Status != "Open":
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            case "accept" when table.Members.Count(m => m.Status == "Joined") >= table.Settings.PlayerCount:
                return Results.Conflict();
            case "accept":
                var seat = Enumerable.Range(0, table.Settings.PlayerCount).First(s => table.Members.All(m => m.Status != "Joined" || m.SeatIndex != s));
                table.Members[index] = table.Members[index] with { Status = "Joined", SeatIndex = seat };
                break;
            case "decline":
                table.Members[index] = table.Members[index] with { Status = "Declined" };
                break;
            case "cancel" when table.Host == me.Id:
                table.Status = "Cancelled";
                break;
            case "cancel":
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            case "start" or "start-bots" when table.Host != me.Id || table.Status != "Open":
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            case "start" or "start-bots":
                if (!StartTable(table, action == "start-bots")) return Results.Conflict();
                break;
            default:
                return Results.NotFound();
        }
        table.Revision++;
        me.Invitations.RemoveAll(i => i.Kind == "table" && i.TargetId == table.Id);
        return Results.Ok(Social(me));
    }

    static IResult LoungeError(int status, string code) => Results.Json(new { error = code }, statusCode: status);

    /// <summary>A refused lounge command: answered, as the client reads a refusal, with the refusal code as its outcome.</summary>
    static IResult Refused(CouncilCommand command, string code) => Results.Ok(new CouncilResult(command.RequestId, code, command.CouncilId));

    CouncilCard Card(Lounge lounge, Guid viewer) => new(lounge.Id, lounge.Number, lounge.Owner, lounge.Settings.Name, lounge.Settings.Country,
        lounge.Settings.Theme, lounge.Settings.Notice, lounge.Settings.Private, People(lounge).Length, 0, false,
        viewer == lounge.Owner || lounge.Members.Contains(viewer), lounge.Version);

    CouncilMember[] People(Lounge lounge)
    {
        foreach (var gone in lounge.Present.Where(p => DateTimeOffset.UtcNow - p.Value > TimeSpan.FromSeconds(CouncilCatalog.PresenceLeaseSeconds)).Select(p => p.Key).ToArray())
            lounge.Present.Remove(gone);
        return lounge.Present.Keys.Select(id => new CouncilMember(id, _accounts[id].UserName, "", id == lounge.Owner ? "owner" : "member", null, false, false,
            id == lounge.Owner)).ToArray();
    }

    public CouncilDirectory Directory(Account me, string? search, string? country, int page)
    {
        var rooms = _lounges.Values.Where(l => !l.Settings.Private && (country is null || l.Settings.Country == country)
            && PlayerSearch.Matches(l.Settings.Name, search ?? "")).OrderBy(l => l.Number).Skip(page * 20).Take(21).ToArray();
        var own = _lounges.Values.FirstOrDefault(l => l.Owner == me.Id);
        return new(rooms.Take(20).Select(l => Card(l, me.Id)).ToArray(), own is null ? null : Card(own, me.Id), CouncilCatalog.Countries, rooms.Length > 20);
    }

    /// <summary>Creates a lounge, or enters or leaves one; <see cref="LoungeAction"/> takes the others.</summary>
    public IResult LoungeCommand(Account me, CouncilCommand command)
    {
        if (command.Action == CouncilAction.Create)
        {
            if (_lounges.TryGetValue(command.CouncilId, out var known))
                return known.Owner == me.Id ? Results.Ok(new CouncilResult(command.RequestId, "Replayed", known.Id, 1)) : Refused(command, "forbidden");
            if (command.Settings is null || string.IsNullOrWhiteSpace(command.Settings.Name)) return Refused(command, "forbidden");
            _lounges[command.CouncilId] = new(command.CouncilId, _lounges.Count + 1, me.Id, command.Settings);
            _lounges[command.CouncilId].Present[me.Id] = DateTimeOffset.UtcNow;
        }
        else if (!_lounges.TryGetValue(command.CouncilId, out var lounge)) return Refused(command, "not_found");
        else if (command.Action == CouncilAction.Enter) lounge.Present[me.Id] = DateTimeOffset.UtcNow;
        else if (command.Action == CouncilAction.Leave) lounge.Present.Remove(me.Id);
        else return LoungeAction(me, lounge, command);
        return Results.Ok(new CouncilResult(command.RequestId, "Accepted", command.CouncilId, 1));
    }

    public IResult Lounge(Account me, Guid id) => _lounges.TryGetValue(id, out var lounge)
        ? Results.Ok(new CouncilSnapshot(Card(lounge, me.Id), me.Id, People(lounge), new bool[CouncilCatalog.SeatCount], LoungeMessages(lounge), [], [],
            CouncilCatalog.Gifts, lounge.Owner == me.Id, lounge.Owner == me.Id, false, null))
        : LoungeError(StatusCodes.Status404NotFound, "not_found");

    public IResult LoungePeople(Account me, Guid id, string? search) => _lounges.TryGetValue(id, out var lounge)
        ? Results.Ok(new CouncilPeoplePage(People(lounge).Where(p => PlayerSearch.Matches(p.Name, search ?? "")).ToArray(), null))
        : LoungeError(StatusCodes.Status404NotFound, "not_found");

    public IResult LoungeHeartbeat(Account me, Guid id)
    {
        if (!_lounges.TryGetValue(id, out var lounge)) return LoungeError(StatusCodes.Status404NotFound, "not_found");
        if (!People(lounge).Any(p => p.PlayerId == me.Id)) return LoungeError(StatusCodes.Status409Conflict, "not_present");
        lounge.Present[me.Id] = DateTimeOffset.UtcNow;
        return Results.Ok(new { });
    }
}

public static class SocialRoutes
{
    const string Social = "api/account/social", Council = "api/council";

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet(Social, (HttpContext http) => store.Serve(http, me => Results.Ok(store.Social(me))));
        app.MapGet(Social + "/badges", (HttpContext http) => store.Serve(http, me => Results.Ok(store.Badges(me))));
        app.MapGet(Social + "/search", (HttpContext http, string? query) => store.Serve(http, me => Results.Ok(store.Search(me, query ?? ""))));
        app.MapPost(Social + "/friends/request", (HttpContext http, JsonElement body) => store.Serve(http, me => store.RequestFriend(me, body)));
        app.MapPost(Social + "/friends/{player:guid}/{action}", (HttpContext http, Guid player, string action) => store.Serve(http, me => store.FriendAction(me, player, action)));
        app.MapPost(Social + "/community", (HttpContext http, CommunityCommand command) => store.Serve(http, me => store.Community(me, command)));
        app.MapGet(Social + "/messages/communication", (HttpContext http) => store.Serve(http, _ => Results.Ok(new PrivateCommunicationCapabilities(false, false))));
        app.MapGet(Social + "/messages/{player:guid}", (HttpContext http, Guid player, long? before) => store.Serve(http, me => Results.Ok(store.Messages(me, player, before))));
        app.MapGet(Social + "/invitations", (HttpContext http) => store.Serve(http, me => Results.Ok(store.Inbox(me))));
        app.MapGet(Social + "/invitations/{id:guid}", (HttpContext http, Guid id) => store.Serve(http, me => Results.Ok(store.Inbox(me, id))));
        app.MapPost(Social + "/invitations/{id:guid}/{action}", (HttpContext http, Guid id, string action) => store.Serve(http, me => store.Invitation(me, id, action)));
        app.MapGet(Social + "/notifications", (HttpContext http) => store.Serve(http, me => Results.Ok(store.Notifications(me))));
        app.MapPut(Social + "/notifications", (HttpContext http, NotificationPreference change) => store.Serve(http, me => Results.Ok(store.Notifications(me, change))));
        app.MapPost(Social + "/tables", (HttpContext http, CreatePrivateTable input) => store.Serve(http, me => store.CreateTable(me, input)));
        app.MapPost(Social + "/tables/{table:guid}/invite", (HttpContext http, Guid table, InvitePrivatePlayer input) => store.Serve(http, me => store.InviteToTable(me, table, input)));
        app.MapPost(Social + "/tables/{table:guid}/{action}", (HttpContext http, Guid table, string action) => store.Serve(http, me => store.TableAction(me, table, action)));

        app.MapGet(Council + "/directory", (HttpContext http, string? search, string? country, int? page) => store.Serve(http, me => Results.Ok(store.Directory(me, search, country, page ?? 0))));
        app.MapPost(Council + "/command", (HttpContext http, CouncilCommand command) => store.Serve(http, me => store.LoungeCommand(me, command)));
        app.MapGet(Council + "/{id:guid}", (HttpContext http, Guid id) => store.Serve(http, me => store.Lounge(me, id)));
        app.MapGet(Council + "/{id:guid}/people", (HttpContext http, Guid id, string? search) => store.Serve(http, me => store.LoungePeople(me, id, search)));
        app.MapPost(Council + "/{id:guid}/heartbeat", (HttpContext http, Guid id) => store.Serve(http, me => store.LoungeHeartbeat(me, id)));
    }
}
