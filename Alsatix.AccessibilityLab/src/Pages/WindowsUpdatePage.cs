/*
 * Checks a Windows release feed, downloads the chosen update package into its own cache folder,
 * and hands the file to the installer, announcing each stage to the screen reader. The first
 * appearance either runs the feed check or shows a release passed in by the caller. The action
 * button then moves through check, download and install, depending on which of `_release`,
 * `_package` and `_download` are set. `_busy` keeps these steps from overlapping, and `_operation`
 * holds the current cancellation source, which the Cancel button, leaving the page and closing all
 * cancel. Declining records the build and a 24-hour expiry in preferences.
 */
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Alsatix.Client;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

internal sealed class WindowsUpdatePage : ClubPage
{
    /// <summary>
    /// When true, the Later button is hidden and both back and close do nothing, so the user cannot
    /// leave the page.
    /// </summary>
    private readonly bool _required;
    private readonly Label _status = GameStyle.Label("", 17, GameStyle.Muted);
    private readonly Label _details = GameStyle.Label("", 17);
    private readonly ProgressBar _progress = new() { IsVisible = false, AutomationId = "WindowsUpdateProgress" };
    private readonly Button _action;
    private readonly Button _cancel;
    private readonly Button _full;
    private readonly Button _later;
    private WindowsUpdateRelease? _release;
    private WindowsUpdatePackage? _package;
    private CancellationTokenSource? _operation;
    /// <summary>
    /// Set only after a download finishes, so the next action press installs instead of downloading
    /// again.
    /// </summary>
    private string? _download;
    /// <summary>
    /// `_installing` keeps the file from being deleted on disappearing and blocks closing;
    /// `_visible` gates progress updates and spoken announcements.
    /// </summary>
    private bool _started, _busy, _installing, _visible;
    /// <summary>
    /// Highest quarter of progress already spoken, starting at -1 so 0% is announced; values 0, 30
    /// and 40 speak at 0 and 30 only, because 40/25 is still 1.
    /// </summary>
    private int _announced;

    internal WindowsUpdatePage(bool required = false, WindowsUpdateRelease? release = null) : base(L.WindowsUpdate_Title)
    {
        _required = required;
        _release = release;
        Body.MaximumWidthRequest = 680;
        Body.Add(GameStyle.Title(L.WindowsUpdate_Title, 28));
        Body.Add(GameStyle.Label(L.WindowsUpdate_Description));
        Body.Add(_details);
        Body.Add(_status);
        Body.Add(_progress);
        _action = GameStyle.Button(L.WindowsUpdate_Check, "WindowsUpdateActionButton", async () => await DownloadAsync(), false);
        _cancel = GameStyle.Button(L.Common_Cancel, "WindowsUpdateCancelButton", () => _operation?.Cancel(), true);
        _cancel.IsVisible = false;
        // Shown only when the selected package has a nonzero `FromBuild`; it drops any finished
        // download and fetches the release's full installer instead.
        _full = GameStyle.Button(L.WindowsUpdate_Full, "WindowsUpdateFullButton", async () =>
        {
            if (_release is null || _busy) return;
            CleanupDownload();
            _package = _release.Installer;
            Show(_package);
            await BeginDownloadAsync();
        }, true);
        _full.IsVisible = false;
        _later = GameStyle.Button(L.WindowsUpdate_Later, "WindowsUpdateLaterButton", async () => await ClosePageAsync(), true);
        _later.IsVisible = !required;
        Body.Add(_action); Body.Add(_cancel); Body.Add(_full); Body.Add(_later);
        Body.Add(GameStyle.Button(L.WindowsRelease_AboutDownload, "WindowsUpdateWebDownloadButton", async () =>
        { try { await Browser.OpenAsync(ClientBuild.DownloadUrl, BrowserLaunchMode.External); } catch (Exception ex) { AppFaultLog.Record("Window update web download", ex); Announce(L.WindowsRelease_OpenFailed); } }, true));
        ScreenReaderFocus.FocusIntent(_action, 600);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing(); _visible = true;
        // The flag is set before awaiting, so appearing again never starts a second check.
        if (_started) return; _started = true;
        if (_release is null) await CheckAsync(); else Show();
    }

    protected override void OnDisappearing()
    {
        _visible = false; _operation?.Cancel();
        // A file already handed to the installer is kept.
        if (!_installing) CleanupDownload();
        base.OnDisappearing();
    }

    protected override bool OnBackButtonPressed()
    { if (!_required && !_installing) _ = ClosePageAsync(); return true; }

    private async Task ClosePageAsync()
    {
        if (_required || _installing) return;
        _operation?.Cancel();
        if (_release is not null)
        {
            Preferences.Default.Set(PreferenceKeys.WindowsDeclinedBuild, _release.Build);
            Preferences.Default.Set(PreferenceKeys.WindowsDeclinedUntil,
                DateTimeOffset.UtcNow.AddHours(24).ToUnixTimeSeconds());
        }
        await Navigation.PopAsync();
    }

