/*
 * Plays the synchronized council track in a hidden web view and keeps it in step with the latest
 * snapshot. ListenAsync stops any earlier playback and records the current player and server. It
 * then loads the server's player page, waits up to 20 seconds for a ready signal, and pushes the
 * listening, volume and interruption settings followed by the newest snapshot. The page reports
 * back by navigating to URLs with a ready prefix, which Redirect cancels and turns into status
 * changes or TrackEnded. Every start and stop bumps an epoch, and together with the identity check
 * in Current, this makes pending async work from an older session drop its result.
 */
namespace Alsatix.AccessibilityLab.Services;

using System.Diagnostics;
using System.Text.Json;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;

/// <summary>A hidden loop player for the synchronized council track.</summary>
public sealed class CouncilMediaService : IAsyncDisposable
{
    private readonly OnlineServices _online;
    private Guid? _actor;
    private Uri? _server;
    private Guid _room;
    /// <summary>
    /// Incremented by every ListenAsync and StopAsync, so an awaited step that captured an older
    /// value knows its session is gone.
    /// </summary>
    private int _epoch;
    /// <summary>
    /// Completed by the page's ready signal, cancelled by StopAsync, and replaced at each start.
    /// </summary>
    private TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private string? _document;
    /// <summary>
    /// _state is the newest accepted snapshot; _sentState is the one last delivered to the page,
    /// used to skip resending the same object.
    /// </summary>
    private CouncilMediaSnapshot? _state, _sentState;
    /// <summary>
    /// Stopwatch timestamp of when _state was stored, so its age can be extended until it is
    /// actually sent.
    /// </summary>
    private long _sampledAt;
    private double _stateAgeMs;
    private bool _interrupted;

    /// <summary>Invoked after another track ends.</summary>
    public event Action? TrackEnded;

    /// <summary>The hidden native audio surface.</summary>
    public VoiceEngineWebView Host { get; } = new();
    /// <summary>Whether desired playback is active.</summary>
    public bool Listening { get; private set; }
    /// <summary>A safe user-visible state.</summary>
    public string Status { get; private set; } = L.LoungeMediaState_Off;
    /// <summary>The local music-only level.</summary>
    public double Volume { get; private set; } =
        Preferences.Default.Get(VoiceEngineScript.VolumePreference, 1d);
    /// <summary>Invoked after safe state changes.</summary>
    public event Action? Changed;

    /// <summary>Creates the service.</summary>
    public CouncilMediaService(OnlineServices online)
    {
        _online = online;
        Host.Navigating += Redirect;
        Host.HandlerChanged += InstallPermissionFilter;
        // Any change to the shared connection is checked against the captured session.
        online.Changed += OnConnectionChanged;
    }

    /// <summary>
    /// True only while the epoch matches and the player, server and login state still equal what
    /// ListenAsync captured.
    /// </summary>
    private bool Current(int epoch) => epoch == _epoch && _actor == _online.Player?.PlayerId &&
        _server == _online.Server && !_online.LoginExpired;

    private void OnConnectionChanged()
    {
        // Passing _epoch itself means only a player, server or login change stops playback;
        // stopping is marshalled to the main thread because it drives the web view.
        if (!Current(_epoch)) MainThread.InvokeOnMainThreadAsync(StopAsync);
    }

