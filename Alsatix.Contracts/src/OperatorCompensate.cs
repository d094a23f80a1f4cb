namespace Alsatix.Contracts;

/// <summary>支撑补偿请求。</summary>
public sealed record OperatorCompensate(
    Guid RequestId,
    Guid Player,
    long Gold,
    string Reason,
    bool Verified);
