/*
 * Prompts the player, once per window, to choose a profile gender when the server enables gender
 * visibility and none is selected yet. Window lifecycle events, shell navigation and
 * online-service changes all funnel into Check, which queues CheckAsync on the main thread.
 * Activation flags (_foreground, _disposed) and an overlap guard (_checking, _again) are shared
 * across those entry points. Destroying unhooks every handler.
 */
using System.ComponentModel;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

internal sealed class ProfileGenderSetupSession
{
    private readonly Microsoft.Maui.Controls.Window _window;
    private LabShell? _shell;
    private bool _foreground;
    private bool _checking;
    private bool _disposed;
    private bool _again;
    /// <summary>
    /// Server and player pairs that need no prompt, because the feature is off, a gender is already
    /// set or setup finished. Kept only for this session's lifetime.
    /// </summary>
    private readonly HashSet<(Uri Server, Guid Player)> _complete = [];
    private ProfileGenderSetupSession(Microsoft.Maui.Controls.Window window)
    {
        _window = window;
        window.Created += Check;
        window.Activated += Check;
        window.Resumed += Check;
        window.Deactivated += Away;
        window.Stopped += Away;
        window.Destroying += Destroy;
        window.PropertyChanged += Window;
        OnlineServices.Current.Changed += Check;
    }
    /// <summary>
    /// The instance is not stored; the window's event subscriptions keep it alive until Destroy
    /// removes them.
    /// </summary>
    internal static void Start(Microsoft.Maui.Controls.Window window) => new ProfileGenderSetupSession(window);
    private void Window(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(Microsoft.Maui.Controls.Window.Page)) return;
        // Moves the Navigated subscription to the new page, so only the current shell triggers
        // checks.
        if (_shell is not null) _shell.Navigated -= Route;
        _shell = _window.Page as LabShell;
        if (_shell is not null) _shell.Navigated += Route;
        Check();
    }
    private void Route(object? sender, Microsoft.Maui.Controls.ShellNavigatedEventArgs e) => Check();
    /// <summary>
    /// Only these window-level events mark the window as foreground; navigation and page changes
    /// just re-run the check.
    /// </summary>
    private void Check(object? sender, EventArgs e)
    {
        _foreground = true;
        Check();
    }
    private void Away(object? sender, EventArgs e) => _foreground = false;
    /// <summary>
    /// Events can arrive on any thread, so the check is always marshalled to the main thread before
    /// it reads or changes UI and flags.
    /// </summary>
    private void Check() => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(Run);
    private async Task CheckAsync()
    {
        if (_disposed || !_foreground) return;
    // A check that arrives mid-run is not dropped; it is replayed once from the finally block.
    if (_checking)
        {
            _again = true;
            return;
        }
        if (_window.Page is not LabShell page ||
        page.Navigation.ModalStack.Count > 0 || PrivateCallSession.Current?.Busy == true) return;
    var services = OnlineServices.Current;
        _checking = true;
    try
        {
            await services.InitializeAsync();
            // Captures the signed-in identity so later awaits can detect an account or server
            // switch.
            if (services.Player?.PlayerId is not { } actor || services.Server is not { } server ||
                services.LoginExpired || _complete.Contains((server, actor))) return;
            using var growth = new GrowthClient(server, async () =>
            {
                string? token = await services.AccessTokenAsync();
                // Withholds the token if the session changed since the check began, so the request
                // cannot run under a different player.
                return services.Player?.PlayerId == actor && services.Server == server ? token : null;
            });
            var growthState = await growth.ReadAsync();
            // Re-validates after the network await, because the window or account may have changed
            // meanwhile.
            if (_disposed || !_foreground || services.Player?.PlayerId != actor ||
                services.Server != server || growthState.Profile.PlayerId != actor) return;
            if (!growthState.Capabilities.ProfileGenderVisibilityEnabled ||
                ProfileGender.IsSelected(growthState.Profile.Gender))
            {
                _complete.Add((server, actor));
                return;
            }
            // Repeats the modal and call test, since either may have started during the read.
            if (page.Navigation.ModalStack.Count > 0 || PrivateCallSession.Current?.Busy == true) return;
            var setup = new ProfileGenderSetupPage(actor);
            await page.Navigation.PushModalAsync(setup);
            // A cancelled or failed setup is left unrecorded, so the next trigger prompts again.
            if (await setup.Completion) _complete.Add((server, actor));
        }
        catch (Exception error) { AppFaultLog.Record("Presentation.ProfileGenderSetup", error); }
        finally
        {
            _checking = false;
            // Any number of overlapping triggers collapse into this one re-run.
            if (_again)
            {
                _again = false;
                Check();
            }
        }
    }
    private void Destroy(object? sender, EventArgs e)
    {
        _disposed = true;
        _window.Created -= Check;
        _window.Activated -= Check;
        _window.Resumed -= Check;
        _window.Deactivated -= Away;
        _window.Stopped -= Away;
        _window.Destroying -= Destroy;
        _window.PropertyChanged -= Window;
        OnlineServices.Current.Changed -= Check;
        if (_shell is not null) _shell.Navigated -= Route;
    }
    private async void Run() => await CheckAsync();
}
