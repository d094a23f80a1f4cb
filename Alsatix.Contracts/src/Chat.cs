using System;
using System.Collections.Generic;

namespace Alsatix.Contracts;

/// <summary>One persisted chat message on a table.</summary>
public sealed record TableChatMessage(
    long Sequence,
    Guid RequestId,
    Guid MatchId,
    Guid SenderId,
    string SenderName,
    string Text,
    DateTimeOffset SentAt,
    long? ReplyTo = null,
    bool IsMoveComment = false);

/// <summary>The chat history of a table's bound match.</summary>
public sealed record TableChatSnapshot(
    TableMatchBinding Binding,
    long Sequence,
    IReadOnlyList<TableChatMessage> Messages);

/// <summary>Outcome of a single chat open/post attempt.</summary>
public sealed record TableChatResult(
    TableChatOutcome Outcome,
    Guid RequestId,
    TableChatMessage? Message = null)
{
    public bool IsSuccess => Outcome is TableChatOutcome.Accepted or TableChatOutcome.Replayed;
}
