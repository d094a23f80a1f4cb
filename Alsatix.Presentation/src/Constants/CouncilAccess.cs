namespace Alsatix.Presentation;

/// <summary>Who may sit on a council seat directly or write (CouncilGovernance.MicAccess, ChatAccess).</summary>
public static class CouncilAccess
{
    public const string Free = "everyone";
    public const string Staff = "members";
    public const string Approval = "approval";
    public const string Moderators = "moderators";
}
