/*
 * Immutable records for community data: a snapshot of people, recent players, conversations,
 * invitations and optional gifts, a community command aimed at one target or several, and commands
 * for moment posts with their results.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record CommunitySnapshot(
    long PublicNumber,
    SocialPerson[] People,
    Guid[] RecentPlayers,
    PrivateConversation[] Conversations,
    SalonInvitation[] Invitations,
    CouncilGift[]? Gifts = null);

public sealed record CommunityCommand(
    Guid RequestId,
    CommunityAction Action,
    Guid Target,
    string Text = "",
    bool Muted = false,
    long Through = 0,
    Guid? CouncilId = null,
    Guid[]? Targets = null,
    PrivateGiftOrder? Gift = null,
    long? ReplyTo = null);

/// <summary>
/// System.Text.Json deserialization of this record fails when the JSON carries a property that maps
/// to no member; the other records here do not set this attribute.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed record MomentCommand(
    Guid RequestId,
    MomentAction Action,
    long? Post = null,
    long? Comment = null,
    string? Text = null,
    byte[]? Image = null,
    string? ImageDescription = null);

public sealed record MomentResult(Guid RequestId, string Outcome, long? Post = null, bool PendingReview = false)
{
    // True when the outcome is "Accepted" or "Replayed"; any other outcome counts as a failure.
    public bool Success { get => Outcome is "Accepted" or "Replayed"; }
}
