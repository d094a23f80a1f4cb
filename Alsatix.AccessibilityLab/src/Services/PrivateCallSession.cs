/*
 * Runs one private voice call at a time for the app window: it applies server call state, builds
 * and shows a modal call page, rings when the local player is the callee, joins voice audio and
 * tears everything down when the call ends. A single static Current instance is bound to the
 * window, and a later window takes it over through Replace while the call state is kept. Server
 * requests go through a SocialClient that is rebuilt whenever the signed-in player or server
 * changes. Start and answer results pass through ApplyAsync, the step that decides the UI, ringing
 * and audio. The _gate semaphore serialises start, answer and end, while the _ending, _connecting
 * and _foreground flags gate ringing, reconnection and UI work.
 */
using Alsatix.Client;
using Alsatix.Presentation.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Pages;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Services;

public sealed partial class PrivateCallSession
{
    /// <summary>
    /// Returning true from OnBackButtonPressed stops the system from popping the page itself; the
    /// session passes OnBack here, so back minimises the call instead of ending it.
    /// </summary>
    sealed class CallPage : ContentPage
    {
        readonly Action _back;
        public CallPage(Action end) { _back = end; }
        protected override bool OnBackButtonPressed() { _back(); return true; }
    }
    public static PrivateCallSession? Current { get; private set; }
    readonly OnlineServices _online = OnlineServices.Current;
    /// <summary>
    /// Holds one slot. StartAsync and AnswerAsync try it with a zero timeout and drop the request
    /// if it is taken, while EndAsync waits for it, so an end runs after any start or answer
    /// already in progress.
    /// </summary>
    readonly SemaphoreSlim _gate = new(1);
    Window _window;
    PrivateCall? _call;
    IPrivateCallVoice? _voice;
    CouncilVoiceService? _council;
    ContentPage? _page;
    /// <summary>
    /// Created up front so Render can set their text before the page exists; Replace recreates them
    /// for a new window.
    /// </summary>
    Label _status = GameStyle.Label(ada.ctq.an(), 20), _duration = GameStyle.Label(ada.ctq.an(), 17);
    Button? _accept, _mute, _end, _output;
    CallBanner _banner;
    DateTimeOffset? _connectedAt;
    DateTimeOffset _retryAt;
    /// <summary>
    /// _wantedMicrophone keeps the user's choice apart from the actual microphone state, so it can
    /// be restored after an interruption or a reconnect.
    /// </summary>
    bool _connecting, _audioInterrupted, _switchingOutput, _wantedMicrophone = true;
    int _recoveryAttempts;
    /// <summary>
    /// _actor and _server record the account the client was built for; SameAccount compares the
    /// live login against them.
    /// </summary>
    SocialClient? _client; Guid? _actor; Uri? _server;
    /// <summary>
    /// _permission is true only while the microphone prompt runs, so a window stop raised during
    /// the prompt is not treated as leaving the app.
    /// </summary>
    bool _permission, _disposed, _foreground = true;
    Guid? _consented;
    bool _ending;
    /// <summary>
    /// ApplyAsync still accepts a call with this id while the app is not in the foreground;
    /// HandleNotificationAsync clears it when it finishes with that call.
    /// </summary>
    Guid? _answering;
    CancellationTokenSource? _ring;
    Task? _ringTask;
    DateTime _lastSuccess = DateTime.UtcNow;
    bool _restoringMicrophone;
    public bool Busy => _call != null;
    public bool Active => _call?.Status == ada.ctq.cE();
    internal bool? MicrophoneOn => _voice is { Joined: true } ? _voice.MicrophoneEnabled : null;
    public bool Foreground => _foreground;
    public Guid? CallId => _call?.Id;
    /// <summary>
    /// True only when the call page is the topmost modal page, not merely somewhere on the stack.
    /// </summary>
    internal bool CallPageVisible => _page != null && _window.Page?.Navigation.ModalStack.LastOrDefault() == _page;

