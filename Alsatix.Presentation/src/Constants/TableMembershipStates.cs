namespace Alsatix.Presentation;

/// <summary>The statuses of a private table member (PrivateTableMember.Status).</summary>
public static class TableMembershipStates
{
    public const string Joined = "Joined";
    public const string Invited = "Invited";
    public const string Declined = "Declined";
}
