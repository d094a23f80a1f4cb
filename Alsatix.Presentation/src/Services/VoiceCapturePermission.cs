namespace Alsatix.Presentation.Services;

/// <summary>
/// Native WebView permission authorization. It authorizes one microphone
/// capability for Alsatix's user-selected HTTPS service and its documents.
/// </summary>
public static class VoiceCapturePermission
{
    public static bool Allows(bool requested, bool microphoneOnly, bool mainFrame,
        string? origin, string? document, Uri? server)
    {
        if (!requested || !microphoneOnly || !mainFrame ||
            server?.Scheme != Uri.UriSchemeHttps ||
            !Uri.TryCreate(origin, UriKind.Absolute, out var origin_) ||
            !Uri.TryCreate(document, UriKind.Absolute, out var document_)) return false;
        bool Same(Uri value) => value.Scheme == Uri.UriSchemeHttps &&
            string.Equals(value.IdnHost, server!.IdnHost, StringComparison.OrdinalIgnoreCase) &&
            value.Port == server.Port && value.UserInfo == "";
        return Same(origin_) && Same(document_);
    }
}
