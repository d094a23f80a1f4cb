/*
 * Drives a two-player ludo team screen. EnterAsync subscribes to account and team-change events,
 * connects the platform session, reads the team once and starts a 15-second poll, and Leave
 * unsubscribes and cancels that poll. Team actions go through SendAsync and reads go through
 * RefreshAsync; both share the _busy flag, so one runs at a time, and both drop results once the
 * epoch has moved or the session no longer belongs to the signed-in player. ApplyResult turns each
 * result into the Team snapshot and a localized status line. Owns stays false until EnterAsync
 * marks the screen visible and binds a session, so every action needs EnterAsync first.
 */
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// 2v2 ludo team screen. It exposes the current team snapshot and the manual actions, refreshed on a
/// fixed poll and whenever the platform session reports a team change.
/// </summary>
public sealed class LudoTeamViewModel : ObservableViewModel
{
    private readonly IOnlineServices _services;
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Index into GameTimeControls.Codes(false); 0 sends no time control with the start intent.
    /// </summary>
    private int _timeIndex;
    private PlatformSession? _session;
    private Guid? _actor;
    private bool _visible;
    private bool _busy;
    /// <summary>
    /// Leave increments this on every call; async work captures it at the start and drops its
    /// result if it changed, so a late reply from an earlier visit cannot overwrite the current
    /// screen.
    /// </summary>
    private long _epoch;
    private CancellationTokenSource? _lifetime;

    public LudoTeamViewModel(IOnlineServices services, Action<Action>? dispatch = null)
    {
        _services       = services;
        // Without a dispatcher, callbacks run inline on whichever thread raised the service event.
        _dispatch       = dispatch ?? (static action => action());
        Status          = L.LudoTeam_SignInRequired;
    }

    /// <summary>Labels for the time control codes; a team match offers the first four.</summary>
    public string[] TimeControlLabels => GameTimeControls.Codes(false).Select(LocalizedTimeControls.Label).ToArray();

    public int TimeControlIndex
    {
        get => _timeIndex;
        set
        {
            // Values outside 0..3, or changes while a start is not allowed, are ignored without
            // raising a notification.
            if (CanStart && value is >= 0 and <= 3) { _timeIndex = value; Raise(nameof(TimeControlIndex)); }
        }
    }

    public LudoTeamSnapshot? Team { get; private set; }
    public string Status { get; private set; }
    public bool IsBusy => _busy;
    public bool IsAuthenticated => _services.Player is not null && !_services.LoginExpired;
    public bool HasPending => _session?.PendingTeam is not null;

    public bool CanCreate => Owns && !_busy && !HasPending
        && Team?.Status is not (LudoTeamStatus.Open or LudoTeamStatus.Searching or LudoTeamStatus.Matched);
    public bool CanStart => Owns && !_busy && !HasPending && Team is { Status: LudoTeamStatus.Open } t
        && t.Members?.Count == 2 && t.LeaderId == _actor;
    public bool CanLeave => Owns && !_busy && !HasPending && Team?.Status is LudoTeamStatus.Open or LudoTeamStatus.Searching;
    public bool CanOpen => Owns && !_busy && Team?.Status is LudoTeamStatus.Searching or LudoTeamStatus.Matched;

    /// <summary>The status line after a team action; plain refreshes stay silent.</summary>
    public event Action<string>? AnnouncementRequested;

    /// <summary>Raised when the table is ready to enter, with the platform session the match runs
    /// on.</summary>
    public event Func<PlatformSession, Task>? OpenRequested;

    /// <summary>The team is ours only while the session still belongs to this PlayerId and remains
    /// the current connection; a switched account or reconnect must not keep acting as the old user.</summary>
    private bool Owns => _visible && IsAuthenticated
        && _actor == _services.Player?.PlayerId && _session is not null && ReferenceEquals(_session, _services.Platform);

