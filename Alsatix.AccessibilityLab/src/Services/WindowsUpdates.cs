/*
 * Offers newer releases from a feed and installs a downloaded package. CheckAsync makes at most
 * one attempt per 15 minutes. It checks Eligible both before and after the fetch, because the UI
 * can change while waiting, and then pushes a WindowsUpdatePage onto the current shell page. A
 * stored build number paired with a future Unix time suppresses the offer for that one build.
 * InstallAsync checks a file's length and SHA-256 against the package, starts it with fixed
 * arguments, then quits the app. RegisteredPackage matches registry values under the current user
 * against this build and install folder.
 */
using Alsatix.Client;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Pages;
using Windows.System;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Alsatix.AccessibilityLab.Services;

internal static class WindowsUpdates
{
    /// <summary>
    /// Starts at the default value, so the first call is not throttled.
    /// </summary>
    static DateTimeOffset _nextOfferCheck;

    /// <summary>
    /// Redirect responses are returned to the caller instead of followed, and the infinite timeout
    /// leaves time limits to cancellation tokens.
    /// </summary>
    internal static HttpClient CreateRedirectSafeClient() =>
        new(new HttpClientHandler { AllowAutoRedirect = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

    internal static async Task CheckAsync(Window window)
    {
        if (!OperatingSystem.IsWindows() ||
            DateTimeOffset.UtcNow < _nextOfferCheck ||
            !Eligible(window))
            return;
        // Set before the fetch, so a failed or timed-out attempt also waits 15 minutes.
        _nextOfferCheck = DateTimeOffset.UtcNow.AddMinutes(15);
        try
        {
            using var client = CreateRedirectSafeClient();
            using var source = new CancellationTokenSource(
                TimeSpan.FromSeconds(15));
            var release = await WindowsUpdateFeed.FetchAsync(
                client,
                source.Token);
            // && binds tighter than ||, so the stored pair forms one condition. Only builds above
            // 49 are offered. With 52 stored and its time still in the future, a feed build of 52
            // is skipped, while 53 is offered.
            if (release.Build <= 49 ||
                !Eligible(window) ||
                Preferences.Default.Get(ada.ctq.SX(), 0) == release.Build &&
                Preferences.Default.Get(ada.ctq.Sx(), 0L) >
                    DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                return;
            // The cast to Shell holds because Eligible has just confirmed the page is a LabShell.
            await ((Shell)window.Page!).CurrentPage.Navigation.PushAsync(
                new WindowsUpdatePage(false, release));
        }
        catch (Exception ex)
        {
            // Every failure, including the 15-second timeout, is logged and swallowed, so a check
            // never disturbs the caller.
            AppFaultLog.Record(ada.ctq.SY(), ex);
        }
    }

    /// <summary>Offer Update only after an unrelated modal, menu, or flyout has ended.</summary>

    static bool Eligible(Window window)
    {
        // Never replace a page that owns an open session or any inner
        // navigation.
        if (window.Page is not LabShell shell ||
            shell.Navigation.ModalStack.Count != 0 ||
            shell.CurrentPage is not (LobbyPage or ProfilePage) ||
            shell.Items.SelectMany(item => item.Items).Any(section =>
                section.Navigation.NavigationStack.Count > 1) ||
            CouncilCarrySession.Current is { Present: true } ||
            OnlineServices.Current.Platform?.TableBinding is not null)
            return false;
        // Needs the native WinUI window and its XamlRoot; any open popup there, such as a menu or
        // flyout, blocks the offer.
        return window.Handler?.PlatformView is Microsoft.UI.Xaml.Window { Content.XamlRoot: { } root } &&
            VisualTreeHelper.GetOpenPopupsForXamlRoot(root).Count == 0;
    }

    internal static bool RegisteredPackage()
    {
        // The 64-bit view is read regardless of process bitness.
        using var hive = RegistryKey.OpenBaseKey(
            RegistryHive.CurrentUser,
            RegistryView.Registry64);
        using var key = hive.OpenSubKey(ada.ctq.Dk());
        // A missing key gives false. Both paths are made absolute, stripped of trailing separators
        // and compared case-insensitively.
        return key?.GetValue(ada.ctq.DL()) as string ==
            $"{ada.ctq.Dl()}{49}" &&
            key.GetValue(ada.ctq.DM()) is string text &&
            String.Equals(
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(text)),
                Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory),
                StringComparison.OrdinalIgnoreCase);
    }

    internal static async Task InstallAsync(
        string file,
        WindowsUpdatePackage package)
    {
        // The stream stays open until the method ends, after Process.Start, so FileShare.Read
        // keeps other writers out until the installer has been launched.
        using var stream = new FileStream(
            file,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read);
        var hash = await SHA256.HashDataAsync(stream);
        // Convert.FromHexString throws on malformed hex. A mismatch in length or hash throws
        // before anything is started.
        if (stream.Length != package.Bytes ||
            !CryptographicOperations.FixedTimeEquals(
                hash,
                Convert.FromHexString(package.Sha256)))
            throw new InvalidDataException(ada.ctq.St());
        var start = new ProcessStartInfo(file)
        {
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(file)!
        };
        start.ArgumentList.Add(ada.ctq.SU());
        start.ArgumentList.Add(ada.ctq.Su());
        start.ArgumentList.Add(ada.ctq.SV());
        // The last argument depends on whether the app layout is right-to-left.
        start.ArgumentList.Add(LanguageSettings.Direction == Microsoft.Maui.FlowDirection.RightToLeft ? ada.ctq.SW() : ada.ctq.Sv());
        // A null result from Process.Start becomes an IOException, so the app only quits once a
        // process has been started.
        using var process = Process.Start(start) ?? throw new IOException(ada.ctq.Sw());
        Microsoft.Maui.Controls.Application.Current?.Quit();
    }
}
