/*
 * Runs a voice session inside a web view. JoinAsync loads the server's media page, gets a ticket
 * and posts a join command. The page answers by navigating to a bridge URL, which OnNavigating
 * cancels and passes to ProcessMessage, and commands go the other way as scripts through
 * SendControlAsync. An epoch counter is bumped on every join and leave, so late awaits and late
 * page events from an older session are dropped; separate request counters do the same for
 * microphone and share requests. Changed fires after each visible state change, and LeaveAsync
 * returns everything to the off state.
 */
using System.Runtime.ExceptionServices;
using System.Text.Json;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Xaml.Controls;
using Alsatix.Client;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Owns the voice session for the selected council room.</summary>
public sealed partial class CouncilVoiceService : IAsyncDisposable, IPrivateCallVoice
{
    /// <summary>
    /// An offered ticket is used only while it is younger than this. For example, a ticket offered
    /// at 0 s is used by a join at 12 s, but a join at 25 s requests a fresh one.
    /// </summary>
    internal static readonly TimeSpan OfferedTicketLife = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Window, in Environment.TickCount64 milliseconds, within which the microphone is switched
    /// back on after an interruption ends. A gap of 15000 ms qualifies; a gap of 25000 ms does not.
    /// </summary>
    private const long InterruptionRestoreMs = 20000L;
    private readonly OnlineServices _online;
    private readonly bool _privateCall;
    /// <summary>
    /// Owners currently asking for silent output. Because it is a HashSet, repeated suppression by
    /// one owner counts once, and output stays silent until every owner has been removed.
    /// </summary>
    private readonly HashSet<object> _outputSuppressors = [];
    /// <summary>
    /// Pending microphone request. The matching "microphone" bridge reply completes it, and a newer
    /// request or a leave cancels it.
    /// </summary>
    private TaskCompletionSource? _microphone;
    /// <summary>
    /// Id sent with each microphone command and echoed back by the page; replies that carry an
    /// older id are ignored.
    /// </summary>
    private long _microphoneRequest;
    /// <summary>
    /// Bumped by every enable, release, interruption, reconnect and leave. An enable whose captured
    /// value no longer matches is abandoned before it reaches the page.
    /// </summary>
    private long _microphoneIntent;
    private PersistentVoiceHost? _persistentHost;
    private bool _captureSuppressed;
    /// <summary>
    /// Set just before each microphone command. The permission handler grants microphone access
    /// only while this is true, and MicrophoneEnabled cannot become true without it.
    /// </summary>
    private bool _allowed;
    private bool _connecting;
    private bool _leaving;
    private bool _interrupted;
    /// <summary>
    /// Session generation. JoinAsync captures it and compares it after each await, sends it with
    /// the join command, and ProcessMessage compares it with the epoch on incoming events.
    /// </summary>
    private int _epoch;
    /// <summary>
    /// Absolute URL of the voice page while a session exists. Navigations are cancelled unless they
    /// go to this page, the share page or about:blank.
    /// </summary>
    private string? _document;
    /// <summary>
    /// Server and account captured at join; OnOnlineChanged leaves once either stops matching the
    /// current login.
    /// </summary>
    private Uri? _server;
    private Guid? _actor;
    /// <summary>
    /// Room of the current or last join, attached to diagnostics records.
    /// </summary>
    private Guid? _diagnosticRoom;
    private CancellationTokenSource? _measurementLoop;
    /// <summary>
    /// Microphone state and tick count captured when an interruption begins, and read when it ends
    /// to decide whether to restore capture.
    /// </summary>
    private bool _microphoneBeforeInterruption;
    private long _interruptedAt;
    private CancellationTokenSource? _recoveryWork;
    private TaskCompletionSource? _share;
    /// <summary>
    /// Share request id; replies carrying an older id are ignored by OnShareState.
    /// </summary>
    private long _shareRequest;
    /// <summary>
    /// Gate for PostShareFrame, opened as soon as a share is requested and closed by every stop.
    /// </summary>
    private bool _shareFeeding;
    private TaskCompletionSource? _shareReady;
    private TaskCompletionSource? _shareJoined;
    /// <summary>
    /// Generation of the share page, bumped each time it is closed so that its late events are
    /// dropped.
    /// </summary>
    private int _shareEpoch;
    public VoiceEngineWebView Host { get; } = new();
    public string Status { get; private set; } = Alsatix.Localization.L.LoungeVoice_Off;
    public bool Joined { get; private set; }
    public bool Reconnecting { get; private set; }
    public bool Connecting => _connecting;
    public bool JoinFailureRetryable { get; private set; }
    public bool MicrophoneEnabled { get; private set; }
    public bool ListeningMuted { get; private set; }
    /// <summary>
    /// Starts from the saved preference, defaulting to on, and is sent with every join command.
    /// </summary>
    public bool NoiseSuppression { get; private set; } = Preferences.Default.Get(VoicePreferences.NoiseSuppressionKey, true);
    public HashSet<Guid> Speaking { get; } = [];
    public event Action? Changed;
    /// <summary>
    /// Completed or faulted once by OnHandlerChanged and never replaced, so its first outcome
    /// applies to every later join; JoinAsync waits at most 8 s for it.
    /// </summary>
    private readonly TaskCompletionSource _platformReady = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Recreated by each join before the page loads. The "ready" and "joined" events complete
    /// these, "ended" faults them and LeaveAsync cancels them.
    /// </summary>
    private TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private TaskCompletionSource _joined = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly CouncilVoiceRecoveryWindow _recoveryWindow = new();
    /// <summary>
    /// True while the page has confirmed that capture is off. An enable clears it, and each current
    /// "microphone" reply sets it to the inverse of hadCapture.
    /// </summary>
    private bool _offConfirmed = true;
    /// <summary>
    /// Pending DiagnoseAsync result. Any "diagnostics" reply completes it, including one prompted
    /// by the periodic measurement loop.
    /// </summary>
    private TaskCompletionSource<string>? _diagnostics;
    private double _outputGain = 1;
    private bool _echoGuarded;
    private readonly HashSet<Guid> _mutedPeers = [];
    /// <summary>
    /// Ticket handed over by OfferTicket. Every join clears it, whether it used the ticket or not,
    /// and so does LeaveAsync.
    /// </summary>
    private (Guid Room, CouncilVoiceTicket Ticket, DateTimeOffset CreatedUtc)? _offered;
    /// <summary>
    /// Subscribes to the host's navigation and handler events and to account changes. Only a
    /// non-private service also reacts to its own Changed event to drive the echo guard.
    /// </summary>
    public CouncilVoiceService(OnlineServices online, bool privateCall = false)
    {
        _online = online;
        _privateCall = privateCall;
        Host.Navigating += OnNavigating;
        Host.Navigated += OnNavigated;
        Host.HandlerChanged += OnHandlerChanged;
        online.Changed += OnOnlineChanged;
        if (!privateCall) Changed += OnPrivateEchoRouteChanged;
    }

