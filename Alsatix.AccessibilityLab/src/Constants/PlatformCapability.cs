namespace Alsatix.AccessibilityLab;

/// <summary>Diagnostics areas of the platform capabilities the app records.</summary>
internal static class PlatformCapability
{
    public const string WindowsActivation = "windows.activation";
    public const string VoiceSettings = "voice.settings";
}
