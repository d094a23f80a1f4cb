/*
 * Implements IUserDialogs on a MAUI Page by mapping confirm, choice and alert requests onto the
 * page's alert and action-sheet dialogs.
 */
namespace Alsatix.AccessibilityLab.Services;

using Alsatix.Presentation.Services;

public sealed class PageDialogs(Page page) : IUserDialogs
{
    public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel)
        => page.DisplayAlertAsync(title, message, accept, cancel);

    /// <summary>
    /// Passes null as the destructive button, so the sheet shows only cancel and the choices.
    /// </summary>
    public async Task<string?> ChooseAsync(string title, string cancel, params string[] choices)
        => await page.DisplayActionSheetAsync(title, cancel, null, choices);

    public Task AlertAsync(string title, string message, string close)
        => page.DisplayAlertAsync(title, message, close);
}
