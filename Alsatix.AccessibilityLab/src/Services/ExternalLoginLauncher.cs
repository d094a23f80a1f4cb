/*
 * Runs the loopback sign-in flow and gives it a step that opens the provider address in the
 * platform's system-preferred browser. If the browser cannot be opened, a user-facing error with a
 * localized message is thrown.
 */
using Microsoft.Maui.ApplicationModel;
using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Completes the reusable MAUI provider flow with the platform's preferred browser.
/// </summary>
public sealed class ExternalLoginLauncher : IExternalLoginLauncher
{
    public async Task<IReadOnlyDictionary<string, string>> LaunchAsync(
        Func<string, Task<string>> begin, string state, CancellationToken ct)
    {
        return await new LoopbackExternalLoginLauncher(async uri =>
        {
            if (!await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred))
                throw UserFacingError.Create(L.Login_BrowserUnavailable);
        }).LaunchAsync(begin, state, ct);
    }
}
