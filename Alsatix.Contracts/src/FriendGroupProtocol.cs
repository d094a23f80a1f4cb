/*
 * Names friend-group actions and limits groups to 20 members, and each user to 20 groups.
 */
namespace Alsatix.Contracts;

public enum FriendGroupAction
{
    Create, Invite, Accept, Decline, Leave, Remove, Rename, Close, Message, Read
}

public static class FriendGroupLimits
{
    public const int Members = 20;
    public const int Groups = 20;
}