    /// <summary>Requests and starts looping audio.</summary>
    public async Task ListenAsync(Guid room, CouncilMediaSnapshot state, double ageMs = 0)
    {
        // Stopping first invalidates the previous session's pending work before new identity
        // values are captured.
        await StopAsync();
        _room = room;
        _actor = _online.Player?.PlayerId;
        _server = _online.Server;
        // Without a player, server or valid login, nothing starts and the state stays as StopAsync
        // left it.
        if (_actor is null || _server is null || _online.LoginExpired) return;
        int epoch = ++_epoch;

        Listening = true;
        BackgroundMusicSession.SetCouncilMusicGuard(this, true);
        Status = L.LoungeMediaState_Preparing;
        Changed?.Invoke();
        try
        {
            // Continuations run asynchronously, so completing this from Redirect does not resume
            // the rest of ListenAsync inside the navigation handler.
            _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
            // The page is not ready yet, so this only stores the snapshot for the resend below.
            await UpdateAsync(state, ageMs);
            _document = new Uri(_server, VoiceEngineScript.DocumentPath).AbsoluteUri;
            Host.Source = _document;
            // A timeout throws, and so does cancellation by StopAsync; only the first still passes
            // Current in the catch and shows a start failure.
            await _ready.Task.WaitAsync(TimeSpan.FromSeconds(20));
            if (!Current(epoch)) return;
            await Host.RunScriptAsync(
                VoiceEngineScript.Evaluate(new { type = VoiceEngineScript.SetListening, value = true }));
            await Host.RunScriptAsync(
                VoiceEngineScript.Evaluate(new { type = VoiceEngineScript.SetVolume, value = Volume }));
            await Host.RunScriptAsync(
                VoiceEngineScript.Evaluate(new { type = VoiceEngineScript.SetInterrupted, value = _interrupted }));
            // The stored snapshot is resent with its age grown by the wait, e.g. 300 ms old when
            // stored and sampled 1,200 ms ago gives 1,500 ms.
            CouncilMediaSnapshot? latest = _state;
            if (latest is not null) await UpdateAsync(
                latest, _stateAgeMs + Stopwatch.GetElapsedTime(_sampledAt).TotalMilliseconds);
        }
        catch (Exception error)
        {
            if (Current(epoch))
            {
                await StopAsync();
                Status = L.LoungeMediaState_StartFailed;
                Changed?.Invoke();
            }
            AppFaultLog.Record("Council audio", error);
        }
    }

    /// <summary>Sends a new merged track state when it changes.</summary>
    public async Task UpdateAsync(CouncilMediaSnapshot state, double ageMs = 0)
    {
        // The same object already delivered is not sent again.
        if (ReferenceEquals(_sentState, state)) return;
        // Older snapshots are dropped, e.g. revision 6 after revision 7, or revision 7 with an
        // earlier ServerAt; an equal revision and time is accepted.
        if (_state is { } older && (state.Revision < older.Revision ||
            (state.Revision == older.Revision && state.ServerAt < older.ServerAt))) return;
        // Stored even when not listening or not ready, so a later start can send it.
        _state = state; _sampledAt = Stopwatch.GetTimestamp(); _stateAgeMs = ageMs;
        if (!Listening || !_ready.Task.IsCompletedSuccessfully) return;
        int epoch = _epoch;
        try
        {
            string? token = await _online.AccessTokenAsync();
            // While the token was awaited, a stop, a session change or a newer snapshot may have
            // arrived; this one is then discarded.
            if (!Current(epoch) || !Listening || !ReferenceEquals(_state, state) ||
                string.IsNullOrEmpty(token)) return;
            await Host.RunScriptAsync(VoiceEngineScript.Evaluate(new
            {
                type = VoiceEngineScript.Media, room = _room.ToString(),
                media = state, token, ageMs = ageMs + Stopwatch.GetElapsedTime(_sampledAt).TotalMilliseconds
            }));
            // _sentState advances only if this snapshot is still the newest after the script ran.
            if (!Current(epoch) || !ReferenceEquals(_state, state)) return;
            _sentState = state;
            // No current track shows the empty state; otherwise Playing selects listening or
            // paused.
            Status = state.CurrentId is null ? L.LoungeMedia_Empty :
                state.Playing ? L.LoungeMediaState_Listening : L.LoungeMediaState_Paused;
            Changed?.Invoke();
        }
        catch (Exception error)
        {
            // A failure from a stale session is logged but does not overwrite the newer session's
            // status.
            if (Current(epoch))
            {
                Status = L.LoungeMediaState_UpdateFailed;
                Changed?.Invoke();
            }
            AppFaultLog.Record("Council audio update", error);
        }
    }

    /// <summary>Changes and persists music-only loudness.</summary>
    public async Task SetVolumeAsync(double volume)
    {
        // Out-of-range input is clamped, e.g. 1.4 becomes 1 and -0.2 becomes 0, and it is
        // persisted even while stopped so the next start sends it.
        Volume = Math.Clamp(volume, 0, 1);
        Preferences.Default.Set(VoiceEngineScript.VolumePreference, Volume);
        if (Listening) await Host.RunScriptAsync(
            VoiceEngineScript.Evaluate(new { type = VoiceEngineScript.SetVolume, value = Volume }));
        Changed?.Invoke();
    }

    /// <summary>Applies microphone ownership to external music.</summary>
    public async Task SetInterruptedAsync(bool interrupted)
    {
        // Remembered for the next ListenAsync even when nothing is playing now.
        _interrupted = interrupted;
        if (Listening) await Host.RunScriptAsync(VoiceEngineScript.Evaluate(new
            { type = VoiceEngineScript.SetInterrupted, value = interrupted }));
    }