    /// <summary>
    /// Acts only when the "joined with microphone on" state flips, so repeated Changed events in
    /// the same state send nothing. For example, muting listening alone leaves the guard untouched.
    /// </summary>
    private void OnPrivateEchoRouteChanged()
    {
        var guard = Joined && MicrophoneEnabled;
        if (guard == _echoGuarded) return;
        _echoGuarded = guard;
        _ = SetPrivateEchoGuardAsync(guard);
    }

    /// <summary>
    /// Its caller does not await it, so failures are recorded here instead of surfacing.
    /// </summary>
    private async Task SetPrivateEchoGuardAsync(bool open)
    {
        try { await TableVoiceEngine.SuppressOutputAsync(this, open); }
        catch (Exception e) { AppFaultLog.Record("Private-call echo guard", e); }
    }

    /// <summary>
    /// Creates the persistent host once per service and reuses it for every window attached later.
    /// </summary>
    public void AttachToWindow(Microsoft.Maui.Controls.Window window) =>
        (_persistentHost ??= new(Host, _privateCall)).Attach(window);

    internal void OfferTicket(Guid room, CouncilVoiceTicket ticket, DateTimeOffset createdUtc) => _offered = (room, ticket, createdUtc);

    /// <summary>
    /// Leaves when the signed-in player or the server differs from the ones captured at join, or
    /// when the login has expired; the leave runs on the main thread.
    /// </summary>
    private void OnOnlineChanged()
    {
        if (_actor != _online.Player?.PlayerId || _server != _online.Server || _online.LoginExpired) _ = MainThread.InvokeOnMainThreadAsync(LeaveAsync);
    }

    /// <summary>
    /// Checks the account and server both before and after the await. A token fetched while the
    /// user switched account or server is discarded, and null is returned instead.
    /// </summary>
    private async Task<string?> ScopedAccessTokenAsync(Guid actor, Uri server)
    {
        if (_online.Player?.PlayerId != actor || _online.Server != server) return null;
        var token = await _online.AccessTokenAsync();
        return _online.Player?.PlayerId == actor && _online.Server == server ? token : null;
    }

    private bool NativeSalon => false;
    /// <summary>
    /// Each step has a timeout: wait for the native web view (8 s); load the voice page and wait
    /// for "ready" (20 s); get and validate a ticket; post join; wait for "joined" (25 s). After
    /// each await, a changed epoch means a leave or a newer join took over, and the method returns
    /// without touching state.
    /// </summary>
    public async Task JoinAsync(Guid room)
    {
        // A call made while already connected or connecting does nothing.
        if (Joined || _connecting) return;
        JoinFailureRetryable = false;
        _recoveryWindow.Reset();
        _diagnosticRoom = room;
        VoiceStatus(Alsatix.Localization.L.VoiceDiagnostic_NativeDocumentLoading);
        _actor = _online.Player?.PlayerId; _server = _online.Server;
        // If either value is missing, only the status changes to ask for sign-in; no epoch is
        // used.
        if (_actor is not { } actor
            || _server is not { } server)
        {
            Status = Alsatix.Localization.L.LoungeVoice_SignIn;
            Changed?.Invoke();
            return;
        }
        // Taken before any await, so a LeaveAsync that bumps _epoch can invalidate this attempt.
        var epoch = ++_epoch;
        _connecting = true;
        Status = Alsatix.Localization.L.LoungeVoice_Connecting;
        Changed?.Invoke();
        try
        {
            using var client = new CouncilClient(server, () => ScopedAccessTokenAsync(actor, server));
            await _platformReady.Task.WaitAsync(TimeSpan.FromSeconds(8));
            if (epoch != _epoch) return;
            // Fresh completion sources, so events from an earlier page load cannot satisfy this
            // join.
            _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
            _joined = new(TaskCreationOptions.RunContinuationsAsynchronously);
            _document = new Uri(server, "/council/media-v28").AbsoluteUri;
            Host.Source = _document;
            await _ready.Task.WaitAsync(TimeSpan.FromSeconds(20));
            if (epoch != _epoch) return;
            VoiceStatus("ready");
            CouncilVoiceTicket ticket;
            // Ticket source in priority order: the social client for a private call; then an
            // offered ticket for this same room that is younger than OfferedTicketLife; otherwise
            // a new request.
            if (_privateCall)
            {
                using var privateClient = new SocialClient(server, () => ScopedAccessTokenAsync(actor, server));
                ticket = await privateClient.CallVoiceAsync(room);
            }
            else if (_offered is { } offered && offered.Room == room && DateTimeOffset.UtcNow - offered.CreatedUtc < OfferedTicketLife)
            {
                ticket = offered.Ticket;
                VoiceStatus("Offered ticket used");
            }
            else ticket = await client.VoiceAsync(room);
            // Cleared after the choice, so an offer is never reused by a later join.
            _offered = null;
            if (epoch != _epoch) return;
            VoiceStatus(Alsatix.Localization.L.VoiceDiagnostic_TicketReceived);
            // Throws before the join command is posted if the ticket URL fails the host and scheme
            // check; the catch below turns that into a failed join.
            ValidateMediaUrl(ticket.Url, server);
            await PostControlAsync(new
            {
                type = "join",
                ticket,
                epoch,
                noiseSuppression = NoiseSuppression,
                phoneCanceller = PhoneEchoCanceller.Available
            });
            await _joined.Task.WaitAsync(TimeSpan.FromSeconds(25));
            if (epoch != _epoch) return;
            Joined = true;
            _connecting = false;
            Status = Alsatix.Localization.L.LoungeVoice_Connected;
            SetAwake(true);
            DeviceDiagnostics.RecordDeviceResources(Alsatix.Localization.L.DiagnosticCode_VoiceAvailable);
            // The loop gets its own token source so LeaveAsync can stop it; the loop task itself
            // is not awaited.
            var measurement = _measurementLoop = new();
            _ = MeasureLatencyAsync(measurement.Token);
            // Suppression requested before the join reached the page is applied now by sending
            // gain 0.
            if (OutputSuppressed) await GainAsync(_outputGain);
            Changed?.Invoke();
        }
        catch (Exception error)
        {
            VoiceStatus(Alsatix.Localization.L.VoiceDiagnostic_JoinFailedPrefix + error.GetType().Name);
            AppFaultLog.Record(Alsatix.Localization.L.DiagnosticAction_VoiceJoin, error);
            // Only the attempt that still owns the epoch tears down and reports; a superseded
            // attempt only logs.
            if (epoch == _epoch)
            {
                // Leave runs first because it resets Status to off, which would overwrite the
                // failure status.
                await LeaveAsync();
                // Server codes for voice unavailable, unsupported client or closed room are final.
                // Timeouts and all other failures stay retryable.
                JoinFailureRetryable = error is not CouncilClientException { Code: "voice_unavailable" or "unsupported_media_client" or "room_closed" };
                Status = error switch
                {
                    TimeoutException => Alsatix.Localization.L.LoungeVoice_Timeout,
                    CouncilClientException { Code: "voice_unavailable" } => Alsatix.Localization.L.LoungeVoice_Unavailable,
                    CouncilClientException { Code: "unsupported_media_client" or "room_closed" } => Alsatix.Localization.L.LoungeVoice_SessionEnded,
                    _ => Alsatix.Localization.L.LoungeVoice_Failed,
                };
                Changed?.Invoke();
            }
        }
    }

