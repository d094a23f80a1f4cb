// Stand-in part: the operator's tournaments, read at start from a small data file (tournaments.json beside the stand-in, or
// the path given as --tournaments), with times in minutes from the stand-in's start. Players list and read them, register
// (a waitlist past capacity), check in during the check-in window before the start, and withdraw until the start, in memory.
// The stand-in plays no matches: no fixtures are drawn, and at its start time a tournament is cancelled, so no champion,
// title or honor is ever held and those lists stay empty.
using System.Text.Json;
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>One entry of the data file; Game is a game id of the stand-in's catalogue, times are minutes from the start.</summary>
public sealed record ScheduledTournament(string Name, string Description, string Game, string TimeControl, int Capacity,
    int MinimumPlayers, int OpensInMinutes, int ClosesInMinutes, int StartsInMinutes, int CheckInMinutes, int WaitlistCapacity,
    int AttendanceMinutes, int RoundBreakMinutes, bool BronzeMatch, TournamentPrize[] Prizes);

/// <summary>A held tournament: its definition, version and entrants in registration order.</summary>
public sealed class Tournament(Guid id, TournamentDefinition definition)
{
    public Guid Id { get; } = id;
    public TournamentDefinition Definition { get; } = definition;
    public long Version { get; set; } = 1;
    public List<(Guid Player, string Name, string State)> Entrants { get; } = [];
}

public static class TournamentRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        store.LoadTournaments(app.Configuration["tournaments"] ?? Path.Combine(AppContext.BaseDirectory, "tournaments.json"));
        app.MapGet("api/tournaments", (HttpContext http) => store.Serve(http, store.Tournaments));
        app.MapGet("api/tournaments/summary", (HttpContext http) => store.Serve(http, store.TournamentPulse));
        app.MapGet("api/tournaments/honors", (HttpContext http) => store.Serve(http, _ => Results.Ok(new TournamentHonors([], []))));
        app.MapGet("api/tournaments/titles", (HttpContext http) => store.Serve(http, _ => Results.Ok(Array.Empty<TournamentTitle>())));
        app.MapPost("api/tournaments/titles", (HttpContext http, TournamentTitleSelection selection) => store.Serve(http,
            _ => selection.TournamentId is null ? Results.Ok(true) : Store.TournamentError("Title is unavailable.")));
        app.MapGet("api/tournaments/{id:guid}", (HttpContext http, Guid id) => store.Serve(http, me => store.Tournament(me, id)));
        app.MapPost("api/tournaments/{id:guid}/join", (HttpContext http, Guid id, TournamentRegistration input) =>
            store.Serve(http, me => store.Register(me, id, input.ExpectedVersion, false)));
        app.MapPost("api/tournaments/{id:guid}/leave", (HttpContext http, Guid id, TournamentRegistration input) =>
            store.Serve(http, me => store.Register(me, id, input.ExpectedVersion, true)));
        app.MapPost("api/tournaments/{id:guid}/check-in", (HttpContext http, Guid id) => store.Serve(http, me => store.CheckIn(me, id)));
    }
}

public sealed partial class Store
{
    const string Registering = "Registering", PhaseRegistration = "registration", PhaseCheckIn = "checkIn", PhaseClosed = "closed";
    // The entrant states, statuses and notice keys the app reads (its own constants sit in Alsatix.Presentation, which the stand-in does not reference).
    const string Registered = "registered", Ready = "ready", Waitlist = "waitlist", WaitlistReady = "waitlistReady";
    readonly Dictionary<Guid, Tournament> _tournaments = [];

    /// <summary>Reads the operator's schedule; a missing file holds no tournaments.</summary>
    public void LoadTournaments(string path)
    {
        if (!File.Exists(path)) return;
        var now = DateTimeOffset.UtcNow;
        foreach (var t in JsonSerializer.Deserialize<ScheduledTournament[]>(File.ReadAllText(path), JsonSerializerOptions.Web)!)
        {
            var starts = now.AddMinutes(t.StartsInMinutes);
            var rules = Program.Catalog.Games.Single(g => g.GameId == t.Game).RulesVersion;
            var schedule = new TournamentSchedule("scheduled", t.Capacity, t.CheckInMinutes, t.WaitlistCapacity, "cancel", 0, 0, starts);
            var id = Guid.NewGuid();
            lock (_gate) _tournaments[id] = new(id, new(t.Name, t.Description, rules, t.TimeControl, t.Capacity, t.MinimumPlayers, 0,
                now.AddMinutes(t.OpensInMinutes), now.AddMinutes(t.ClosesInMinutes), starts, t.AttendanceMinutes, t.RoundBreakMinutes,
                t.BronzeMatch, false, t.Prizes, [], 2, schedule));
        }
    }

    internal static IResult TournamentError(string error, int status = StatusCodes.Status409Conflict) => Results.Json(new { error }, statusCode: status);

    static DateTimeOffset CheckInOpens(Tournament t) => t.Definition.StartsAt.AddMinutes(-t.Definition.Schedule!.CheckInMinutes);

    static bool RegistrationOpen(Tournament t, DateTimeOffset now) =>
        now >= t.Definition.RegistrationOpens && now < t.Definition.RegistrationCloses && now < t.Definition.StartsAt;

    static bool Waiting(string state) => state is Waitlist or WaitlistReady;