    public async Task EnterAsync()
    {
        // Calling Leave first cancels any poll from a previous EnterAsync, unsubscribes its
        // handlers and bumps the epoch, so earlier pending work is discarded.
        Leave();
        Team        = null;
        _session    = null;
        _actor      = null;
        _visible    = true;
        _lifetime   = new CancellationTokenSource();
        var epoch   = _epoch;
        _services.Changed += OnServicesChanged;
        try
        {
            await _services.InitializeAsync();
            // Leave may have run during the await, so the visit is re-checked after each await
            // before any state is touched.
            if (!_visible || epoch != _epoch) return;
            // Owns compares against this id, so a later switch to another account stops all
            // actions.
            _actor      = _services.Player?.PlayerId;
            if (!IsAuthenticated) { Status = L.LudoTeam_SignInRequired; Notify(); return; }
            _session    = await _services.GetPlatformAsync();
            if (!_visible || epoch != _epoch) return;
            // Subscribing before ConnectAsync means a team change reported during the connect
            // still reaches the handler.
            _session.TeamChanged += OnTeamStateChanged;
            await _session.ConnectAsync();
            await RefreshAsync();
            // Deliberately not awaited; the loop ends when Leave cancels the token, and the
            // captured epoch stops an old loop from refreshing a new visit.
            _ = PollAsync(_lifetime.Token, epoch);
        }
        catch (Exception ex)
        {
            // Errors from a visit that has already been left are discarded silently.
            if (_visible && epoch == _epoch) { Status = OnlineText.Error(ex); Notify(); }
        }
    }

    public void Leave()
    {
        _visible = false;
        _epoch++;
        _busy    = false;
        _services.Changed -= OnServicesChanged;
        if (_session is not null) _session.TeamChanged -= OnTeamStateChanged;
        // Cancelling makes the pending Task.Delay throw OperationCanceledException, which
        // PollAsync swallows.
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
    }

    /// <summary>Service events can arrive on another thread; only the dispatcher may raise the
    /// view-model events the screen subscribes to.</summary>
    private void OnServicesChanged() => _dispatch(OnAccountChanged);
    private void OnTeamStateChanged() => _dispatch(OnTeamStateChange);

