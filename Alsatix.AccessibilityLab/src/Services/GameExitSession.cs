using Microsoft.Maui.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Handles a game-level Back or Escape request by asking whether the participant wants to leave.
/// This reserves exit for a system request and keeps game surfaces on explicit in-game commands.
/// </summary>
internal static class GameExitSession
{
    private static bool _confirming;

    public static bool Request(Page page)
    {
        if (!_confirming) _ = Confirm(page);
        return true;
    }

    private static async Task Confirm(Page page)
    {
        _confirming = true;
        Window? window = null;
        Page? expected = null;
        try
        {
            window = page.Window;
            expected = window?.Page;
            if (await page.DisplayAlertAsync(
                    L.AppExit_Title,
                    L.AppExit_Question,
                    L.AppExit_Title,
                    L.AppExit_Stay)
                && window != null && window.Page == expected)
                Application.Current?.Quit();
        }
        catch (Exception exception) { AppFaultLog.Record(nameof(GameExitSession), exception); }
        finally
        {
            _confirming = false;
        }
    }

    public static void Track(Window window) { }
}
