namespace Alsatix.Presentation;

/// <summary>The roles of a council member (CouncilMember.Role).</summary>
public static class CouncilRole
{
    public const string Owner = "owner";
    public const string Moderator = "moderator";
}