    public event Action? Changed;
    /// <summary>
    /// The first window creates the shared instance; later windows hand it over through Replace, so
    /// an ongoing call survives the change.
    /// </summary>
    public static void Attach(Window window)
    {
        if (Current == null) Current = new(window);
        else Current.Replace(window);
    }
    PrivateCallSession(Window window)
    {
        _window = window;
        _banner = new(window, ShowAsync);
        _banner.Start();
        _online.Changed += OnlineChanged;
        Observe(window);
    }
    /// <summary>
    /// Page, buttons and labels belong to the old window and are dropped; because _page is null,
    /// the next ShowAsync or ApplyAsync rebuilds the page. _disposed is cleared so the poll timer
    /// and the end sound work again.
    /// </summary>
    void Replace(Window window)
    {
        if (_window == window) return;
        _banner.Dispose(); _window = window; _page = null;
        _status = GameStyle.Label(ada.ctq.an(), 20); _duration = GameStyle.Label(ada.ctq.an(), 17);
        _accept = _mute = _end = _output = null; _banner = new(window, ShowAsync); _banner.Start();
        _foreground = true; _disposed = false;
        Observe(window);
    }

    /// <summary>
    /// Every handler checks that this window is still the current one, so events from a replaced
    /// window are ignored; the local destroyed flag stops this window's timer.
    /// </summary>
    void Observe(Window window)
    {
        bool destroyed = false;
        window.Stopped += (_, _) =>
        {
            if (_window != window || _permission) return;
            // Leaving the foreground stops ringing and publishes the current call to the platform
            // layer with the actor id, but only while the account is unchanged.
            _foreground = false; StopRing();
            var call = _call;
            if (call != null && _actor is { } actor && SameAccount) PrivateCallPlatform.Publish(call, actor);
        };
        window.Resumed += (_, _) =>
        {
            if (_window != window) return;
            _foreground = true; _ = PollAsync();
        };
        window.Destroying += async (_, _) =>
        {
            if (_window != window) return;
            destroyed = true; _foreground = false;
            _banner.Dispose(); _page = null;
            // Marking the session disposed before EndAsync stops EndAppliedAsync from playing the
            // end sound for a destroyed window.
            _disposed = true;
            await EndAsync();
        };
        // Polls every 3 seconds, but only in the foreground; returning false stops this timer for
        // good once the window is destroyed, replaced or disposed.
        window.Dispatcher.StartTimer(TimeSpan.FromSeconds(3), () =>
        {
            if (destroyed || _window != window || _disposed) return false;
            if (_foreground) _ = PollAsync();
            return true;
        });
    }
    void OnlineChanged()
    {
        // A login change ends the call; the end is marshalled to the main thread because it
        // touches pages and controls.
        if (Busy && !SameAccount) MainThread.BeginInvokeOnMainThread(EndFromMainThread);
    }
    bool SameAccount => _actor == _online.Player?.PlayerId
                        && _server == _online.Server
                        && _online.LoginExpired is false;
    /// <summary>
    /// Keeps the existing client while the account matches. Otherwise the actor and server are
    /// re-captured even when no new client can be built, so SameAccount reflects the new login.
    /// </summary>
    void Reset()
    {
        if (_client is { } && SameAccount) return;
        _client?.Dispose();
        _client = null;
        _actor = _online.Player?.PlayerId;
        _server = _online.Server;
        if (_actor is not { } actor || _server is not { } server || _online.LoginExpired) return;
        // The token callback checks the account before and after awaiting the token and yields
        // null if it changed meanwhile, so this client never sends another account's token.
        _client = new(server, async () =>
        {
            if (_online.Player?.PlayerId != actor || _online.Server != server) return null;
            string? access = await _online.AccessTokenAsync();
            return _online.Player?.PlayerId == actor && _online.Server == server ? access : null;
        });
    }
    public async Task StartAsync(Guid peer)
    {
        // A zero timeout means a second start while the gate is held is dropped, not queued.
        if (!await _gate.WaitAsync(0)) return;
        try
        {
            // With a call already present, starting another only brings the existing call page
            // back.
            if (Busy) { await ShowAsync(); return; }
            if (_ending) return;
            Reset();
            // The account is checked again after the permission prompt, because the login can
            // change while the prompt is open.
            if (_client is null || !await Permission() || !SameAccount) return;
            var id = Guid.NewGuid();
            // _consented marks a call this device agreed to; ApplyAsync only keeps a call in the
            // cE status when its id matches this value.
            _consented = id;
            CallDiagnostics.Record(id, ada.ctq.Rv(), ada.ctq.an());
            var state = await _client.CallAsync(new(id, ada.ctq.BQ(), peer));
            // If the account changed during the request, the returned state is discarded.
            if (!SameAccount) return;
            _lastSuccess = DateTime.UtcNow;
            await ApplyAsync(state.Call);
        }
        catch (Exception error)
        {
            DeviceDiagnostics.Fault(ada.ctq.RW(), error, _consented?.ToString(ada.ctq.Bj()));
            await AlertAsync(L.PrivateCall_StartFailed);
        }
        finally { _gate.Release(); }
    }
    async Task<bool> Permission()
    {
        _permission = true;
        try
        {
            bool granted = await MicrophoneAccess.CheckOrRequestAsync() == PermissionStatus.Granted;
            DeviceDiagnostics.Record(ada.ctq.BN(), ada.ctq.RQ(), null, (ada.ctq.Rq(), granted));
            if (!granted) SocialSoundSession.Play(GameSound.SocialMicError);
            return granted;
        }
        finally { _permission = false; }
    }
    /// <summary>
    /// Answering requires the same microphone permission as starting.
    /// </summary>
    Task<bool> ConsentAsync(Guid callId) => Permission();
    async Task ApplyAsync(PrivateCall? call)
    {
        // A missing call, or any status other than the bK and cE statuses, ends the call locally.
        if (call is null || call.Status != ada.ctq.bK() && call.Status != ada.ctq.cE())
        {
            await EndAppliedAsync();
            return;
        }
        // A call where the local player is the callee, not yet consented to, is ignored while the
        // player's notification preference for it is off.
        if (call.Status == ada.ctq.bK() && call.Callee == _actor && _consented != call.Id
            && _actor is { } actor
            && !NotificationPreferencesStore.IsEnabled(actor, ada.ctq.Rf()))
            return;
        // While ending, or when backgrounded with no call and no notification answer for this id,
        // the state is ignored.
        if (_ending || !(_foreground || Busy || _answering == call.Id)) return;
        // A call in the cE status that this device never consented to is sent the same request
        // EndAsync uses for the non-callee case, then torn down locally.
        if (call.Status == ada.ctq.cE() && _consented != call.Id)
        {
            if (_client != null)
                await _client.CallAsync(new(Guid.NewGuid(), ada.ctq.RG(), call.Id));
            await EndAppliedAsync();
            return;
        }
        // A different call replaces the current one, so the old call is torn down first.
        if (_call != null && _call.Id != call.Id) await EndAppliedAsync();
        if (_call?.Status != call.Status)
            CallDiagnostics.Record(call.Id, ada.ctq.Rg(), call.Status);
        // Table voice and council audio are muted only on the change from no call to a call, so
        // repeated updates do not re-apply it; EndAppliedAsync undoes both.
        bool wasIdle = _call == null;
        _call = call; BackgroundMusicSession.SetCallActive(true); BotVoiceAudio.Interrupt();
        if (wasIdle)
        {
            _council = CouncilCarrySession.Current?.Voice;
            await TableVoiceService.Apply(this, true);
            if (_council != null) await _council.SetAudioInterruptedAsync(true);
        }
        if (_actor is { } self) PrivateCallPlatform.Attach(call, self);
        if (call.Status == ada.ctq.bK() && call.Caller == _actor && _consented == call.Id)
            PrivateCallPlatform.Begin(call.PeerName);
        // The page is built once per call and only in the foreground; the buttons are kept in
        // fields so later passes only change their visibility and text.
        if (_page == null && _foreground)
        {
            var details = new VerticalStackLayout { Padding = 28, Spacing = 24, VerticalOptions = LayoutOptions.Center };
            var image = GrowthVisual.Art(ada.ctq.hj(), 112);
            image.HorizontalOptions = LayoutOptions.Center;
            details.Add(image);
            _status.HorizontalTextAlignment = TextAlignment.Center;
            details.Add(_status);
            _duration.HorizontalTextAlignment = TextAlignment.Center;
            details.Add(_duration);
            _accept = CallButton(ada.ctq.RH(), L.PrivateCall_Answer, ada.ctq.Rh(), Answer, ada.ctq.ch(), false);
            _mute = CallButton(ada.ctq.cf(), L.PrivateCall_Mute, ada.ctq.RI(), ToggleMicrophone, ada.ctq.cH(), false);
            _output = CallButton(ada.ctq.cG(), L.PrivateCall_Speaker, ada.ctq.Ri(), ToggleOutput, ada.ctq.cH(), false);
            _end = CallButton(ada.ctq.RJ(), L.PrivateCall_End, ada.ctq.Rj(), End, ada.ctq.RK(), true);
            var actions = new Grid
            {
                ColumnSpacing = 16, Padding = new Thickness(20, 12, 20, 28), MaximumWidthRequest = 440,
                HorizontalOptions = LayoutOptions.Fill,
                ColumnDefinitions = { new(GridLength.Star), new(GridLength.Star), new(GridLength.Star) }
            };
            // _mute and _accept share column 0 and the visibility rules below show just one of
            // them. Callee in the bK status: accept shown, mute hidden. Caller in the bK status,
            // or either side in the cE status: mute shown.
            actions.Add(_mute);
            actions.Add(_accept);
            actions.Add(_end, 1, 0);
            actions.Add(_output, 2, 0);
            var root = new Grid
            {
                RowDefinitions = { new(GridLength.Auto), new(GridLength.Star), new(GridLength.Auto) }
            };
            root.Add(GameStyle.Button(L.PrivateCall_Minimize, ada.ctq.Rk(), Minimize, true, false, false));
            root.Add(new ScrollView { Content = details }, 0, 1);
            root.Add(actions, 0, 2);
            // OnBack is passed so the hardware back button minimises rather than ends.
            _page = new CallPage(OnBack)
            {
                Title = L.PrivateCall_Title,
                AutomationId = ada.ctq.BL(),
                Content = root,
                Behaviors = { new LanguageDirectionBehavior() }
            };
            GameStyle.BindColor(_page, VisualElement.BackgroundColorProperty, GameStyle.Paper);
            await ShowAsync();
            SemanticScreenReader.Default.Announce(L.PrivateCall_With(call.PeerName));
        }
        _status.Text = call.PeerName + ada.ctq.aV() + (call.Status == ada.ctq.bK()
            ? call.Callee == _actor ? L.PrivateCall_Incoming : L.PrivateCall_Waiting
            : _voice?.Joined == true ? L.PrivateCall_Voice : L.PrivateCall_ConnectingAudio);
        if (_accept != null) _accept.IsVisible = call.Status == ada.ctq.bK() && call.Callee == _actor;
        if (_mute != null) _mute.IsVisible = call.Status == ada.ctq.cE() || call.Caller == _actor;
        if (_end != null) SemanticProperties.SetDescription(_end,
            call.Status == ada.ctq.bK() ? call.Callee == _actor ? L.PrivateCall_Decline : L.PrivateCall_Cancel : L.PrivateCall_End);
        Render();
        // Ringing stops once the call reaches the cE status. For the callee in the foreground it
        // starts unless a ring loop is still running; a completed loop, after a background trip
        // for example, allows a restart.
        if (call.Status == ada.ctq.cE()) StopRing();
        else if (call.Callee == _actor && _foreground
                 && (_ring == null || (_ringTask?.IsCompleted ?? true))) StartRing(call.Id);
        // The voice object is created once per call; a minimum retry time lets the first connect
        // happen at once.
        if (call.Status == ada.ctq.cE() && _voice == null)
        {
            _wantedMicrophone = true;
            _voice = PrivateCallPlatform.Create(_online);
            _voice.Changed += OnVoiceChanged;
            _voice.AttachToWindow(_window);
            _retryAt = DateTimeOffset.MinValue;
        }
        // Connects only when not joined or connecting, with no ConnectAsync pending and the
        // backoff time passed; the connect is not awaited, so ApplyAsync returns right away.
        if (call.Status == ada.ctq.cE() && _voice is { Joined: false, Connecting: false } voice
            && !_connecting && DateTimeOffset.UtcNow >= _retryAt)
            _ = ConnectAsync(voice, call.Id);
        Changed?.Invoke();
    }
    /// <summary>
    /// With no page but a live call in the foreground, ApplyAsync builds the page and calls back
    /// here; otherwise the page is pushed only if it is not already on the modal stack, so it is
    /// never pushed twice.
    /// </summary>
    public async Task ShowAsync()
    {
        if (_page == null && _call is { } c && _foreground) { await ApplyAsync(c); return; }
        if (_page != null && !_window.Page!.Navigation.ModalStack.Contains(_page))
            await _window.Page.Navigation.PushModalAsync(_page);
    }
    internal void Refresh() { Render(); }
    /// <summary>
    /// Pops only when the call page is on top, so an unrelated modal page is never removed.
    /// </summary>
    public async Task MinimizeAsync()
    {
        if (_page != null && _window.Page?.Navigation.ModalStack.LastOrDefault() == _page)
            await _window.Page.Navigation.PopModalAsync();
        Render();
    }
    /// <summary>
    /// Refreshes state first, then acts only if the notified call is still current and the request
    /// still stands; stillRequested is checked again before answering.
    /// </summary>
    public async Task HandleNotificationAsync(Guid callId, bool accept, Func<bool>? stillRequested = null)
    {
        try
        {
            await PollAsync(true);
            if (_call?.Id != callId || stillRequested?.Invoke() == false) return;
            await ShowAsync();
            if (accept && stillRequested?.Invoke() != false) await AnswerAsync(stillRequested);
        }
        finally { if (_answering == callId) _answering = null; }
    }
    public async Task ToggleMicrophoneAsync()
    {
        if (_voice is not { Joined: true }) return;
        await SetMicrophoneAsync(!_voice.MicrophoneEnabled);
    }
    /// <summary>
    /// The wish is recorded even during an interruption, but the microphone opens only when not
    /// interrupted: with an interruption and enabled true, the wish becomes true while the device
    /// stays muted.
    /// </summary>
    public async Task SetMicrophoneAsync(bool enabled)
    {
        if (_voice is not { Joined: true } || _voice.MicrophoneEnabled == enabled) return;
        _wantedMicrophone = enabled;
        try { await _voice.SetMicrophoneAsync(_wantedMicrophone && !_audioInterrupted); }
        catch (Exception error) { AppFaultLog.Report(ada.ctq.RV(), error); }
        Render();
    }
    /// <summary>
    /// When an interruption ends, the microphone is reopened if the user wanted it and the call is
    /// in the cE status.
    /// </summary>
    public async Task SetInterruptedAsync(bool interrupted)
    {
        if (!Busy) return;
        _audioInterrupted = interrupted;
        if (_voice is { } voice)
        {
            await voice.SetAudioInterruptedAsync(interrupted);
            if (!interrupted && _wantedMicrophone && Active) await voice.SetMicrophoneAsync(true);
        }
        Render();
    }
    /// <summary>
    /// Voice events may arrive off the main thread, and the update touches controls.
    /// </summary>
    void OnVoiceChanged() { MainThread.BeginInvokeOnMainThread(UpdateFromVoice); }
    /// <summary>
    /// Reopens a microphone the voice layer closed, only when joined, not reconnecting, the call is
    /// in the cE status and the user wanted it; _restoringMicrophone stops overlapping attempts.
    /// </summary>
    async Task RestoreMicrophoneAsync()
    {
        if (_restoringMicrophone || _connecting || _ending || _audioInterrupted || !Active || !_wantedMicrophone
            || _voice is not { Joined: true, MicrophoneEnabled: false, Reconnecting: false } voice) return;
        _restoringMicrophone = true;
        try { await voice.SetMicrophoneAsync(true); }
        catch (Exception error) { AppFaultLog.Report(ada.ctq.Ru(), error); }
        finally { _restoringMicrophone = false; }
    }
    async Task ToggleOutputAsync()
    {
        if (_page is null || _output is null || _switchingOutput || !Busy) return;
        // The button is disabled while the settings are open so a second tap cannot open them
        // twice.
        _switchingOutput = true; _output.IsEnabled = false;
        try
        {
            await PrivateCallPlatform.OpenOutputSettings(_page);
        }
        catch (Exception error)
        {
            AppFaultLog.Report(ada.ctq.Rw(), error);
            await AlertAsync(L.PrivateCall_OutputFailed);
        }
        finally { _switchingOutput = false; Render(); }
    }
    /// <summary>
    /// _connectedAt is set on the first connection and kept through reconnects, so the duration
    /// counts from first connect until EndAppliedAsync clears it.
    /// </summary>
    void Render()
    {
        if (_call is not { } call) return;
        bool connected = _voice is { Joined: true, Reconnecting: false };
        if (connected) _connectedAt ??= DateTimeOffset.UtcNow;
        _duration.Text = _connectedAt is { } since
            ? (DateTimeOffset.UtcNow - since).ToString(ada.ctq.ce())
            : ada.ctq.an();
        // For a call past the bK status, interruption wins over connection state, then connected
        // or reconnecting.
        _status.Text = call.PeerName + ada.ctq.aV() + (call.Status != ada.ctq.bK()
            ? _audioInterrupted ? L.PrivateCall_Interrupted : connected ? L.PrivateCall_Connected : L.PrivateCall_Reconnecting
            : call.Callee == _actor ? L.PrivateCall_Incoming : L.PrivateCall_Calling);
        if (_mute != null) { bool enabled = _voice?.MicrophoneEnabled ?? false;
            _mute.ImageSource = enabled ? ada.ctq.cf() : ada.ctq.cF();
            SemanticProperties.SetDescription(_mute, !Active ? L.PrivateCall_MicAfterAnswer : enabled ? L.PrivateCall_MicOn : L.PrivateCall_MicOff);
            // Mute is usable only when connected and not interrupted.
            _mute.IsEnabled = connected && !_audioInterrupted;
        }
        if (_output != null) { bool speaker = PrivateCallPlatform.SpeakerEnabled;
            _output.ImageSource = speaker ? ada.ctq.cg() : ada.ctq.cG();
            _output.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromArgb(speaker ? ada.ctq.ch() : ada.ctq.cH()), Color.FromArgb(speaker ? ada.ctq.ch() : ada.ctq.cH()));
            SemanticProperties.SetDescription(_output, Active ? speaker ? L.PrivateCall_SpeakerOn : L.PrivateCall_EarpieceOn
                : speaker ? L.PrivateCall_SpeakerSelected : L.PrivateCall_EarpieceSelected);
            _output.IsEnabled = Busy && !_switchingOutput;
        }
        // The banner is refreshed only in the foreground and is given the page it stands for.
        if (_foreground)
            _banner.Refresh(L.PrivateCall_Return(call.PeerName, _duration.Text ?? ada.ctq.an()), _page);
    }

    /// <summary>
    /// After each await the code checks that the voice, call id and ending flag are unchanged and
    /// gives up silently if not; failures are thrown so the catch applies backoff.
    /// </summary>
    async Task ConnectAsync(IPrivateCallVoice voice, Guid callId)
    {
        CallDiagnostics.Record(callId, ada.ctq.Rm(), ada.ctq.an());
        _connecting = true;
        try
        {
            PrivateCallPlatform.Begin(_call?.PeerName ?? L.PrivateCall_Title);
            _council = CouncilCarrySession.Current?.Voice;
            await TableVoiceService.Apply(this, true);
            if (_council != null) await _council.SetAudioInterruptedAsync(true);
            if (_voice != voice || _call?.Id != callId || _ending) return;
            await voice.JoinAsync(callId);
            if (_voice != voice || _call?.Id != callId || _ending) return;
            // Finishing the join under another account, or without being joined, counts as a
            // failed attempt.
            if (!SameAccount || !voice.Joined) throw new InvalidOperationException();
            await voice.SetAudioInterruptedAsync(_audioInterrupted);
            await voice.SetMicrophoneAsync(_wantedMicrophone && !_audioInterrupted);
            // If the microphone was wanted but did not open, the attempt also counts as failed.
            if (_wantedMicrophone && !_audioInterrupted && !voice.MicrophoneEnabled) throw new InvalidOperationException();
            PrivateCallPlatform.MarkConnected();
            _recoveryAttempts = 0;
            _connectedAt ??= DateTimeOffset.UtcNow;
            CallDiagnostics.Record(callId, ada.ctq.RN(), ada.ctq.an());
            if (_voice == voice && _call?.Id == callId && !_ending && SameAccount)
                SocialSoundSession.Play(GameSound.SocialCallConnected);
        }
        catch (Exception error)
        {
            AppFaultLog.Report(ada.ctq.Rn(), error);
            if (_voice == voice)
            {
                _recoveryAttempts++;
                // Backoff is attempts times 3 seconds, at most 12: attempt 1 waits 3s, 2 waits 6s,
                // 3 waits 9s, and the 4th failure ends the call and alerts.
                _retryAt = DateTimeOffset.UtcNow.AddSeconds(Math.Min(12, _recoveryAttempts * 3));
                if (_recoveryAttempts >= 4) { await EndAsync(); await AlertAsync(L.PrivateCall_RecoveryFailed); }
            }
        }
        finally
        {
            // If the call was torn down meanwhile, EndAppliedAsync already reset _connecting, so
            // it is left alone.
            if (_voice == voice && _call?.Id == callId) { _connecting = false; Render(); }
        }
    }

    async Task AnswerAsync(Func<bool>? stillRequested = null)
    {
        if (!await _gate.WaitAsync(0)) return;
        try
        {
            var call = _call;
            // Checks run both before and after the permission prompt, because the call may change
            // or the request be withdrawn while it is open.
            if (_ending || call is null || call.Status != ada.ctq.bK() || _client is null
                || stillRequested?.Invoke() == false || !await ConsentAsync(call.Id)
                || _ending || !SameAccount || _call?.Id != call.Id || stillRequested?.Invoke() == false) return;
            // _consented is set before the request so ApplyAsync keeps and connects the call when
            // the reply is in the cE status.
            _consented = call.Id; CallDiagnostics.Record(call.Id, ada.ctq.RE(), ada.ctq.an());
            var state = await _client.CallAsync(new(Guid.NewGuid(), ada.ctq.Re(), call.Id));
            await ApplyAsync(state.Call);
        }
        catch (Exception error)
        {
            DeviceDiagnostics.Fault(ada.ctq.RF(), error, _call?.Id.ToString(ada.ctq.Bj()));
            // A failed answer tears the call down locally.
            await EndAppliedAsync();
            await AlertAsync(L.PrivateCall_Failed);
        }
        finally { _gate.Release(); }
    }
    /// <summary>
    /// _ending is set first so ringing, connecting and ApplyAsync back off, and the microphone is
    /// closed before waiting on the gate so audio stops even while a start or answer holds it.
    /// </summary>
    public async Task EndAsync()
    {
        _ending = true; StopRing();
        if (_call is { } active)
            CallDiagnostics.Record(active.Id, ada.ctq.RO(), ada.ctq.an());
        if (_voice is { } voice)
        {
            try { await voice.SetMicrophoneAsync(false); }
            catch (Exception error)
            {
                DeviceDiagnostics.Fault(ada.ctq.Ro(), error, _call?.Id.ToString(ada.ctq.Bj()));
            }
        }
        await _gate.WaitAsync();
        try
        {
            var call = _call;
            await EndAppliedAsync();
            if (call != null && _client != null && SameAccount)
            {
                try
                {
                    // The callee of a call in the bK status sends the RP request, every other case
                    // the RG request; nothing is sent if the account changed.
                    await _client.CallAsync(new(Guid.NewGuid(),
                        call.Status == ada.ctq.bK() && call.Callee == _actor ? ada.ctq.RP() : ada.ctq.RG(), call.Id));
                }
                catch (Exception error)
                {
                    DeviceDiagnostics.Fault(ada.ctq.Rp(), error, call.Id.ToString(ada.ctq.Bj()));
                }
            }
        }
        finally { _ending = false; _gate.Release(); }
    }
    /// <summary>
    /// Local teardown that also runs with no call: it still restores table voice and council audio.
    /// The voice is detached before disposal so late events are ignored, and the end sound plays
    /// only for a real call in the foreground, same account and not disposed.
    /// </summary>
    async Task EndAppliedAsync()
    {
        Guid? ended = _call?.Id;
        if (ended is { } id) CallDiagnostics.Record(id, ada.ctq.RL(), ada.ctq.an());
        bool was = ended.HasValue;
        _call = null; _consented = null; StopRing();
        _connectedAt = null; _wantedMicrophone = false; _recoveryAttempts = 0; _connecting = false;
        _audioInterrupted = false; _banner.Refresh(null, _page);
        var voice = _voice; _voice = null;
        if (voice != null)
        {
            voice.Changed -= OnVoiceChanged;
            try { await voice.DisposeAsync(); } catch (Exception error) { AppFaultLog.Report(ada.ctq.Rl(), error); }
        }
        if (ended is { } gone)
        {
            try { await PrivateCallPlatform.Cancel(gone); } catch (Exception error) { AppFaultLog.Report(ada.ctq.RM(), error); }
        }
        BackgroundMusicSession.SetCallActive(false);
        if (was && _foreground && SameAccount && _disposed is false) PlayEndedSound();
        await TableVoiceService.Apply(this, false);
        if (_council != null)
        {
            await _council.SetAudioInterruptedAsync(false);
            _council = null;
        }
        // The page is popped only when on top; otherwise only the reference is dropped.
        var page = _page; _page = null;
        if (page != null && _window.Page?.Navigation.ModalStack.LastOrDefault() == page)
            await _window.Page.Navigation.PopModalAsync();
        Changed?.Invoke();
    }
    void PlayEndedSound() { SocialSoundSession.Play(GameSound.SocialCallEnded); }
    /// <summary>
    /// Cancels any earlier ring loop so only one rings at a time.
    /// </summary>
    void StartRing(Guid callId)
    {
        StopRing();
        _ring = new CancellationTokenSource();
        _ringTask = RingAsync(callId, _ring.Token);
    }
    /// <summary>
    /// Does nothing when no loop is running; otherwise cancels it and stops the call cue sound.
    /// </summary>
    void StopRing()
    {
        if (_ring == null) return;
        _ring.Cancel();
        _ring.Dispose();
        _ring = null;
        SocialSoundSession.StopCallCue();
    }
    /// <summary>
    /// Plays the ring every 8 seconds while the same call stays in the bK status in the foreground;
    /// cancellation from StopRing ends quietly.
    /// </summary>
    async Task RingAsync(Guid callId, CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested && !_ending && _foreground && SameAccount
                   && _call is { } call && call.Status == ada.ctq.bK() && call.Id == callId)
            {
                SocialSoundSession.Play(GameSound.SocialCallRing);
                await Task.Delay(8000, token);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
    }
    /// <summary>
    /// With no page to show it on, the alert is skipped and a completed task returned.
    /// </summary>
    Task AlertAsync(string message) =>
        _window.Page?.DisplayAlertAsync(L.PrivateCall_AlertTitle, message, L.Common_Ok) ?? Task.CompletedTask;
    /// <summary>
    /// Round 64 by 64 buttons with no text: the icon and the semantic description carry the
    /// meaning, and the same colour is used in light and dark themes.
    /// </summary>
    static Button CallButton(string icon, string description, string automationId, Action action, string color = "#405556", bool primary = false)
    {
        var button = GameStyle.Button(ada.ctq.an(), automationId, action, false, false, primary);
        button.ImageSource = icon;
        button.Padding = 18;
        button.WidthRequest = button.HeightRequest = 64;
        button.MinimumWidthRequest = button.MinimumHeightRequest = 64;
        button.CornerRadius = 32;
        button.HorizontalOptions = LayoutOptions.Center;
        button.BorderWidth = 0;
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb(color), Color.FromArgb(color));
        SemanticProperties.SetDescription(button, description);
        return button;
    }
    /// <summary>
    /// Async void because it is queued as a plain Action on the main thread.
    /// </summary>
    async void EndFromMainThread() { await EndAsync(); }
    void Answer() { _ = AnswerAsync(null); }
    void ToggleMicrophone() { _ = ToggleMicrophoneAsync(); }
    void ToggleOutput() { _ = ToggleOutputAsync(); }
    void End() { _ = EndAsync(); }
    async void Minimize() { await MinimizeAsync(); }
    void OnBack() { _ = MinimizeAsync(); }
    /// <summary>
    /// Redraws for the new voice state, then tries to reopen a microphone the user wanted on.
    /// </summary>
    void UpdateFromVoice()
    {
        Render();
        _ = RestoreMicrophoneAsync();
    }
}
