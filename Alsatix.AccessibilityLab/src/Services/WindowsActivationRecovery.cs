using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Recognises the platform's window-activation misuse by its exact type, sender and message rather than by a bare catch.
/// </summary>
internal static class WindowsActivationRecovery
{
    /// <summary>The exact Window-tagged misuse for the window's activation state</summary>
    internal static bool Matches(Exception exception, Window window) => exception.GetType() == typeof(InvalidOperationException) && exception.TargetSite?.DeclaringType == typeof(Window) && exception.TargetSite.Name switch
    {
        "get_IsActivated" => !window.IsActivated && exception.Message == "Cannot get the activated window when the UI has deactivated it. Use 'Activated' to get the window.",
        "set_IsActivated" => window.IsActivated && exception.Message == "Cannot activate window when another window is activated. Use 'Activated' to get/set the activated window.",
        _ => false
    };

    /// <summary>
    /// Records the recovery when the app's only window threw the known activation misuse
    /// </summary>
    /// <returns>Whether the exception was recognised</returns>
    internal static bool Recover(Exception exception)
    {
        var windows = global::Microsoft.Maui.Controls.Application.Current?.Windows;
        if (windows is not { Count: 1 } || !Matches(exception, windows[0])) return false;
        DeviceDiagnostics.Record(PlatformCapability.WindowsActivation, "activation-recovered", null);
        return true;
    }
}
