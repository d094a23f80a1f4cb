namespace Alsatix.Contracts;

/// <summary>A reply in an operator-support thread.</summary>
public sealed record OperatorSupportReply(Guid Id, Guid PlayerId, string PlayerName, string Title, string Text,
    DateTimeOffset CreatedAt, DateTimeOffset? ResolvedAt,
    string? AssignedName = null, string Status = "open", string Priority = "normal");

