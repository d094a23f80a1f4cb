/*
 * Keeps one match's table voice display in step with an ITableVoiceService. Service Changed events
 * pass through the dispatch delegate into Refresh. Refresh rebuilds the peer rows, plays
 * microphone and error cues, re-raises bindings, announces presence changes and may start
 * automatic listening. User commands go through OperationAsync, which runs one operation at a time
 * and reports the outcome. A generation counter is bumped by Activate, DeactivateAsync, LeaveAsync
 * and scope changes, so each awaited step can tell that the view has moved on and drop or undo its
 * result. Activate must be called first, because every action checks _active.
 */
using System.Collections.ObjectModel;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>The one table audio choice shared by every game in a match.</summary>
public sealed class TableVoiceViewModel : ObservableViewModel
{
    private readonly ITableVoiceService _service;
    private Guid _matchId;
    private readonly Action<Action> _dispatch;
    private readonly Func<bool> _allowed;
    private readonly Func<bool> _publish;
    /// <summary>
    /// When set, the view is in auto-listen mode: this delegate decides Hearing and whether
    /// AutoListenIfVisible may join. When null, hearing simply follows Joined.
    /// </summary>
    private readonly Func<bool>? _autoListen;
    private readonly Action<bool> _rememberListen;
    private bool _active;
    /// <summary>
    /// True while OperationAsync runs. It blocks further operations, join, microphone and peer mute
    /// commands, and it defers PeerDelta in Refresh.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set only during PrimaryAsync, so SuspendVisibleAsync knows a microphone may be part-way
    /// through opening and must be turned off.
    /// </summary>
    private bool _openingMicrophone;
    /// <summary>
    /// Set during ChangeScopeAsync so that Refresh does not auto-join while the move is still in
    /// progress.
    /// </summary>
    private bool _changingScope;
    /// <summary>
    /// Incremented whenever earlier async work becomes stale; operations capture it and compare it
    /// again after each await.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Generation in which auto-listen last fired, or LeaveAsync ran. Auto-join is tried at most
    /// once per generation, and an explicit leave is not undone by an instant rejoin. The starting
    /// value of -1 differs from every generation.
    /// </summary>
    private int _autoGeneration = -1;
    private string? _error;
    /// <summary>
    /// Non-spectator peer names by player id as of the last presence check. Null means there is no
    /// baseline, so the next PeerDelta records one without announcing anything.
    /// </summary>
    private Dictionary<Guid, string>? _present;
    /// <summary>
    /// False until the first Refresh after Activate records _soundMic and _soundError, so the
    /// initial state plays no cue.
    /// </summary>
    private bool _soundBaseline;
    private bool _soundMic;
    private bool _soundError;
    public ObservableCollection<TableVoicePeerViewModel> Peers { get; } = [];

    public TableVoiceViewModel(ITableVoiceService service, Guid matchId, Func<bool>? allowed = null,
        Action<Action>? dispatch = null, Func<bool>? publish = null, Func<bool>? autoListen = null,
        Action<bool>? rememberListen = null)
    {
        _service = service;
        _matchId = matchId;
        // With no dispatcher, service changes are handled inline on whatever thread raises them.
        _dispatch = dispatch ?? (action => action());
        // By default voice and microphone publishing are both always permitted.
        _allowed = allowed ?? (() => true);
        _publish = publish ?? (() => true);
        _autoListen = autoListen;
        _rememberListen = rememberListen ?? (_ => { });
        JoinCommand = new AsyncCommand(JoinAsync, CanExecuteJoin, null, true);
        MicrophoneCommand = new AsyncCommand(MicrophoneAsync, CanExecuteControl, null, true);
        LeaveCommand = new AsyncCommand(LeaveAsync, CanExecuteLeave, null, false);
        PrimaryCommand = new AsyncCommand(PrimaryAsync, CanUsePrimary, null, false);
        ListeningCommand = new AsyncCommand(ListeningAsync, CanListen, null, false);
        HearingCommand = new AsyncCommand(HearingAsync, CanHear, null, false);
    }

    /// <summary>Listen automatically while this view is the visible match.</summary>
    public bool AutoListen => _autoListen is not null;

