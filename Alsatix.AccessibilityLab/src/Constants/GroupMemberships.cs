namespace Alsatix.AccessibilityLab;

/// <summary>A player's place in a friend group (FriendGroupSummary.Membership, FriendGroupMember.Status).</summary>
public static class GroupMemberships
{
    public const string Owner = "Owner";
    public const string Invited = "Invited";
}