    private void Show()
    {
        // A release that is not newer than the running build is cleared, so the next action press
        // checks the feed again.
        if (_release!.Build <= ClientBuild.Number)
        {
            _release = null;
            _status.Text = _required ? L.WindowsUpdate_Failed : L.WindowsUpdate_Current;
            _action.Text = L.WindowsUpdate_Check;
            return;
        }
        _package = _release.Select(ClientBuild.Number, WindowsUpdates.RegisteredPackage());
        Show(_package);
    }

    private void Show(WindowsUpdatePackage package)
    {
        // Size is shown in MiB to one decimal, e.g. 15728640 bytes gives 15.0.
        _details.Text = L.WindowsUpdate_Available(_release!.Version, Math.Round(package.Bytes / 1048576.0, 1));
        _status.Text = _required ? L.RequiredUpdate_Message : L.WindowsUpdate_Ready;
        _action.Text = L.WindowsUpdate_Download;
        _full.IsVisible = package.FromBuild > 0;
    }

    private async Task CheckAsync()
    {
        if (_busy) return;
        SetBusy(true);
        _status.Text = L.WindowsUpdate_Checking;
        // The check is limited to 20 seconds and is stored in `_operation` so leaving the page
        // cancels it.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        _operation = timeout;
        try
        {
            using var client = WindowsUpdates.CreateRedirectSafeClient();
            _release = await WindowsUpdateFeed.FetchAsync(client, timeout.Token);
            Show();
        }
        catch (Exception exception) { AppFaultLog.Record("Window update check", exception); Announce(L.WindowsUpdate_Failed); }
        finally { _operation = null; SetBusy(false); }
    }

    private async Task DownloadAsync()
    {
        if (_busy) return;
        // With no finished download, this checks the feed if no release is known, otherwise starts
        // the download; the install branch runs only with both a file and a package.
        if (_download is null || _package is null) { if (_release is null) await CheckAsync(); else await BeginDownloadAsync(); return; }
        SetBusy(true);
        // On success `_busy` and `_installing` stay true, so the controls remain disabled and the
        // file is not cleaned up.
        try { _installing = true; await WindowsUpdates.InstallAsync(_download, _package); }
        catch (Exception exception)
        { _installing = false; AppFaultLog.Report("Window update handoff", exception); CleanupDownload(); Announce(L.WindowsUpdate_Failed); _action.Text = L.WindowsUpdate_Download; SetBusy(false); }
    }

    private async Task BeginDownloadAsync()
    {
        if (_busy || _package is null) return;
        SetBusy(true);
        _cancel.IsVisible = true; _progress.IsVisible = true; _progress.Progress = 0; _announced = -1;
        // A fresh GUID folder per attempt keeps retries from colliding with leftover files.
        var directory = Path.Combine(FileSystem.Current.CacheDirectory, "WindowsUpdates", Guid.NewGuid().ToString("N"));
        var target = Path.Combine(directory, Path.GetFileName(new Uri(_package.Url).AbsolutePath));
        // The same source is the 30-minute limit and the Cancel button's target through
        // `_operation`.
        using var download = _operation = new CancellationTokenSource(TimeSpan.FromMinutes(30));
        try
        {
            Directory.CreateDirectory(directory);
            using var client = WindowsUpdates.CreateRedirectSafeClient();
            var progress = new Progress<int>(value =>
            {
                // Reports arriving after the page is hidden, or from an operation that has been
                // replaced, are ignored.
                if (!_visible || _operation != download) return;
                _progress.Progress = value / 100d; _status.Text = L.WindowsUpdate_Progress(value);
                if (value / 25 > _announced) { _announced = value / 25; SemanticScreenReader.Default.Announce(_status.Text); }
            });
            // If `_download` is still null afterwards, the finally block deletes the partial file
            // and its folder.
            await WindowsUpdateFeed.DownloadAsync(client, _package, target, progress, download.Token);
            // A cancel that lands after the download returns still discards the file.
            download.Token.ThrowIfCancellationRequested();
            _download = target; _action.Text = L.WindowsUpdate_Install;
            Announce(L.WindowsUpdate_Verified);
        }
        catch (OperationCanceledException) { Announce(L.WindowsUpdate_Cancelled); }
        catch (Exception exception) { AppFaultLog.Record("Window update download", exception); Announce(L.WindowsUpdate_Failed); }
        finally { _operation = null; _cancel.IsVisible = false; SetBusy(false); if (_download is null) try { if (File.Exists(target)) File.Delete(target); if (Directory.Exists(directory)) Directory.Delete(directory); } catch (IOException ex) { AppFaultLog.Report("Window update cleanup", ex); } }
    }

    private void SetBusy(bool value)
    {
        // Cancel is left enabled so it can stop a running download.
        _busy = value; _action.IsEnabled = !value; _full.IsEnabled = !value; _later.IsEnabled = !value;
    }

    private void Announce(string value)
    {
        _status.Text = value;
        // The status text always updates, but it is spoken only while the page is visible.
        if (_visible) SemanticScreenReader.Default.Announce(value);
    }

    private void CleanupDownload()
    {
        // The path is cleared before deleting, so a later call does nothing; IO failures are
        // swallowed and may leave the folder behind.
        var path = _download; if (path is null) return; _download = null;
        try { File.Delete(path); Directory.Delete(Path.GetDirectoryName(path)!); }
        catch (IOException) { }
    }
}