    /// <summary>Whether the table is audible to this client.</summary>
    public bool Hearing => _autoListen?.Invoke() ?? Joined;

    public string HearingText => Hearing ? L.Table_Voice_MuteTable : L.Table_Voice_HearTable;
    public string HearingImage => Hearing ? Icons.SoundOn : Icons.SoundOff;

    /// <summary>Whether the microphone control is shown.</summary>
    public bool ShowMicrophone => _active && _allowed();
    /// <summary>Announces who is present at the table.</summary>
    public event Action<string>? PresenceAnnouncementRequested;

    public string PrimaryText => _service.State.Connecting ? L.Table_Voice_Connecting : MicrophoneText;

    public string PrimaryImage => Joined && MicrophoneEnabled ? Icons.MicOn : Icons.MicOff;

    public string ListeningText => _service.State.Connecting ? L.Table_Voice_Cancel : Joined ? L.Table_Voice_Stop : L.Table_Voice_EnableSound;

    public string ListeningImage => Joined ? Icons.SoundOn : Icons.SoundOff;

    /// <summary>Whether an error is shown.</summary>
    public bool ShowStatus => _error is not null || _service.State.HasError;

    /// <summary>Status and failure announcements.</summary>
    public event Action<string>? AnnouncementRequested;

    /// <summary>Short cues for microphone changes and errors.</summary>
    public event Action<GameSound>? SocialSoundRequested;

    public bool Joined => _service.State.Joined;

    /// <summary>Suppress or resume this match's table voice output.</summary>
    public Task SuppressOutputAsync(bool suppressed) => _service.SetOutputSuppressedAsync(suppressed);

    public bool MicrophoneEnabled => _service.State.MicrophoneEnabled;

    public bool CanJoin => _active && _allowed() && !_busy && !Joined && !_service.State.Connecting;

    /// <summary>
    /// The microphone toggle works when unmuting is permitted, or when the microphone is already
    /// on, so muting stays possible after publishing is revoked.
    /// </summary>
    public bool CanControl => _active && _allowed() && !_busy && Joined && (MicrophoneEnabled || _publish());

    public bool CanLeave => _active && (Joined || _service.State.Connecting);

    public bool ShowJoin => !Joined;

    public bool ShowControls => Joined;

    public bool ShowActions => Joined || _service.State.Connecting;

    public string LeaveText => _service.State.Connecting ? L.Table_Voice_Cancel : L.Table_Voice_Stop;

    /// <summary>
    /// With the microphone off, this shows Unmute if publishing is allowed and Disabled otherwise;
    /// with it on, it shows Mute.
    /// </summary>
    public string MicrophoneText => !MicrophoneEnabled ? _publish() ? L.Table_Voice_Unmute : L.Table_Voice_Disabled : L.Table_Voice_Mute;

    /// <summary>
    /// A local error wins. Otherwise the service's own status is shown, and only when that is blank
    /// is an Off, Listening or Live label derived.
    /// </summary>
    public string Status => _error ?? (string.IsNullOrWhiteSpace(_service.State.Status) ? !Joined ? L.Table_Voice_Off : !MicrophoneEnabled ? L.Table_Voice_Listening : L.Table_Voice_Live : _service.State.Status);

    public AsyncCommand JoinCommand { get; }

    public AsyncCommand MicrophoneCommand { get; }

    public AsyncCommand LeaveCommand { get; }

    public AsyncCommand PrimaryCommand { get; }

    /// <summary>Starts listening or stops voice.</summary>
    public AsyncCommand ListeningCommand { get; }

    public AsyncCommand HearingCommand { get; }

    /// <summary>Start following the voice service for this view.</summary>
    public void Activate()
    {
        // Repeated calls are ignored. Clearing the sound baseline makes the first Refresh silent,
        // and the new generation allows one fresh auto-listen attempt.
        if (_active) return;
        _active = true;
        _soundBaseline = false;
        _generation++;
        // Subscribe, then refresh at once so the current state shows without waiting for an event.
        _service.Changed += OnChanged;
        RefreshPermissions();
    }

