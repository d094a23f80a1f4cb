using System.Text.Json;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Builds the script that passes a command to the voice page in the WebView.
/// </summary>
internal static class VoiceEngineScript
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>The lounge music page and the words it and the app exchange.</summary>
    public const string DocumentPath = "/council/media";
    public const string BlankPath = "about:blank";
    public const string ReadyPrefix = "applewebdata://talkjoy/bridge?";
    public const string Flag = "type";
    public const string Ready = "ready";
    public const string TrackEnded = "ended";
    public const string Loading = "loading";
    public const string Playing = "playing";
    public const string Stale = "stale";
    public const string Failed = "failed";
    public const string Media = "media";
    public const string SetListening = "listening";
    public const string SetVolume = "volume";
    public const string SetInterrupted = "interrupted";
    public const string StopMedia = "close";
    public const string VolumePreference = "council.media.volume";

    /// <summary>Run after each event of the table voice page, so the page reports its output state.</summary>
    public const string OutputStateProbe = "window.alsatixVoiceOutputState&&window.alsatixVoiceOutputState()";

    /// <summary>The script that calls the page's named bridge with the command; the command crosses as base64 so no text can break out of the quotes, and only the known bridge names are accepted</summary>
    public static string Evaluate(object command, string bridge = "alsatixVoice")
    {
        if (bridge != Bridge.BridgeCommand && bridge != Bridge.BridgeListen && bridge != Bridge.BridgePhrases) throw new ArgumentOutOfRangeException(nameof(bridge));
        var encoded = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(command, Json));
        return $"(window['{bridge}']||function(){{window.__alsatixVoiceJump=true;}})(" +
            $"JSON.parse(decodeURIComponent(escape(atob('{encoded}')))))";
    }
}
