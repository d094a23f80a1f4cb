using Microsoft.Maui.Storage;

namespace Alsatix.AccessibilityLab.Services;

internal static class DominoInputPreferences
{
    // One input preference for both mutually exclusive Multiples and Round-31 boneyards.
    public static bool ManualDraw
    {
        get => Preferences.Default.Get(key: "domino_manual_draw", defaultValue: false);
        set => Preferences.Default.Set("domino_manual_draw", value);
    }
}
