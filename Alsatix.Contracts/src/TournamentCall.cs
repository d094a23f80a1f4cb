/*
 * Record for one tournament fixture call with its status, due time and presence; MatchId stays
 * null unless supplied.
 */
namespace Alsatix.Contracts;

public sealed record TournamentCall(
    Guid TournamentId,
    string TournamentName,
    Guid FixtureId,
    string Status,
    DateTimeOffset DueAt,
    bool Present,
    Guid? MatchId = null);