    public async Task SetMicrophoneAsync(bool enabled)
    {
        // Every call bumps the intent, so an enable still waiting in the shared route is dropped
        // as soon as a newer call arrives.
        var intent = ++_microphoneIntent;
        if (!enabled)
        {
            await ReleaseMicrophoneAsync();
            return;
        }
        // The last callback is a validity check: it is true only while this intent is still the
        // newest, the session is joined and audio is not interrupted.
        await VoiceMicrophoneRoute.Shared.EnableAsync(this, ReleaseMicrophoneAsync, () => IssueMicrophoneAsync(true, intent), () => intent == _microphoneIntent && Joined && !_interrupted);
    }
    /// <summary>
    /// Sends an off request under a fresh intent. If the page has still not confirmed that capture
    /// is off, the whole session is left, marked off, and the shared route is released.
    /// </summary>
    private async Task<bool> ReleaseMicrophoneAsync()
    {
        ++_microphoneIntent;
        await IssueMicrophoneAsync(false, _microphoneIntent);
        if (!_offConfirmed)
        {
            await LeaveAsync();
            _offConfirmed = true;
            VoiceMicrophoneRoute.Shared.Release(this);
        }
        return _offConfirmed;
    }

    public async Task SetListeningMutedAsync(bool muted)
    {
        // Stored even when not joined, but sent to the page only while joined; LeaveAsync resets
        // it to false.
        ListeningMuted = muted;
        if (Joined) await PostControlAsync(new { type = "local-mute", muted, gain = OutputSuppressed ? 0 : _outputGain });
        Changed?.Invoke();
    }

    /// <summary>
    /// Stores the clamped level; for example, 1.4 becomes 1 and -0.2 becomes 0. While any
    /// suppression is active the page receives 0, but the stored level is kept and sent again once
    /// suppression ends.
    /// </summary>
    internal Task GainAsync(double gain)
    {
        _outputGain = Math.Clamp(gain, 0, 1);
        if (!Joined) return Task.CompletedTask;
        return PostControlAsync(new { type = "local-mute", muted = ListeningMuted, gain = OutputSuppressed ? 0 : _outputGain });
    }

    /// <summary>
    /// Sends the current gain again, so the page at once reflects whether any suppressor remains.
    /// </summary>
    internal Task SuppressAsync(object owner, bool suppressed)
    {
        if (suppressed) _outputSuppressors.Add(owner); else _outputSuppressors.Remove(owner);
        return GainAsync(_outputGain);
    }

    private bool OutputSuppressed => _captureSuppressed || _outputSuppressors.Count > 0;

    /// <summary>
    /// A separate flag from owner suppression; either one alone silences output.
    /// </summary>
    internal Task SuppressCaptureAsync(bool suppressed)
    {
        _captureSuppressed = suppressed;
        return Joined ? PostControlAsync(new { type = "local-mute", muted = ListeningMuted, gain = OutputSuppressed ? 0 : _outputGain }) : Task.CompletedTask;
    }

    /// <summary>
    /// Posts one microphone command tagged with a new request id and waits up to 20 s for the
    /// matching reply. A stale enable, whose intent has changed, is dropped, but a disable always
    /// goes ahead while joined.
    /// </summary>
    private async Task IssueMicrophoneAsync(bool enabled, long intent)
    {
        if (!Joined) return;
        var epoch = _epoch;
        // While audio is interrupted, an enable only updates the status and no command reaches the
        // page.
        if (enabled && _interrupted)
        {
            Status = Alsatix.Localization.L.LoungeVoice_InterruptedMic;
            Changed?.Invoke();
            return;
        }
        if (epoch != _epoch || !Joined || (enabled && intent != _microphoneIntent)) return;
        // Stays unconfirmed until the page reports that capture stopped.
        if (enabled) _offConfirmed = false;
        var request = ++_microphoneRequest; _allowed = enabled;
        // Cancelling the older completion sends its awaiter to the OperationCanceledException
        // catch, where it returns quietly.
        _microphone?.TrySetCanceled();
        var completion = _microphone = new(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            await PostControlAsync(new { type = "microphone", enabled, requestId = request });
            await completion.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // The reply arrived but capture did not start, for example because hadCapture was
            // false or _allowed was cleared meanwhile. Only the newest request plays the failure
            // sound.
            if (epoch == _epoch && request == _microphoneRequest && enabled && !MicrophoneEnabled) SocialSoundSession.Play(GameSound.SocialMicError);
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            DeviceDiagnostics.Fault(Alsatix.Localization.L.DiagnosticCode_VoiceMicrophoneRequestFailed, error, _diagnosticRoom?.ToString());
            // A timeout or delivery error on a superseded request is only recorded. On the current
            // request the microphone is forced off under another request id, and the failure is
            // announced.
            if (epoch != _epoch || request != _microphoneRequest) return;
            _allowed = false;
            await PostControlAsync(new { type = "microphone", enabled = false, requestId = ++_microphoneRequest });
            SocialSoundSession.Play(GameSound.SocialMicError);
            Status = Alsatix.Localization.L.LoungeVoice_MicFailed;
            Changed?.Invoke();
        }
    }

    public Task MutePeerAsync(Guid actor, bool muted)
    {
        // The local set is updated before the command is sent; LeaveAsync clears it.
        if (muted) _mutedPeers.Add(actor); else _mutedPeers.Remove(actor);
        return PostControlAsync(new { type = "mute-peer", id = actor.ToString(), enabled = muted });
    }


