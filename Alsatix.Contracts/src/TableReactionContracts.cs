namespace Alsatix.Contracts;

/// <summary>An emoji reaction a player sends to the opponent at their table.</summary>
public sealed record TableReactionRequest(
    Guid RequestId,
    Guid MatchId,
    string RulesVersion,
    long ExpectedVersion,
    string Code);

/// <summary>One reaction relayed to both sides, stamped once: every player sees the same time.</summary>
public sealed record TableReaction(long Sequence, Guid RequestId, Guid MatchId, Guid SenderId, string Code, DateTimeOffset SentAt);

/// <summary>
/// Everything a client has to miss while it was offline: the canonical match and every reaction
/// applied up to <see cref="Sequence"/>. Reactions are ordered by sequence, so a client catches up
/// and then carries on from the live log.
/// </summary>
public sealed record TableReactionSnapshot(TableMatchBinding Binding, long Sequence, IReadOnlyList<TableReaction> Reactions, bool JoyStickers = false);

/// <summary>The outcome of a table-reaction request, or of one relayed to the room.</summary>
/// <remarks>
/// A rejection always carries the request id, so a sender whose request was dropped in flight can
/// tell it apart from a reply to someone else.
/// </remarks>
public sealed record TableReactionResult(
    TableReactionOutcome Outcome,
    Guid RequestId,
    TableReaction? Reaction = null,
    string? ErrorCode = null)
{
    /// <summary>Whether the reaction was applied, whether it is new or a replay of a retried request.</summary>
    public bool IsSuccess => Outcome is TableReactionOutcome.Accepted or TableReactionOutcome.Replayed;
}
