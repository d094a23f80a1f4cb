namespace Alsatix.Contracts;

/// <summary>查询房间返回的一个成员快照。</summary>
public sealed record OperatorMatchMember(
    Guid Id,
    string Name,
    bool Bot,
    DateTimeOffset? LastSeen,
    bool Withdrawn);

/// <summary>后台查询房间真相。</summary>
public sealed record OperatorMatchDetail(
    Guid Id,
    string Rules,
    string Status,
    long Version,
    string EndReason,
    OperatorMatchMember[] Members);
