using Alsatix.Localization;

namespace Alsatix.Client;

internal static class Phrases
{
    public static string PlayerIsEliminated => L.Client_Session_SpectatorCommands;
    public static string PendingCommandExists => L.Errors_PendingMove;
    public static string ActionsRequireStateSnapshot => L.Errors_MatchViewMissing;
    public static string FarkleActionsRequireStateSnapshot => L.Errors_MatchViewMissing;
}

internal static class AlsatixMessages
{
    public static string SpectateBeforeStartingMatch() => L.Client_Session_LeaveSpectatingFirst;
    public static string RequestPartyBeforeQueueing() => L.Errors_PendingTeam;
    public static string ObserveBeforeGameCommands() => L.Client_Session_SpectatorCommands;
    public static string QueueRetryPreferencesChanged() => L.Errors_PendingSearch;
    public static string UnknownQueueResult() => L.Errors_NoMatch;
    public static string ResolvePendingCommandFirst() => L.Errors_PendingMove;
    public static string ResolveRaceCommandFirst() => L.Errors_PendingMove;
    public static string ReadRaceSnapshotFirst() => L.Errors_MatchViewMissing;
}

internal static class AlsatixText
{
    public static string Get(string key) => key switch
    {
        "points.gift_in_flight" => L.Spectating_GiftPending,
        "team.pending_intent" => L.Errors_PendingTeam,
        "team.pending_join" => L.Errors_PendingSearch,
        "team.intent_invalid" => L.Client_Session_TeamIntentInvalid,
        _ => key,
    };
}

internal static class PlatformClientText
{
    public static string ReactionPending => L.Client_Session_ReactionPending;
    public static string TableClosed => L.Client_Session_TableClosed;
    public static string ChatPending => L.Client_Session_ChatPending;
    public static string ReactionUnsupported => L.Client_Session_ReactionUnsupported;
    public static string ChatInvalid => L.Client_Session_ChatInvalid;
    public static string StillReconnecting => L.Connection_Reconnecting;
    public static string ProtocolUnsupported => L.Errors_Protocol;
}

internal static class SessionStrings
{
    public static string OperationTimedOut => L.Client_Session_TimedOut;
}

internal static class Strings
{
    public const string NoPendingCommand = "session.noPendingCommand";

    public static string Get(string key, params object[] args) => key switch
    {
        NoPendingCommand => L.Errors_NoPendingRequest,
        "diag.snapshot" => L.Client_Diagnostics_Snapshot,
        "diag.currentEvents" => L.Client_Diagnostics_CurrentEvents,
        "diag.dropped" => L.Client_Diagnostics_Dropped,
        "diag.writeFailures" => L.Client_Diagnostics_WriteFailures,
        "diag.events" => L.Client_Diagnostics_Events,
        "diag.legacyRecords" => L.Client_Diagnostics_LegacyRecords,
        "diag.fileMissing" => L.Client_Diagnostics_FileMissing,
        "diag.fileTruncated" => L.Client_Diagnostics_FileTruncated,
        "diag.readFailed" => L.Client_Diagnostics_ReadFailed((string)args[0]),
        "diag.deduplicated" => L.Client_Diagnostics_Deduplicated,
        "file.adminLog" => L.Client_Diagnostics_AdminLog,
        "file.shareLog" => L.Client_Diagnostics_ShareLog,
        "file.netLog" => L.Client_Diagnostics_NetLog,
        "file.supportLog" => L.Client_Diagnostics_SupportLog,
        "file.voiceConfig" => L.Client_Diagnostics_VoiceConfig,
        "file.clientDebug" => L.Client_Diagnostics_ClientDebug,
        "file.controlError" => L.Client_Diagnostics_ControlError,
        _ => key,
    };
}

internal static class UpdateFeedText
{
    public static string Get(string key) => key switch
    {
        "connect.invalidUpdateSignature" => L.Client_Update_InvalidSignature,
        "connect.updateIntegrityFailed" => L.Client_Update_IntegrityFailed,
        "connect.invalidUpdateManifest" => L.Client_Update_InvalidManifest,
        _ => key,
    };
}