    public async Task SetNoiseSuppressionAsync(bool enabled)
    {
        NoiseSuppression = enabled;
        // Saved immediately so the choice persists, and a later join sends the stored value.
        Preferences.Default.Set(VoicePreferences.NoiseSuppressionKey, enabled);
        if (Joined) await PostControlAsync(new { type = "noise", enabled });
    }
    /// <summary>
    /// A newer call cancels the previous pending request. Any failure, including the 8 s timeout or
    /// cancellation by a newer call or a leave, returns the localized failure text instead of
    /// throwing.
    /// </summary>
    public async Task<string> DiagnoseAsync()
    {
        if (!Joined) return Alsatix.Localization.L.LoungeVoice_DiagnosticsOffline;
        _diagnostics?.TrySetCanceled();
        var completion = _diagnostics = new(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            await PostControlAsync(new { type = "diagnostics" });
            return await completion.Task.WaitAsync(TimeSpan.FromSeconds(8));
        }
        catch (Exception error)
        {
            DeviceDiagnostics.Fault(Alsatix.Localization.L.DiagnosticCode_VoiceDiagnosticsFailed, error, _diagnosticRoom?.ToString());
            return Alsatix.Localization.L.LoungeVoice_DiagnosticsFailed;
        }
    }

    /// <summary>
    /// Every 30 s, asks the page for diagnostics on the main thread; ProcessMessage logs the
    /// replies. Cancellation ends the loop quietly, and any other error is recorded and also ends
    /// it.
    /// </summary>
    private async Task MeasureLatencyAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(30), ct);
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (!Joined || ct.IsCancellationRequested) return;
                    await PostControlAsync(new { type = "diagnostics" });
                });
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception error) { DeviceDiagnostics.Fault(Alsatix.Localization.L.DiagnosticCode_VoiceMeasurementFailed, error, _diagnosticRoom?.ToString()); }
    }

    public async Task SetAudioInterruptedAsync(bool interrupted)
    {
        // Repeated calls with the same state are ignored. The state before an interruption is
        // captured even when not joined, but the page is told only while joined.
        if (_interrupted == interrupted) return;
        VoiceStatus(interrupted ? Alsatix.Localization.L.VoiceDiagnostic_RouteInterrupted : Alsatix.Localization.L.VoiceDiagnostic_RouteResumed);
        DeviceDiagnostics.RecordDeviceResources(Alsatix.Localization.L.DiagnosticCode_VoiceRouteChanged);
        if (interrupted) {_microphoneBeforeInterruption = MicrophoneEnabled; _interruptedAt = Environment.TickCount64; }
        _interrupted = interrupted;
        if (!Joined) return;
        if (interrupted)
        {
            _microphoneIntent++;
            _allowed = false;
            MicrophoneEnabled = false;
            _microphone?.TrySetCanceled();
        }
        await PostControlAsync(new { type = "interrupted", enabled = interrupted });
        Status = interrupted ? Alsatix.Localization.L.LoungeVoice_Interrupted : Alsatix.Localization.L.LoungeVoice_Resumed;
        Changed?.Invoke();
        // Restores capture only if it was on and the interruption lasted at most
        // InterruptionRestoreMs. For example, interrupted at tick 100000 and resumed at 115000
        // gives 15000 and restores; resumed at 125000 gives 25000 and does not. The flag is
        // cleared first, so a second resume cannot restore twice.
        if (!interrupted && _microphoneBeforeInterruption && Environment.TickCount64 - _interruptedAt <= InterruptionRestoreMs)
        {
            _microphoneBeforeInterruption = false;
            await RestoreMicrophoneAfterRouteAsync();
        }
    }
    /// <summary>
    /// Errors are recorded, not thrown, so resuming from an interruption never fails because of the
    /// microphone.
    /// </summary>
    private async Task RestoreMicrophoneAfterRouteAsync()
    {
        try { await SetMicrophoneAsync(true); }
        catch (Exception error) { DeviceDiagnostics.Fault(Alsatix.Localization.L.DiagnosticCode_VoiceMicrophoneRequestFailed, error, _diagnosticRoom?.ToString()); }
    }

    /// <summary>
    /// The page closed a joined session. A retryable close, at most three times a minute, joins the
    /// same room again with a fresh ticket after the room presence is restored; any other close,
    /// or a recovery that gives up, leaves the session.
    /// </summary>
    private async Task RecoverAsync(int? reason)
    {
        if (!Joined || _recoveryWork is not null || _diagnosticRoom is not { } room || _server is not { } server || _actor is not { } actor) return;
        var epoch = _epoch;
        var work = CouncilVoiceRecovery.CanRetryDisconnect(reason) && _recoveryWindow.TryBegin() ? _recoveryWork = new() : null;
        var restored = false;
        if (work is not null)
        {
            Reconnecting = true;
            _microphoneIntent++;
            _allowed = false;
            MicrophoneEnabled = false;
            Status = Alsatix.Localization.L.LoungeVoice_Restoring;
            Changed?.Invoke();
            try
            {
                restored = await CouncilVoiceRecovery.RunAsync(async (_, ct) =>
                {
                    if (RestorePresenceAsync is { } presence && !await presence(ct)) throw new CouncilClientException(Alsatix.Presentation.CouncilCode.NotPresent);
                    CouncilVoiceTicket ticket;
                    if (_privateCall)
                    {
                        using var privateClient = new SocialClient(server, () => ScopedAccessTokenAsync(actor, server));
                        ticket = await privateClient.CallVoiceAsync(room, ct);
                    }
                    else
                    {
                        using var client = new CouncilClient(server, () => ScopedAccessTokenAsync(actor, server));
                        ticket = await client.VoiceAsync(room, ct);
                    }
                    ValidateMediaUrl(ticket.Url, server);
                    if (epoch != _epoch) throw new OperationCanceledException();
                    _joined = new(TaskCreationOptions.RunContinuationsAsynchronously);
                    await PostControlAsync(new { type = "join", ticket, epoch, noiseSuppression = NoiseSuppression, phoneCanceller = PhoneEchoCanceller.Available });
                    await _joined.Task.WaitAsync(ct);
                }, work.Token);
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                AppFaultLog.Record(Alsatix.Localization.L.DiagnosticAction_VoiceJoin, error);
            }
            catch (OperationCanceledException) { return; }
            if (!ReferenceEquals(_recoveryWork, work) || epoch != _epoch) return;
            _recoveryWork = null;
        }
        if (restored) return;
        await LeaveAsync();
        JoinFailureRetryable = true;
        Status = Alsatix.Localization.L.LoungeVoice_Failed;
        Changed?.Invoke();
    }

    /// <summary>
    /// Cancels recovery work and drops any offered ticket on every call, even when idle. Bumping
    /// the epoch and the intent makes any in-flight join, microphone request or bridge event from
    /// this session stale. Pending completions are cancelled so that their awaiters unblock, and
    /// closing the page and blanking the host are best-effort.
    /// </summary>
    public async Task LeaveAsync()
    {
        _recoveryWork?.Cancel(); _recoveryWork = null; _offered = null;
        SetAwake(false);
        // _leaving blocks reentry, for example from an account change that arrives while a leave
        // is still awaiting the close command.
        if (_leaving || (!Joined && !_connecting && _document is null)) return;
        VoiceStatus(Alsatix.Localization.L.VoiceDiagnostic_LeavingStarted);
        _measurementLoop?.Cancel(); _measurementLoop?.Dispose(); _measurementLoop = null;
        _leaving = true;
        Reconnecting = false;
        _epoch++;
        _microphoneIntent++;
        _allowed = false;
        _interrupted = false;
        Joined = false;
        _connecting = false;
        MicrophoneEnabled = false;
        Speaking.Clear();
        StopShare();
        _ready.TrySetCanceled(); _joined.TrySetCanceled(); _microphone?.TrySetCanceled(); _diagnostics?.TrySetCanceled();
        try { await PostControlAsync(new { type = "close" }); }
        catch { }
        try { Host.Source = "about:blank"; }
        catch { }
        // If the page never confirmed capture off, the route is released later, by OnNavigated,
        // once about:blank loads while idle.
        if (_offConfirmed) VoiceMicrophoneRoute.Shared.Release(this);
        ListeningMuted = false;
        _outputGain = 1; _mutedPeers.Clear();
        _document = null;
        Status = Alsatix.Localization.L.LoungeVoice_Off;
        _leaving = false;
        Changed?.Invoke();
    }
    private async Task PostControlAsync(object value) => await SendControlAsync(value);

    private void SetAwake(bool awake)
    {
    }

    /// <summary>
    /// Records a phase name together with the current route, join, reconnect, microphone and
    /// listening state.
    /// </summary>
    private void VoiceStatus(string phase)
    {
        DeviceDiagnostics.Record(Alsatix.Localization.L.DiagnosticCode_VoiceRuntime, phase, _diagnosticRoom?.ToString(),
            (Alsatix.Localization.L.DiagnosticField_Route, _privateCall ? Alsatix.Localization.L.DiagnosticRoute_PrivateCall : Alsatix.Localization.L.DiagnosticRoute_NormalTable),
            ("joined", Joined), ("reconnecting", Reconnecting),
            ("microphone", MicrophoneEnabled), (Alsatix.Localization.L.DiagnosticField_ListeningMuted, ListeningMuted));
    }

    /// <summary>
    /// An async void handler, so every failure is caught here. Success completes _platformReady and
    /// hooks permission requests. Failure faults it, so waiting joins fail, and marks the device as
    /// failed.
    /// </summary>
    private async void OnHandlerChanged(object? sender, EventArgs e)
    {
        if ((Host.Handler?.PlatformView as WebView2) is { } nativeWebView)
        {
            try
            {
                await nativeWebView.EnsureCoreWebView2Async();
                nativeWebView.CoreWebView2.PermissionRequested += OnPermissionRequested;
                _platformReady.TrySetResult();
            }
            catch (Exception error) { _platformReady.TrySetException(error); Status = Alsatix.Localization.L.LoungeVoice_DeviceFailed; Changed?.Invoke(); }
        }
    }
    private void OnNavigated(object? sender, WebNavigatedEventArgs e)
    {
        // A successful blank page while idle means capture has stopped, so the shared microphone
        // route is released.
        if (e.Url == "about:blank" && e.Result == WebNavigationResult.Success && !Joined && !_connecting) { _offConfirmed = true; VoiceMicrophoneRoute.Shared.Release(this); }
        // Faults the ready wait at once instead of leaving JoinAsync to its 20 s timeout; the
        // share page is handled the same way.
        if (e.Url == _document && e.Result is not WebNavigationResult.Success) _ready.TrySetException(new IOException(Alsatix.Localization.L.VoiceDiagnostic_NativeDocumentNavigationFailed));
        if (ShareDocument is not null && e.Url == ShareDocument && e.Result is not WebNavigationResult.Success) _shareReady?.TrySetException(new IOException("Share document navigation failed."));
    }
    /// <summary>
    /// The page sends messages by navigating to a reserved bridge prefix, with the JSON URL-escaped
    /// in the query. Such navigations are cancelled and their payload is processed.
    /// </summary>
    private async void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        if (e.Url.StartsWith("applewebdata://talkjoy/bridge?", StringComparison.Ordinal))
        {
            e.Cancel = true;
            Exception? bridgeError = null;
            try
            {
                var message = Uri.UnescapeDataString(e.Url["applewebdata://talkjoy/bridge?".Length..]);
                if (NativeSalon)
                    ProcessShareMessage(message);
                else
                    ProcessMessage(message);
            }
            catch (Exception error) { bridgeError = error; }
            // The acknowledgement script runs even if processing failed, and its own errors are
            // only logged. A processing error is then rethrown with its original stack.
            try { await Host.RunScriptAsync("TJC?.bridge()"); } catch (Exception error) { VoiceStatus("Bridge acknowledgement error " + error.GetType().Name); }
            if (bridgeError is not null) ExceptionDispatchInfo.Capture(bridgeError).Throw();
            return;
        }
        // Any other navigation is allowed only to the voice page, the share page or about:blank.
        e.Cancel = e.Url != _document && e.Url != ShareDocument && e.Url != "about:blank";
    }
    /// <summary>
    /// On failure, logs the command's "type" property, read by reflection from the anonymous object
    /// or "unknown", and then rethrows to the caller.
    /// </summary>
    private async Task SendControlAsync(object value)
    {
        try { await Host.RunScriptAsync(VoiceEngineScript.Evaluate(value)); }
        catch (Exception error)
        {
            VoiceStatus("Command delivery error " + (value.GetType().GetProperty("type")?.GetValue(value) ?? "unknown") + " " + error.GetType().Name);
            throw;
        }
    }
    /// <summary>
    /// Parses one bridge event and updates state. Any exception, including a missing required
    /// property, is logged and swallowed, which leaves any waiter to reach its timeout.
    /// </summary>
    private void ProcessMessage(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var type = root.GetProperty("type").GetString();
            // Drops events tagged with another epoch; for example, a late "joined" for epoch 3 is
            // ignored after a leave moved _epoch to 4. "ready" and events without a numeric epoch
            // always pass.
            if (type != "ready" && root.TryGetProperty("epoch", out var eventEpoch) && eventEpoch.ValueKind == JsonValueKind.Number && eventEpoch.GetInt32() != _epoch) return;
            // Speaker updates are not logged.
            if (type != "speakers") VoiceStatus(Alsatix.Localization.L.VoiceDiagnostic_BridgePrefix + type);
            switch (type)
            {
                case "ready": _ready.TrySetResult(); break;
                // Passes the page's echo value to the phone echo canceller, labelled as a private
                // or normal session.
                case "echo": PhoneEchoCanceller.Attach(_privateCall ? Alsatix.Localization.L.VoiceSession_Private : Alsatix.Localization.L.VoiceSession_Normal, root.GetProperty("echo").GetString()); break;
                case "diagnostics":
                {
                    // Optional numeric fields go through Number, which yields null when a field is
                    // absent or not numeric. Level, quality and noise are read with GetProperty,
                    // so they must be present.
                    DeviceDiagnostics.Record(Alsatix.Localization.L.DiagnosticCode_VoiceRuntime, "quality", _diagnosticRoom?.ToString(),
                        (Alsatix.Localization.L.DiagnosticField_Route, _privateCall ? Alsatix.Localization.L.DiagnosticRoute_PrivateCall : Alsatix.Localization.L.DiagnosticRoute_NormalTable),
                        ("level", Number("level", ref root)),
                        ("quality", root.GetProperty("quality").GetString()),
                        ("lost", Number("lost", ref root)),
                        ("jitter", Number("jitter", ref root)),
                        ("rtt", Number("rtt", ref root)),
                        ("bitrate", Number("bitrate", ref root)),
                        ("packets", Number("packets", ref root)),
                        ("audioLevel", Number("audioLevel", ref root)),
                        ("candidate", root.TryGetProperty("candidate", out var candidate) ? candidate.ToString() : null),
                        ("echo", root.TryGetProperty("echo", out var echo) ? echo.GetString() : null),
                        ("codec", root.TryGetProperty("codec", out var codec) ? codec.GetString() : null),
                        ("sampleRate", Number("sampleRate", ref root)),
                        ("concealed", Number("concealed", ref root)));
                    var level = root.GetProperty("level").GetInt32();
                    var quality = root.GetProperty("quality").GetString();
                    var levelText = quality switch
                    { "excellent" => Alsatix.Localization.L.LoungeVoice_Excellent, "good" => Alsatix.Localization.L.LoungeVoice_Good, "poor" => Alsatix.Localization.L.LoungeVoice_Poor, "lost" => Alsatix.Localization.L.LoungeVoice_Lost, _ => Alsatix.Localization.L.LoungeVoice_Unknown };
                    // A noise value of true, false or anything else maps to enabled, disabled or
                    // unknown.
                    var noise = root.GetProperty("noise").ValueKind == JsonValueKind.True ? Alsatix.Localization.L.LoungeVoice_NoiseEnabled : root.GetProperty("noise").ValueKind == JsonValueKind.False ? Alsatix.Localization.L.LoungeVoice_NoiseDisabled : Alsatix.Localization.L.LoungeVoice_NoiseUnknown;
                    var report = Alsatix.Localization.L.LoungeVoice_Report(levelText, level, noise);
                    // Jitter and lost packets are appended to the report only when they are
                    // numeric.
                    if (root.TryGetProperty("jitter", out var jitter) && jitter.ValueKind == JsonValueKind.Number) report += Alsatix.Localization.L.LoungeVoice_Jitter(jitter.GetDouble());
                    if (root.TryGetProperty("lost", out var lostPackets) && lostPackets.ValueKind == JsonValueKind.Number) report += Alsatix.Localization.L.LoungeVoice_LostPackets(lostPackets.GetInt64());
                    _diagnostics?.TrySetResult(report);
                    break;
                }
                // Also arrives after a reconnect; the microphone always starts off after it.
                case "joined":
                    Reconnecting = false;
                    _joined.TrySetResult();
                    MicrophoneEnabled = false;
                    Status = Alsatix.Localization.L.LoungeVoice_Connected;
                    Changed?.Invoke();
                    break;
                case "microphone":
                {
                    // "current" is true when the reply has no numeric request id, or its id equals
                    // the latest one.
                    DeviceDiagnostics.Record(Alsatix.Localization.L.DiagnosticCode_VoiceRuntime, "media", _diagnosticRoom?.ToString(),
                        ("hadCapture", root.GetProperty("hadCapture").GetBoolean()),
                        ("current", !root.TryGetProperty("request", out var request) || request.ValueKind != JsonValueKind.Number || request.GetInt64() == _microphoneRequest),
                        ("allowed", _allowed));
                    // Replies to superseded requests are ignored; state reports without a request
                    // id are applied.
                    if (root.TryGetProperty("request", out var requestValue) && requestValue.ValueKind == JsonValueKind.Number && requestValue.GetInt64() != _microphoneRequest) break;
                    var enabled = root.GetProperty("hadCapture").GetBoolean(); _offConfirmed = !enabled;
                    var previouslyEnabled = MicrophoneEnabled;
                    // Capture counts as enabled only while it is also allowed; for example,
                    // hadCapture true after a revoke still leaves the microphone off.
                    MicrophoneEnabled = enabled && _allowed;
                    // A sound plays only on an actual change.
                    if (MicrophoneEnabled != previouslyEnabled) SocialSoundSession.Play(MicrophoneEnabled ? GameSound.SocialMicOn : GameSound.SocialMicOff);
                    // Only replies that carry a request id complete the pending waiter.
                    if (requestValue.ValueKind == JsonValueKind.Number) _microphone?.TrySetResult();
                    Status = MicrophoneEnabled ? Alsatix.Localization.L.LoungeVoice_MicOn : Alsatix.Localization.L.LoungeVoice_MicOff;
                    Changed?.Invoke();
                    break;
                }
                case "share": OnShareState(root, false); break;
                case "speakers":
                    // Each event replaces the whole set.
                    Speaking.Clear();
                    foreach (var guid in root.GetProperty("ids").EnumerateArray()) if (Guid.TryParse(guid.GetString(), out var id)) Speaking.Add(id);
                    Changed?.Invoke();
                    break;
                case "reconnecting":
                    // During reconnection the microphone is revoked, as during an interruption,
                    // and the next "joined" clears Reconnecting.
                    Reconnecting = true;
                    _microphoneIntent++;
                    _allowed = false;
                    MicrophoneEnabled = false;
                    Status = Alsatix.Localization.L.LoungeVoice_Restoring;
                    Changed?.Invoke();
                    break;
                case "closed":
                {
                    // The numeric reason, or null, is passed to RecoverAsync, which is not
                    // awaited.
                    _ = RecoverAsync(root.TryGetProperty("reason", out var reason) && reason.ValueKind == JsonValueKind.Number ? reason.GetInt32() : null);
                    break;
                }
                case "ended":
                {
                    ClientDiagnostics.Record(Alsatix.Localization.L.DiagnosticCode_VoiceRuntime, "bridge", "ended", _diagnosticRoom?.ToString(),
                        ("code", root.TryGetProperty("code", out var code) ? code.GetString() : "unknown"),
                        (Alsatix.Localization.L.DiagnosticField_Route, _privateCall ? Alsatix.Localization.L.DiagnosticRoute_PrivateCall : Alsatix.Localization.L.DiagnosticRoute_NormalTable),
                        ("status", root.TryGetProperty("status", out var status) && status.ValueKind == JsonValueKind.Number ? (object?)status.GetInt32() : null));
                    // A "diagnostics" code fails a pending DiagnoseAsync, and "share" ends
                    // sharing. Any other code fails the ready, join and microphone waits, but only
                    // when it concerns the current microphone request or carries no request id.
                    if (code.ValueKind == JsonValueKind.String && code.GetString() == "diagnostics")
                        _diagnostics?.TrySetException(new IOException(Alsatix.Localization.L.VoiceDiagnosticFailure_Diagnostics));
                    else if (code.ValueKind == JsonValueKind.String && code.GetString() == "share")
                        OnShareState(root, true);
                    else if (!root.TryGetProperty("request", out var failedRequest) || failedRequest.ValueKind != JsonValueKind.Number || failedRequest.GetInt64() == _microphoneRequest)
                    {
                        _ready.TrySetException(new InvalidOperationException(Alsatix.Localization.L.VoiceDiagnosticFailure_Ready));
                        // When recovery work exists, the join failure is raised as an IOException
                        // instead of an InvalidOperationException.
                        _joined.TrySetException(_recoveryWork is null ? new InvalidOperationException("Voice join failed.") : new IOException(Alsatix.Localization.L.LoungeVoice_Failed));
                        _microphone?.TrySetException(new InvalidOperationException(Alsatix.Localization.L.VoiceDiagnostic_MicrophoneRequestFailed));
                        Status = Alsatix.Localization.L.LoungeVoice_OperationFailed; Changed?.Invoke();
                    }
                    break;
                }
            }
        }
        catch (Exception error) { AppFaultLog.Record(Alsatix.Localization.L.DiagnosticAction_VoiceBridge, error); }
    }

    /// <summary>
    /// Has the same shape as ProcessMessage but serves the share page: it filters on _shareEpoch
    /// and drives the share completion sources.
    /// </summary>
    private void ProcessShareMessage(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var type = root.GetProperty("type").GetString();
            if (type != "ready" && root.TryGetProperty("epoch", out var eventEpoch) && eventEpoch.ValueKind == JsonValueKind.Number && eventEpoch.GetInt32() != _shareEpoch) return;
            if (type is not ("speakers" or "diagnostics"))
                DeviceDiagnostics.Record(Alsatix.Localization.L.DiagnosticCode_VoiceRuntime, "share-frame", _diagnosticRoom?.ToString(), ("event", type));
            var code = root.TryGetProperty("code", out var codeValue) && codeValue.ValueKind == JsonValueKind.String ? codeValue.GetString() : null;
            switch (type)
            {
                case "ready": _shareReady?.TrySetResult(); break;
                case "joined": _shareJoined?.TrySetResult(); break;
                case "share": OnShareState(root, false); break;
                case "ended":
                    if (code == "share")
                    {
                        OnShareState(root, true);
                        break;
                    }
                    _shareReady?.TrySetException(new InvalidOperationException("Share document failed."));
                    _shareJoined?.TrySetException(new InvalidOperationException("Share join failed."));
                    break;
                case "closed":
                    // When the share page closes while sharing, sharing ends locally before the
                    // page is torn down.
                    if (Sharing)
                    {
                        Sharing = false;
                        _shareFeeding = false;
                        DeviceDiagnostics.Record(Alsatix.Localization.L.DiagnosticCode_VoiceRuntime, "share", _diagnosticRoom?.ToString(), ("hadCapture", false), ("reason", "frame-closed"));
                        Changed?.Invoke();
                    }
                    CloseShare();
                    break;
            }
        }
        catch (Exception error) { AppFaultLog.Record("Voice share bridge", error); }
    }

    /// <summary>
    /// Compares scheme, host and port, so a request from the same host with a different scheme or
    /// port is rejected; with no server captured, every request is rejected.
    /// </summary>
    private bool IsApprovedMediaOrigin(string value) =>
        Uri.TryCreate(value, UriKind.Absolute, out var candidate) &&
        _server is not null &&
        candidate.GetLeftPart(UriPartial.Authority) == _server.GetLeftPart(UriPartial.Authority);
    /// <summary>
    /// Grants the microphone only while a microphone request is allowed, and autoplay only while
    /// joined or connecting, in both cases only for the server's origin. Every other request is
    /// denied. No decision is saved in the profile, and each request is marked handled.
    /// </summary>
    private void OnPermissionRequested(CoreWebView2 sender, CoreWebView2PermissionRequestedEventArgs e)
    {
        var approved = (e.PermissionKind == CoreWebView2PermissionKind.Microphone && _allowed)
            || (e.PermissionKind == CoreWebView2PermissionKind.Autoplay && (Joined || _connecting));
        e.State = approved && IsApprovedMediaOrigin(e.Uri) ? CoreWebView2PermissionState.Allow : CoreWebView2PermissionState.Deny;
        e.SavesInProfile = false;
        e.Handled = true;
    }

    /// <summary>
    /// Stops listening to account changes first so the leave cannot be triggered again, then
    /// leaves. Host handlers and the persistent host are released even if leaving throws.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _online.Changed -= OnOnlineChanged;
        try { await LeaveAsync(); }
        finally
        {
            Host.Navigating -= OnNavigating;
            Host.Navigated -= OnNavigated;
            Host.HandlerChanged -= OnHandlerChanged;
            _persistentHost?.Dispose();
            _persistentHost = null;
        }
    }
    public Func<CancellationToken, Task<bool>>? RestorePresenceAsync { get; set; }
    /// <summary>
    /// Returns null for missing or non-numeric values, and for values TryGetDouble cannot convert.
    /// </summary>
    private static double? Number(string name, ref JsonElement root) => root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out var result) ? result : null;

    public bool Sharing { get; private set; }
    public bool ShareMuted { get; private set; }
    /// <summary>
    /// The ticket URL must share the server's host and use wss; plain ws is accepted only when the
    /// server itself is loopback. A malformed value throws from the Uri constructor.
    /// </summary>
    static internal void ValidateMediaUrl(string value, Uri server)
    {
        var url = new Uri(value);
        if (url.Host != server.Host || (url.Scheme != "wss" && !(server.IsLoopback && url.Scheme == "ws"))) throw new InvalidOperationException(Alsatix.Localization.L.LoungeVoice_ServerUnverified);
    }
    private string? ShareDocument { get; set; }
    /// <summary>
    /// Shares through a second page: it fetches a share ticket, loads the share page, waits for
    /// "ready" and "joined", then asks for sharing and waits for the reply, each step with a
    /// timeout. Any failure on the current request ends sharing and closes the share page.
    /// </summary>
    private async Task<bool> StartShareNativeAsync()
    {
        if (_diagnosticRoom is not { } room || _server is not { } server || _actor is not { } actor) return false;
        var request = ++_shareRequest;
        _share?.TrySetCanceled();
        _shareFeeding = true;
        var completion = _share = new(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            using var client = new CouncilClient(server, () => ScopedAccessTokenAsync(actor, server));
            var ticket = await client.ShareVoiceAsync(room);
            ValidateMediaUrl(ticket.Url, server);
            // A newer request, or leaving the session, during the ticket fetch abandons this
            // attempt.
            if (request != _shareRequest || !Joined) return false;
            await _platformReady.Task.WaitAsync(TimeSpan.FromSeconds(8));
            var ready = _shareReady = new(TaskCreationOptions.RunContinuationsAsynchronously);
            var joined = _shareJoined = new(TaskCreationOptions.RunContinuationsAsynchronously);
            ShareDocument = new Uri(server, "/council/share").AbsoluteUri;
            Host.Source = ShareDocument;
            await ready.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // Taken only after the page is ready, so events from an earlier share frame are
            // ignored.
            var epoch = ++_shareEpoch;
            await SendControlAsync(new { type = "join", ticket, epoch, noiseSuppression = false, phoneCanceller = false });
            await joined.Task.WaitAsync(TimeSpan.FromSeconds(25));
            DeviceDiagnostics.Record(Alsatix.Localization.L.DiagnosticCode_VoiceRuntime, "share-frame", room.ToString(), ("event", "joined"));
            if (request != _shareRequest || !Joined)
            {
                CloseShare();
                return false;
            }
            await SendControlAsync(new { type = "share", enabled = true, requestId = request });
            await completion.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
        catch (Exception error)
        {
            DeviceDiagnostics.Fault("VoiceShareFailed", error, room.ToString());
            if (request == _shareRequest)
            {
                Sharing = false;
                CloseShare();
                Changed?.Invoke();
            }
        }
        return request == _shareRequest && Sharing;
    }
    /// <summary>
    /// Returns true only if this is still the newest share request and the reply turned sharing on.
    /// Only timeouts and cancellation are caught here; other errors reach the caller.
    /// </summary>
    public async Task<bool> StartShareAsync()
    {
        if (!Joined) return false;
        if (NativeSalon) return await StartShareNativeAsync();
        var request = ++_shareRequest;
        _share?.TrySetCanceled();
        // Frames are accepted as soon as a start is requested, before the page confirms it.
        _shareFeeding = true;
        var completion = _share = new(TaskCreationOptions.RunContinuationsAsynchronously);
        try { await PostControlAsync(new { type = "share", enabled = true, requestId = request }); await completion.Task.WaitAsync(TimeSpan.FromSeconds(20)); }
        catch (Exception error) when (error is TimeoutException or OperationCanceledException) { DeviceDiagnostics.Fault(Alsatix.Localization.L.DiagnosticCode_VoiceShareTimedOut, error, _diagnosticRoom?.ToString()); }
        return request == _shareRequest && Sharing;
    }
    private void StopShareNative()
    {
    }
    /// <summary>
    /// Cancels the share page waits. If a share page is loaded, it clears it, bumps _shareEpoch to
    /// drop its late events, and closes it without awaiting.
    /// </summary>
    private void CloseShare()
    {
        StopShareNative();
        _shareReady?.TrySetCanceled();
        _shareJoined?.TrySetCanceled();
        _shareReady = _shareJoined = null;
        if (ShareDocument is null) return;
        ShareDocument = null;
        _shareEpoch++;
        _ = CloseShareFrameAsync();
    }
    /// <summary>
    /// Synchronous teardown used by LeaveAsync; bumping the request id makes late share replies
    /// stale.
    /// </summary>
    private void StopShare()
    {
        Sharing = false;
        _shareFeeding = false;
        _share?.TrySetCanceled(); _share = null;
        _shareRequest++;
        StopShareNative();
        CloseShare();
    }
    /// <summary>
    /// Takes a new request id, so the pending start and its late replies become stale. It then
    /// sends the off command to whichever page carries the share; delivery errors are only logged.
    /// </summary>
    public async Task StopShareAsync()
    {
        var request = ++_shareRequest;
        Sharing = false;
        _shareFeeding = false;
        _share?.TrySetCanceled(); _share = null;
        StopShareNative();
        if (ShareDocument is not null)
        {
            try { await SendControlAsync(new { type = "share", enabled = false, requestId = request }); } catch (Exception error) { AppFaultLog.Record(Alsatix.Localization.L.DiagnosticAction_VoiceShareStop, error); }
            CloseShare();
        }
        else if (Joined) try { await PostControlAsync(new { type = "share", enabled = false, requestId = request }); } catch (Exception error) { AppFaultLog.Record(Alsatix.Localization.L.DiagnosticAction_VoiceShareStop, error); }
        Changed?.Invoke();
    }
    public async Task SetShareMutedAsync(bool muted)
    {
        // Always stored, but sent only while joined.
        ShareMuted = muted;
        if (Joined) await PostControlAsync(new { type = "share-mute", muted });
        Changed?.Invoke();
    }
    /// <summary>
    /// Dropped unless a share was requested and the session is joined. Frames go out as web
    /// messages prefixed with "share-frame:", and delivery errors are logged.
    /// </summary>
    internal void PostShareFrame(string frame)
    {
        if (!_shareFeeding || !Joined) return;
        try { (Host.Handler?.PlatformView as WebView2)?.CoreWebView2?.PostWebMessageAsString("share-frame:" + frame); }
        catch (Exception error) { AppFaultLog.Record("Voice share frame", error); }
    }
    /// <summary>
    /// A report is current when it has no numeric request id or its id matches _shareRequest; stale
    /// reports are logged and ignored. Sharing becomes true only for a report that has not ended
    /// and has hadCapture true, and either way the pending start is completed.
    /// </summary>
    private void OnShareState(JsonElement root, bool ended)
    {
        var current = !root.TryGetProperty("request", out var request) || request.ValueKind != JsonValueKind.Number || request.GetInt64() == _shareRequest;
        var active = !ended && root.TryGetProperty("hadCapture", out var capture) && capture.ValueKind == JsonValueKind.True;
        DeviceDiagnostics.Record(Alsatix.Localization.L.DiagnosticCode_VoiceRuntime, "share", _diagnosticRoom?.ToString(),
            ("hadCapture", active), ("ended", ended), ("current", current),
            ("reason", root.TryGetProperty("reason", out var reason) && reason.ValueKind == JsonValueKind.String ? reason.GetString() : null));
        if (!current) return;
        Sharing = active;
        _share?.TrySetResult();
        Changed?.Invoke();
    }
    /// <summary>
    /// Both steps are best-effort and swallow their errors.
    /// </summary>
    private async Task CloseShareFrameAsync()
    {
        try { await SendControlAsync(new { type = "close" }); }
        catch { }
        try { Host.Source = "about:blank"; }
        catch { }
    }
}
