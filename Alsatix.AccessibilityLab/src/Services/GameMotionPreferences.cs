using Microsoft.Maui.Storage;
using Windows.UI.ViewManagement;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>The single game-motion preference. Motion is reduced when the player asks
/// for it or when the system's animations are switched off.</summary>
internal static class GameMotionPreferences {
    public const string Key = "game.reduce-motion";

    /// <summary>The player's request, kept with every other preference on the device.</summary>
    public static bool Requested {
        get => Preferences.Default.Get(Key, false);
        set => Preferences.Default.Set(Key, value);
    }

    public static bool Reduced => IsReduced(Requested);

    public static bool IsReduced(bool requested) {
        if (requested)
            return true;
        // Read live rather than once at attach, so a change to the system's
        // animation setting is honoured by the next deal.
        return !new UISettings().AnimationsEnabled;
    }
}
