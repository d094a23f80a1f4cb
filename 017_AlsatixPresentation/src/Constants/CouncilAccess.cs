namespace Alsatix.Presentation;

/// <summary>Who may sit on a council seat directly (CouncilGovernance.MicAccess).</summary>
public static class CouncilAccess
{
    public const string Free = "everyone";
    public const string Staff = "members";
}