    private async Task PollAsync(CancellationToken ct, long epoch)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(15), ct);
                // A tick that finds an action running does nothing, because RefreshAsync returns
                // early while busy.
                if (_visible && epoch == _epoch) await RefreshAsync();
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
    }

    public Task CreateAsync(bool bots)
    {
        if (!CanCreate) return Task.CompletedTask;
        // A fresh Guid is sent as the team id of each create.
        return SendAsync(new LudoTeamIntent(LudoTeamIntent.CreateKind, Guid.NewGuid(), null, null, bots));
    }

    public Task JoinAsync(string code)
    {
        if (!CanCreate || string.IsNullOrWhiteSpace(code)) return Task.CompletedTask;
        // The code is normalized before sending, so " ab12 " is sent as "AB12".
        return SendAsync(new LudoTeamIntent(LudoTeamIntent.JoinKind, null, code.Trim().ToUpperInvariant(),
            null, false));
    }

    public Task StartAsync()
    {
        if (!CanStart) return Task.CompletedTask;
        // For example, index 2 sends Codes(false)[2], and index 0 sends null.
        return SendAsync(new LudoTeamIntent(LudoTeamIntent.StartKind, Team!.TeamId, null, Guid.NewGuid(),
            false, TimeControl: _timeIndex == 0 ? null : GameTimeControls.Codes(false)[_timeIndex]));
    }

    public Task CloseAsync()
    {
        if (!CanLeave) return Task.CompletedTask;
        return SendAsync(new LudoTeamIntent(LudoTeamIntent.CancelKind, Team!.TeamId));
    }

    /// <summary>When an intent's transport failed the session kept it; resending it keeps the next
    /// transport attempt (another join, a retried leave) idempotent rather than minting new ids.</summary>
    public Task RetryAsync() => HasPending ? SendAsync(_session!.PendingTeam!) : RefreshAsync();

    public async Task RefreshAsync()
    {
        // A refresh requested while busy is dropped, not queued. The finally block clears _busy
        // only for the same visit, because Leave has already reset it otherwise.
        if (!Owns || _busy) return;
        var epoch = _epoch;
        _busy = true;
        Notify();
        try
        {
            var result = await _session!.ReadTeamAsync();
            // Owns is re-checked because the account or the connection may have changed during the
            // read.
            if (Owns && epoch == _epoch) ApplyResult(result);
        }
        catch (Exception ex)
        {
            if (Owns && epoch == _epoch) Status = OnlineText.Error(ex);
        }
        finally { if (_visible && epoch == _epoch) { _busy = false; Notify(); } }
    }

    private async Task SendAsync(LudoTeamIntent intent)
    {
        if (!Owns || _busy) return;
        var epoch = _epoch;
        _busy = true;
        Notify();
        try
        {
            var result = await _session!.ResolveLudoTeamAsync(intent);
            if (Owns && epoch == _epoch)
            {
                ApplyResult(result);
                // Only actions raise an announcement, carrying the status line that ApplyResult
                // just set.
                AnnouncementRequested?.Invoke(Status);
            }
        }
        catch (Exception ex)
        {
            if (Owns && epoch == _epoch) Status = OnlineText.Error(ex);
        }
        finally { if (_visible && epoch == _epoch) { _busy = false; Notify(); } }
    }

    private void ApplyResult(LudoTeamResult result)
    {
        Team   = result.Team;
        // A pending intent kept by the session outranks the result's outcome, so the user sees the
        // pending state until RetryAsync resends it.
        Status = HasPending
            ? L.LudoTeam_Pending
            : result.Outcome switch
            {
                LudoTeamOutcome.Succeeded or LudoTeamOutcome.AlreadyActive =>
                    Team?.Status switch
                    {
                        LudoTeamStatus.Open     => Team.Members.Count == 2 ? L.LudoTeam_Complete : L.LudoTeam_ShareCode,
                        LudoTeamStatus.Searching   => L.LudoTeam_Searching,
                        LudoTeamStatus.Matched => L.LudoTeam_Matched,
                        _                       => L.LudoTeam_Closed
                    },
                LudoTeamOutcome.NotFound          => L.LudoTeam_NotFound,
                LudoTeamOutcome.Full              => L.LudoTeam_Full,
                LudoTeamOutcome.LeaderRequired       => L.LudoTeam_LeaderRequired,
                LudoTeamOutcome.MatchStarted      => L.LudoTeam_Started,
                LudoTeamOutcome.Busy              => L.LudoTeam_Busy,
                _                                  => L.LudoTeam_Failed
            };
    }

    /// <summary>Refreshes the session, then hands it to the subscriber that enters the match.</summary>
    public async Task OpenAsync()
    {
        // Unlike the other actions, opening is still allowed while an intent is pending.
        if (!CanOpen || _session is null) return;
        try
        {
            await _session.RefreshAsync();
            // Ownership is checked again after the session refresh; with no subscriber nothing
            // happens.
            if (Owns && OpenRequested is { } open) await open(_session);
        }
        catch (Exception ex)
        {
            Status = OnlineText.Error(ex);
            Notify();
        }
    }

    private void Notify() => Raise();

    private void OnAccountChanged()
    {
        // The same player on the same platform connection means nothing changed. Otherwise the
        // session is dropped, but _actor and _visible stay as they are, so Owns remains false
        // until EnterAsync runs again.
        if (_visible && _actor == _services.Player?.PlayerId && ReferenceEquals(_session, _services.Platform)) return;
        if (_session is not null) _session.TeamChanged -= OnTeamStateChanged;
        Team = null;
        _session = null;
        Status = L.LudoTeam_AccountChanged;
        Notify();
    }

    private void OnTeamStateChange()
    {
        // A change that arrives while an operation runs is ignored; that operation's result and
        // the next poll cover it.
        if (Owns && !_busy) _ = RefreshAsync();
    }
}
