/*
 * Immutable positional records that carry tournament data; the detail record bundles summary,
 * definition, players and fixtures with a notice and the server's clock, while the progress record
 * holds phase, counts and the caller's own standing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record TournamentProgress(
    string Phase,
    int TargetPlayers,
    int Ready,
    int Waitlisted,
    DateTimeOffset? CheckInEnds,
    int Extensions,
    string MyState,
    int? MyWaitlistPosition,
    bool RegistrationOpen,
    bool CanWithdraw);

/// <summary>
/// A player built without a State argument gets "registered".
/// </summary>
public sealed record TournamentPlayer(Guid PlayerId, string Name, int? Place, string State = "registered");

public sealed record TournamentFixture(
    Guid Id,
    int Round,
    bool Bronze,
    Guid? First,
    Guid? Second,
    Guid? MatchId,
    Guid? Winner,
    string Status,
    DateTimeOffset StartsAt,
    DateTimeOffset DueAt,
    Guid[] Present,
    int Attempts);

/// <summary>
/// Audit may be left out, in which case it stays null.
/// </summary>
public sealed record TournamentDetail(
    TournamentSummary Summary,
    TournamentDefinition Definition,
    TournamentPlayer[] Players,
    TournamentFixture[] Fixtures,
    string Notice,
    DateTimeOffset ServerNow,
    TournamentAudit[]? Audit = null);
