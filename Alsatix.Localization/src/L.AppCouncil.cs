namespace Alsatix.Localization;

public static partial class L
{
    public static string Bot_Chat_HeardYou => UiText.Get("Bot.Chat.HeardYou");
    public static string Bot_Chat_Hint => UiText.Get("Bot.Chat.Hint");
    public static string Council_ThemeExplanation => UiText.Get("Council.ThemeExplanation");
    public static string Establish_Ready => UiText.Get("Establish.Ready");
    public static string LoungeVoice_ServerUnverified => UiText.Get("LoungeVoice.ServerUnverified");
    public static string DiagnosticAction_VoiceBridge => UiText.Get("DiagnosticAction.VoiceBridge");
    public static string DiagnosticAction_VoiceJoin => UiText.Get("DiagnosticAction.VoiceJoin");
    public static string DiagnosticAction_VoiceShareStop => UiText.Get("DiagnosticAction.VoiceShareStop");
    public static string DiagnosticCode_VoiceAvailable => UiText.Get("DiagnosticCode.VoiceAvailable");
    public static string DiagnosticCode_VoiceDiagnosticsFailed => UiText.Get("DiagnosticCode.VoiceDiagnosticsFailed");
    public static string DiagnosticCode_VoiceMeasurementFailed => UiText.Get("DiagnosticCode.VoiceMeasurementFailed");
    public static string DiagnosticCode_VoiceMicrophoneRequestFailed => UiText.Get("DiagnosticCode.VoiceMicrophoneRequestFailed");
    public static string DiagnosticCode_VoiceRouteChanged => UiText.Get("DiagnosticCode.VoiceRouteChanged");
    public static string DiagnosticCode_VoiceRuntime => UiText.Get("DiagnosticCode.VoiceRuntime");
    public static string DiagnosticCode_VoiceShareTimedOut => UiText.Get("DiagnosticCode.VoiceShareTimedOut");
    public static string DiagnosticField_ListeningMuted => UiText.Get("DiagnosticField.ListeningMuted");
    public static string DiagnosticField_Route => UiText.Get("DiagnosticField.Route");
    public static string DiagnosticRoute_NormalTable => UiText.Get("DiagnosticRoute.NormalTable");
    public static string DiagnosticRoute_PrivateCall => UiText.Get("DiagnosticRoute.PrivateCall");
    public static string VoiceDiagnosticFailure_Diagnostics => UiText.Get("VoiceDiagnosticFailure.Diagnostics");
    public static string VoiceDiagnosticFailure_Ready => UiText.Get("VoiceDiagnosticFailure.Ready");
    public static string VoiceDiagnostic_BridgePrefix => UiText.Get("VoiceDiagnostic.BridgePrefix");
    public static string VoiceDiagnostic_JoinFailedPrefix => UiText.Get("VoiceDiagnostic.JoinFailedPrefix");
    public static string VoiceDiagnostic_LeavingStarted => UiText.Get("VoiceDiagnostic.LeavingStarted");
    public static string VoiceDiagnostic_MicrophoneRequestFailed => UiText.Get("VoiceDiagnostic.MicrophoneRequestFailed");
    public static string VoiceDiagnostic_NativeDocumentLoading => UiText.Get("VoiceDiagnostic.NativeDocumentLoading");
    public static string VoiceDiagnostic_NativeDocumentNavigationFailed => UiText.Get("VoiceDiagnostic.NativeDocumentNavigationFailed");
    public static string VoiceDiagnostic_RouteInterrupted => UiText.Get("VoiceDiagnostic.RouteInterrupted");
    public static string VoiceDiagnostic_RouteResumed => UiText.Get("VoiceDiagnostic.RouteResumed");
    public static string VoiceDiagnostic_TicketReceived => UiText.Get("VoiceDiagnostic.TicketReceived");
    public static string VoiceSession_Normal => UiText.Get("VoiceSession.Normal");
    public static string VoiceSession_Private => UiText.Get("VoiceSession.Private");
}
