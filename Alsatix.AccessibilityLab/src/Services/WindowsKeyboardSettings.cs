/*
 * Stores the TableLetters flag in MAUI preferences under the key from ada.ctq.Dj(), defaulting to
 * false.
 */
using Microsoft.Maui.Storage;

namespace Alsatix.AccessibilityLab.Services;

internal static class WindowsKeyboardSettings
{
    internal static bool TableLetters
    {
        get => Preferences.Default.Get(ada.ctq.Dj(), false);
        set => Preferences.Default.Set(
            ada.ctq.Dj(),
            value);
    }
}