    /// <summary>Move voice to another scope, rejoining when it was listening.</summary>
    public async Task ChangeScopeAsync(Guid scope, bool privateSession = false)
    {
        _changingScope = true;
        try
        {
            // A real scope change first invalidates running work and turns off a microphone that
            // PrimaryAsync is still opening.
            if (scope != _matchId)
            {
                _generation++;
                await SuspendVisibleAsync();
            }
            var visit = _generation;
            // The private session is kept only if the service accepts it; otherwise this falls
            // through to a plain leave and rejoin.
            if (privateSession) privateSession = await _service.UsePrivateSessionAsync(scope);
            if (privateSession)
            {
                // If the view was deactivated or superseded while waiting, the private session is
                // suspended instead of adopted.
                if (!_active || visit != _generation) { await _service.SuspendAsync(); return; }
                _matchId = scope;
                return;
            }
            if (_matchId == scope) return;
            // Remembers whether audio was on so it can be restored: listening in match A leads to
            // leaving, switching to B, then joining B.
            var listening = Joined;
            var generation = ++_generation;
            await _service.LeaveAsync();
            // A newer generation means a later call now owns the scope, so stop without touching
            // _matchId.
            if (generation != _generation) return;
            _matchId = scope;
            if (listening && _active && _allowed()) await _service.JoinAsync(scope);
        }
        finally
        {
            // Clearing the flag before the refresh lets auto-listen run again for the new scope.
            _changingScope = false;
            RefreshPermissions();
        }
    }

    /// <summary>Stop following the service and suspend or leave voice.</summary>
    public async Task DeactivateAsync(bool allowHandoff = true)
    {
        if (!_active) return;
        _active = false;
        var generation = ++_generation;
        // Unsubscribing before any await means late service events no longer refresh this inactive
        // view.
        _service.Changed -= OnChanged;
        RefreshPermissions();
        try
        {
            await SuspendVisibleAsync();
            // With handoff the service session is suspended; otherwise it is left outright.
            if (allowHandoff) await _service.SuspendAsync();
            else await _service.LeaveAsync();
        }
        catch
        {
            // An error while stopping must not restart voice.
        }
        finally
        {
            // The error is cleared only if no Activate or newer call happened during the awaits.
            if (!_active && generation == _generation)
            {
                _error = null;
                RefreshPermissions();
            }
        }
    }

    /// <summary>
    /// Service events are dispatched, then ignored if the view became inactive meanwhile.
    /// </summary>
    private void OnChanged() => _dispatch(RefreshIfActive);

    private async Task PrimaryAsync()
    {
        if (!_active || _busy || !_allowed()) return;
        // When the microphone is already on, the primary action is the microphone toggle, which
        // here mutes it.
        if (MicrophoneEnabled) { await MicrophoneCommand.ExecuteAsync(); return; }
        if (!_publish()) { AnnouncementRequested?.Invoke(L.Table_Voice_Disabled); return; }
        // In auto-listen mode, speaking implies wanting to hear, so the listening preference is
        // stored as on.
        if (_autoListen is not null && !_autoListen()) _rememberListen(true);
        var visit = _generation;
        var scope = _matchId;
        // True only while the same activation, generation and scope are still current and voice is
        // still allowed.
        bool Current() => _active && visit == _generation && scope == _matchId && _allowed();
        _openingMicrophone = true;
        try
        {
            await OperationAsync(async () =>
            {
                if (!Joined) await _service.JoinAsync(scope);
                if (!Current() || !Joined) return;
                // Publishing permission is checked again after joining and after the microphone
                // opens. If it was revoked in between, the microphone is switched back off.
                if (!_publish()) { _error = L.Table_Voice_Disabled; return; }
                await _service.SetMicrophoneAsync(true);
                if (!Current() || _publish()) return;
                await _service.SetMicrophoneAsync(false);
            });
        }
        finally { _openingMicrophone = false; }
    }

    private async Task SuspendVisibleAsync()
    {
        // Only acts while PrimaryAsync is opening the microphone. It tries to mute, and if that
        // throws it leaves the session so no microphone stays live.
        if (_openingMicrophone)
        {
            var unpublished = false;
            try { await _service.SetMicrophoneAsync(false); }
            catch { unpublished = true; }
            if (unpublished) await _service.LeaveAsync();
        }
    }

