namespace Alsatix.AccessibilityLab;

/// <summary>Fault-log ids and other fixed text the app does not show.</summary>
public static class AppText
{
    public const string AppFaultLogFile = "app-update.fetch";
    public const string AppFaultLogPrefix = "app-update.check";
    public const string Empty = "";
    public const string InvitationOpenFaultName = "invitation.open";
    public const string InvitationListFaultName = "invitation.list";
    public const string ServiceName = "invitations";
    public const string InvitationBoxReadKey = "inbox read";
    public const string InvitationItemCountKey = "items";
    public const string InvitationConnectKey = "live connected";
    public const string InvitationRefreshFaultName = "invitation.refresh";
    public const string ProcessFaultName = "invitation.live";
    /// <summary>Preference key of the match summaries already announced for one server and player.</summary>
    public const string GrowthSummaryKeyPrefix = "growth.summary.announced.";
    public const string KeySeparator = "|";
    public const string MatchIdFormat = "N";
    public const string CommaSeparator = ",";
    public const string AudioShareDiagnosticsSource = "audio-share";
    public const string AudioShareDiagnosticsBlocks = "blocks";
    public const string AudioShareDiagnosticsSilentBlocks = "silentBlocks";
    public const string AudioShareDiagnosticsPeak = "peak";
}
