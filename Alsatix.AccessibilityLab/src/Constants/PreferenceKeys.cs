namespace Alsatix.AccessibilityLab;

/// <summary>Keys of the device preferences more than one screen reads.</summary>
public static class PreferenceKeys
{
    public const string WindowsDeclinedBuild = "windows.update.declined-build";
    public const string WindowsDeclinedUntil = "windows.update.declined-until";
}
