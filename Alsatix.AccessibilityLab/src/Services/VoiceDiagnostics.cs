namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Records voice phases in the device diagnostics, with the detail attached.
/// </summary>
internal static class VoiceDiagnostics
{
    public static void Record(string phase, string detail) => DeviceDiagnostics.Record(PlatformCapability.VoiceSettings, phase, null, ("detail", detail));
}
