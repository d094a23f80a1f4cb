/*
 * Immutable record of one matchmaking ticket's status, preferences, timing, linked match and
 * player mix, plus two optional init-only fields.
 */
namespace Alsatix.Contracts;

public sealed record QueueTicketSnapshot(
    Guid TicketId,
    QueueTicketStatus Status,
    MatchmakingPreferences Preferences,
    DateTimeOffset? JoinedAt,
    DateTimeOffset? BotEligibleAt,
    DateTimeOffset? ExpiresAt,
    Guid? MatchId,
    int HumanCount,
    int BotCount)
{
    public long Revision { get; init; }
    public bool ManualDominoDraw { get; init; }
}
