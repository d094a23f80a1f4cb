using System.Text.Json;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Builds the script that passes a command to the voice page in the WebView.
/// </summary>
internal static class VoiceEngineScript
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>The script that calls the page's named bridge with the command; the command crosses as base64 so no text can break out of the quotes, and only the known bridge names are accepted</summary>
    public static string Evaluate(object command, string bridge = "alsatixVoice")
    {
        if (bridge != Bridge.BridgeCommand && bridge != Bridge.BridgeListen && bridge != Bridge.BridgePhrases) throw new ArgumentOutOfRangeException(nameof(bridge));
        var encoded = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(command, Json));
        return $"(window['{bridge}']||function(){{window.__alsatixVoiceJump=true;}})(" +
            $"JSON.parse(decodeURIComponent(escape(atob('{encoded}')))))";
    }
}