    private void AutoListenIfVisible()
    {
        // Auto-joins only when active, idle, not joined or connecting, allowed, not yet tried this
        // generation, and the delegate agrees.
        if (_autoListen is null || _autoGeneration == _generation || !_active || _busy || Joined || _service.State.Connecting || !_allowed() || !_autoListen()) return;
        _autoGeneration = _generation;
        // Fire-and-forget is used here; OperationAsync catches failures, and the announcement is
        // the peer summary instead of Status.
        _ = OperationAsync(() => _service.JoinAsync(_matchId), () => PeerSummary(true));
    }

    private Task ListeningAsync()
    {
        // Joins only when fully idle and disconnected; otherwise takes the leave path, which is
        // labelled Cancel while connecting.
        return !Joined && !_service.State.Connecting && !_busy ? JoinCommand.ExecuteAsync() : LeaveAsync();
    }

    private void RefreshIfActive()
    {
        if (_active) Refresh();
    }

    private void Refresh()
    {
        var state = _service.State;
        var problem = state.HasError || _error is not null;
        // Cues play only for changes after the baseline: a microphone flip plays on or off, and
        // the error cue plays only when a problem newly appears.
        if (_active && _soundBaseline)
        {
            if (state.MicrophoneEnabled != _soundMic) SocialSoundRequested?.Invoke(state.MicrophoneEnabled ? GameSound.SocialMicOn : GameSound.SocialMicOff);
            if (problem && !_soundError) SocialSoundRequested?.Invoke(GameSound.SocialMicError);
        }
        _soundBaseline = true;
        _soundMic = state.MicrophoneEnabled;
        _soundError = problem;
        var ids = state.Peers.Select(value => value.PlayerId).ToHashSet();
        // Rows are reconciled by player id: departed peers are removed, new peers get rows, and
        // existing rows are updated in place.
        foreach (var row in Peers.Where(value => !ids.Contains(value.PlayerId)).ToArray()) Peers.Remove(row);
        foreach (var peer in state.Peers)
        {
            var row = Peers.FirstOrDefault(value => value.PlayerId == peer.PlayerId);
            if (row is null)
            {
                // The mute command reads the peer's current Muted from service state when it runs
                // and sends the opposite value.
                row = new(peer, () => _active && _allowed() && !_busy && Joined, () => OperationAsync(() => _service.SetPeerMutedAsync(peer.PlayerId, !_service.State.Peers.First(value => value.PlayerId == peer.PlayerId).Muted)));
                Peers.Add(row);
            }
            row.Apply(peer);
        }
        // An empty property name is the INotifyPropertyChanged convention for all properties, so
        // every derived value is re-read.
        Raise(string.Empty);
        JoinCommand.NotifyCanExecuteChanged();
        MicrophoneCommand.NotifyCanExecuteChanged();
        LeaveCommand.NotifyCanExecuteChanged();
        PrimaryCommand.NotifyCanExecuteChanged();
        ListeningCommand.NotifyCanExecuteChanged();
        HearingCommand.NotifyCanExecuteChanged();
        foreach (var row in Peers) row.MuteCommand.NotifyCanExecuteChanged();
        // Presence is compared only when idle; peers who change during an operation are reported
        // by the refresh that ends it.
        if (!_busy) PeerDelta();
        if (!_changingScope) AutoListenIfVisible();
    }

    private async Task JoinAsync() => await OperationAsync(() => _service.JoinAsync(_matchId));
    private bool CanExecuteJoin() => CanJoin;
    private async Task MicrophoneAsync() => await OperationAsync(() => _service.SetMicrophoneAsync(!MicrophoneEnabled));
    private bool CanExecuteControl() => CanControl;
    private bool CanExecuteLeave() => CanLeave;
    private bool CanUsePrimary() => _active && _allowed();
    private async Task HearingAsync()
    {
        if (!_active || !_allowed()) return;
        // Flips the current hearing state and, in auto-listen mode, stores the new preference.
        var hear = !Hearing;
        if (_autoListen is not null) _rememberListen(hear);
        if (hear)
        {
            // Already joined or connecting: only refresh, since in auto-listen mode Hearing may
            // now read true from the delegate.
            if (!Joined && !_service.State.Connecting) await JoinCommand.ExecuteAsync();
            else RefreshPermissions();
        }
        else await LeaveAsync();
    }
    private bool CanListen() => _active && _allowed();
    private bool CanHear() => _active && _allowed();

