/*
 * Keeps one window on an update page while the release policy says this build is too old, and lets
 * the window go again once the policy allows the build. Checks run when the window is created or
 * resumed, through AuthThrottle after account restoration. On Windows, a check also runs two
 * seconds after the shell property change. A ClientBuild.UpdateRequired signal blocks the window
 * at once and starts a two-minute timer. The last known minimum build is kept in preferences, so a
 * build below it is blocked at startup before any check succeeds.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using System.ComponentModel;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

internal sealed class AppUpdateSession
{
    /// <summary>
    /// The preference key for the last minimum build differs between Windows and other platforms.
    /// </summary>
    static string SavedMinimum => OperatingSystem.IsWindows() ? afa.dav.BC() : afa.dav.Bb();

    readonly Window _window;
    readonly IDispatcherTimer _timer;
    /// <summary>
    /// Drops a check that starts while another is still waiting on the fetch.
    /// </summary>
    bool _checking;
    /// <summary>
    /// Set by a required-update signal or by the policy; while true, a failed check keeps the
    /// update page up.
    /// </summary>
    bool _forced;
    /// <summary>
    /// The page shown before blocking, restored once the policy no longer requires an update.
    /// </summary>
    Page? _previous;
    Page? _page;

    AppUpdateSession(Window window)
    {
        _window = window;
        _timer = window.Dispatcher.CreateTimer();
        // Only ForceAsync starts this timer; Stopped halts it, and resuming does not restart it.
        _timer.Interval = TimeSpan.FromMinutes(2);
        _timer.Tick += async (_, _) => await AuthThrottle.AfterAccountRestorationAsync(CheckAsync);
        window.Created += async (_, _) => await AuthThrottle.AfterAccountRestorationAsync(CheckAsync);
        window.Resumed += async (_, _) => await AuthThrottle.AfterAccountRestorationAsync(CheckAsync);
        window.Stopped += (_, _) => _timer.Stop();
        window.PropertyChanged += Shell;
        window.Destroying += End;
        ClientBuild.UpdateRequired += Required;
        // Blocks before the first check completes when an earlier run stored a minimum above this
        // build.
        if (Preferences.Default.Get(SavedMinimum, 0) > ClientBuild.Value) Block();
    }

    public static void Start(Window window)
    {
        // No reference is kept here; the handlers registered on the window and on ClientBuild keep
        // the instance alive.
        new AppUpdateSession(window);
    }

    void Shell(object? _, PropertyChangedEventArgs e)
    {
        if (!OperatingSystem.IsWindows() || e.PropertyName != afa.dav.Bc() || _window.Page is not LabShell) return;
        _window.Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(2), () => _ = CheckAsync());
    }

    /// <summary>
    /// The page swap is marshalled to the main thread before blocking.
    /// </summary>
    void Required() => MainThread.BeginInvokeOnMainThread(ForceAsync);

    void Block()
    {
        // Repeated calls keep the first saved page, so the update page is never saved as the
        // previous one.
        if (_page is not null) return;
        _previous = _window.Page;
        _page = OperatingSystem.IsWindows()
            ? new WindowsUpdatePage(true)
            : new RequiredUpdatePage(CheckAsync);
        _window.Page = _page;
    }

    async Task CheckAsync()
    {
        if (_checking) return;
        _checking = true;
        try
        {
            try
            {
                // Redirects are not followed, and a check gives up after ten seconds.
                using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
                {
                    BaseAddress = ServiceEndpoint.Production,
                    Timeout = TimeSpan.FromSeconds(10)
                };
                var policy = await ClientReleaseFetch.FetchAsync(http, ex => AppFaultLog.Write(afa.dav.Qa(), ex));
                // A null policy means the fetch failed, and the app stays blocked only if it
                // already had reason to be.
                if (policy is null)
                {
                    if (_forced || Preferences.Default.Get(SavedMinimum, 0) > ClientBuild.Value)
                    {
                        Block();
                        (_page as RequiredUpdatePage)?.ShowRetryFailure();
                    }
                    return;
                }
                // Stored before deciding, so the next launch can block even without a connection.
                Preferences.Default.Set(SavedMinimum, policy.MinimumBuild);
                _forced = policy.RequiresUpdate(ClientBuild.Value);
                if (_forced)
                {
                    Block();
                    return;
                }
                // The update is no longer required, so the saved page comes back, or a WelcomePage
                // if there was none.
                if (_page is not null)
                {
                    _window.Page = _previous ?? new WelcomePage();
                    _page = null;
                    _previous = null;
                    return;
                }
                // Windows gets its own update check only when nothing is blocked.
                if (OperatingSystem.IsWindows()) await WindowsUpdates.CheckAsync(_window);
            }
            catch (Exception ex)
            {
                AppFaultLog.Write(afa.dav.QB(), ex);
                if (_forced || Preferences.Default.Get(SavedMinimum, 0) > ClientBuild.Value)
                {
                    Block();
                    (_page as RequiredUpdatePage)?.ShowRetryFailure();
                }
            }
        }
        finally { _checking = false; }
    }

    async void ForceAsync()
    {
        // Blocks before the check so the page shows even if the fetch fails; a policy that no
        // longer requires the update clears _forced and lifts the block.
        _forced = true;
        Block();
        await CheckAsync();
        _timer.Start();
    }

    void End(object? sender, EventArgs e)
    {
        _timer.Stop();
        // Unsubscribing the static event lets the session be collected along with its window.
        ClientBuild.UpdateRequired -= Required;
        _window.PropertyChanged -= Shell;
    }
}
