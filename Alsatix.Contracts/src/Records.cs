/*
 * Immutable positional records that carry tournament data: audit entries, awarded titles with an
 * expiry, a player's title choice, a pulse with an open count and the newest tournament, plus
 * champion and legend entries, all compared by value.
 */
namespace Alsatix.Contracts;

public sealed record TournamentAudit(string Operator, string Action, string Reason, DateTimeOffset At);

/// <summary>
/// Selected defaults to false when a title is built without it.
/// </summary>
public sealed record TournamentTitle(
    Guid TournamentId,
    string TournamentName,
    string Title,
    int Place,
    DateTimeOffset AwardedAt,
    DateTimeOffset ExpiresAt,
    bool Selected = false);

/// <summary>
/// TournamentId is nullable, and Hidden defaults to false.
/// </summary>
public sealed record TournamentTitleSelection(Guid? TournamentId, bool Hidden = false);

/// <summary>
/// Every Newest field is nullable, and Call and Champion default to null.
/// </summary>
public sealed record TournamentPulse(
    int Open,
    Guid? Newest,
    string? NewestName,
    string? NewestRules,
    DateTimeOffset? NewestStarts,
    TournamentCall? Call = null,
    TournamentChampion? Champion = null);

public sealed record TournamentChampion(
    Guid TournamentId,
    string TournamentName,
    string RulesVersion,
    Guid PlayerId,
    string PlayerName,
    DateTimeOffset At);

public sealed record TournamentLegend(Guid PlayerId, string PlayerName, int Titles);
