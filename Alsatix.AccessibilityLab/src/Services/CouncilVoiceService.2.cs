/*
 * Runs voice chat for a table or a private call inside an embedded WebView2 that loads a voice
 * engine page from the signed-in server. Commands travel to the page as scripts through
 * InvokeAsync. Replies come back as navigations to a custom message prefix, which Host_Navigating
 * cancels, parses and turns into state changes and Changed events. JoinAsync needs the platform
 * view set up first, then waits in turn for the page's ready message, a room ticket and the joined
 * message. A rising epoch and per-request sequence numbers make stale replies and superseded
 * attempts drop out, and TaskCompletionSource fields connect each command to its reply.
 */
using System.IO;
using System.Text.Json;

namespace Alsatix.AccessibilityLab.Services;

public sealed partial class CouncilVoiceService : IAsyncDisposable, IPrivateCallVoice
{
    /// <summary>
    /// Supplies the signed-in player, the server and access tokens, and raises the Changed event
    /// that OnlineChanged watches for identity changes.
    /// </summary>
    private readonly OnlineServices _online;
    /// <summary>
    /// Decides where the ticket comes from (SocialClient call voice versus CouncilClient table
    /// voice), which operation label goes into diagnostics, and whether local-voice capture
    /// tracking is wired up.
    /// </summary>
    private readonly bool _privateCall;
    /// <summary>
    /// Window used by JoinAsync when it decides whether a ticket passed to OfferTicket can be used
    /// instead of asking the server.
    /// </summary>
    internal static readonly TimeSpan OfferedTicketLife = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Completed once by ConfigureHostAsync when the WebView2 core exists, or failed if setup
    /// throws. It is readonly and never replaced, so its outcome holds for the whole life of the
    /// service.
    /// </summary>
    private readonly TaskCompletionSource _platformReady = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Replaced at each join attempt. It completes on the engine's ready message and fails on a
    /// failed page load or an engine fault. LeaveAsync cancels it.
    /// </summary>
    private TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Replaced at each join attempt and completed by the engine's joined message. An engine fault
    /// fails it with a join or a recovery exception, depending on whether recovery work is active.
    /// </summary>
    private TaskCompletionSource _joined = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Pending wait for the engine to confirm the latest microphone command. Starting a new command
    /// cancels the previous wait.
    /// </summary>
    private TaskCompletionSource? _microphone;
    /// <summary>
    /// Sequence number sent with every microphone command. Replies that carry a different number
    /// are ignored as stale.
    /// </summary>
    private long _microphoneRequest;
    /// <summary>
    /// Bumped by every enable and release request, and by leave, interruption and reconnect. A
    /// pending enable goes ahead only while the intent it captured is still the latest.
    /// </summary>
    private long _microphoneIntent;
    /// <summary>
    /// Created on the first AttachToWindow and disposed in DisposeAsync.
    /// </summary>
    private PersistentVoiceHost? _persistentHost;
    private bool _captureSuppressed;
    /// <summary>
    /// Whether microphone capture is currently wanted. It gates both the browser microphone
    /// permission and whether an engine "on" acknowledgement actually marks the microphone enabled.
    /// </summary>
    private bool _allowed;
    /// <summary>
    /// Any object can act as a reason. While at least one reason is present, the gain sent to the
    /// engine is 0. Adding the same reason twice has no extra effect, and removal needs the same
    /// object.
    /// </summary>
    private readonly HashSet<object> _outputSuppressors = [];
    private bool OutputSuppressed => _captureSuppressed || _outputSuppressors.Count > 0;
    /// <summary>
    /// Outside a call, the flag is only stored. JoinAsync resends the volume after joining when
    /// output is suppressed.
    /// </summary>
    internal Task SetCaptureSuppressedAsync(bool suppressed)
    {
        _captureSuppressed = suppressed;
        return Joined
            ? InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineListeningAction, muted = ListeningMuted, outputGain = OutputSuppressed ? 0 : _outputGain })
            : Task.CompletedTask;
    }
    /// <summary>
    /// For example, if reasons A and B are both added, removing A still sends gain 0 until B is
    /// also removed.
    /// </summary>
    internal Task SetOutputSuppressedAsync(object reason, bool suppressed)
    {
        if (suppressed) _outputSuppressors.Add(reason);
        else _outputSuppressors.Remove(reason);
        // Passes the stored gain back in, so the user's level is kept and only the effective value
        // sent to the engine changes.
        return SetOutputVolumeAsync(_outputGain);
    }
    public bool ListeningMuted { get; private set; }
    /// <summary>
    /// The gain is clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0. The clamped value is
    /// stored even while suppression sends 0.
    /// </summary>
    internal Task SetOutputVolumeAsync(double gain)
    {
        _outputGain = Math.Clamp(gain, 0, 1);
        return Joined
            ? InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineListeningAction, muted = ListeningMuted, outputGain = OutputSuppressed ? 0 : _outputGain })
            : Task.CompletedTask;
    }
    /// <summary>
    /// Every window attaches the same Host, through one persistent host object that is created
    /// lazily.
    /// </summary>
    public void AttachToWindow(Microsoft.Maui.Controls.Window window) =>
        (_persistentHost ??= new(Host, _privateCall)).Attach(window);
    /// <summary>
    /// Becomes true only at the end of a JoinAsync whose epoch is still current. LeaveAsync clears
    /// it.
    /// </summary>
    public bool Joined { get; private set; }
    public bool Reconnecting { get; private set; }
    public bool Connecting => _connecting;
    /// <summary>
    /// Set after a failed join. It is false when the server reported it is unavailable, that the
    /// user is busy, or that a handshake is required.
    /// </summary>
    public bool JoinFailureRetryable { get; private set; }
    public bool MicrophoneEnabled { get; private set; }
    /// <summary>
    /// Raised after state or Status changes. For table voice it also drives
    /// CaptureAcousticParticipant.
    /// </summary>
    public event Action? Changed;
    private double _outputGain = 1;
    public Alsatix.AccessibilityLab.Controls.VoiceEngineWebView Host { get; } = new();
    public string Status { get; private set; } = Alsatix.Localization.L.LoungeVoice_Off;
    /// <summary>
    /// Read from preferences with a default of true, and sent to the engine with every join
    /// command.
    /// </summary>
    public bool NoiseSuppression { get; private set; } = Preferences.Default.Get(Alsatix.Client.ProtocolConstants.VoiceBrowserNoiseSuppressionPreference, true);
    /// <summary>
    /// Replaced in full by each speaking message from the engine and cleared on leave.
    /// </summary>
    public HashSet<Guid> Speaking { get; } = [];
    private readonly Alsatix.Client.CouncilVoiceRecoveryWindow _recoveryWindow = new();
    /// <summary>
    /// Peers the user has muted. The set is cleared on leave.
    /// </summary>
    private readonly HashSet<Guid> _mutedPeers = [];
    /// <summary>
    /// Hooks the WebView navigation and handler events plus online changes. DisposeAsync removes
    /// these subscriptions again.
    /// </summary>
    public CouncilVoiceService(OnlineServices online, bool privateCall = false)
    {
        _online = online;
        _privateCall = privateCall;
        Host.Navigating += Host_Navigating;
        Host.Navigated += Host_Navigated;
        Host.HandlerChanged += Host_HandlerChanged;
        online.Changed += OnlineChanged;
        // Local-voice capture tracking is wired up only for table voice, never for private calls.
        if (!privateCall) Changed += CaptureAcousticParticipant;
    }
    /// <summary>
    /// Reacts only when "joined with microphone on" actually changes. For example, a Changed event
    /// that leaves both flags as they were sends nothing, and turning the microphone on while
    /// joined sends open=true once.
    /// </summary>
    private void CaptureAcousticParticipant()
    {
        bool open = Joined && MicrophoneEnabled;
        if (open == _echoGuarded) return;
        _echoGuarded = open;
        _ = OnLocalVoiceAsync(open);
    }
    /// <summary>
    /// Runs fire-and-forget from a synchronous event handler, so any exception is logged here
    /// rather than lost.
    /// </summary>
    private async Task OnLocalVoiceAsync(bool open)
    {
        try { await TableVoiceEngine.SetLocalVoiceAsync(this, open); }
        catch (Exception ex) { AppFaultLog.Record(Alsatix.Client.ProtocolConstants.VoiceParticipantDiagnosticsFaultKind, ex); }
    }
    /// <summary>
    /// Stores a ticket that the next JoinAsync for the same room may use. The offer is cleared by
    /// that join or by LeaveAsync.
    /// </summary>
    internal void OfferTicket(Guid room, Alsatix.Contracts.CouncilVoiceTicket ticket, DateTimeOffset expires) =>
        _offered = (room, ticket, expires);
    /// <summary>
    /// Leaves when the player or server differs from what the current session captured, or when the
    /// login has expired. Before any join, both captured values are null, so a signed-in player
    /// also triggers LeaveAsync, which then returns early because nothing is active.
    /// </summary>
    private void OnlineChanged()
    {
        if (_actor != _online.Player?.PlayerId || _server != _online.Server || _online.LoginExpired)
            _ = MainThread.InvokeOnMainThreadAsync(LeaveAsync);
    }
    /// <summary>
    /// Each await is followed by an epoch check. A LeaveAsync during any wait increments _epoch, so
    /// this attempt then returns quietly and leaves no state behind.
    /// </summary>
    public async Task JoinAsync(Guid room)
    {
        // Ignores calls while already joined or mid-connect, so two joins never run at once.
        if (Joined || _connecting) return;
        JoinFailureRetryable = false;
        _recoveryWindow.Reset();
        _diagnosticRoom = room;
        Record(Alsatix.Client.ProtocolConstants.VoiceJoinAttemptDiagnosticsFaultKind);
        _actor = _online.Player?.PlayerId;
        _server = _online.Server;
        // Without a player or a server there is nothing to join. The user is asked to sign in and
        // no epoch is consumed.
        if (_actor is not { } actor || _server is not { } server) { Status = Alsatix.Localization.L.LoungeVoice_SignIn; Changed?.Invoke(); return; }
        int epoch = ++_epoch;
        _connecting = true; Status = Alsatix.Localization.L.LoungeVoice_Connecting; Changed?.Invoke();
        try
        {
            // Returns null if the account or server changed either before or after the token
            // fetch, so a token from another identity never reaches the voice endpoints.
            async Task<string?> SessionTokenAsync()
            {
                if (_online.Player?.PlayerId != actor || _online.Server != server) return null;
                var token = await _online.AccessTokenAsync();
                return _online.Player?.PlayerId == actor && _online.Server == server ? token : null;
            }
            using var client = new Alsatix.Client.CouncilClient(server, SessionTokenAsync);
            // Waits up to 8 seconds for ConfigureHostAsync. A TimeoutException ends in the catch
            // block with the timeout status.
            await _platformReady.Task.WaitAsync(TimeSpan.FromSeconds(8));
            if (epoch != _epoch) return;
            // Fresh completion sources, so results from an earlier page or attempt cannot satisfy
            // this join.
            _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
            _joined = new(TaskCreationOptions.RunContinuationsAsynchronously);
            // Remembered so that Host_Navigating allows only this page, and so that Host_Navigated
            // can match a failed load to it.
            _document = new Uri(server, Alsatix.Client.ProtocolConstants.VoiceEnginePath).AbsoluteUri;
            Host.Source = _document;
            await _ready.Task.WaitAsync(TimeSpan.FromSeconds(20));
            if (epoch != _epoch) return;
            Record(Alsatix.Client.ProtocolConstants.VoiceEngineReadyAction);
            Alsatix.Contracts.CouncilVoiceTicket ticket;
            // Private calls always fetch a call ticket. Table voice uses a matching offered ticket
            // when one passes the time test, and otherwise asks the server.
            if (_privateCall)
            {
                using var privateClient = new Alsatix.Client.SocialClient(server, SessionTokenAsync);
                ticket = await privateClient.CallVoiceAsync(room);
            }
            else if (_offered is { } offered && offered.Room == room && DateTimeOffset.UtcNow - offered.Expires < OfferedTicketLife)
            {
                ticket = offered.Ticket;
                Record(Alsatix.Client.ProtocolConstants.VoiceOfferedTicketDiagnosticsFaultKind);
            }
            else ticket = await client.VoiceAsync(room);
            // Cleared on every path, so an offered ticket is used at most once.
            _offered = null;
            if (epoch != _epoch) return;
            Record(Alsatix.Client.ProtocolConstants.VoiceRoomAdmissionDiagnosticsFaultKind);
            // The ticket URL must be on the server's host before the engine is handed the ticket.
            AssertAllowedUrl(ticket.Url, server);
            // The join command carries the epoch. Host_Navigating drops engine messages tagged
            // with any other epoch.
            await InvokeAsync(new
            {
                action = Alsatix.Client.ProtocolConstants.VoiceEngineJoinAction,
                ticket,
                epoch,
                noiseSuppression = NoiseSuppression,
                phoneEchoCanceller = PhoneEchoCanceller.Available
            });
            await _joined.Task.WaitAsync(TimeSpan.FromSeconds(25));
            if (epoch != _epoch) return;
            Joined = true; _connecting = false; Status = Alsatix.Localization.L.LoungeVoice_Connected;
            DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceJoinCompletedDiagnosticsFaultKind);
            // The token source is stored so that LeaveAsync can stop the 30-second diagnostics
            // loop.
            var monitor = _measurementLoop = new CancellationTokenSource();
            _ = MeasurementLoopAsync(monitor.Token);
            // Applies suppression that was requested before the join finished.
            if (OutputSuppressed) await SetOutputVolumeAsync(_outputGain);
            Changed?.Invoke();
        }
        catch (Exception ex)
        {
            Record(Alsatix.Client.ProtocolConstants.VoiceJoinFailedDiagnosticsFaultKind + ex.GetType().Name);
            AppFaultLog.Record(Alsatix.Client.ProtocolConstants.VoiceJoinFaultKind, ex);
            // Only the attempt that is still current reports the failure. LeaveAsync runs first
            // and sets Status to Off, and the specific failure status written after it then
            // replaces that.
            if (epoch == _epoch)
            {
                await LeaveAsync();
                JoinFailureRetryable = ex is not Alsatix.Client.CouncilClientException { Code: Alsatix.Client.ProtocolConstants.ServerUnavailable or
                    Alsatix.Client.ProtocolConstants.UserBusyCode or Alsatix.Client.ProtocolConstants.ServerHandshakeRequired };
                // Maps the exception to a status: timeouts, server unavailable, handshake required
                // or user busy (both shown as session ended), and anything else as a generic
                // failure.
                Status = ex is TimeoutException ? Alsatix.Localization.L.LoungeVoice_Timeout
                    : ex is Alsatix.Client.CouncilClientException { Code: Alsatix.Client.ProtocolConstants.ServerUnavailable }
                        ? Alsatix.Localization.L.LoungeVoice_Unavailable
                    : ex is Alsatix.Client.CouncilClientException { Code: Alsatix.Client.ProtocolConstants.ServerHandshakeRequired or
                        Alsatix.Client.ProtocolConstants.UserBusyCode }
                        ? Alsatix.Localization.L.LoungeVoice_SessionEnded
                    : Alsatix.Localization.L.LoungeVoice_Failed; Changed?.Invoke();
            }
        }
    }
    /// <summary>
    /// Disabling goes straight to the release path. Enabling goes through the shared microphone
    /// route. That route gets the release callback, the hold action, and a check that this request
    /// is still the latest intent while joined and not interrupted.
    /// </summary>
    public async Task SetMicrophoneAsync(bool enabled)
    {
        long intent = ++_microphoneIntent;
        if (!enabled) { await ReleaseMicrophoneAsync(); return; }
        await VoiceMicrophoneRoute.Shared.EnableAsync(this,
            ReleaseMicrophoneAsync,
            () => HoldMicrophoneAsync(true, intent),
            () => intent == _microphoneIntent && Joined && !_interrupted);
    }
    /// <summary>
    /// Bumps the intent to void pending enables, then sends "off". If the engine has not confirmed
    /// off, it falls back to leaving the room, which halts the engine and unloads the page, and
    /// only then marks the microphone off and releases the shared route.
    /// </summary>
    private async Task<bool> ReleaseMicrophoneAsync()
    {
        _microphoneIntent++;
        await HoldMicrophoneAsync(false, _microphoneIntent);
        if (_offConfirmed) return true;
        await LeaveAsync();
        _offConfirmed = true;
        VoiceMicrophoneRoute.Shared.Release(this);
        return true;
    }
    /// <summary>
    /// The flag is stored even outside a call. LeaveAsync resets it to false.
    /// </summary>
    public async Task SetListeningMutedAsync(bool muted)
    {
        ListeningMuted = muted;
        if (Joined) await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineListeningAction, muted = muted, outputGain = OutputSuppressed ? 0 : _outputGain });
        Changed?.Invoke();
    }
    /// <summary>
    /// Sends a numbered microphone command and waits up to 20 s for the matching reply. Enabling
    /// while interrupted only updates Status. An enable whose intent is no longer the latest does
    /// nothing.
    /// </summary>
    private async Task HoldMicrophoneAsync(bool enabled, long intent)
    {
        if (!Joined) return;
        int epoch = _epoch;
        if (enabled && _interrupted)
        {
            Status = Alsatix.Localization.L.LoungeVoice_InterruptedMic;
            Changed?.Invoke();
            return;
        }
        if (epoch != _epoch || !Joined || (enabled && intent != _microphoneIntent)) return;
        // A pending enable means the engine may capture again, so off must be confirmed anew
        // before a release can skip leaving.
        if (enabled) _offConfirmed = false;
        long request = ++_microphoneRequest;
        // Set before the command is sent, so that the page's permission request during enable is
        // granted by Host_PermissionRequested.
        _allowed = enabled;
        // The superseded caller wakes with OperationCanceledException, which it swallows.
        _microphone?.TrySetCanceled();
        var completion = _microphone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineMicrophoneAction, on = enabled, request });
            // A timeout here raises TimeoutException, which goes to the general catch and turns
            // capture back off.
            await completion.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // A reply arrived but the microphone stayed off, because the engine answered off or
            // _allowed was cleared meanwhile, so the failure sound plays.
            if (epoch == _epoch && request == _microphoneRequest && enabled && !MicrophoneEnabled)
                SocialSoundSession.Play(Alsatix.Presentation.Services.GameSound.MicFailed);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceMicrophoneFailedDiagnosticsFaultKind, ex,
                _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat));
            // Only the latest request in the current epoch handles the failure. Older ones just
            // log.
            if (epoch != _epoch || request != _microphoneRequest) return;
            _allowed = false;
            // Uses a new request number, so the engine's reply to this forced "off" counts as
            // current.
            await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineMicrophoneAction, on = false, request = ++_microphoneRequest });
            SocialSoundSession.Play(Alsatix.Presentation.Services.GameSound.MicFailed);
            Status = Alsatix.Localization.L.LoungeVoice_MicFailed;
            Changed?.Invoke();
        }
    }
    /// <summary>
    /// Updates the local set and sends the command whether or not joined. InvokeAsync rethrows
    /// script failures to the caller.
    /// </summary>
    public Task MutePeerAsync(Guid actor, bool muted)
    {
        if (muted) _mutedPeers.Add(actor); else _mutedPeers.Remove(actor);
        return InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoicePeerMuteAction,
            actor = actor.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat), muted });
    }
    /// <summary>
    /// The preference is saved even outside a call, and the next join sends the new value.
    /// </summary>
    public async Task SetNoiseSuppressionAsync(bool enabled)
    {
        NoiseSuppression = enabled;
        Preferences.Default.Set(Alsatix.Client.ProtocolConstants.VoiceBrowserNoiseSuppressionPreference, enabled);
        if (Joined) await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineNoiseAction, enabled = enabled });
    }
    /// <summary>
    /// Only one request is pending at a time, and a newer call cancels the older one. The reply
    /// message builds the report. A timeout after 8 s, an engine fault, cancellation or any script
    /// error all return the localized failure text.
    /// </summary>
    public async Task<string> DiagnoseAsync()
    {
        if (!Joined) return Alsatix.Localization.L.LoungeVoice_DiagnosticsOffline;
        _diagnostics?.TrySetCanceled();
        var completion = _diagnostics = new(TaskCreationOptions.RunContinuationsAsynchronously);
        try { await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineDiagnosticsAction }); return await completion.Task.WaitAsync(TimeSpan.FromSeconds(8)); }
        catch (Exception ex) { DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceDiagnosticsFailedDiagnosticsFaultKind, ex,
            _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat)); return Alsatix.Localization.L.LoungeVoice_DiagnosticsFailed; }
    }
    /// <summary>
    /// Every 30 s, on the main thread, asks the engine for diagnostics. Host_Navigating logs the
    /// reply, and the reply also completes a pending DiagnoseAsync if one is waiting.
    /// </summary>
    private async Task MeasurementLoopAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(30), ct);
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (!Joined || ct.IsCancellationRequested) return;
                    await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineDiagnosticsAction });
                });
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception ex) { DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceMeasurementLoopFailedDiagnosticsFaultKind, ex,
            _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat)); }
    }
    /// <summary>
    /// Repeated calls with the same value are ignored. The microphone state and start time are
    /// remembered even when not joined. Engine commands and status changes only happen while
    /// joined.
    /// </summary>
    public async Task SetAudioInterruptedAsync(bool interrupted)
    {
        if (_interrupted == interrupted) return;
        Record(interrupted ? Alsatix.Client.ProtocolConstants.VoiceAudioInterruptionDiagnosticsFaultKind
            : Alsatix.Client.ProtocolConstants.VoiceAudioResumedDiagnosticsFaultKind);
        DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceAudioStateDiagnosticsFaultKind);
        if (interrupted)
        {
            _microphoneBeforeInterruption = MicrophoneEnabled;
            _interruptedAt = Environment.TickCount64;
        }
        _interrupted = interrupted;
        if (!Joined) return;
        if (interrupted)
        {
            // Voids pending enables and drops capture locally at once, without waiting for the
            // engine.
            _microphoneIntent++;
            _allowed = false; MicrophoneEnabled = false; _microphone?.TrySetCanceled();
        }
        await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineInterruptionAction, interrupted = interrupted });
        Status = interrupted ? Alsatix.Localization.L.LoungeVoice_Interrupted : Alsatix.Localization.L.LoungeVoice_Resumed;
        Changed?.Invoke();
        // Restores the microphone only if it was on and the interruption lasted at most 20 000 ms.
        // For example, a resume 15 000 ms later restores it, while one 25 000 ms later does not.
        if (!interrupted && _microphoneBeforeInterruption &&
            Environment.TickCount64 - _interruptedAt <= InterruptionRestoreMs)
        {
            _microphoneBeforeInterruption = false;
            await RestoreMicrophoneAfterInterruptionAsync();
        }
    }
    /// <summary>
    /// Runs the normal enable path. Failures are logged, not thrown into the interruption handler.
    /// </summary>
    private async Task RestoreMicrophoneAfterInterruptionAsync()
    {
        try { await SetMicrophoneAsync(true); }
        catch (Exception ex) { DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceMicrophoneRestoreFailedDiagnosticsFaultKind, ex,
            _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat)); }
    }
    /// <summary>
    /// Starts true because no capture has been turned on yet. An engine "on" reply clears it and an
    /// "off" reply sets it.
    /// </summary>
    private bool _offConfirmed = true;
    /// <summary>
    /// Recovery work and any offered ticket are cleared on every call, even when nothing else needs
    /// tearing down. The epoch bump invalidates in-flight joins and microphone holds, and
    /// cancelling every completion source wakes all waiters.
    /// </summary>
    public async Task LeaveAsync()
    {
        _recoveryWork?.Cancel();
        _recoveryWork = null;
        _offered = null;
        // Re-entrant calls during a leave, and calls with no session and no page loaded, stop
        // here.
        if (_leaving || (!Joined && !_connecting && _document is null)) return;
        Record(Alsatix.Client.ProtocolConstants.VoiceLeaveRequestedDiagnosticsFaultKind);
        _measurementLoop?.Cancel(); _measurementLoop?.Dispose(); _measurementLoop = null;
        _leaving = true; Reconnecting = false;
        _epoch++; _microphoneIntent++; _allowed = false; _interrupted = false; Joined = false; _connecting = false; MicrophoneEnabled = false; Speaking.Clear(); CancelShare();
        _ready.TrySetCanceled(); _joined.TrySetCanceled(); _microphone?.TrySetCanceled(); _diagnostics?.TrySetCanceled();
        try
        {
            // Ask the engine to halt first, while its WebView still exists;
            // after the navigation to about:blank it can no longer hear a command.
            await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineLeaveAction });
        }
        catch { }
        // Host_Navigating lets about:blank through, and Host_Navigated then releases the
        // microphone route once the blank page has loaded while idle.
        try { Host.Source = new UrlWebViewSource { Url = Alsatix.Client.ProtocolConstants.AboutBlank }; } catch { }
        // If off was not confirmed, the route is left to Host_Navigated after the blank page
        // loads.
        if (_offConfirmed) VoiceMicrophoneRoute.Shared.Release(this);
        ListeningMuted = false; _outputGain = 1; _mutedPeers.Clear();
        _document = null;
        Status = Alsatix.Localization.L.LoungeVoice_Off;
        _leaving = false; Changed?.Invoke();
    }
    /// <summary>
    /// Builds a script that calls the engine's receive function with the serialized object. On
    /// failure it records the object's action property, read by reflection, together with the
    /// exception type, for example the invoke-failed prefix, the action, the separator and
    /// "TimeoutException", then rethrows.
    /// </summary>
    private async Task InvokeAsync(object value)
    {
        try { await Host.RunScriptAsync(VoiceEngineScript.Build(value, Alsatix.Client.ProtocolConstants.VoiceEngineReceiveFunction)); }
        catch (Exception ex)
        {
            Record(Alsatix.Client.ProtocolConstants.VoiceEngineInvokeFailedDiagnosticsFaultKind +
                (value.GetType().GetProperty(Alsatix.Client.ProtocolConstants.VoiceActionProperty)?.GetValue(value) ?? Alsatix.Client.ProtocolConstants.VoiceUnknownAction)?.ToString() +
                Alsatix.Client.ProtocolConstants.VoiceDiagnosticsSeparator + ex.GetType().Name);
            throw;
        }
    }
    /// <summary>
    /// Unsubscribes from online changes before leaving, so the leave cannot be triggered a second
    /// time. The finally block still detaches the Host handlers and disposes the persistent host if
    /// LeaveAsync throws.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _online.Changed -= OnlineChanged;
        try { await LeaveAsync(); }
        finally
        {
            Host.Navigating -= Host_Navigating; Host.Navigated -= Host_Navigated; Host.HandlerChanged -= Host_HandlerChanged;
            _persistentHost?.Dispose(); _persistentHost = null;
        }
    }
    /// <summary>
    /// Last open state passed to OnLocalVoiceAsync. It is compared so that only changes are
    /// forwarded.
    /// </summary>
    private bool _echoGuarded;
    public Func<CancellationToken, Task<bool>>? RestorePresenceAsync { get; set; }
    private (Guid Room, Alsatix.Contracts.CouncilVoiceTicket Ticket, DateTimeOffset Expires)? _offered;
    /// <summary>
    /// _connecting is true from the start of a join attempt until it succeeds or a leave runs.
    /// _leaving blocks re-entrant leaves.
    /// </summary>
    private bool _connecting, _leaving;
    /// <summary>
    /// Incremented by each join attempt and each leave. Async work and engine messages carrying an
    /// older value are discarded.
    /// </summary>
    private int _epoch;
    /// <summary>
    /// URL of the engine page currently loaded, or null when no page is loaded. It is the only
    /// non-blank URL that Host_Navigating lets load.
    /// </summary>
    private string? _document;
    /// <summary>
    /// Server and player captured at join time and compared by OnlineChanged.
    /// </summary>
    private Uri? _server;
    private Guid? _actor;
    /// <summary>
    /// Room of the latest join attempt, used to tag diagnostics records. LeaveAsync does not clear
    /// it.
    /// </summary>
    private Guid? _diagnosticRoom;
    private CancellationTokenSource? _measurementLoop;
    private TaskCompletionSource<string>? _diagnostics;
    private bool _interrupted, _microphoneBeforeInterruption;
    private const long InterruptionRestoreMs = 20_000;
    private long _interruptedAt;
    /// <summary>
    /// Each record carries a snapshot of the call type and of the joined, reconnecting, microphone
    /// and listening-muted flags.
    /// </summary>
    private void Record(string kind) =>
        DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceDiagnosticsCategory, kind,
            _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat),
            [
                new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceOperationProperty,
                    _privateCall ? Alsatix.Client.ProtocolConstants.VoiceOperationCall : Alsatix.Client.ProtocolConstants.VoiceOperationTable),
                new(Alsatix.Client.ProtocolConstants.VoiceEngineJoinedAction, Joined),
                new(Alsatix.Client.ProtocolConstants.VoiceEngineReconnectingAction, Reconnecting),
                new(Alsatix.Client.ProtocolConstants.VoiceEngineMicrophoneAction, MicrophoneEnabled),
                new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceListeningMutedProperty, ListeningMuted)
            ]);
    /// <summary>
    /// While set, an engine fault fails _joined with a recovery IOException instead of a join
    /// failure.
    /// </summary>
    private CancellationTokenSource? _recoveryWork;

    /// <summary>
    /// Both kinds of navigation have their Cancel decision made before the first await. An async
    /// void handler returns to the WebView at that await, so a later assignment would be too late.
    /// </summary>
    private async void Host_Navigating(object? sender, WebNavigatingEventArgs args)
    {
        if (!args.Url.StartsWith(Alsatix.Client.ProtocolConstants.VoiceEngineMessagePrefix, StringComparison.Ordinal))
        {
            args.Cancel = args.Url != _document && args.Url != Alsatix.Client.ProtocolConstants.AboutBlank; // Only the trusted local host may navigate.
            return;
        }
        // The engine reaches native code by navigating to a custom URI.
        // Never allow the embedded WebView2 to traverse it.
        args.Cancel = true;
        try
        {
            try
            {
                // The text after the prefix is URL-escaped JSON. Parse errors and missing required
                // properties are logged by the inner catch.
                using var document = JsonDocument.Parse(Uri.UnescapeDataString(
                    args.Url[Alsatix.Client.ProtocolConstants.VoiceEngineMessagePrefix.Length..]));
                var root = document.RootElement;
                var kind = root.GetProperty(Alsatix.Client.ProtocolConstants.VoiceActionProperty).GetString();
                // Messages tagged with a numeric epoch other than the current one are dropped. The
                // ready message and messages without a numeric epoch are always handled. A drop
                // still runs the finally acknowledgement.
                if (kind != Alsatix.Client.ProtocolConstants.VoiceEngineReadyAction && root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceEpochProperty, out var engineEpoch) &&
                    engineEpoch.ValueKind == JsonValueKind.Number && engineEpoch.GetInt32() != _epoch) return;
                // Every message except speaking updates is recorded by kind.
                if (kind != Alsatix.Client.ProtocolConstants.VoiceEngineSpeakingAction) Record(Alsatix.Client.ProtocolConstants.VoiceEngineNativeMessageKindPrefix + kind);
                if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineDiagnosticsAction)
                {
                    // Returns null when the metric is missing or not numeric, so absent statistics
                    // are logged as null.
                    double? metricDouble(string name) =>
                        root.TryGetProperty(name, out var metric) && metric.ValueKind == JsonValueKind.Number && metric.TryGetDouble(out var value) ? value : null;
                    DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceDiagnosticsCategory, Alsatix.Client.ProtocolConstants.DiagnosticsVoiceQualityWireProperty,
                        _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat),
                        [
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceOperationProperty, _privateCall ? Alsatix.Client.ProtocolConstants.VoiceOperationCall : Alsatix.Client.ProtocolConstants.VoiceOperationTable),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceRoundTripMsWireProperty, metricDouble(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceRoundTripMsWireProperty)),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceQualityWireProperty, root.GetProperty(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceQualityWireProperty).GetString()),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoicePacketsLostWireProperty, metricDouble(Alsatix.Client.ProtocolConstants.DiagnosticsVoicePacketsLostWireProperty)),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceJitterMsWireProperty, metricDouble(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceJitterMsWireProperty)),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceOutboundPacketsSentWireProperty, metricDouble(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceOutboundPacketsSentWireProperty)),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceInboundPacketsReceivedWireProperty, metricDouble(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceInboundPacketsReceivedWireProperty)),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceBytesSentWireProperty, metricDouble(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceBytesSentWireProperty)),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceBytesReceivedWireProperty, metricDouble(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceBytesReceivedWireProperty)),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceAudioBackendWireProperty, root.TryGetProperty(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceAudioBackendWireProperty, out var backend) ? backend.ToString() : null),
                            new(Alsatix.Client.ProtocolConstants.VoiceEngineSuppressionSelfTestedAction, root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceEngineSuppressionSelfTestedAction, out var echo) ? echo.GetString() : null)
                        ]);
                    // Round trip must be present as an integer. Otherwise GetInt32 throws, the
                    // message is only logged, and a waiting DiagnoseAsync runs into its 8-second
                    // timeout.
                    var roundTrip = root.GetProperty(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceRoundTripMsWireProperty).GetInt32();
                    var qualityWire = root.GetProperty(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceQualityWireProperty).GetString();
                    // Any unrecognised quality value shows as unknown.
                    var quality = qualityWire switch { Alsatix.Client.ProtocolConstants.VoiceQualityExcellent => Alsatix.Localization.L.LoungeVoice_Excellent, Alsatix.Client.ProtocolConstants.VoiceQualityGood => Alsatix.Localization.L.LoungeVoice_Good, "poor" => Alsatix.Localization.L.LoungeVoice_Poor, "lost" => Alsatix.Localization.L.LoungeVoice_Lost, _ => Alsatix.Localization.L.LoungeVoice_Unknown };
                    var noise = root.GetProperty(Alsatix.Client.ProtocolConstants.VoiceEngineNoiseAction).ValueKind switch { JsonValueKind.True => Alsatix.Localization.L.LoungeVoice_NoiseEnabled, JsonValueKind.False => Alsatix.Localization.L.LoungeVoice_NoiseDisabled, _ => Alsatix.Localization.L.LoungeVoice_NoiseUnknown };
                    var report = Alsatix.Localization.L.LoungeVoice_Report(quality, roundTrip, noise);
                    // Jitter and lost packets are appended to the report only when the engine sent
                    // them as numbers.
                    if (root.TryGetProperty(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceJitterMsWireProperty, out var jitter) && jitter.ValueKind == JsonValueKind.Number) report += Alsatix.Localization.L.LoungeVoice_Jitter(jitter.GetDouble());
                    if (root.TryGetProperty(Alsatix.Client.ProtocolConstants.DiagnosticsVoicePacketsLostWireProperty, out var lost) && lost.ValueKind == JsonValueKind.Number) report += Alsatix.Localization.L.LoungeVoice_LostPackets(lost.GetInt64());
                    _diagnostics?.TrySetResult(report);
                }
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineReadyAction) _ready.TrySetResult();
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineJoinedAction) { Reconnecting = false; _joined.TrySetResult(); MicrophoneEnabled = false; Status = Alsatix.Localization.L.LoungeVoice_Connected; Changed?.Invoke(); }
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineMicrophoneAction)
                {
                    // Accepted when there is no numeric request number (the engine acted on its
                    // own) or when it matches the latest request. Replies to superseded commands
                    // are ignored.
                    if (!root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceRequestProperty, out var request) || request.ValueKind != JsonValueKind.Number || request.GetInt64() == _microphoneRequest)
                    {
                        var acknowledged = root.GetProperty(Alsatix.Client.ProtocolConstants.VoiceOnProperty).GetBoolean();
                        _offConfirmed = !acknowledged;
                        var wasMicrophoneEnabled = MicrophoneEnabled;
                        // The microphone counts as on only if the engine says on and capture is
                        // still wanted. For example, an "on" reply that arrives after the user
                        // disabled it leaves MicrophoneEnabled false.
                        MicrophoneEnabled = acknowledged && _allowed;
                        if (MicrophoneEnabled != wasMicrophoneEnabled)
                            SocialSoundSession.Play(MicrophoneEnabled ? Alsatix.Presentation.Services.GameSound.MicOn : Alsatix.Presentation.Services.GameSound.MicOff);
                        // Only a numbered reply completes the waiting HoldMicrophoneAsync. When
                        // the property is missing, request is a default element, so this check
                        // fails.
                        if (request.ValueKind == JsonValueKind.Number) _microphone?.TrySetResult();
                        Status = MicrophoneEnabled ? Alsatix.Localization.L.LoungeVoice_MicOn : Alsatix.Localization.L.LoungeVoice_MicOff; Changed?.Invoke();
                    }
                }
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineSuppressionSelfTestedAction)
                {
                    var role = _privateCall ? Alsatix.Client.ProtocolConstants.VoiceOperationCall : Alsatix.Client.ProtocolConstants.VoiceOperationTable;
                    PhoneEchoCanceller.Record(role, root.GetProperty(Alsatix.Client.ProtocolConstants.VoiceEngineSuppressionSelfTestedAction).GetString());
                }
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineShareAction) OnShareChanged(root, false);
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineSpeakingAction)
                {
                    Speaking.Clear();
                    foreach (var id in root.GetProperty(Alsatix.Client.ProtocolConstants.VoiceActorsProperty).EnumerateArray())
                        if (Guid.TryParse(id.GetString(), out var actor)) Speaking.Add(actor);
                    Changed?.Invoke();
                }
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineReconnectingAction)
                {
                    // While the engine reconnects, capture is dropped and pending enables are
                    // voided. Joined and the epoch stay as they are.
                    Reconnecting = true;
                    _microphoneIntent++;
                    _allowed = false;
                    MicrophoneEnabled = false;
                    Status = Alsatix.Localization.L.LoungeVoice_Restoring; Changed?.Invoke();
                }
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineRestoredAction)
                {
                    // Passes the numeric reason along, or null when none was sent.
                    _ = RestoreFromNativeAsync(root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceReasonProperty, out var restoredReason) && restoredReason.ValueKind == JsonValueKind.Number ? restoredReason.GetInt32() : null);
                }
                else if (kind == Alsatix.Client.ProtocolConstants.VoiceEngineFaultAction)
                {
                    Alsatix.Client.ClientDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceDiagnosticsCategory, Alsatix.Client.ProtocolConstants.VoiceEngineNativeFaultDiagnosticsFaultKind,
                        Alsatix.Client.ProtocolConstants.VoiceEngineFaultAction, _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat),
                        [
                            new(Alsatix.Client.ProtocolConstants.VoiceOperationProperty, root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceOperationProperty, out var operation) ? operation.GetString() : Alsatix.Client.ProtocolConstants.VoiceEngineUnknownOperation),
                            new(Alsatix.Client.ProtocolConstants.DiagnosticsVoiceOperationProperty, _privateCall ? Alsatix.Client.ProtocolConstants.VoiceOperationCall : Alsatix.Client.ProtocolConstants.VoiceOperationTable)
                        ]);
                    // If the operation property is missing, operation is a default element, so
                    // both string checks fail and the fault is treated as general.
                    if (operation.ValueKind == JsonValueKind.String && operation.GetString() == Alsatix.Client.ProtocolConstants.VoiceEngineDiagnosticsAction)
                        _diagnostics?.TrySetException(new IOException(Alsatix.Client.ProtocolConstants.VoiceEngineDiagnosticsFailedMessage));
                    else if (operation.ValueKind == JsonValueKind.String && operation.GetString() == Alsatix.Client.ProtocolConstants.VoiceEngineShareAction)
                        OnShareChanged(root, true);
                    else if (!root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceRequestProperty, out var failedRequest) || failedRequest.ValueKind != JsonValueKind.Number || failedRequest.GetInt64() == _microphoneRequest)
                    {
                        _ready.TrySetException(new InvalidOperationException(Alsatix.Client.ProtocolConstants.VoiceEngineReadyFailedMessage));
                        _joined.TrySetException(_recoveryWork is null
                            ? new InvalidOperationException(Alsatix.Client.ProtocolConstants.VoiceEngineJoinFailedMessage)
                            : new IOException(Alsatix.Client.ProtocolConstants.VoiceEngineRecoveryFailedMessage));
                        _microphone?.TrySetException(new InvalidOperationException(Alsatix.Client.ProtocolConstants.VoiceEngineMicrophoneFailedMessage));
                        Status = Alsatix.Localization.L.LoungeVoice_OperationFailed; Changed?.Invoke();
                    }
                }
            }
            catch (Exception ex) { AppFaultLog.Record(Alsatix.Client.ProtocolConstants.VoiceEngineMessageReadFailedDiagnosticsFaultKind, ex); }
        }
        finally
        {
            // Runs for every engine message, including dropped and unreadable ones, so the page
            // always receives an acknowledgement.
            try { await Host.RunScriptAsync(Alsatix.Client.ProtocolConstants.VoiceEngineAcknowledgeScript); }
            catch (Exception ex) { Record(Alsatix.Client.ProtocolConstants.VoiceEngineAcknowledgeFailedDiagnosticsFaultKind + ex.GetType().Name); }
        }
    }
    private void Host_Navigated(object? sender, WebNavigatedEventArgs args)
    {
        // A blank page that loaded while idle means the engine is gone, so off is treated as
        // confirmed and the shared microphone route is released.
        if (args.Url == Alsatix.Client.ProtocolConstants.AboutBlank && args.Result == WebNavigationResult.Success && !Joined && !_connecting) { _offConfirmed = true; VoiceMicrophoneRoute.Shared.Release(this); }
        // Fails _ready right away, so JoinAsync does not wait the full 20 seconds for a page that
        // never loaded.
        if (args.Url == _document && args.Result != WebNavigationResult.Success) _ready.TrySetException(new IOException("WebView2 load failed."));
    }
    /// <summary>
    /// Compares scheme, user info, host and port with the server captured at join. It is false
    /// before any join, when _server is null.
    /// </summary>
    private bool IsServerOrigin(string uri) =>
        Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && _server is not null &&
        parsed.GetLeftPart(UriPartial.Authority) == _server.GetLeftPart(UriPartial.Authority);
    public bool Sharing { get; private set; }
    public bool ShareMuted { get; private set; }
    private TaskCompletionSource? _share;
    /// <summary>
    /// _shareRequest numbers share commands so that late replies can be recognised as stale.
    /// _shareFeeding gates FeedShareMarker.
    /// </summary>
    private long _shareRequest; private bool _shareFeeding;
    /// <summary>
    /// Returns true only if this is still the latest share request and the engine reported sharing
    /// on. Timeouts and cancellation are logged and yield false, while other script errors
    /// propagate.
    /// </summary>
    public async Task<bool> StartShareAsync()
    {
        if (!Joined) return false;
        long request = ++_shareRequest;
        _share?.TrySetCanceled();
        _shareFeeding = true;
        var completion = _share = new(TaskCreationOptions.RunContinuationsAsynchronously);
        try { await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineShareAction, on = true, request }); await completion.Task.WaitAsync(TimeSpan.FromSeconds(20)); }
        catch (Exception ex) when (ex is TimeoutException or OperationCanceledException) { DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceDesktopShareStartTimeoutDiagnosticsFaultKind, ex,
            _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat)); }
        return request == _shareRequest && Sharing;
    }
    /// <summary>
    /// Local state is cleared before the engine is told, so the caller sees sharing stop even if
    /// the command fails.
    /// </summary>
    public async Task StopShareAsync()
    {
        long request = ++_shareRequest;
        Sharing = false;
        _shareFeeding = false;
        _share?.TrySetCanceled();
        _share = null;
        if (Joined)
        {
            try { await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineShareAction, on = false, request }); }
            catch (Exception ex) { AppFaultLog.Record(Alsatix.Client.ProtocolConstants.VoiceStopDesktopShareFailedDiagnosticsFaultKind, ex); }
        }
        Changed?.Invoke();
    }
    public async Task SetShareMutedAsync(bool muted)
    {
        ShareMuted = muted;
        if (Joined) await InvokeAsync(new { action = Alsatix.Client.ProtocolConstants.VoiceEngineShareMuteAction, muted });
        Changed?.Invoke();
    }
    /// <summary>
    /// Sends the marker as a WebView2 web message, with a host prefix, instead of as a script.
    /// Nothing is sent when sharing is not being fed, when not joined, or when the core is not
    /// available.
    /// </summary>
    internal void FeedShareMarker(string json)
    {
        if (!_shareFeeding || !Joined) return;
        try
        {
            if ((Host.Handler?.PlatformView as Microsoft.UI.Xaml.Controls.WebView2)?.CoreWebView2 is { } core)
                core.PostWebMessageAsString(Alsatix.Client.ProtocolConstants.VoiceEngineFromHostMessagePrefix + json);
        }
        catch (Exception ex) { AppFaultLog.Record(Alsatix.Client.ProtocolConstants.VoiceDesktopStreamMarkerFailedDiagnosticsFaultKind, ex); }
    }
    /// <summary>
    /// A reply counts as current unless it carries a numeric request number other than the latest.
    /// "On" requires a literal JSON true and no fault. Stale replies are logged but change nothing.
    /// </summary>
    private void OnShareChanged(JsonElement root, bool failed)
    {
        bool current = !root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceRequestProperty, out var request) ||
            request.ValueKind != JsonValueKind.Number || request.GetInt64() == _shareRequest;
        bool on = !failed && root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceOnProperty, out var state) && state.ValueKind == JsonValueKind.True;
        DeviceDiagnostics.Record(Alsatix.Client.ProtocolConstants.VoiceDiagnosticsCategory, Alsatix.Client.ProtocolConstants.VoiceEngineShareAction,
            _diagnosticRoom?.ToString(Alsatix.Client.ProtocolConstants.VoiceIdentifierFormat),
            [
                new(Alsatix.Client.ProtocolConstants.VoiceOnProperty, on),
                new(Alsatix.Client.ProtocolConstants.VoiceFailedProperty, failed),
                new(Alsatix.Client.ProtocolConstants.VoiceCurrentProperty, current),
                new(Alsatix.Client.ProtocolConstants.VoiceReasonProperty, root.TryGetProperty(Alsatix.Client.ProtocolConstants.VoiceReasonProperty, out var reason) && reason.ValueKind == JsonValueKind.String ? reason.GetString() : null)
            ]);
        if (!current) return;
        Sharing = on;
        _share?.TrySetResult();
        Changed?.Invoke();
    }
    /// <summary>
    /// Bumping the request number makes any share reply still in flight count as stale.
    /// </summary>
    private void CancelShare()
    {
        Sharing = false;
        _shareFeeding = false;
        _share?.TrySetCanceled();
        _share = null;
        _shareRequest++;
    }

    /// <summary>
    /// Grants the microphone only while capture is wanted, and autoplay only while joined or
    /// connecting. Both also require the requesting origin to be the server. Every other permission
    /// kind is denied, and no decision is saved in the browser profile.
    /// </summary>
    private void Host_PermissionRequested(Microsoft.Web.WebView2.Core.CoreWebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2PermissionRequestedEventArgs args)
    {
        bool permitted = (args.PermissionKind == Microsoft.Web.WebView2.Core.CoreWebView2PermissionKind.Microphone && _allowed) ||
            (args.PermissionKind == Microsoft.Web.WebView2.Core.CoreWebView2PermissionKind.Autoplay && (Joined || _connecting));
        args.State = permitted && IsServerOrigin(args.Uri)
            ? Microsoft.Web.WebView2.Core.CoreWebView2PermissionState.Allow
            : Microsoft.Web.WebView2.Core.CoreWebView2PermissionState.Deny;
        args.SavesInProfile = false;
        args.Handled = true;
    }

    /// <summary>
    /// The platform view appears only after a handler is attached, so setup runs from this event.
    /// </summary>
    private void Host_HandlerChanged(object? sender, EventArgs args) => _ = ConfigureHostAsync();
    /// <summary>
    /// If the handler is not a WebView2, _platformReady never completes and JoinAsync times out
    /// after 8 seconds.
    /// </summary>
    private async Task ConfigureHostAsync()
    {
        if (Host.Handler?.PlatformView is not Microsoft.UI.Xaml.Controls.WebView2 webView) return;
        try
        {
            await webView.EnsureCoreWebView2Async();
            webView.CoreWebView2.PermissionRequested += Host_PermissionRequested;
            _platformReady.TrySetResult();
        }
        catch (Exception ex)
        {
            _platformReady.TrySetException(ex);
            Status = Alsatix.Localization.L.LoungeVoice_DeviceFailed; Changed?.Invoke();
        }
    }
    internal static void AssertAllowedUrl(string token, Uri server)
    {
        if (new Uri(token).Host != server.Host ||
            (new Uri(token).Scheme != Uri.UriSchemeHttps && (!server.IsLoopback || new Uri(token).Scheme != Uri.UriSchemeHttp)))
            throw new InvalidOperationException(Alsatix.Client.ProtocolConstants.ServerVoiceUnauthorizedUrl);
    }
}
