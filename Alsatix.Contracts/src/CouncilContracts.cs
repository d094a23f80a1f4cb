namespace Alsatix.Contracts;

// ---- Council 客厅 wire-protocol ---------------------
// 这些会话类型驻在 Contracts：各应用共用的 API 契约，一改即破坏客户端反序列化。

/// <summary>带生命期的位子邀请。</summary>
public sealed record CouncilSeatInvite(Guid InviterId, string InviterName, string InviterAvatar,
    int? Seat, DateTimeOffset ExpiresAt);

/// <summary>被邀者的回音（Outcome 为其结果）。</summary>
public sealed record CouncilSeatInviteReply(Guid PlayerId, string Name, string Outcome,
    DateTimeOffset At);

/// <summary>
/// 客厅目录的一行。
/// <para>
/// Tier 默认为 "legacy"；PromotedUntil 为推广止期（null = 不推广）；Online 为在线人数。
/// </para>
/// </summary>
public sealed record CouncilCard(Guid Id, long Number, Guid OwnerId, string Name, string Country,
    string Theme, string Notice, bool Private, int Online, long Points,
    bool Followed, bool Joined, long Version,
    string Tier = "legacy", DateTimeOffset? PromotedUntil = null);

/// <summary>目录一页：公开客厅 + 自家那间 + 国家列表，可附建议的国与自家已关闭的客厅。</summary>
public sealed record CouncilDirectory(CouncilCard[] Rooms, CouncilCard? Own, string[] Countries,
    bool HasMore, string? SuggestedCountry = null, CouncilClosedRoom[]? ClosedOwn = null);
