/*
 * Caps friend groups at 20 members and 20 groups, and lists the group actions.
 */
namespace Alsatix.Contracts;

public static class FriendGroupLimits
{
    public const int Members = 20;
    public const int Groups = 20;
}

public enum FriendGroupAction
{
    Create, Invite, Accept, Decline, Leave, Remove, Rename, Close, Message, Read
}