    /// <summary>Stops audio and clears retained track data.</summary>
    public async Task StopAsync()
    {
        _epoch++;
        Listening = false;
        BackgroundMusicSession.SetCouncilMusicGuard(this, false);
        _state = _sentState = null;
        // Wakes a ListenAsync still waiting for the ready signal.
        _ready.TrySetCanceled();
        // The stop script and blank navigation run only if a page was loaded, and their errors are
        // swallowed so teardown always finishes.
        if (_document is not null)
        {
            try
            {
                await Host.RunScriptAsync(VoiceEngineScript.Evaluate(new
                    { type = VoiceEngineScript.StopMedia }));
                Host.Source = VoiceEngineScript.BlankPath;
            }
            catch { }
        }
        _document = null;
        Status = L.LoungeMediaState_Off;
        Changed?.Invoke();
    }

    private async void Redirect(object? sender, WebNavigatingEventArgs args)
    {
        // Ordinary navigation is allowed only to the loaded player page or the blank page.
        if (!args.Url.StartsWith(VoiceEngineScript.ReadyPrefix, StringComparison.Ordinal))
        {
            args.Cancel = args.Url != _document && args.Url != VoiceEngineScript.BlankPath;
            return;
        }
        // Signal URLs never navigate, and once stopped or out of date they are ignored.
        args.Cancel = true;
        if (_document is null || !Current(_epoch)) return;
        try
        {
            using JsonDocument document = JsonDocument.Parse(Uri.UnescapeDataString(
                args.Url[VoiceEngineScript.ReadyPrefix.Length..]));
            // The text after the prefix is URL-escaped JSON whose flag property names the event;
            // unknown names change nothing.
            string? type = document.RootElement.GetProperty(VoiceEngineScript.Flag).GetString();
            if (type == VoiceEngineScript.Ready) _ready.TrySetResult();
            else if (type == VoiceEngineScript.TrackEnded) TrackEnded?.Invoke();
            else if (type == VoiceEngineScript.Loading)
            {
                Status = L.LoungeMediaState_Loading;
                Changed?.Invoke();
            }
            else if (type == VoiceEngineScript.Playing)
            {
                Status = L.LoungeMediaState_Playing;
                Changed?.Invoke();
            }
            else if (type == VoiceEngineScript.Stale)
            {
                Status = L.LoungeMediaState_Stale;
                Changed?.Invoke();
            }
            else if (type == VoiceEngineScript.Failed)
            {
                Status = L.LoungeMediaState_Failed;
                Changed?.Invoke();
            }
        }
        catch (Exception error) { AppFaultLog.Record("Council audio", error); }
        // The page's history entry is reset after each signal, and failures here are ignored.
        try { await Host.RunScriptAsync("window.history.replaceState(null,'','about:blank')"); }
        catch { }
    }

    private async void InstallPermissionFilter(object? sender, EventArgs args)
    {
        // Permission filtering is installed only when the platform view is a WebView2; other
        // platforms skip it.
        if (Host.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.WebView2 view)
        {
            try
            {
                await view.EnsureCoreWebView2Async();
                view.CoreWebView2.PermissionRequested += (_, permission) =>
                {
                    // Origins match on scheme, host and port against the captured server.
                    bool area = Uri.TryCreate(permission.Uri, UriKind.Absolute, out Uri? uri) &&
                        _server is not null && uri.GetLeftPart(UriPartial.Authority) == _server.GetLeftPart(UriPartial.Authority);
                    // Only autoplay from the server's origin while listening is allowed; every
                    // other request is denied.
                    permission.State = Listening && area &&
                        permission.PermissionKind == Microsoft.Web.WebView2.Core.CoreWebView2PermissionKind.Autoplay
                        ? Microsoft.Web.WebView2.Core.CoreWebView2PermissionState.Allow
                        : Microsoft.Web.WebView2.Core.CoreWebView2PermissionState.Deny;
                    // Decisions are not saved to the profile, so each request is judged again.
                    permission.SavesInProfile = false;
                    permission.Handled = true;
                };
            }
            catch (Exception error)
            {
                AppFaultLog.Record("Council audio permissions", error);
            }
        }
        await Task.CompletedTask;
    }

    /// <summary>Releases handlers and local native audio.</summary>
    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first keeps a connection change during disposal from queuing another stop.
        _online.Changed -= OnConnectionChanged;
        await StopAsync();
        Host.Navigating -= Redirect;
        Host.HandlerChanged -= InstallPermissionFilter;
    }
}
