namespace Alsatix.Presentation;

/// <summary>The roles of the council's Spy game.</summary>
public static class CouncilSpyRoles
{
    public const string Spy = "spy";
    public const string Citizen = "citizen";
}
