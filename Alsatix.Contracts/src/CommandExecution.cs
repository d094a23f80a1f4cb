/*
 * Defines immutable records for command results and for outbox messages, plus a read result whose
 * flag tells whether the outbox could be read.
 */
using System.Text.Json;

namespace Alsatix.Contracts;

/// <summary>
/// Result of executing an aggregate command.
/// </summary>
public sealed record CommandResult(
    CommandOutcome Outcome,
    Guid CommandId,
    Guid AggregateId,
    long? Version,
    JsonElement? ReplyPayload,
    string? ErrorCode)
{
    /// <summary>
    /// Both Accepted and Replayed count as success; every other outcome does not.
    /// </summary>
    public bool IsSuccess => Outcome is CommandOutcome.Accepted or CommandOutcome.Replayed;
}

public sealed record OutboxMessage(
    long Sequence,
    Guid EventId,
    Guid AggregateId,
    Guid CauseCommandId,
    Guid RecipientId,
    long MatchVersion,
    string EventType,
    JsonElement Payload);

public sealed record OutboxReadResult(
    bool CanRead,
    IReadOnlyList<OutboxMessage> Events);
