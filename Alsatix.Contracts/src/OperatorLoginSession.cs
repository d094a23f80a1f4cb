namespace Alsatix.Contracts;

/// <summary>一次后台账本会话的快照。</summary>
public sealed record OperatorLoginSession(Guid FamilyId, DateTimeOffset SignedInAt, DateTimeOffset ExpiresAt);