    /// <summary>Run one voice operation at a time and report its outcome.</summary>
    private async Task OperationAsync(Func<Task> operation, Func<string?>? announce = null)
    {
        // Calls made while inactive, busy or disallowed are dropped, not queued.
        if (!_active || _busy || !_allowed()) return;
        var visit = _generation;
        var scope = _matchId;
        _busy = true;
        _error = null;
        // Clearing the old error and refreshing disables the commands at once.
        RefreshPermissions();
        try
        {
            await operation();
            // If the view was deactivated, superseded or disallowed during the await, the finished
            // operation is undone by leaving, but only if the scope is unchanged.
            if (!_active || visit != _generation || !_allowed())
            {
                if (scope == _matchId) await _service.LeaveAsync();
                return;
            }
            // Plain operations announce the resulting Status. Auto-listen resets the presence
            // baseline so the join does not report each peer as arrived, then announces the
            // summary.
            if (announce is null) AnnouncementRequested?.Invoke(Status);
            else if (Joined) { _present = null; PeerDelta(); PresenceAnnouncementRequested?.Invoke(announce()!); }
        }
        catch
        {
            // Failures from a stale generation are ignored; current ones set ChangeFailed, which
            // is announced only for plain operations.
            if (_active && visit == _generation)
            {
                _error = L.Table_Voice_ChangeFailed;
                if (announce is null) AnnouncementRequested?.Invoke(_error);
            }
        }
        finally
        {
            _busy = false;
            RefreshPermissions();
        }
    }

    /// <summary>Re-evaluate the voice state, for example after permissions change.</summary>
    public void RefreshPermissions() => Refresh();

    private async Task LeaveAsync()
    {
        if (!_active) return;
        // The new generation cancels work in flight, and marking it as already auto-listened stops
        // Refresh from rejoining right after the user leaves.
        var visit = ++_generation;
        _autoGeneration = visit;
        _error = null;
        try
        {
            await SuspendVisibleAsync();
            await _service.LeaveAsync();
        }
        catch { if (_active && visit == _generation) _error = L.Table_Voice_StopFailed; }
        // The refresh and announcement are skipped if another call has taken over since this leave
        // began.
        if (_active && visit == _generation)
        {
            RefreshPermissions();
            AnnouncementRequested?.Invoke(Status);
        }
    }

    private string? PeerSummary(bool joined)
    {
        // Non-spectator names are joined with the list separator, for example two peers give
        // ConnectedWith with both names; with none, plain Connected.
        var names = _service.State.Peers.Where(value => !value.IsSpectator).Select(value => value.Name).ToArray();
        return names.Length == 0 ? L.Table_Voice_Connected : L.Table_Voice_ConnectedWith(string.Join(L.Common_ListSeparator, names));
    }

    private void PeerDelta()
    {
        // Leaving or deactivating drops the baseline, so the next join starts fresh.
        if (!Joined || !_active) { _present = null; return; }
        // Spectators are excluded, and duplicate entries for one player id collapse to the first
        // name.
        var now = _service.State.Peers.Where(value => !value.IsSpectator).GroupBy(value => value.PlayerId).ToDictionary(value => value.Key, value => value.First().Name);
        if (_present is null) { _present = now; return; }
        // Arrivals are listed before departures and at most three changes are kept, so four
        // newcomers yield only the first three.
        var changes = now.Where(value => !_present.ContainsKey(value.Key)).Select(value => L.Table_Voice_PeerArrived(value.Value))
            .Concat(_present.Where(value => !now.ContainsKey(value.Key)).Select(value => L.Table_Voice_PeerGone(value.Value))).Take(3).ToArray();
        _present = now;
        if (changes.Length > 0) PresenceAnnouncementRequested?.Invoke(string.Join(Strings.BrailleSeparator, changes));
    }
}
