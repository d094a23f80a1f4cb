/*
 * Runs a public matchmaking screen for one table size and rules version, using the platform
 * session shared through the online services. EnterAsync subscribes to service changes,
 * initializes the services and calls LoadAsync. LoadAsync binds the current session and waits for
 * one server observation to reconcile state. It then opens a live table through OpenMatchRequested
 * or, when a start was requested, enters the queue. Every async path records _generation and the
 * session and player, and drops its results once Leave or a session switch makes them stale.
 * PublishState recomputes the status, sounds and every derived flag after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>Public matchmaking common to all game variants of a table size.</summary>
public sealed class OnlineDominoViewModel : ObservableViewModel
{
    private readonly IOnlineServices _services;
    /// <summary>
    /// Marshals change notifications onto the caller's context; the constructor's default runs the
    /// action inline.
    /// </summary>
    private readonly Action<Action> _dispatch;
    private readonly int _count;
    private readonly string _rulesVersion;
    private readonly bool _manualDominoDraw;
    /// <summary>
    /// Index into the time-control codes for chess or non-chess tables; 0 is sent to the server as
    /// no time control.
    /// </summary>
    private int _timeControlIndex;
    /// <summary>
    /// Session this screen is bound to; Current ignores it once the services hold a different
    /// platform session.
    /// </summary>
    private PlatformSession? _session;

    private string _status = string.Empty;
    private string _feedback = string.Empty;
    private bool _visible;
    private bool _busy;
    /// <summary>
    /// True while OpenMatchRequested is awaited, so CanResume cannot start a second open.
    /// </summary>
    private bool _opening;
    private bool _allowBots;
    /// <summary>
    /// Set from startImmediately; LoadAsync clears it once it has joined the queue or found a
    /// search or live table that makes joining unnecessary.
    /// </summary>
    private bool _startRequested;
    /// <summary>
    /// Stays false until LoadAsync has finished one ObserveNextAsync on the bound session, so
    /// CheckingTable blocks queueing before then.
    /// </summary>
    private bool _reconciled;
    private bool _joining;
    /// <summary>
    /// Set when a load ends without a connection, so Searching stops claiming a search while
    /// disconnected.
    /// </summary>
    private bool _connectFailed;
    /// <summary>
    /// Set when the last join failed with the insufficient-resource error code; drives ShowGetGold.
    /// </summary>
    private bool _needsGold;
    /// <summary>
    /// Incremented by Leave; async work that captured an older value discards its results.
    /// </summary>
    private long _generation;
    private Guid? _openedMatch;
    /// <summary>
    /// Session and waiting flag seen by the previous PublishState, used to detect transitions that
    /// play a sound.
    /// </summary>
    private PlatformSession? _soundSession;
    private bool _soundWaiting;

    public string[] TimeControlLabels =>
        GameTimeControls.Codes(_rulesVersion == TableRulesVersion.Chess)
            .Select(LocalizedTimeControls.Label).ToArray();
    public int TimeControlIndex
    {
        get => _timeControlIndex;
        set
        {
            // Rejects changes while joining is not possible and ignores out-of-range indexes,
            // keeping TimeControl's array access in bounds.
            if (!CanJoin || value < 0 || value >= TimeControlLabels.Length) return;
            _timeControlIndex = value;
            Raise(nameof(TimeControlIndex));
        }
    }
    /// <summary>
    /// Index 0 maps to null; any other index selects the code from the same list the labels come
    /// from.
    /// </summary>
    private string? TimeControl => _timeControlIndex == 0
        ? null : GameTimeControls.Codes(
            _rulesVersion == TableRulesVersion.Chess)[_timeControlIndex];
    public event Action<GameSound>? SoundRequested;

    /// <summary>Opens the known active private table associated with the public matchmaking queue.</summary>
    public event Func<PlatformSession, Task>? OpenMatchRequested;

    /// <summary>Announces online state changes to assistive technologies.</summary>
    public event Action<string>? AnnouncementRequested;

    public AsyncCommand JoinCommand { get; }
    public AsyncCommand CancelCommand { get; }
    public AsyncCommand RefreshCommand { get; }
    public AsyncCommand ResumeCommand { get; }
    public IUserDialogs? Dialogs { get; init; }

    public OnlineDominoViewModel(int count, IOnlineServices services,
        Action<Action>? dispatch = null, bool allowBots = false,
        bool startImmediately = false,
        string rulesVersion = DominoRules.Version,
        string? timeControl = null, bool manualDominoDraw = false)
    {
        // Two and four seats are accepted for any rules; three seats only for the listed rule
        // sets, so count 3 with DominoRules.Version throws.
        if (count is not 2 and not 4 and not 3
            || count == 3 && !OnlineFarkleRules.Supports(rulesVersion)
                          && !OnlineSplendorRules.Supports(rulesVersion)
                          && !OnlineNinetyNineRules.Supports(rulesVersion)
                          && !OnlineScopaRules.Supports(rulesVersion)
                          && rulesVersion != OnlineEstimationRules.Version)
            throw new ArgumentOutOfRangeException(nameof(count));
        _count = count;
        _services = services;
        // Without a dispatcher, handlers run on whichever thread raised the change.
        _dispatch = dispatch ?? (action => action());
        _rulesVersion = rulesVersion;
        _manualDominoDraw = DominoRules.Supports(rulesVersion) && manualDominoDraw;
        // IndexOf returns -1 for an unknown code, and Math.Max clamps it to 0, so such a code
        // falls back to index 0.
        _timeControlIndex = Math.Max(0, Array.IndexOf(
            GameTimeControls.Codes(rulesVersion == TableRulesVersion.Chess),
            timeControl ?? GameTimeControls.NoLimit));
        _allowBots = true;
        _startRequested = startImmediately;
        JoinCommand = new AsyncCommand(() => SetQueueAsync(join: true),
            () => CanJoin, disableWhileExecuting: false);
        CancelCommand = new AsyncCommand(() => SetQueueAsync(join: false),
            () => CanCancel, disableWhileExecuting: false);
        RefreshCommand = new AsyncCommand(LoadAsync, () => CanRefresh, disableWhileExecuting: false);
        ResumeCommand = new AsyncCommand(() => ResumeAsync(explicitRequest: true),
            () => CanResume, disableWhileExecuting: false);
    }

    /// <summary>
    /// Yields the bound session only while it is still the services' platform session and a player
    /// is signed in; otherwise every session-derived property reads as empty.
    /// </summary>
    private PlatformSession? Current => ReferenceEquals(_session, _services.Platform)
        && _services.Player != null ? _session : null;
    private bool Waiting => Current?.Queue?.Status == QueueTicketStatus.Waiting;
    private bool Matched => Current?.Queue?.Status == QueueTicketStatus.Matched;

    /// <summary>True while the server still owns an unfinished search for this client generation.</summary>
    private bool PendingSearch => Current?.CaptureCheckpoint().PendingJoin != null;

    /// <summary>
    /// The confirmed server table no longer grants this player any seat. Public queue can therefore
    /// restart, while a cancelled private table can no longer create a stale Resume button.
    /// </summary>
    private bool WithdrawnFromOngoingMatch =>
        PrivateTableViewModel.HasParticipationEnded(Current?.TableBinding,
            Current?.TableBinding?.MatchId, _services.Player?.PlayerId);
    /// <summary>
    /// Takes the status from whichever game snapshot is present, checked in a fixed order.
    /// </summary>
    private string? MatchStatus =>
        Current?.Snapshot?.View.Status ?? Current?.ChessSnapshot?.View.Status
        ?? Current?.RaceSnapshot?.View.Status ?? Current?.FarkleSnapshot?.View.Status
        ?? Current?.SplendorSnapshot?.View.Status ?? Current?.MilleBornesSnapshot?.View.Status
        ?? Current?.NinetyNineSnapshot?.View.Status ?? Current?.ScopaSnapshot?.View.Status
        ?? Current?.EstimationSnapshot?.View.Status ?? Current?.JackarooSnapshot?.View.Status
        ?? Current?.BackgammonSnapshot?.View.Status;
    /// <summary>
    /// A match also counts as finished for this player once their seat has been withdrawn, even if
    /// the table keeps running.
    /// </summary>
    private bool Finished => MatchStatus is Presentation.MatchStatus.Completed or Presentation.MatchStatus.Cancelled
        || WithdrawnFromOngoingMatch;
    private bool IsEliminatedObserver => Current?.TableBinding?.IsEliminatedObserver == true;
    /// <summary>
    /// Reopening stays possible for eliminated observers, for players still seated, and while a
    /// command is still pending.
    /// </summary>
    private bool CanReopen => IsEliminatedObserver
        || !WithdrawnFromOngoingMatch || Current?.PendingCommand != null;
    private string? ActiveRules => Current?.Queue?.Preferences?.RulesVersion;
    /// <summary>
    /// True when the queue's rules belong to a different game family than this screen, compared by
    /// family rather than exact version.
    /// </summary>
    private bool OtherGame => ActiveRules is { } active
        && PrivateTableViewModel.GameFamily(active)
            != PrivateTableViewModel.GameFamily(_rulesVersion);

    /// <summary>A resumed or still non-terminal private table must be checked before public queueing.</summary>
    private bool CheckingTable => !_reconciled || (Matched && !HasMatchSnapshot);

    /// <summary>
    /// A confirmed, unfinished match of another game; joining from here withdraws from it first.
    /// </summary>
    private bool OtherGameOngoing => !CheckingTable && OtherGame
        && Matched && !Finished;

    /// <summary>
    /// Every client view model can attach to a server match. A matched queue alone is not enough:
    /// its private table may still be joined one, two, or three seats before this screen is reopened.
    /// </summary>
    private bool HasMatchSnapshot => Current?.Snapshot != null
        || Current?.ChessSnapshot != null || Current?.RaceSnapshot != null
        || Current?.FarkleSnapshot != null || Current?.SplendorSnapshot != null
        || Current?.MilleBornesSnapshot != null || Current?.NinetyNineSnapshot != null
        || Current?.ScopaSnapshot != null || Current?.EstimationSnapshot != null
        || Current?.JackarooSnapshot != null || Current?.BackgammonSnapshot != null;
    private bool Connected => !_services.LoginExpired
        && Current?.ConnectionState == SessionConnectionState.Connected
        && Current.LastError is not PlatformSession.ConnectionLost
            and not PlatformSession.ConnectionInterrupted
            and not PlatformSession.DestinationChanged;
    private bool SearchFailed => Current?.LastError is PlatformSession.OperationTimedOut
        or PlatformSession.CheckpointSyncRequired;
    /// <summary>
    /// While connected, a search shows for a waiting ticket, a join in progress, or a requested
    /// start that is running or about to run. While disconnected, it shows only for a requested
    /// start whose last connection attempt has not failed.
    /// </summary>
    public bool Searching => _visible && _services.Player != null
        && !_services.LoginExpired && !SearchFailed
        && (Connected ? Waiting || _joining || (_startRequested && (_busy || CanJoin))
            : _startRequested && !_connectFailed);

    public static string SearchingText => L.Search_Searching;
    public string Status => _status;
    public string Feedback => _feedback;
    public string ActiveGameName =>
        PrivateTableViewModel.NameForRules(OtherGame && Matched
            ? _rulesVersion : Current?.Queue?.Preferences?.RulesVersion ?? _rulesVersion);
    public bool AllowBots
    {
        get => _allowBots;
        set { if (CanChooseBots && Set(ref _allowBots, value)) Raise(nameof(ShowGetGold)); }
    }
    /// <summary>
    /// Requires a reconciled, idle, connected session with no waiting ticket or pending search. It
    /// then allows a join when another game is ongoing, or when no command is pending and there is
    /// no match or only a finished one.
    /// </summary>
    public bool CanJoin =>
        _visible && Connected && !CheckingTable && !_busy && !Waiting && !PendingSearch
        && (OtherGameOngoing
            || Current?.PendingCommand == null
            && (!Matched || Finished));
    public bool CanCancel => _visible && Connected && !_busy && ShowCancel;
    public bool CanRefresh => _visible && _services.Player != null
        && !_services.LoginExpired && !_busy;

    /// <summary>
    /// Allowed only when one of the snapshots has the signed-in player as its viewer, so a table
    /// seen from another account cannot be reopened.
    /// </summary>
    public bool CanResume => _visible && !CheckingTable && !_opening && CanReopen && !OtherGame
        && Current != null
        && (Current?.Snapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.ChessSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.RaceSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.FarkleSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.SplendorSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.MilleBornesSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.NinetyNineSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.ScopaSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.EstimationSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.JackarooSnapshot?.View.ViewerId == _services.Player?.PlayerId
            || Current?.BackgammonSnapshot?.View.ViewerId == _services.Player?.PlayerId);
    public bool CanChooseBots => false;
    public bool ShowCancel => Waiting || PendingSearch;
    public bool ShowResume => CanReopen && HasMatchSnapshot && !OtherGame;
    public string ResumeText => IsEliminatedObserver ? L.Search_WatchMatch
        : Finished ? L.Search_ShowResult : L.Search_Resume;
    public bool ShowAccount => _services.Player == null || _services.LoginExpired;
    /// <summary>
    /// Offered whenever state may be stale: disconnected, a pending search, not yet reconciled, a
    /// timed-out or unsynced operation, or a match without a snapshot.
    /// </summary>
    public bool ShowRefresh => CanRefresh && (!Connected || PendingSearch || !_reconciled
        || Current?.LastError is PlatformSession.OperationTimedOut
            or PlatformSession.CheckpointSyncRequired || (Matched && !HasMatchSnapshot));
    public string RefreshText => !Connected && !PendingSearch
        ? L.Search_Reconnect : L.Search_Refresh;
    public bool ShowSearch => CanJoin && !_startRequested;
    public string SearchText => L.Search_Again;
    public bool ShowGetGold => _visible && _needsGold && !Searching;
    public string CancelText => PendingSearch
        ? L.Search_CancelPrevious : L.Search_CancelWaiting;
    public string Details
    {
        get
        {
            // The checks run in order of precedence: pending search, then save or sync failures,
            // then table checks, then match outcome, queue state and connection.
            if (PendingSearch) return L.Search_PendingDetail;
            if (Current?.LastError == PlatformSession.OperationTimedOut)
            {
                return L.Search_SaveFailedDetail;
            }
            if (Current?.LastError == PlatformSession.CheckpointSyncRequired)
            {
                return L.Search_UpdateFailedDetail;
            }
            if (CheckingTable && Connected) return L.Search_CheckingDetail;
            if (OtherGame && Matched) return L.Search_ReadyDetail;
            if (Finished)
            {
                return IsEliminatedObserver ? L.Search_EliminatedDetail
                    : WithdrawnFromOngoingMatch ? L.Search_WithdrawnDetail
                    : MatchStatus == Presentation.MatchStatus.Cancelled ? L.Search_CancelledDetail
                    : L.Search_FinishedDetail;
            }
            if (Waiting) return L.Search_PreparingTable(ActiveGameName,
                Current!.Queue!.Preferences?.PlayerCount ?? _count);
            if (Matched) return L.Search_ReadyTable(ActiveGameName);
            return Connected ? L.Search_ReadyDetail
                : _services.Player == null ? L.Search_AccountDetail
                : L.Search_DisconnectedDetail;
        }
    }

    /// <summary>Loads authenticated state and reconciles an interrupted join before exposing the queue.</summary>
    public async Task EnterAsync()
    {
        // Leave first bumps the generation and detaches handlers, so calling EnterAsync again
        // never doubles the subscription and cancels older loads.
        Leave();
        _visible = true;
        _reconciled = false;
        _connectFailed = false;
        // Recorded after Leave increments _generation, so only a later Leave or EnterAsync makes
        // this call stale.
        long generation = _generation;
        _services.Changed += OnServicesChanged;
        try
        {
            await _services.InitializeAsync();
            if (!IsCurrent(generation)) return;
            PublishState();
            // Loading is skipped for signed-out or expired logins; the published state then offers
            // the account action instead.
            if (_services.Player != null && !_services.LoginExpired) await LoadAsync();
        }
        catch (Exception ex)
        {
            if (IsCurrent(generation)) PublishFeedback(OnlineText.Error(ex));
        }
    }

    /// <summary>Hides the view and detaches its change handlers.</summary>
    public void Leave()
    {
        _visible = false;
        // Invalidates every in-flight async operation, whose IsCurrent checks will now fail.
        _generation++;
        _busy = false;
        _joining = false;
        _needsGold = false;
        _soundSession = null;
        _soundWaiting = false;
        _services.Changed -= OnServicesChanged;
        if (_session != null) _session.Changed -= OnSessionChanged;
        // With _visible false, this clears the sound tracking without playing anything and
        // publishes status without announcing it.
        PublishState();
    }

    private bool IsCurrent(long g) => _visible && g == _generation;
    /// <summary>
    /// Confirms that the same platform session and the same player are still active after an await.
    /// </summary>
    private bool IsCurrent(PlatformSession? g, Guid? player) => ReferenceEquals(g, _services.Platform)
        && player == _services.Player?.PlayerId;
    private void OnServicesChanged() => _dispatch(ServicesChanged);
    private void OnSessionChanged() => _dispatch(SessionChanged);

    /// <summary>Rebinds the matchmaking viewmodel to the current global platform session.</summary>
    private async Task LoadAsync()
    {
        // CanRefresh is false while busy, so overlapping loads cannot start.
        if (!CanRefresh) return;
        long g = _generation;
        Guid? player = _services.Player?.PlayerId;
        _busy = true;
        _connectFailed = false;
        PublishFeedback(string.Empty);
        PublishState();
        try
        {
            PlatformSession session = await _services.GetPlatformAsync();
            // Discards the fetched session when the view was left or the account or platform
            // changed during the await.
            if (!IsCurrent(g) || !IsCurrent(session, player)) return;
            // Detaches the previous session before attaching the new one, so exactly one session
            // feeds SessionChanged.
            if (_session != null) _session.Changed -= OnSessionChanged;
            _session = session; _session.Changed += OnSessionChanged;
            PublishState();
            // Waits for one server observation; only after it does the state count as reconciled
            // and queueing become allowed.
            await session.ObserveNextAsync(forPlay: true);
            if (IsCurrent(g) && IsCurrent(session, player)) _reconciled = true;
        }
        catch (Exception ex)
        {
            if (IsCurrent(g) && _services.Player?.PlayerId == player)
                PublishFeedback(OnlineText.Error(ex));
        }
        finally
        {
            if (IsCurrent(g))
            {
                _busy = false;
                // Records whether this load left the session disconnected; Searching uses it to
                // stop showing a search.
                _connectFailed = !Connected;
                PublishState();
            }
        }

        // A requested start is dropped when the server already has a waiting ticket, a pending
        // search or a live table of this game, so no second join is sent.
        if (IsCurrent(g) && _startRequested
            && (Waiting || PendingSearch || (Matched && HasMatchSnapshot
                && !Finished && !OtherGame)))
        {
            _startRequested = false;
            PublishState();
        }
        // Opens a live matched table automatically before deciding whether a requested start still
        // needs a join.
        if (IsCurrent(g)) await ResumeAsync(explicitRequest: false);
        if (IsCurrent(g) && _startRequested)
        {
            // Rechecks after the resume attempt, because opening a table or receiving session
            // updates may have changed the queue state.
            if (Waiting || PendingSearch || (Matched && HasMatchSnapshot
                && !Finished && !OtherGame)) _startRequested = false;
            else if (CanJoin)
            {
                _startRequested = false;
                // The flag is cleared before joining, so a failed join is not retried
                // automatically on the next load.
                await SetQueueAsync(true);
            }
            PublishState();
        }
    }

    /// <summary>Submits a queue command, first leaving a still running table of another game.</summary>
    private async Task SetQueueAsync(bool join)
    {
        // Recomputes the guard at run time because the command was created with
        // disableWhileExecuting false and could be invoked after the state changed.
        if (!(join ? CanJoin : CanCancel)) return;
        if (Current is not { } session) return;
        long g = _generation;
        Guid? player = _services.Player?.PlayerId;
        _busy = true;
        _joining = join;
        if (join) _needsGold = false;
        PublishFeedback(string.Empty);
        PublishState();
        try
        {
            // A live table of another game family must be left before queueing. If the refreshed
            // session still shows that game or a pending command, the join is abandoned with an
            // unconfirmed message.
            if (join && OtherGameOngoing)
            {
                await session.WithdrawAsync();
                await session.RefreshAsync();
                if (!IsCurrent(g) || !IsCurrent(session, player)) return;
                if (OtherGameOngoing || session.PendingCommand != null)
                {
                    PublishFeedback(L.Search_Unconfirmed);
                    return;
                }
            }
            // The match preferences carry this screen's seat count, rules version and selected
            // time control; manual draw applies only to domino rules, as set in the constructor.
            QueueResult result = join
                ? await session.EnterQueueAsync(new MatchmakingPreferences(_count,
                    _rulesVersion, true, TimeControl),
                    manualDominoDraw: _manualDominoDraw)
                : await session.CancelAsync();
            if (!IsCurrent(g) || !IsCurrent(session, player)) return;
            if (join && result.Outcome is not QueueOutcome.Succeeded)
            {
                // The insufficient-resource code turns on the get-gold prompt; other codes show
                // their command text, or the unconfirmed message when none exists.
                _needsGold = result.ErrorCode == GameCurrencies.InsufficientResourceMessage;
                PublishFeedback(_needsGold ? L.Search_NotEnoughGold
                    : OnlineText.CommandError(result.ErrorCode)
                      ?? L.Search_Unconfirmed);
            }
            else if (!join) PublishFeedback(result.Ticket?.Status ==
                QueueTicketStatus.Cancelled ? L.Search_Cancelled
                    : L.Search_CheckCancellation);
        }
        catch (Exception ex)
        {
            if (IsCurrent(g) && IsCurrent(session, player))
                PublishFeedback(OnlineText.Error(ex));
        }
        finally
        {
            if (IsCurrent(g))
            {
                _busy = false;
                _joining = false;
                PublishState();
            }
        }
        // A join can be matched at once, so the resulting table is opened automatically when
        // possible.
        if (IsCurrent(g)) await ResumeAsync(false);
    }

    /// <summary>Waits for a pending join response, then explicitly withdraws the player's queue entry.</summary>
    public async Task<bool> CancelSearchAsync()
    {
        // A newly opened window may cancel before the opener's explicit join request reaches this
        // shared viewmodel. Keeping the window open until it settles avoids a falsely cancelled search.
        for (int i = 0; i < 50 && _joining && _visible; i++) await Task.Delay(100);
        // Returns true when nothing is left to cancel (view hidden, no search, or no connection);
        // returns false when cancelling is currently blocked.
        if (!_visible || !ShowCancel || !Connected) return true;
        if (!CanCancel) return false;
        await SetQueueAsync(false);
        // Succeeds only when neither a waiting ticket nor a pending search remains, and any match
        // is finished or belongs to another game.
        return !Waiting && !PendingSearch && (!Matched || Finished || OtherGame);
    }

    /// <summary>Opens a matched private table without hiding this view model globally.</summary>
    private async Task ResumeAsync(bool explicitRequest)
    {
        // Does nothing unless a handler is attached, so nothing opens when no handler is
        // registered.
        if (!CanResume || Current is not { } session
            || OpenMatchRequested == null) return;
        Guid? matchId = session.Snapshot?.View.MatchId
            ?? session.ChessSnapshot?.View.MatchId
            ?? session.RaceSnapshot?.View.MatchId
            ?? session.FarkleSnapshot?.View.MatchId
            ?? session.SplendorSnapshot?.View.MatchId
            ?? session.MilleBornesSnapshot?.View.MatchId
            ?? session.NinetyNineSnapshot?.View.MatchId
            ?? session.ScopaSnapshot?.View.MatchId
            ?? session.EstimationSnapshot?.View.MatchId
            ?? session.JackarooSnapshot?.View.MatchId
            ?? session.BackgammonSnapshot?.View.MatchId;
        // Automatic opens skip finished matches, other games and the match already opened, which
        // keeps repeated session updates from reopening the same table. Explicit requests skip
        // this check.
        if (!explicitRequest && (Finished || OtherGame || matchId == _openedMatch)) return;
        Guid? restoredMatch = _openedMatch;
        _opening = true;
        // Marked before the await, so session changes arriving while the table opens do not
        // trigger a second automatic open.
        _openedMatch = matchId;
        PublishState();
        try
        {
            await OpenMatchRequested(session);
        }
        catch (Exception ex)
        {
            // On failure the previous mark is restored, so a later automatic attempt may open this
            // match again.
            _openedMatch = restoredMatch;
            if (_visible) PublishFeedback(OnlineText.Error(ex));
        }
        finally
        {
            _opening = false;
            PublishState();
        }
    }

    private void PublishFeedback(string text)
    {
        Set(ref _feedback, text, nameof(Feedback));
        // Only non-empty feedback is announced, so clearing the message stays silent.
        if (_visible && text.Length > 0) AnnouncementRequested?.Invoke(text);
    }

    private void PublishState()
    {
        if (_visible && Connected)
        {
            // Sounds play only on transitions within the same session: waiting to matched plays
            // match found, and not waiting to waiting plays search start. A newly bound session
            // only records its state.
            if (ReferenceEquals(_soundSession, Current) && _soundWaiting && Matched && !Finished)
                SoundRequested?.Invoke(GameSound.SocialMatchFound);
            else if (ReferenceEquals(_soundSession, Current) && !_soundWaiting && Waiting)
                SoundRequested?.Invoke(GameSound.SocialSearchStart);
            _soundSession = Current; _soundWaiting = Waiting;
        }
        // The first matching condition wins, so a signed-out player sees the sign-in prompt and an
        // active search hides connection and table messages.
        string state = _services.Player == null ? L.Search_SignIn
            : Searching ? SearchingText
            : !Connected ? L.Search_WaitingConnection
            : SearchFailed ? L.Search_UpdateFailed
            : CheckingTable ? L.Search_CheckingTable
            : Waiting ? SearchingText
            : Finished ? OtherGame ? L.Search_Ready
                : WithdrawnFromOngoingMatch ? L.Search_ParticipationEnded
                : MatchStatus == Presentation.MatchStatus.Cancelled ? L.Search_MatchCancelled
                : L.Search_MatchEnded
            : Matched && !OtherGame ? L.Search_TableReady : L.Search_Ready;
        if (Set(ref _status, state, nameof(Status)) && _visible) AnnouncementRequested?.Invoke(state);
        // While a search or live match exists, the bot option reflects the server's stored
        // preferences instead of the local choice.
        if (Current?.Queue?.Preferences is { } p
            && (Waiting || (Matched && !Finished))) Set(ref _allowBots, p.AllowBots, nameof(AllowBots));
        // Every derived property is raised on each publish because they all read shared session
        // state that can change at any time.
        Raise(nameof(Searching)); Raise(nameof(ShowCancel)); Raise(nameof(CanJoin));
        Raise(nameof(CanCancel)); Raise(nameof(Details)); Raise(nameof(CanRefresh));
        Raise(nameof(ShowRefresh)); Raise(nameof(RefreshText));
        Raise(nameof(ActiveGameName)); Raise(nameof(CanResume)); Raise(nameof(ShowResume)); Raise(nameof(ResumeText));
        Raise(nameof(ShowAccount)); Raise(nameof(ShowSearch)); Raise(nameof(ShowGetGold)); Raise(nameof(CancelText));
        JoinCommand.NotifyCanExecuteChanged(); CancelCommand.NotifyCanExecuteChanged();
        RefreshCommand.NotifyCanExecuteChanged(); ResumeCommand.NotifyCanExecuteChanged();
    }

    private void ServicesChanged()
    {
        if (!_visible) return;
        // When the services switch platform session, the old binding is dropped and the
        // opened-match mark reset, so a table on the new session can open automatically.
        if (!ReferenceEquals(_session, _services.Platform))
        {
            if (_session != null) _session.Changed -= OnSessionChanged;
            _session = null;
            _openedMatch = null;
        }
        PublishState();
    }

    private void SessionChanged()
    {
        if (!_visible) return;
        PublishState();
        // Skipped while busy because LoadAsync and SetQueueAsync call ResumeAsync themselves once
        // they finish; the fire-and-forget call catches open failures inside ResumeAsync.
        if (!_busy) _ = ResumeAsync(explicitRequest: false);
    }
}
