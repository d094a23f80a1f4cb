using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// A short vibration for rejected actions, gated on a preference.
/// </summary>
public static class HapticPreferences
{
    private const string Key = "game.haptics";

    /// <summary>True only on Android and iOS.</summary>
    public static bool Supported => DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;

    /// <summary>On by default.</summary>
    public static bool Enabled
    {
        get => Preferences.Default.Get("game.haptics", true);
        set => Preferences.Default.Set("game.haptics", value);
    }

    /// <summary>Short pulse for a rejected action. No-op off platform, when disabled, or where vibration is unsupported, not permitted or unavailable.</summary>
    public static void Shake(int milliseconds)
    {
        if (!Supported || !Enabled) return;
        try
        {
            Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(milliseconds));
        }
        catch (Exception exception) when (exception is FeatureNotSupportedException or PermissionException or InvalidOperationException)
        {
        }
    }
}
