/*
 * Immutable records describe a time-bounded growth leaderboard and player invitations.
 */
namespace Alsatix.Contracts;

public sealed record GrowthLeaderboard(DateTimeOffset StartsAt, DateTimeOffset EndsAt, IReadOnlyList<GrowthLeaderboardEntry> Entries, GrowthLeaderboardEntry Viewer);

public sealed record PlayerInvitation(Guid Id, string Kind, Guid TargetId, Guid SenderId, string SenderName, string Subject, DateTimeOffset CreatedAt, DateTimeOffset ExpiresAt, bool Read, bool Muted);

/// <summary>
/// UnreadCount is stored as its own field rather than computed from the Read flags of Items.
/// </summary>
public sealed record InvitationInbox(PlayerInvitation[] Items, int UnreadCount);
