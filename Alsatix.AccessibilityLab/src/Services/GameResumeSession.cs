/*
 * Watches one window's foreground state and the shared online and connectivity signals to drive
 * recovery of the current platform session. Coming to the foreground, or regaining internet access
 * while in the foreground, starts Resume. Resume runs one recovery at a time and records its
 * start, completion, cancellation or fault under a fresh correlation id. Going to the background
 * cancels that recovery and marks the platform interrupted. Evaluate cancels the recovery if the
 * platform session is replaced or login expires.
 */
using System.Diagnostics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Alsatix.Client;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Recovers the platform session when the window returns to the foreground or the
/// network comes back, and interrupts it when the window goes to the background.</summary>
internal sealed class GameResumeSession {
    private CancellationTokenSource? _work;
    /// <summary>
    /// Starts false, so the first Activated or Resumed event triggers a recovery.
    /// </summary>
    private bool _foreground;
    private PlatformSession? _recovering;
    private GameResumeSession(Window window) {
        window.Deactivated += Background; window.Stopped += Background;
        window.Activated += Foreground; window.Resumed += Foreground;
        OnlineServices.Current.Changed += Changed; Connectivity.Current.ConnectivityChanged += Connected;
        window.Destroying += Closed;
    }
    public static void Attach(Window window) => new GameResumeSession(window);
    private void Background(object? sender, EventArgs e) {
        // Deactivated and Stopped can both fire; only the first of them acts.
        if (!_foreground) return;
        _foreground = false; _work?.Cancel(); OnlineServices.Current.Platform?.Interrupted();
    }
    private void Foreground(object? sender, EventArgs e) {
        if (_foreground) return; _foreground = true; Resume(nameof(Foreground));
    }
    private void Connected(object? sender, ConnectivityChangedEventArgs e) {
        // Other access levels are ignored, and the callback moves to the main thread, where the
        // foreground flag is read.
        if (e.NetworkAccess == NetworkAccess.Internet) MainThread.BeginInvokeOnMainThread(Restored);
    }
    private void Changed() => MainThread.BeginInvokeOnMainThread(Evaluate);
    private async void Resume(string reason) {
        OnlineServices.Current.NudgeAccessRecovery();
        PlatformSession? session = OnlineServices.Current.Platform;
        // Access recovery is nudged even when no session exists or login has expired; in those
        // cases nothing more runs.
        if (session is null || OnlineServices.Current.LoginExpired) return;
        // A newer Resume cancels the older run, whose finally then leaves the fields alone because
        // _work no longer matches it.
        _work?.Cancel();
        using CancellationTokenSource work = new();
        _work = work; _recovering = session;
        string correlation = Guid.NewGuid().ToString("D");
        long startedAt = Stopwatch.GetTimestamp();
        DeviceDiagnostics.Record("session-recovery-start", null, correlation, ("application.reason", reason),
            ("connection.state", session.ConnectionState));
        try {
            await session.RecoverFromInterruptionAsync(work.Token, correlation);
            // Success is reported only when the session has stopped recovering and this run was
            // not cancelled.
            DeviceDiagnostics.Record("session-recovery-complete", null, correlation, ("application.reason", reason),
                ("connection.state", session.ConnectionState),
                ("recovery.success", !session.IsRecoveringFromInterruption && !work.IsCancellationRequested),
                ("peer.elapsed_ms", (long)Stopwatch.GetElapsedTime(startedAt).TotalMilliseconds));
        } catch (OperationCanceledException) {
            DeviceDiagnostics.Record("session-recovery-cancelled", null, correlation, ("peer.elapsed_ms",
                (long)Stopwatch.GetElapsedTime(startedAt).TotalMilliseconds));
        } catch (Exception exception) {
            DeviceDiagnostics.Fault("session-recovery-transport", exception, correlation);
        } finally {
            if (_work == work) { _work = null; _recovering = null; }
        }
    }
    private void Restored() {
        if (_foreground) Resume(nameof(Restored));
    }
    private void Closed(object? sender, EventArgs e) {
        // Closing acts as a move to the background first, then detaches from the shared online and
        // connectivity events.
        Background(null, EventArgs.Empty);
        OnlineServices.Current.Changed -= Changed; Connectivity.Current.ConnectivityChanged -= Connected;
    }
    private void Evaluate() {
        // A recovery is cancelled when its session is no longer the current platform or once login
        // has expired.
        if (_recovering is not null && (!ReferenceEquals(_recovering, OnlineServices.Current.Platform)
            || OnlineServices.Current.LoginExpired)) _work?.Cancel();
    }
}