    TournamentSummary Summary(Account me, Tournament t, DateTimeOffset now)
    {
        var d = t.Definition;
        var started = now >= d.StartsAt;
        var seated = t.Entrants.Count(e => !Waiting(e.State));
        var mine = t.Entrants.FindIndex(e => e.Player == me.Id);
        var waitlist = t.Entrants.Where(e => Waiting(e.State)).ToList();
        var progress = new TournamentProgress(started ? PhaseClosed : now >= CheckInOpens(t) ? PhaseCheckIn : PhaseRegistration, d.Schedule!.TargetPlayers,
            t.Entrants.Count(e => e.State is Ready or WaitlistReady), waitlist.Count, d.StartsAt, 0,
            mine < 0 ? "" : t.Entrants[mine].State, mine >= 0 && Waiting(t.Entrants[mine].State) ? waitlist.FindIndex(e => e.Player == me.Id) + 1 : null,
            RegistrationOpen(t, now), mine >= 0 && !started);
        return new(t.Id, t.Version, d.Name, d.RulesVersion, started ? "cancelled" : Registering, d.StartsAt, seated, d.Capacity, mine >= 0, progress);
    }

    public IResult Tournaments(Account me)
    {
        var now = DateTimeOffset.UtcNow;
        return Results.Ok(_tournaments.Values.OrderBy(t => t.Definition.StartsAt).Select(t => Summary(me, t, now)).ToArray());
    }

    public IResult Tournament(Account me, Guid id)
    {
        if (!_tournaments.TryGetValue(id, out var t)) return TournamentError("The requested record is missing.", StatusCodes.Status404NotFound);
        var now = DateTimeOffset.UtcNow;
        var d = t.Definition;
        var notice = now < d.StartsAt ? now >= CheckInOpens(t) ? "tournament.notice.checkInOpen" : ""
            : t.Entrants.Count(e => e.State == Ready) < d.MinimumPlayers ? "tournament.notice.cancelledMinimum" : "tournament.notice.cancelled";
        return Results.Ok(new TournamentDetail(Summary(me, t, now), d,
            t.Entrants.Select(e => new TournamentPlayer(e.Player, e.Name, null, e.State)).ToArray(), [], notice, now));
    }

    /// <summary>Joins (a place while seats remain, else the waitlist) or withdraws before the start; a withdrawn seat goes
    /// to the first on the waitlist.</summary>
    public IResult Register(Account me, Guid id, long expected, bool leave)
    {
        if (!_tournaments.TryGetValue(id, out var t)) return TournamentError("The requested record is missing.", StatusCodes.Status404NotFound);
        var now = DateTimeOffset.UtcNow;
        var mine = t.Entrants.FindIndex(e => e.Player == me.Id);
        if (expected != t.Version) return TournamentError("Another change was saved. Please try again.");
        if (leave)
        {
            if (mine < 0) return TournamentError("You are not in this tournament.");
            if (now >= t.Definition.StartsAt) return TournamentError("Action is unavailable.");
            var seat = !Waiting(t.Entrants[mine].State);
            t.Entrants.RemoveAt(mine);
            var next = t.Entrants.FindIndex(e => Waiting(e.State));
            if (seat && next >= 0)
                t.Entrants[next] = t.Entrants[next] with { State = t.Entrants[next].State == WaitlistReady ? Ready : Registered };
        }
        else
        {
            if (mine >= 0) return TournamentError("You are already in this tournament.");
            if (!RegistrationOpen(t, now)) return TournamentError("Registration is closed.");
            var seated = t.Entrants.Count(e => !Waiting(e.State));
            if (seated < t.Definition.Capacity) t.Entrants.Add((me.Id, me.UserName, Registered));
            else if (t.Entrants.Count - seated < t.Definition.Schedule!.WaitlistCapacity) t.Entrants.Add((me.Id, me.UserName, Waitlist));
            else return TournamentError("Tournament is full.");
        }
        t.Version++;
        return Results.Ok(true);
    }

    /// <summary>Checks an entrant in, from the check-in window's opening until the start.</summary>
    public IResult CheckIn(Account me, Guid id)
    {
        if (!_tournaments.TryGetValue(id, out var t)) return TournamentError("The requested record is missing.", StatusCodes.Status404NotFound);
        var now = DateTimeOffset.UtcNow;
        var mine = t.Entrants.FindIndex(e => e.Player == me.Id);
        if (mine < 0) return TournamentError("You are not in this tournament.");
        if (now < CheckInOpens(t) || now >= t.Definition.StartsAt) return TournamentError("Action is unavailable.");
        var state = Waiting(t.Entrants[mine].State) ? WaitlistReady : Ready;
        if (t.Entrants[mine].State != state)
        {
            t.Entrants[mine] = t.Entrants[mine] with { State = state };
            t.Version++;
        }
        return Results.Ok(true);
    }

    /// <summary>The tournaments badge: how many are open for registration and the newest of them; no call or champion,
    /// since the stand-in draws no fixtures.</summary>
    public IResult TournamentPulse(Account me)
    {
        var now = DateTimeOffset.UtcNow;
        var open = _tournaments.Values.Where(t => RegistrationOpen(t, now)).ToArray();
        var newest = open.MaxBy(t => t.Definition.RegistrationOpens);
        return Results.Ok(new TournamentPulse(open.Length, newest?.Id, newest?.Definition.Name, newest?.Definition.RulesVersion, newest?.Definition.StartsAt));
    }
}
