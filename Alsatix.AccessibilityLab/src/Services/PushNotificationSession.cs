/*
 * Keeps this device's push-notification registration in step with the signed-in player and server,
 * and opens the call or chat that a tapped notification points to. Attach hooks window events, a
 * three-second timer and the online-services change event into IdentityChanged. IdentityChanged
 * bumps a generation counter whenever the player or server changes, then starts RegisterAsync when
 * allowed. RegisterAsync re-checks generation, player and server after each await and drops its
 * work if any of them moved. Open queues one pending notification, which OpenPendingInternalAsync
 * consumes once the shell page shows; a separate open generation lets DiscardOpenedCall cancel it.
 * All state is static and shared across these calls.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Collections.Concurrent;
using Alsatix.AccessibilityLab.Pages;

namespace Alsatix.AccessibilityLab.Services;

internal static class PushNotificationSession
{
    private static Window? _window;
    private static bool _registering;
    private static bool _opening;
    private static bool _unregistering;
    private static bool _initializingIdentity;
    private static bool _identityLoaded;
    private static Guid? _identityActor;
    private static Uri? _identityServer;
    /// <summary>
    /// Raised on every identity change and on unregister; async work captures it and gives up once
    /// it differs.
    /// </summary>
    private static int _generation;
    private static int _openGeneration;
    private static Guid? _openingCall;
    /// <summary>
    /// Earliest time a registration may start: MinValue allows it at once, start and unregister
    /// push it 5 minutes out, success pushes it 6 hours out.
    /// </summary>
    private static DateTimeOffset _nextRegistration;
    /// <summary>
    /// Holds only the latest notification to open; a later Open overwrites an earlier one.
    /// </summary>
    private static (Guid Id, Guid CallerId, Guid? CallId, bool Resume)? _pending;
    internal static Guid DeviceId
    {
        get
        {
            // Reuses the stored id when it parses, else creates and stores a new one, so the id
            // stays the same across launches.
            if (Guid.TryParse(Preferences.Default.Get<string?>(ada.ctq.cj(), ada.ctq.an(), null), out var id)) return id;
            id = Guid.NewGuid();
            Preferences.Default.Set(ada.ctq.cj(), id.ToString()); return id;
        }
    }
    internal static void Attach(Window window)
    {
        _window = window;
        NotificationActivity.Attach(window);
        TournamentNotificationSession.Attach(window);
        _ = new NotificationPreferencesSession(window);
        OnlineServices.Current.Changed += () => MainThread.BeginInvokeOnMainThread(IdentityChanged);
        // Resuming clears the backoff so registration is retried at once, then tries any queued
        // open.
        window.Resumed += (_, _) => { _nextRegistration = DateTimeOffset.MinValue; IdentityChanged(); _ = OpenPendingInternalAsync(); };
        // The callback returns false once Destroying has cleared _window, which stops the timer.
        window.Dispatcher.StartTimer(TimeSpan.FromSeconds(3), () => { IdentityChanged(); if (_pending != null) _ = OpenPendingInternalAsync(); _ = TournamentNotificationSession.OpenPendingAsync(window); _ = NotificationNavigation.OpenPendingAsync(window); return _window != null; });
        window.Destroying += (_, _) => _window = null;
        IdentityChanged();
    }
    private static void IdentityChanged()
    {
        var online = OnlineServices.Current;
        // Before online services are initialized, at most one initialization is started; it calls
        // back here when done.
        if (!online.Initialized) { if (!_initializingIdentity) _ = InitializeIdentityAsync(); return; }
        Guid? actor = online.LoginExpired ? null : online.Player?.PlayerId;
        if (!_identityLoaded || actor != _identityActor || online.Server != _identityServer)
        {
            // The stored registration marker survives only the first load, and only when it names
            // the restored player. For example, a restart with the same player keeps it, while a
            // player switch removes it so the next registration rewrites it.
            var wasLoaded = !_identityLoaded && actor is Guid restored && Preferences.Default.Get<string?>(ada.ctq.cK(), ada.ctq.an(), null) == restored.ToString();
            _identityLoaded = true; _generation++; _identityActor = actor; _identityServer = online.Server; _nextRegistration = DateTimeOffset.MinValue;
            if (!wasLoaded) Preferences.Default.Remove(ada.ctq.cK());
        }
        // No registration without a player, while a register or unregister is running, or before
        // the backoff time.
        if (actor is null || _registering || _unregistering || DateTimeOffset.UtcNow < _nextRegistration) return;
        _ = RegisterAsync(null);
    }

    private static async Task InitializeIdentityAsync()
    {
        _initializingIdentity = true;
        try { await OnlineServices.Current.InitializeAsync(); IdentityChanged(); }
        catch (Exception error) { AppFaultLog.Report(ada.ctq.Rz(), error); }
        finally { _initializingIdentity = false; }
    }

    internal static async Task RegisterAsync(string? token)
    {
        var generation = _generation;
        var online = OnlineServices.Current;
        Guid? actor = online.LoginExpired ? null : online.Player?.PlayerId;
        var server = online.Server;
        if (generation != _generation || actor != _identityActor || server != _identityServer || actor is null || _registering || _unregistering || DateTimeOffset.UtcNow < _nextRegistration) return;
        // Setting the flag and backoff before any await blocks concurrent starts, and a failed
        // attempt still waits 5 minutes.
        _registering = true; _nextRegistration = DateTimeOffset.UtcNow.AddMinutes(5);
        var request = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        try
        {
            token ??= await PushNotificationDevice.RegisterAsync();
            // After each await the player, server, login state and generation are checked again,
            // so a result for an old identity is discarded.
            if (generation != _generation || actor != online.Player?.PlayerId || server != online.Server || online.LoginExpired || token is null) { _registering = false; return; }
            string? auth = await online.AccessTokenAsync(request.Token);
            if (generation != _generation || actor != online.Player?.PlayerId || server != online.Server || online.LoginExpired || auth is null) { _registering = false; return; }
            using var social = online.GetSocialClient();
            var result = await social!.RegisterPushAsync(new(DeviceId, token), request.Token);
            if (generation != _generation || actor != online.Player?.PlayerId || server != online.Server || online.LoginExpired) { _registering = false; return; }
            if (result.Registered) Preferences.Default.Set(ada.ctq.cK(), actor.Value.ToString()); else Preferences.Default.Remove(ada.ctq.cK());
            _registering = false; _nextRegistration = DateTimeOffset.UtcNow.AddHours(6);
        }
        catch (Exception error) { DeviceDiagnostics.Fault(ada.ctq.rA(), error); _registering = false; }
        finally { request.Dispose(); }
    }

    internal static async Task UnregisterAsync()
    {
        // Bumping the generation first makes a running RegisterAsync quit at its next check; the
        // pending open is dropped too.
        _generation++; _unregistering = true; Preferences.Default.Remove(ada.ctq.cK()); _pending = null;
        var online = OnlineServices.Current;
        try
        {
            using var social = online.GetSocialClient();
            // The server call is given at most three seconds; a failure is only logged.
            await social.RemovePushAsync(DeviceId).WaitAsync(TimeSpan.FromSeconds(3));
        }
        catch (Exception error) { DeviceDiagnostics.Fault(ada.ctq.rA(), error); }
        _unregistering = false; _nextRegistration = DateTimeOffset.UtcNow.AddMinutes(5);
    }

    internal static void Open(Guid actor, Guid callerId, Guid? callId, bool resume)
    {
        _openGeneration++;
        _pending = (actor, callerId, callId, resume);
        MainThread.BeginInvokeOnMainThread(() => _ = OpenPendingInternalAsync());
    }
    internal static void RetryPendingOpen() { _nextRegistration = DateTimeOffset.MinValue; MainThread.BeginInvokeOnMainThread(IdentityChanged); }
    internal static void DiscardOpenedCall(Guid callId)
    {
        // Because && binds tighter than ||, this cancels when the queued call or the call being
        // opened matches.
        if (_pending is { CallId: Guid pending } && pending == callId || _openingCall == callId)
            _openGeneration++;
        if (_pending is { CallId: Guid queued } && queued == callId) _pending = null;
    }
    private static async Task OpenPendingInternalAsync()
    {
        // Only one open runs at a time; without a pending item or the LabShell page it stays
        // queued for the timer or resume.
        if (_opening || _pending is not { } pending || _window?.Page is not LabShell) return;
        _opening = true; _openingCall = pending.CallId; var generation = _openGeneration;
        try
        {
            var online = OnlineServices.Current;
            await online.InitializeAsync();
            if (generation != _openGeneration) return;
            // A notification for another player or an expired login is dropped.
            if (online.Player?.PlayerId != pending.Id || online.LoginExpired) { _pending = null; return; }
            _pending = null;
            if (pending.CallId is Guid openedCallId && PrivateCallSession.Current is { } opened)
            {
                // The callback lets the call session check whether this open is still current.
                await opened.HandleNotificationAsync(openedCallId, pending.Resume, () => generation == _openGeneration);
                return;
            }
            using var social = online.GetSocialClient();
            var snapshot = await social.ReadAsync();
            if (online.Player?.PlayerId != pending.Id) return;
            // With no active call session, the caller is looked up in the friends list, and the
            // chat opens only if the caller is found.
            var caller = snapshot.Friends.FirstOrDefault(friend => friend.PlayerId == pending.CallerId);
            if (caller is not null) await _window!.Page!.Navigation.PushAsync(new PrivateChatPage(caller));
        }
        catch (Exception error) { AppFaultLog.Report(ada.ctq.qo(), error); }
        finally { _opening = false; _openingCall = null; }
    }
}
