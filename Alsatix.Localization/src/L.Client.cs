namespace Alsatix.Localization;

public static partial class L
{
    public static string Client_Session_SpectatorCommands => UiText.Get("Client.Session.SpectatorCommands");
    public static string Client_Session_LeaveSpectatingFirst => UiText.Get("Client.Session.LeaveSpectatingFirst");
    public static string Client_Session_ReactionPending => UiText.Get("Client.Session.ReactionPending");
    public static string Client_Session_ChatPending => UiText.Get("Client.Session.ChatPending");
    public static string Client_Session_TableClosed => UiText.Get("Client.Session.TableClosed");
    public static string Client_Session_ReactionUnsupported => UiText.Get("Client.Session.ReactionUnsupported");
    public static string Client_Session_ChatInvalid => UiText.Get("Client.Session.ChatInvalid");
    public static string Client_Session_TimedOut => UiText.Get("Client.Session.TimedOut");
    public static string Client_Session_TeamIntentInvalid => UiText.Get("Client.Session.TeamIntentInvalid");
    public static string Client_Update_InvalidManifest => UiText.Get("Client.Update.InvalidManifest");
    public static string Client_Update_InvalidSignature => UiText.Get("Client.Update.InvalidSignature");
    public static string Client_Update_IntegrityFailed => UiText.Get("Client.Update.IntegrityFailed");
    public static string Client_Diagnostics_Snapshot => UiText.Get("Client.Diagnostics.Snapshot");
    public static string Client_Diagnostics_CurrentEvents => UiText.Get("Client.Diagnostics.CurrentEvents");
    public static string Client_Diagnostics_Dropped => UiText.Get("Client.Diagnostics.Dropped");
    public static string Client_Diagnostics_WriteFailures => UiText.Get("Client.Diagnostics.WriteFailures");
    public static string Client_Diagnostics_Events => UiText.Get("Client.Diagnostics.Events");
    public static string Client_Diagnostics_LegacyRecords => UiText.Get("Client.Diagnostics.LegacyRecords");
    public static string Client_Diagnostics_FileMissing => UiText.Get("Client.Diagnostics.FileMissing");
    public static string Client_Diagnostics_FileTruncated => UiText.Get("Client.Diagnostics.FileTruncated");
    public static string Client_Diagnostics_ReadFailed(string type)
    {
        return UiText.Format("Client.Diagnostics.ReadFailed", ("type", type));
    }
    public static string Client_Diagnostics_Deduplicated => UiText.Get("Client.Diagnostics.Deduplicated");
    public static string Client_Diagnostics_AdminLog => UiText.Get("Client.Diagnostics.AdminLog");
    public static string Client_Diagnostics_ShareLog => UiText.Get("Client.Diagnostics.ShareLog");
    public static string Client_Diagnostics_NetLog => UiText.Get("Client.Diagnostics.NetLog");
    public static string Client_Diagnostics_SupportLog => UiText.Get("Client.Diagnostics.SupportLog");
    public static string Client_Diagnostics_VoiceConfig => UiText.Get("Client.Diagnostics.VoiceConfig");
    public static string Client_Diagnostics_ClientDebug => UiText.Get("Client.Diagnostics.ClientDebug");
    public static string Client_Diagnostics_ControlError => UiText.Get("Client.Diagnostics.ControlError");
    public static string Client_Language_TooLarge => UiText.Get("Client.Language.TooLarge");
    public static string Client_Lounge_NotFound => UiText.Get("Client.Lounge.NotFound");
    public static string Client_Lounge_Rejected => UiText.Get("Client.Lounge.Rejected");
    public static string Language_Error_CatalogChanged => UiText.Get("Language.Error.CatalogChanged");
    public static string Exception_BadReply => UiText.Get("Exception.BadReply");
    public static string Catalog_Revision_Invalid => UiText.Get("Catalog.Revision.Invalid");
}
