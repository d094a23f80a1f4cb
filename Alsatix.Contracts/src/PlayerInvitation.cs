namespace Alsatix.Contracts;

/// <summary>One invitation in the player's inbox.</summary>
/// <param name="SenderName">Counterpart display name.</param>
public sealed record PlayerInvitation(Guid Id, string Kind, Guid TargetId, Guid SenderId,
    string? SenderName, string Subject, DateTimeOffset CreatedAt, DateTimeOffset ExpiresAt, bool Read,
    bool Muted);

/// <summary>Result of the inbox screen.</summary>
/// <param name="UnreadCount">Number of unread invitations.</param>
public sealed record InvitationInbox(PlayerInvitation[] Items, int UnreadCount);
