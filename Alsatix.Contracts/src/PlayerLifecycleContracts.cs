/*
 * Immutable records describing a player's completed matches, returned a page at a time with an
 * optional cursor string.
 */
namespace Alsatix.Contracts;

public sealed record PlayerMatchHistoryEntry(
    Guid MatchId,
    string GameCode,
    string RulesVersion,
    DateTimeOffset CompletedAt,
    string Outcome,
    bool RewardEligible);

public sealed record PlayerMatchHistoryPage(
    IReadOnlyList<PlayerMatchHistoryEntry> Matches,
    string? NextCursor);

