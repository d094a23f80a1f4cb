/*
 * Keeps a set of windows that have been created, activated or resumed, and keeps the screen on
 * exactly while that set is non-empty. Stop and deactivate events remove a window. Destroying one
 * removes it and detaches every handler Track attached.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Keeps the device awake exactly while at least one tracked app window is foreground.</summary>
internal static class ForegroundScreenSession
{
    private static readonly HashSet<Window> Active = [];
    internal static void Track(Window window)
    {
        window.Created += Show; window.Activated += Show; window.Resumed += Show;
        window.Stopped += Hide; window.Destroying += OnDestroying; window.Deactivated += Hide;
    }

    private static void Show(object? sender, EventArgs args)
    {
        if (sender is Window window) Active.Add(window);
        Apply();
    }
    private static void Hide(object? sender, EventArgs args)
    {
        if (sender is Window window) Active.Remove(window);
        Apply();
    }
    private static void OnDestroying(object? sender, EventArgs args)
    {
        Hide(sender, args);
        if (sender is not Window window) return;
        window.Created -= Show; window.Activated -= Show; window.Resumed -= Show;
        window.Stopped -= Hide; window.Destroying -= OnDestroying; window.Deactivated -= Hide;
    }
    internal static void Apply()
    {
        var awake = Active.Count > 0;
        // The flag is written only when it changes, so windows coming and going do not cause
        // repeated platform calls.
        if (DeviceDisplay.Current.KeepScreenOn != awake) DeviceDisplay.Current.KeepScreenOn = awake;
    }
}
