using System.ComponentModel;
using System.Net.Http.Json;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

// One session per window. It owns no UI itself: it reacts to the window (checking when it is created
// or resumed, stopping with it), rechecks about every two minutes while the app is in use, and a
// required update sends every Page to the one platform-specific gate until the check confirms the
// build is current again.
internal sealed partial class AppUpdateSession
{
    // Last known platform minimum, so a check that cannot reach the service keeps its previous
    // behavior across restarts instead of opening the app while unable to learn anything. Stored
    // per platform.
    private static string SavedMinimum => OperatingSystem.IsWindows() ? SavedMinimumWindows : SavedMinimumMacOs;
    private const string SavedMinimumWindows = "update.minimum-build.windows";
    private const string SavedMinimumMacOs = "update.minimum-build.macos";

    private readonly Microsoft.Maui.Controls.Window _window;
    private readonly Microsoft.Maui.Dispatching.IDispatcherTimer _timer;

    private bool _checking;
    private bool _forced;
    private Microsoft.Maui.Controls.Page? _previous;
    private Microsoft.Maui.Controls.Page? _page;

    private AppUpdateSession(Microsoft.Maui.Controls.Window window)
    {
        _window = window;
        _timer = window.Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMinutes(2);
        _timer.Tick += async (_, _) => await CheckNowAsync();

        window.Created += async (_, _) =>
        {
            await CheckNowAsync();
            _timer.Start();
        };
        window.Resumed += async (_, _) =>
        {
            await CheckNowAsync();
            _timer.Start();
        };
        window.Stopped += (_, _) => _timer.Stop();
        _window.PropertyChanged += OnWindowPropertyChanged;
        window.Destroying += (_, _) =>
        {
            _timer.Stop();
            ClientBuild.UpdateRequired -= OnUpdateRequired;
            _window.PropertyChanged -= OnWindowPropertyChanged;
        };

        ClientBuild.UpdateRequired += OnUpdateRequired;

        // A minimum saved above the build blocks at once, before any check has answered.
        if (Preferences.Default.Get(SavedMinimum, 0) > ClientBuild.Number)
        {
            BlockForUpdate();
        }
    }

    // Attaches a session to a window; the window's events keep it alive.
    public static void Start(Microsoft.Maui.Controls.Window window)
    {
        new AppUpdateSession(window);
    }

    // Once the shell is shown on Windows, a check follows two seconds later.
    private void OnWindowPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (OperatingSystem.IsWindows() && e.PropertyName == nameof(Window.Page) && _window.Page is LabShell)
        {
            _window.Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(2), async () => await CheckNowAsync());
        }
    }

    // A live policy may arrive from any thread and window lifetime ends the session.
    private void OnUpdateRequired()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            _forced = true;
            BlockForUpdate();
            await CheckNowAsync();
        });
    }

    // The current Page is replaced by the platform's update gate and remembered for when the build
    // is current again. Shown only once; later calls leave the gate in place.
    private void BlockForUpdate()
    {
        if (_page != null)
        {
            return;
        }

        _previous = _window.Page;
        _page = OperatingSystem.IsWindows()
            ? new WindowsUpdatePage(required: true)
            : new RequiredUpdatePage(CheckNowAsync);
        _window.Page = _page;
    }

    private async Task CheckNowAsync()
    {
        if (_checking)
        {
            return;
        }

        _checking = true;
        try
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            {
                BaseAddress = ServiceEndpoint.Current,
                Timeout = TimeSpan.FromSeconds(10),
            };
            var policy = await ClientReleaseFetch.FetchAsync(http, ex => AppFaultLog.Record(AppText.AppFaultLogFile, ex));
            if (policy is not null)
            {
                Preferences.Default.Set(SavedMinimum, policy.MinimumBuild);
                _forced = policy.RequiresUpdate(ClientBuild.Number);
                if (_forced)
                {
                    BlockForUpdate();
                }
                else if (_page != null)
                {
                    _window.Page = _previous ?? new WelcomePage();
                    _page = null;
                    _previous = null;
                }
                else if (OperatingSystem.IsWindows())
                {
                    await WindowsUpdates.CheckAsync(_window);
                }
            }
            else if (_forced || Preferences.Default.Get(SavedMinimum, 0) > ClientBuild.Number)
            {
                BlockForUpdate();
                (_page as RequiredUpdatePage)?.ShowRetryFailure();
            }
        }
        catch (Exception ex)
        {
            AppFaultLog.Record(AppText.AppFaultLogPrefix, ex);
            if (_forced || Preferences.Default.Get(SavedMinimum, 0) > ClientBuild.Number)
            {
                // A previously read minimum is no weaker for a failed read.
                BlockForUpdate();
                (_page as RequiredUpdatePage)?.ShowRetryFailure();
            }
        }
        finally
        {
            _checking = false;
        }
    }
}
