/*
 * Records for friend requests by user name and social badge counts.
 */
namespace Alsatix.Contracts;

public sealed record FriendRequest(string UserName);

public sealed record SocialBadges(
    int PrivateMessages,
    int Groups,
    int FriendRequests,
    int Invitations,
    int Official)
{
    /// <summary>
    /// Sums every badge count except Official.
    /// </summary>
    public int Friends => PrivateMessages + Groups + FriendRequests + Invitations;
}
