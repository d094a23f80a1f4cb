/*
 * Captures a queue ticket's state and pairs it with a queue outcome and optional error code.
 */
using System;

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
    /// <summary>
    /// Set only by object initializer, outside the positional constructor, so it defaults to 0 when
    /// omitted.
    /// </summary>
    public long Revision { get; init; }

    public bool ManualDominoDraw { get; init; }
}

public sealed record QueueResult(
    QueueOutcome Outcome,
    QueueTicketSnapshot? Ticket,
    string? ErrorCode);
