/*
 * Drives one domino table for the UI in two modes: offline practice, where a local DominoState
 * with bot seats is advanced through DominoEngine, and online play, where actions go through a
 * PlatformSession and the shown view follows that session's versioned snapshots. Each new view
 * passes through ApplyView. ApplyView may build a DominoPlayback and run it step by step through
 * the PlayDominoAsync hook before settling on the final view. RaiseStateChanged then refreshes
 * bindings, command availability, the round timer and the automatic follow-up of a fresh draw. The
 * _generation counter goes up on Deactivate and on a new practice match, so any awaited
 * continuation can tell it has gone stale. Announcements, alerts, focus requests and online
 * updates only take effect between Activate and Deactivate.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Domino;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using System.Security.Cryptography;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// Implements ITableSpeech so that Message can pass this instance to TableSpeech.SpeechText when it
/// turns text into speech.
/// </summary>
public sealed class DominoViewModel : ObservableViewModel, ITableSpeech
{
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Null means offline practice. Throughout the class this null check decides between the local
    /// engine path and the session path.
    /// </summary>
    private readonly PlatformSession? _online;
    /// <summary>
    /// Defaults to always true, so offline IsCurrentSession depends only on IsOnline.
    /// </summary>
    private readonly Func<bool> _isCurrentSession;
    /// <summary>
    /// Used to marshal session Changed callbacks back onto the UI context. The default runs the
    /// callback inline.
    /// </summary>
    private readonly Action<Action> _dispatch;
    private readonly Func<Exception, string> _errorMessage;
    /// <summary>
    /// Supplies the secret passed to DominoEngine.Create for each new practice match. The default
    /// is 32 random bytes from RandomNumberGenerator.
    /// </summary>
    private readonly Func<byte[]> _secretFactory;
    private readonly bool _keyboardHints;
    private readonly string _controlHelp;
    private readonly int _playerCount;
    private readonly string _rulesVersion;
    private readonly bool _manualDraw;
    /// <summary>
    /// Only assigned offline, by CreateState. Online it stays null, which is why the offline
    /// branches dereference it with the null-forgiving operator.
    /// </summary>
    private DominoState _state;
    /// <summary>
    /// The view currently on screen. During playback it holds each intermediate step view, not the
    /// final target.
    /// </summary>
    private DominoView _view;
    private int? _selectedTileId;
    /// <summary>
    /// Version of the last applied online snapshot. A value of -1 means none has been applied yet,
    /// so the first snapshot is shown without animation because animate requires _version &gt;= 0.
    /// </summary>
    private long _version = -1;
    /// <summary>
    /// True while an action, retry or server withdrawal is in flight. Reconciliation announcements
    /// are held back while it is set.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// True while a modal dialog or a withdrawal confirmation is open. Most actions return early
    /// while it is set.
    /// </summary>
    private bool _dialog;
    private bool _active;
    /// <summary>
    /// Latch set when a leave is requested. Reconciliation and the leave paths check it so they do
    /// not ask to leave a second time.
    /// </summary>
    private bool _leaving;
    private string _connectionText = string.Empty;
    private string _selectionMessage = L.Domino_SelectionPrompt;
    /// <summary>
    /// Bumped by Deactivate and by StartNewGameAsync. Async work captures it first and gives up
    /// when the value has moved on.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Match id and action sequence of the last own draw that ContinueDrawAsync resolved. It keeps
    /// the same draw from being auto-played twice.
    /// </summary>
    private (Guid, long)? _handledDraw;
    /// <summary>
    /// Set while ContinueDrawAsync is acting on a draw. RaiseStateChanged does not start another
    /// continuation while it is true.
    /// </summary>
    private bool _resolvingDraw;
    /// <summary>
    /// Round number whose end has already been timestamped; -1 means no round end is being timed.
    /// </summary>
    private int _roundEndedRound = -1;
    /// <summary>
    /// Environment.TickCount64 value, in milliseconds, taken when the current round end was first
    /// seen.
    /// </summary>
    private long _roundEndedAt;
    /// <summary>
    /// The most recent ContinueDrawAsync task started by RaiseStateChanged, so callers can await
    /// the automatic draw follow-up.
    /// </summary>
    public Task DrawContinuationTask { get; private set; } = Task.CompletedTask;
    private CancellationTokenSource? _playbackCancellation;
    /// <summary>
    /// The final view of the playback in progress. Being non-null is exactly what IsPresenting
    /// means, and SuspendPresentation jumps straight to it.
    /// </summary>
    private DominoView? _presentationTarget;
    /// <summary>
    /// When true, the next newer online snapshot is applied without animation. It is set on
    /// activation, on suspension and while disconnected.
    /// </summary>
    private bool _skipPlayback;
    /// <summary>
    /// Speech collected in ApplyView: the opponent action summary, draw and last-tile notes, and
    /// all-fives point gains. RoundAnnouncement prepends it.
    /// </summary>
    private string _drawSummary = string.Empty;
    /// <summary>
    /// Round result speech, built only when a round or match has just ended. RoundAnnouncement
    /// consumes it once.
    /// </summary>
    private string _roundSummary = string.Empty;
    public string OpponentActionText { get; private set; } = string.Empty;
    public IEnumerable<TablePlayerIdentity> TablePlayers => View.Players.Select(player => SeatIdentity(player.ParticipantId));
    /// <summary>
    /// Builds a seat identity. Offline bots get a seat-numbered bot name instead of their display
    /// name, and the role label is "you" for the viewer or the seat number otherwise.
    /// </summary>
    public TablePlayerIdentity SeatIdentity(Guid id)
    {
        DominoPlayerView player = View.Players.First(player => player.ParticipantId == id);
        return TablePlayerIdentity.Create(player.IsBot && _online is null ? L.Domino_Bot(player.SeatIndex + 1) : player.DisplayName, player.CountryCode,
            id == ViewerId ? L.Domino_You : L.Domino_PlayerNumber(player.SeatIndex + 1), id == ViewerId, PlayerName(id), player?.Champion);
    }
    public Task PresentationTask { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// All parameters except dialogs are optional. Omitting online gives offline practice with
    /// playerCount seats, where seat 0 is the viewer and the rest are bots.
    /// </summary>
    public DominoViewModel(IUserDialogs dialogs, int playerCount = 2, PlatformSession? online = null,
        Func<bool>? isCurrentSession = null, Action<Action>? dispatch = null, Func<Exception, string>? errorMessage = null,
        bool keyboardHints = false, string controlHelp = "", Func<byte[]>? secretFactory = null,
        string rulesVersion = DominoRules.Version, bool manualDraw = false)
    {
        // Only two to four seats are accepted; for example, 5 throws before any state is built.
        if (playerCount is < 2 or > 4)
            throw new ArgumentOutOfRangeException(nameof(playerCount));
        _dialogs = dialogs;
        _playerCount = playerCount;
        _online = online;
        // Fixed for the lifetime of the instance. A session that starts spectating later still
        // needs a new view model.
        IsSpectator = online?.IsSpectating == true;
        _rulesVersion = rulesVersion;
        _manualDraw = manualDraw;
        _isCurrentSession = isCurrentSession ?? (() => true);
        _dispatch = dispatch ?? (action => action());
        _errorMessage = errorMessage ?? (_ => L.Domino_RequestFailed);
        _secretFactory = secretFactory ?? (() => RandomNumberGenerator.GetBytes(32));
        _keyboardHints = keyboardHints;
        _controlHelp = controlHelp;
        // An online session must already hold a match snapshot, because the viewer id and the
        // initial view are both taken from it.
        if (online is not null && online.Snapshot is null)
            throw new ArgumentException(L.Errors_NoMatch, nameof(online));
        // Offline the viewer gets a fresh id, which CreateState places in seat 0.
        ViewerId = online?.Snapshot?.View.ViewerId ?? Guid.NewGuid();
        if (online is null)
            _state = CreateState();
        // Online the initial view is the snapshot view, so the engine call on the right is never
        // evaluated while _state is null.
        _view = online?.Snapshot?.View ?? DominoEngine.View(_state!, ViewerId);
        // Records the starting view with no previous view and version -1 offline.
        DominoTurnDiagnostics.Observe(null, _view, online?.Snapshot?.Version ?? -1, online is not null, IsSpectator, false);
        DrawCommand = new(() => ApplyAsync(new(DominoActionKind.Draw), L.Domino_Drawn), () => CanDraw);
        PassCommand = new(() => ApplyAsync(new(DominoActionKind.Pass), L.Domino_Passed), () => CanPass);
        ReadyCommand = new(() => ApplyAsync(new(DominoActionKind.Ready), L.Domino_RoundStarted), () => CanReady);
        // Declining and withdrawing run the same WithdrawAsync. Only the Preparing state decides
        // which command is enabled, and WithdrawAsync itself picks CancelBeforeStart or Resign.
        DeclineCommand = new(() => WithdrawAsync(true), () => CanIssue && Preparing);
        WithdrawCommand = new(() => WithdrawAsync(true), () => CanIssue && IsOnline && !Completed && !Preparing);
        // Both end commands are only gated on activation. PlayAsync checks the selection, the turn
        // and the dialog state itself.
        PlayLeftCommand = new(() => PlayAsync(DominoEnd.Left), () => _active, null, false);
        PlayRightCommand = new(() => PlayAsync(DominoEnd.Right), () => _active, null, false);
        // Retry stays disabled while the session is still sending, so a pending command is not
        // sent twice.
        RetryCommand = new(RetryAsync, () => ShowRetry && !IsBusy && _online?.IsSending != true);
        OptionsCommand = new(ShowOptionsAsync, () => !DialogOpen && !IsBusy);
        NewGameCommand = new(StartNewGameAsync, () => !DialogOpen && !IsBusy);
        // Hints exist only offline, and only when the viewer is able to play.
        SuggestCommand = new(() => { Suggest(); return Task.CompletedTask; }, () => !IsOnline && CanPlay);
        ReadTableCommand = new(() => { Message(TableDescription); return Task.CompletedTask; });
    }

    public event Action<string, bool>? Announcement;
    public event Action<string>? AlertRequested;
    public event Action? ClearChainRequested;
    public event Action<DominoFocusTarget, int?>? FocusRequested;
    public event Action? LeaveRequested;
    public AsyncCommand DrawCommand { get; }
    public AsyncCommand PassCommand { get; }
    public AsyncCommand ReadyCommand { get; }
    public AsyncCommand DeclineCommand { get; }
    public AsyncCommand WithdrawCommand { get; }
    public AsyncCommand PlayLeftCommand { get; }
    public AsyncCommand PlayRightCommand { get; }
    public AsyncCommand RetryCommand { get; }
    public AsyncCommand OptionsCommand { get; }
    public AsyncCommand NewGameCommand { get; }
    public AsyncCommand SuggestCommand { get; }
    public AsyncCommand ReadTableCommand { get; }
    public Guid ViewerId { get; }
    public DominoView View => _view;
    public bool AllFives => DominoTable.IsAllFives(View.RulesVersion);
    public IReadOnlyList<DominoOpenEnd> OpenEnds => DominoTable.Ends(View.Board, View.RulesVersion);
    /// <summary>
    /// Empty unless the viewer can play and the selected tile is still in hand. For each legal end,
    /// the tile is placed on a copy of the board, so each choice describes the ends that would
    /// result. In all-fives the label names the played end and each resulting open end, and the
    /// score is DominoTable.Score of the simulated board. Otherwise only the resulting end values
    /// are read and the score is 0.
    /// </summary>
    public IReadOnlyList<DominoPlayChoice> PlayChoices
    {
        get
        {
            if (!CanPlay || _selectedTileId is not { } id)
                return [];
            DominoTile? tile = View.Hand.FirstOrDefault(candidate => candidate.Id == id);
            if (tile is null)
                return [];
            return DominoTable.LegalEnds(View.Board, tile, View.RulesVersion).Select(end =>
            {
                List<PlacedDomino> simulated = View.Board.ToList();
                DominoTable.Place(simulated, tile, end, View.RulesVersion);
                IReadOnlyList<DominoOpenEnd> ends = DominoTable.Ends(simulated, View.RulesVersion);
                return new DominoPlayChoice(end,
                    AllFives ? L.Domino_PlayEnd(DominoText.EndName(end)) + string.Join(L.Common_ListSeparator, ends.Select(StartedEndDescription))
                        : L.Domino_PlayPrefix + string.Join(". ", ends.Select(openEnd => GameNumberSpeech.Domino(openEnd.Value))),
                    AllFives ? DominoTable.Score(simulated, View.RulesVersion) : 0);
            }).ToArray();
        }
    }
    public int? SelectedTileId => _selectedTileId;
    /// <summary>
    /// Presenting counts as busy, so commands stay disabled until playback reaches its final view.
    /// </summary>
    public bool IsBusy => _busy || IsPresenting;
    public bool DialogOpen => _dialog;
    public bool IsSpectator { get; }
    /// <summary>
    /// A spectator has no seat, so the table is drawn from the point of view of the first listed
    /// player.
    /// </summary>
    public Guid PerspectivePlayerId => IsSpectator ? View.Players[0].ParticipantId : ViewerId;
    public bool IsOnline => _online is not null;
    /// <summary>
    /// Online, the session callback must agree and the session's snapshot must still be for this
    /// match and this viewer. A snapshot for another match makes the table stale.
    /// </summary>
    public bool IsCurrentSession => !IsOnline || (_isCurrentSession() && _online!.Snapshot?.View.MatchId == View.MatchId &&
                                                  _online.Snapshot.View.ViewerId == ViewerId);
    public bool Completed => View.Status is DominoStatus.Completed or DominoStatus.Aborted;
    /// <summary>
    /// Requires a connected state, no interruption recovery in progress, and a last error that is
    /// none of the listed connection-loss markers.
    /// </summary>
    private bool Connected => _online?.ConnectionState == SessionConnectionState.Connected &&
                              _online is { IsRecoveringFromInterruption: false } &&
                              _online.LastError is not ("Connection lost" or PlatformSession.ConnectionLost or PlatformSession.DestinationChanged);
    /// <summary>
    /// Offline this needs only the non-spectator, idle and no-dialog checks. Online it also needs a
    /// live connection with nothing being sent and no pending command awaiting confirmation.
    /// </summary>
    public bool CanIssue => _online?.PrivatePlaySuspended != true && !IsSpectator && !IsBusy && !_dialog && IsCurrentSession && (!IsOnline ||
                                                       (Connected && !_online!.IsSending && _online.PendingCommand is null));
    private DominoPlayerView Self => View.Players.First(player => player.ParticipantId == ViewerId);
    public bool CanPlay => CanIssue && View.Status == DominoStatus.Active && View.TurnPlayerId == ViewerId && !Self.Eliminated;
    /// <summary>
    /// Whether drawing is the move is decided by asking DominoBot.Choose for the viewer's current
    /// view. This does not depend on CanIssue, so the draw button can stay visible while a request
    /// is in flight.
    /// </summary>
    public bool ShowDraw => !IsSpectator && IsCurrentSession && View.Status == DominoStatus.Active &&
                            View.TurnPlayerId == ViewerId && !Self.Eliminated &&
                            DominoBot.Choose(View).Kind == DominoActionKind.Draw;
    public bool CanDraw => CanIssue && ShowDraw;
    /// <summary>
    /// Pass is offered only when the bot's choice for this view is a pass, that is, when it finds
    /// neither a play nor a draw.
    /// </summary>
    public bool CanPass => CanPlay && DominoBot.Choose(View).Kind == DominoActionKind.Pass;
    /// <summary>
    /// An eliminated viewer may still press ready only when every human seat is eliminated. For
    /// example, when the only other human is still in the match, the eliminated viewer cannot
    /// ready.
    /// </summary>
    public bool CanReady => CanIssue && ShowReady && !Self.Ready &&
                            (!Self.Eliminated || !View.Players.Any(player => !player.IsBot && !player.Eliminated));
    /// <summary>
    /// Shown while not recovering, either because the connection is down or because a command is
    /// still pending. The text switches between reconnect and retry accordingly.
    /// </summary>
    public bool ShowRetry => _online is { IsRecoveringFromInterruption: false } && IsOnline && IsCurrentSession && (!Connected || _online.PendingCommand is not null);
    public string RetryText => _online?.PendingCommand is null ? L.Domino_Reconnect : L.Domino_Retry;
    public string ConnectionText => _connectionText;
    public string ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    /// <summary>
    /// A stale session reads as unavailable. A disconnected current session prefixes the normal
    /// status with a disconnection note.
    /// </summary>
    public string TurnAnnouncement => IsCurrentSession ? IsOnline && !Connected ? L.Domino_DisconnectedPrefix + StatusText : StatusText : L.Domino_Unavailable;
    public string SelectionMessage => _selectionMessage;
    /// <summary>
    /// Empty during play and during playback, because the turn is conveyed by the table itself
    /// then.
    /// </summary>
    public string Prompt => IsPresenting || View.Status == DominoStatus.Active ? string.Empty : StatusText;
    /// <summary>
    /// During playback the text names the player whose turn the shown step belongs to. Otherwise it
    /// follows the status. Under thirty-one rules, a finished round without a winner reads as "no
    /// double dealt" when the board is empty and as a deducted round otherwise. A tie gives no
    /// points. A win by the viewer or the viewer's team reads as "you", and a spectator always gets
    /// the winner's name.
    /// </summary>
    public string StatusText => IsPresenting ? View.TurnPlayerId is { } presenter ? L.Domino_PresentingMove(PlayerName(presenter)) : L.Domino_PresentingResult
        : View.Status switch
        {
            DominoStatus.Active => View.TurnPlayerId != ViewerId ? L.Domino_Turn(PlayerName(View.TurnPlayerId!.Value)) : L.Domino_YourTurn,
            DominoStatus.RoundCompleted => DominoRules.RoundThirtyOne(View.RulesVersion) && View.LastRoundResult?.WinnerId is null ?
                View.Board.Count == 0 ? L.Domino_NoDoubleDeal : L.Domino_DeductedRound :
                View.LastRoundResult?.IsTie == true ? L.Domino_TieNoPoints :
                IsMyTeam(View.LastRoundResult?.WinnerId) ? View.TeamPlay ? L.Domino_TeamRoundWin : L.Domino_RoundWin :
                View.TeamPlay && !IsSpectator ? L.Domino_OtherTeamRoundWin : L.Domino_RoundWinner(PlayerName(View.LastRoundResult!.WinnerId!.Value)),
            DominoStatus.Completed => IsMyTeam(View.WinnerId) ? View.TeamPlay ? L.Domino_TeamMatchWin : L.Domino_MatchWin
                : View.TeamPlay && !IsSpectator ? L.Domino_OtherTeamMatchWin : L.Domino_MatchWinner(PlayerName(View.WinnerId!.Value)),
            DominoStatus.Aborted => IsOnline ? L.Domino_Ended : L.Domino_PracticeEnded,
            _ => L.Domino_WaitingReady
        };
    /// <summary>
    /// The scoring limit shown depends on the rules: the all-fives winning target, the team limit,
    /// or the individual elimination score.
    /// </summary>
    public string RoundInfo => L.Domino_RoundInfo(View.RoundNumber, View.StockCount) +
        (AllFives ? L.Domino_FivesTarget(DominoRules.WinningTarget(View.RulesVersion))
                  : View.TeamPlay ? L.Domino_TeamLimit : L.Domino_EliminationLimit(DominoRules.EliminationScore));
    /// <summary>
    /// The total is labelled as the team total only in team play outside thirty-one rules.
    /// Spectators see a hidden-hands note instead of a hand.
    /// </summary>
    public string HandInfo => IsSpectator ? L.Domino_HiddenHands
        : L.Domino_HandInfo(View.Hand.Count, View.TeamPlay && !DominoRules.RoundThirtyOne(View.RulesVersion) ? L.Domino_TeamTotal : L.Domino_YourTotal, Self.Score) + (Self.Eliminated ? L.Domino_SpectatorSuffix : string.Empty);
    /// <summary>
    /// Lists each open end, showing unstarted ends by their value and started doubles in all-fives
    /// with their points. In all-fives it then adds either the sum of end points, when scoring is
    /// open, or a four-scoring note. A spinner still filling its arms adds a note that depends on
    /// DominoRules.FourOpen.
    /// </summary>
    public string EndsDescription => View.Board.Count == 0 ? L.Domino_EmptyChain :
        string.Join(L.Common_ListSeparator, OpenEnds.Select(end =>
            L.Domino_EndPrefix(DominoText.EndName(end.End)) + (!end.Started ? L.Domino_Unstarted(GameNumberSpeech.Domino(end.Value))
                : AllFives && end.IsDouble ? L.Domino_Double(GameNumberSpeech.DominoPair(end.Value, end.Value), end.Points)
                : GameNumberSpeech.Domino(end.Value)))) +
        ". " + (AllFives ? DominoTable.ScoringOpen(View.Board, View.RulesVersion)
            ? L.Domino_EndsTotal(OpenEnds.Sum(end => end.Points)) : L.Domino_FourScoring : string.Empty) +
        (DominoTable.FillingSpinner(View.Board, View.RulesVersion)
            ? DominoRules.FourOpen(View.RulesVersion) ? L.Domino_AutomaticArm : L.Domino_FillArms
            : string.Empty);
    public string TableDescription => StatusText + ". " + RoundInfo + ". " + EndsDescription + ". " +
                                      string.Join(L.Common_ListSeparator, View.Players.Select(player =>
                                          L.Domino_SeatSummary(PlayerName(player.ParticipantId), player.Score,
                                              player.HandCount, player.Eliminated ? L.Domino_EliminatedSuffix : string.Empty))) + ".";
    public string EmptyBoardText => View.Status == DominoStatus.Active ? L.Domino_WaitingFirstTile : L.Domino_EmptyTable;
    public string LeftText => EndText(DominoEnd.Left);
    public string RightText => EndText(DominoEnd.Right);
    /// <summary>
    /// Short label such as "Left: 5", or "Left: 5x5" for a started double in all-fives. An empty
    /// board reads as a start, and an end missing from OpenEnds reads as closed.
    /// </summary>
    public string EndText(DominoEnd end)
    {
        string name = DominoText.EndName(end), value;
        if (View.Board.Count == 0)
        {
            value = L.Domino_Start;
        }
        else
        {
            DominoOpenEnd? openEnd = OpenEnds.FirstOrDefault(candidate => candidate.End == end);
            value = openEnd is null ? L.Domino_Closed : AllFives && openEnd.Started && openEnd.IsDouble
                ? $"{openEnd.Value}x{openEnd.Value}" : openEnd.Value.ToString();
        }
        return $"{name}: {value}";
    }
    public string LeftDescription => EndDescription(DominoEnd.Left);
    public string RightDescription => EndDescription(DominoEnd.Right);
    /// <summary>
    /// Spoken counterpart of EndText, sharing StartedEndDescription with PlayChoices so both read
    /// ends the same way.
    /// </summary>
    public string EndDescription(DominoEnd end)
    {
        string name = DominoText.EndName(end);
        if (View.Board.Count == 0)
            return L.Domino_EmptyEnd(name);
        DominoOpenEnd? openEnd = OpenEnds.FirstOrDefault(candidate => candidate.End == end);
        return openEnd is null ? L.Domino_ClosedEnd(name) : StartedEndDescription(openEnd);
    }
    private string StartedEndDescription(DominoOpenEnd end) => L.Domino_EndPrefix(DominoText.EndName(end.End)) +
        (!end.Started ? L.Domino_Unstarted(GameNumberSpeech.Domino(end.Value))
            : AllFives && end.IsDouble ? L.Domino_Double(GameNumberSpeech.DominoPair(end.Value, end.Value), end.Points)
            : GameNumberSpeech.Domino(end.Value));
    /// <summary>
    /// Only an online match can be in the preparing state as far as this view model is concerned;
    /// offline it is always false.
    /// </summary>
    public bool Preparing => IsOnline && View.Status == DominoStatus.Preparing;
    public bool ShowResult => View.Status is DominoStatus.RoundCompleted or DominoStatus.Completed || Preparing;
    public bool ShowReady => !IsSpectator && View.Status == DominoStatus.RoundCompleted;
    public string ReadyText => Self.Ready ? L.Domino_WaitingOthers : L.Domino_NextNow;
    /// <summary>
    /// Counts down 8000 ms from the round-end timestamp, rounding up. For example, after 3200 ms,
    /// 4800 ms remain, and Math.Ceiling(4.8) gives 5 seconds; after 8000 ms or more it is 0.
    /// </summary>
    public int NextRoundSeconds => View.Status != DominoStatus.RoundCompleted ? 0
        : (int)Math.Ceiling(Math.Max(0, 8000 - (Environment.TickCount64 - _roundEndedAt)) / 1000.0);
    public string NextRoundText => View.Status != DominoStatus.RoundCompleted ? string.Empty
        : NextRoundSeconds <= 0 ? L.Domino_StartingNext : L.Domino_NextRoundCountdown(NextRoundSeconds);
    /// <summary>
    /// Checked in order: preparing, then a withdrawal that ended the match, then the thirty-one
    /// redeal, the closer, a thirty-one deduction, a tie, and finally the target or elimination
    /// reminder while the match goes on.
    /// </summary>
    public string ResultShortNote
    {
        get
        {
            if (Preparing) return L.Domino_AutoStart;
            if (Completed && View.Players.FirstOrDefault(player => player.HasWithdrawn) is { } ended)
                return L.Domino_WithdrawnName(PlayerName(ended.ParticipantId));
            DominoRoundResult? result = View.LastRoundResult;
            return result is null ? string.Empty
                : DominoRules.RoundThirtyOne(View.RulesVersion) && View.Board.Count == 0 && result.IsTie
                    ? L.Domino_RedealNote
                : result.ClosedById is { } closer ? L.Domino_Closer(PlayerName(closer))
                : DominoRules.RoundThirtyOne(View.RulesVersion) && result.WinnerId is null && !result.IsTie
                    ? L.Domino_ClosedDeducted : result.IsTie ? L.Domino_TieNote
                : !Completed ? AllFives ? L.Domino_Target(DominoRules.WinningTarget(View.RulesVersion)) : L.Domino_Elimination(DominoRules.EliminationScore) : string.Empty;
        }
    }
    /// <summary>
    /// Runs on every RaiseStateChanged. The round-end time is stamped only on the first call for a
    /// given round, so later refreshes do not restart the countdown. Offline, that same first call
    /// schedules the automatic next round.
    /// </summary>
    private void UpdateRoundTimer()
    {
        if (View.Status != DominoStatus.RoundCompleted || !_active)
        {
            _roundEndedRound = -1;
            return;
        }
        if (_roundEndedRound == View.RoundNumber)
            return;
        _roundEndedRound = View.RoundNumber;
        _roundEndedAt = Environment.TickCount64;
        if (!IsOnline)
            _ = AutoStartOfflineRoundAsync(View.RoundNumber, _generation);
    }
    /// <summary>
    /// Waits the rule delay, then polls every 500 ms while a dialog or an action is in progress. It
    /// readies only if the table is still active, in the same generation, and still showing the end
    /// of the same round; otherwise it returns without acting.
    /// </summary>
    private async Task AutoStartOfflineRoundAsync(int round, int generation)
    {
        await Task.Delay(TimeSpan.FromSeconds(DominoRules.NextRoundDelaySeconds));
        while (_active && generation == _generation && View.Status == DominoStatus.RoundCompleted &&
               View.RoundNumber == round && (_dialog || _busy))
            await Task.Delay(500);
        if (_active && generation == _generation && View.Status == DominoStatus.RoundCompleted &&
            View.RoundNumber == round)
            await ApplyAsync(new(DominoActionKind.Ready), L.Domino_RoundStarted);
    }
    /// <summary>
    /// Offline, the button always offers a new match. Online it appears only when spectating,
    /// finished or stale, and there it leads back through RequestLeaveAsync.
    /// </summary>
    public bool ShowNewGame => IsSpectator || !IsOnline || Completed || !IsCurrentSession;
    public bool ShowWithdraw => !IsSpectator && IsOnline && !Preparing && !Completed && !Self.Eliminated && !Self.HasWithdrawn;
    public string NewGameText => IsSpectator ? L.Domino_LeaveSpectating : IsOnline ? L.Domino_ReturnEntry : Completed ? L.Domino_AnotherMatch : L.Domino_NewMatch;
    public string ResultTitle => Preparing ? L.Domino_Preparing : StatusText;
    /// <summary>
    /// Long form of ResultShortNote. It builds a scoring explanation, then appends a settlement
    /// target under thirty-one rules and a next-round countdown note while the round is completed.
    /// </summary>
    public string ResultNote
    {
        get
        {
            if (Preparing) return L.Domino_PreparingFull;
            if (Completed && View.Players.FirstOrDefault(player => player.HasWithdrawn) is { } ended)
                return L.Domino_WithdrawnPrefix(PlayerName(ended.ParticipantId)) + (View.TeamPlay ? L.Domino_OtherTeamWon : L.Domino_OtherPlayerWon);
            DominoRoundResult? result = View.LastRoundResult;
            if (result is null) return string.Empty;
            if (DominoRules.RoundThirtyOne(View.RulesVersion) && View.Board.Count == 0 && result.IsTie)
                return L.Domino_NoOpeningDouble;
            string scoring = AllFives ? result.IsTie ? L.Domino_FivesTie
                    : View.RulesVersion == DominoRules.LegacyAllFivesVersion ? L.Domino_FivesScoring : L.Domino_ThirtyOneScoring
                : View.TeamPlay ? result.IsTie ? L.Domino_TeamTie : L.Domino_TeamScoring
                : result.IsTie ? L.Domino_LowestTie : L.Domino_ScoringNote(DominoRules.EliminationScore);
            if (DominoRules.RoundThirtyOne(View.RulesVersion))
                scoring += L.Domino_SettlementTarget;
            if (View.Status == DominoStatus.RoundCompleted)
                scoring += L.Domino_NextRoundNote(DominoRules.NextRoundDelaySeconds);
            // A thirty-one round with neither a winner nor a tie returns only the settlement text,
            // discarding the scoring note built above.
            if (DominoRules.RoundThirtyOne(View.RulesVersion) && result.WinnerId is null && !result.IsTie)
                return L.Domino_ThirtyOneSettlement;
            return result.ClosedById is { } closer ? L.Domino_CloserNote(PlayerName(closer)) + scoring : scoring;
        }
    }
    /// <summary>
    /// Every seat except the perspective player. The status column prefers withdrawn, then
    /// eliminated, then a state that depends on the match status.
    /// </summary>
    public IReadOnlyList<DominoSeatPresentation> Seats => View.Players.Where(player => player.ParticipantId != PerspectivePlayerId).Select(player =>
        new DominoSeatPresentation(player.ParticipantId,
            PlayerName(player.ParticipantId) + (!IsSpectator && View.TeamPlay && IsSameTeam(player.ParticipantId, ViewerId) ? L.Domino_TeammateSuffix : string.Empty),
            L.Domino_SeatDetail(player.HandCount, player.Score),
            player.HasWithdrawn ? L.Domino_Withdrawn : player.Eliminated ? L.Domino_Eliminated
                : View.Status == DominoStatus.Active ? View.TurnPlayerId == player.ParticipantId ? L.Domino_TheirTurn
                    : !IsSpectator && View.TeamPlay && player.SeatIndex % 2 == Self.SeatIndex % 2 ? L.Domino_Teammate : L.Domino_Playing
                : View.Status == DominoStatus.Completed ? View.WinnerId is { } winner && IsSameTeam(winner, player.ParticipantId)
                    ? View.TeamPlay ? L.Domino_WinningTeam : L.Domino_Winner : L.Domino_Ended
                : View.Status == DominoStatus.Aborted ? L.Domino_Ended : player.Ready ? L.Domino_Ready : L.Domino_WaitingTheirReady,
            View.TurnPlayerId == player.ParticipantId, player.Eliminated)).ToArray();
    /// <summary>
    /// Individual rows unless this is team play outside thirty-one rules. Team rows group seats by
    /// parity, join the members' names, and total the hand pips of every member who has a standing.
    /// The added score and total score come from the team's first member.
    /// </summary>
    public IReadOnlyList<DominoStandingPresentation> Standings => Preparing || View.LastRoundResult is null ? []
        : !View.TeamPlay || DominoRules.RoundThirtyOne(View.RulesVersion) ? View.Players.Select(player =>
        {
            DominoRoundStanding? standing = View.LastRoundResult.Standings.FirstOrDefault(candidate => candidate.ParticipantId == player.ParticipantId);
            return new DominoStandingPresentation(PlayerName(player.ParticipantId) + (standing is null ? string.Empty : L.Domino_HandPips(standing.HandPips)) + (player.Eliminated ? L.Domino_EliminatedLabelSuffix : string.Empty),
                standing is null ? L.Domino_NoResult : standing.AddedScore.ToString("+0;−0;0"), player.Score.ToString(), standing is null);
        }).ToArray()
        : View.Players.GroupBy(player => player.SeatIndex % 2).Select(team =>
        {
            DominoPlayerView player = team.First();
            DominoRoundStanding? standing = View.LastRoundResult.Standings.FirstOrDefault(candidate =>
                candidate.ParticipantId == player.ParticipantId);
            int teamPips = View.LastRoundResult.Standings.Where(candidate =>
                team.Any(member => member.ParticipantId == candidate.ParticipantId)).Sum(candidate => candidate.HandPips);
            return new DominoStandingPresentation(string.Join(L.Domino_AndSeparator, team.Select(member => PlayerName(member.ParticipantId))) + L.Domino_TeamPips(teamPips),
                standing is null ? L.Domino_NoResult : standing.AddedScore.ToString("+0;−0;0"),
                player.Score.ToString(), standing is null);
        }).ToArray();
    /// <summary>
    /// With four seats in team play, seats 1 and 3 share parity 1 and count as one team; without
    /// team play only identical ids match.
    /// </summary>
    private bool IsSameTeam(Guid player, Guid other) => player == other ||
        (View.TeamPlay && View.Players.First(candidate => candidate.ParticipantId == player).SeatIndex % 2 ==
         View.Players.First(candidate => candidate.ParticipantId == other).SeatIndex % 2);
    /// <summary>
    /// Always false for spectators and for a missing winner, so their texts name the winner instead
    /// of saying "you".
    /// </summary>
    private bool IsMyTeam(Guid? player) => !IsSpectator && player is { } id && IsSameTeam(id, ViewerId);
    /// <summary>
    /// The viewer's name always carries the "you" suffix. Offline bots are named by seat number,
    /// and a blank display name also falls back to the seat number.
    /// </summary>
    public string PlayerName(Guid id)
    {
        DominoPlayerView player = View.Players.First(player => player.ParticipantId == id);
        if (id == ViewerId)
            return (player.DisplayName ?? L.Domino_You) + L.Domino_YouSuffix;
        if (player.IsBot && _online is null)
            return L.Domino_Bot(player.SeatIndex + 1);
        return string.IsNullOrWhiteSpace(player.DisplayName) ? L.Domino_PlayerNumber(player.SeatIndex + 1) : player.DisplayName;
    }

    /// <summary>
    /// Online, the first reconciliation runs with playback skipped, so the table appears in its
    /// current state without replaying moves. Calling it twice has no further effect.
    /// </summary>
    public void Activate()
    {
        if (_active) return;
        _active = true;
        if (_online is not null)
        {
            _skipPlayback = true;
            _online.Changed += OnlineChanged;
            ReconcileOnline();
        }
        else
            RaiseStateChanged();
    }

    /// <summary>
    /// Increments the generation so pending continuations stop, and jumps any running playback to
    /// its final view before the last refresh.
    /// </summary>
    public void Deactivate()
    {
        if (_online is not null)
            _online.Changed -= OnlineChanged;
        _active = false;
        _generation++;
        _roundEndedRound = -1;
        SuspendPresentation();
        RaiseStateChanged();
    }

    /// <summary>
    /// Captures the generation before dispatching, so a callback that was queued before a
    /// Deactivate is dropped when it finally runs.
    /// </summary>
    private void OnlineChanged()
    {
        int generation = _generation;
        _dispatch(() =>
        {
            if (_active && generation == _generation)
                ReconcileOnline();
        });
    }

    /// <summary>
    /// Leaves first if the session no longer has this match, then updates the connection text. It
    /// refreshes players only on an equal version and applies a newer snapshot, possibly animated.
    /// Reconciliation stops on leaving and skips snapshot updates while playback is running or the
    /// session is stale.
    /// </summary>
    public void ReconcileOnline(bool announce = true)
    {
        if (_online is null) return;
        if (!Connected || !IsCurrentSession) SuspendPresentation();
        // No snapshot while the queue ticket is waiting or cancelled means the match is gone, so a
        // leave is requested once.
        if (_active && !_leaving && _online.Snapshot is null &&
            _online.Queue?.Status is QueueTicketStatus.Waiting or QueueTicketStatus.Cancelled)
        {
            _leaving = true;
            LeaveRequested?.Invoke();
            return;
        }
        // A snapshot for the same viewer but another match means the session has moved on to a new
        // match.
        if (_active && !_leaving && _online.Snapshot is { } replacement && replacement.View.ViewerId == ViewerId &&
            replacement.View.MatchId != View.MatchId)
        {
            _leaving = true;
            LeaveRequested?.Invoke();
            return;
        }
        // Priority order: stale session, recovery, pending request, then connected or
        // disconnected.
        string connection = !IsCurrentSession ? L.Domino_SessionChanged : _online.IsRecoveringFromInterruption ? L.Domino_Restoring : _online.PendingCommand is not null ? L.Domino_PendingRequest : Connected ? L.Domino_Connected : L.Domino_Disconnected;
        bool connectionChanged = _connectionText != connection;
        _connectionText = connection;
        bool restored = false, presenting = false;
        // The same version can still carry updated player data, so only Players is replaced and
        // the board and status stay untouched.
        if (!IsPresenting && IsCurrentSession && _online.Snapshot is { } identity && identity.View.MatchId == View.MatchId &&
            identity.Version == _version)
            _view = _view with { Players = identity.View.Players };
        if (!IsPresenting && IsCurrentSession && _online.Snapshot is { } snapshot && snapshot.View.MatchId == View.MatchId && snapshot.Version > _version)
        {
            int oldRound = View.RoundNumber;
            // Animation needs a previously applied version, playback not suppressed, and a live
            // connection. The flag is then reset to suppress the next animation only while
            // disconnected.
            bool animate = _version >= 0 && !_skipPlayback && Connected;
            _version = snapshot.Version;
            _skipPlayback = !Connected;
            restored = true;
            presenting = ApplyView(snapshot.View, animate);
            // The selection is kept only when the round is unchanged and the tile is still in
            // hand.
            if (oldRound != View.RoundNumber || _selectedTileId is not { } id || View.Hand.All(tile => tile.Id != id))
                _selectedTileId = null;
        }
        RaiseStateChanged();
        // While busy, ApplyAsync and RetryAsync make their own announcements, so reconciliation
        // stays quiet to avoid speaking twice.
        if (!_busy && announce && connectionChanged)
            Message(connection, true);
        if (!_busy && announce && restored && !presenting)
            Message(RoundAnnouncement(), true);
    }

    /// <summary>
    /// Handles a click on a hand tile. It ignores tiles not in hand, alerts while a request is
    /// outstanding, reads the table when it is not the viewer's turn, and reports a mismatch when
    /// the tile fits no end. Otherwise it either asks for an end choice or plays immediately.
    /// </summary>
    public async Task ActivateTileAsync(int id)
    {
        GameActionTrace.Mark("domino.activate", ("active", _active), ("dialog", _dialog));
        if (!_active || _dialog || View.Hand.FirstOrDefault(tile => tile.Id == id) is null)
            return;
        if (!CanIssue)
        {
            GameActionTrace.Reject("domino_busy");
            Alert(L.Domino_WaitConfirmation);
            return;
        }
        if (!CanPlay)
        {
            GameActionTrace.Mark("domino.read_board");
            Message(TableDescription);
            return;
        }
        DominoTile tile = View.Hand.First(tile => tile.Id == id);
        IReadOnlyList<DominoEnd> ends = DominoTable.LegalEnds(View.Board, tile, View.RulesVersion);
        if (ends.Count == 0)
        {
            GameActionTrace.Reject("domino_end_mismatch");
            _selectedTileId = null;
            Raise(nameof(SelectedTileId));
            string speech = L.Domino_Mismatch(GameNumberSpeech.DominoPair(tile.A, tile.B));
            Alert(speech, speech + ". " + EndsDescription);
            return;
        }
        GameActionTrace.Mark("domino.legal_ends", ("count", ends.Count));
        // A choice is needed only when the ends give different results. For example, open ends 3
        // and 3 outside all-fives play the same either way. In all-fives the choice is always
        // offered because the scores can differ.
        if (ends.Count > 1 && (AllFives || OpenEnds.Select(end => end.Value).Distinct().Count() > 1))
        { Select(id); return; }
        // The first tile outside all-fives always goes to the left end.
        DominoEnd end = View.Board.Count == 0 && !AllFives ? DominoEnd.Left : ends[0];
        await ApplyAsync(new(DominoActionKind.Play, id, end), L.Domino_Played(GameNumberSpeech.DominoPair(tile.A, tile.B), DominoText.EndName(end)));
    }

    /// <summary>
    /// Selecting the already selected tile clears the selection. When it is not the viewer's turn,
    /// the table is read out instead and the selection is unchanged.
    /// </summary>
    public void Select(int id)
    {
        if (_dialog || IsPresenting || View.Hand.FirstOrDefault(tile => tile.Id == id) is not { } tile)
            return;
        if (View.Status != DominoStatus.Active || View.TurnPlayerId != ViewerId)
        { Message(TableDescription); return; }
        _selectedTileId = _selectedTileId == id ? null : id;
        Raise(nameof(SelectedTileId));
        Message(_selectedTileId is null ? L.Domino_ClearedSelection
            : L.Domino_Selected(GameNumberSpeech.DominoPair(tile.A, tile.B)) + EndsDescription + (_keyboardHints ? L.Domino_KeyboardEndHint : string.Empty));
    }

    /// <summary>
    /// Starts a drag only for a playable tile that fits at least one end, and selects it so CanDrop
    /// can check against it.
    /// </summary>
    public bool BeginDrag(int id)
    {
        if (!CanPlay || _dialog || View.Hand.FirstOrDefault(tile => tile.Id == id) is not { } tile || DominoTable.LegalEnds(View.Board, tile, View.RulesVersion).Count == 0)
            return false;
        _selectedTileId = id;
        Raise(nameof(SelectedTileId));
        return true;
    }

    /// <summary>
    /// A drop is accepted only for the dragged tile and only on an end listed in PlayChoices.
    /// </summary>
    public bool CanDrop(int id, DominoEnd end) => CanPlay && !_dialog && SelectedTileId == id && PlayChoices.Any(choice => choice.End == end);

    public Task DropAsync(int id, DominoEnd end) => CanDrop(id, end) ? PlayAsync(end) : Task.CompletedTask;

    public void CancelSelection()
    {
        _selectedTileId = null;
        Raise(nameof(SelectedTileId));
        Message(L.Domino_ClearedSelection);
    }

    /// <summary>
    /// Plays the selected tile at the given end. A tile that has left the hand is deselected with
    /// an announcement rather than sent.
    /// </summary>
    public async Task PlayAsync(DominoEnd end)
    {
        if (_dialog)
            return;
        if (View.Status != DominoStatus.Active)
        {
            Message(TableDescription);
            return;
        }
        if (_selectedTileId is not { } id)
        {
            Message(L.Domino_ChooseTileHint);
            return;
        }
        if (View.Hand.FirstOrDefault(tile => tile.Id == id) is not { } tile)
        {
            CancelSelection();
            return;
        }
        await ApplyAsync(new(DominoActionKind.Play, id, end), L.Domino_Played(GameNumberSpeech.DominoPair(tile.A, tile.B), DominoText.EndName(end)));
    }

    /// <summary>
    /// Marks the table busy, then either applies the action to the local engine or submits it to
    /// the session. After that it waits for playback and announces the result unless the generation
    /// or session went stale. Errors become alerts only when still relevant, and the finally block
    /// always clears busy.
    /// </summary>
    public async Task ApplyAsync(DominoAction action, string message)
    {
        if (_dialog)
            return;
        if (!CanIssue)
        {
            Alert(L.Domino_WaitConfirmation);
            return;
        }
        int generation = _generation;
        _busy = true;
        RaiseStateChanged();
        try
        {
            if (_online is null)
            {
                ClientDiagnostics.Record(DominoDiagnostics.Source, DominoDiagnostics.CommandSubmitted,
                    DominoDiagnostics.Domain, View.MatchId.ToString(), ("kind", action.Kind),
                    ("sequence", View.ActionSequence), ("drawResolution", _resolvingDraw), ("online", false));
                // An illegal move throws DominoRuleException from the engine, which the first
                // catch below turns into a rule-specific alert.
                _state = DominoEngine.Apply(_state!, ViewerId, action);
                ApplyView(DominoEngine.View(_state, ViewerId), true);
                _selectedTileId = null;
                ClearChainRequested?.Invoke();
                RaiseStateChanged();
                // The announcement waits for playback, so speech describes the final view rather
                // than an intermediate step.
                await AwaitPresentationAsync();
                if (!IsCurrent(generation)) return;
                Message(message + ". " + RoundAnnouncement());
                if (action.Kind == DominoActionKind.Ready)
                    FocusNextAction();
            }
            else
            {
                ClientDiagnostics.Record(DominoDiagnostics.Source, DominoDiagnostics.CommandSubmitted,
                    DominoDiagnostics.Domain, View.MatchId.ToString(), ("kind", action.Kind),
                    ("sequence", View.ActionSequence), ("version", _version), ("drawResolution", _resolvingDraw), ("online", true));
                // A failed result is only reported after reconciliation. Success clears the
                // selection and chain highlight first, so the refreshed view starts clean.
                CommandResult result = await _online.SubmitDominoActionAsync(action);
                if (!IsCurrent(generation)) return;
                if (result.IsSuccess)
                {
                    _selectedTileId = null;
                    ClearChainRequested?.Invoke();
                }
                ReconcileOnline();
                await AwaitPresentationAsync();
                if (!IsCurrent(generation)) return;
                if (result.IsSuccess)
                    Message((action.Kind == DominoActionKind.Ready ? L.Domino_ReadyRecorded : message + ".") +
                            RoundAnnouncement(false));
                else Alert(RejectionText(result));
            }
        }
        catch (DominoRuleException error) { if (_online is null || IsCurrent(generation)) Alert(RejectionText(error.ErrorCode)); }
        catch (Exception ex) { if (_online is null || IsCurrent(generation)) Alert(_errorMessage(ex)); }
        finally
        {
            _busy = false;
            // Announcements from this reconciliation are allowed only if the action's generation
            // and session are still current.
            if (_online is not null) ReconcileOnline(IsCurrent(generation));
            else RaiseStateChanged();
        }
    }

    /// <summary>
    /// Reconnects first. It resends the pending command only if that exact command is still pending
    /// for this match. Otherwise, if the session already settled that command, it reports the
    /// settlement without sending again.
    /// </summary>
    private async Task RetryAsync()
    {
        if (_online is null || _busy || !IsCurrentSession)
            return;
        int generation = _generation;
        CommandRequest? pending = _online.PendingCommand;
        _busy = true;
        RaiseStateChanged();
        try
        {
            await _online.ConnectAsync();
            if (!IsCurrent(generation)) return;
            if (pending is not null && pending.AggregateId == View.MatchId && _online.PendingCommand?.CommandId == pending.CommandId)
            {
                CommandResult result = await _online.SendPendingCommandAsync();
                if (!IsCurrent(generation)) return;
                ReconcileOnline();
                if (result.IsSuccess) Message(L.Domino_Confirmed);
                else Alert(RejectionText(result));
            }
            else if (pending is not null && _online.LastSettlement is { } settlement && settlement.CommandId == pending.CommandId)
            {
                ReconcileOnline();
                if (settlement.IsSuccess) Message(L.Domino_Confirmed);
                else Alert(RejectionText(settlement));
            }
        }
        catch (Exception ex) { if (IsCurrent(generation)) Alert(_errorMessage(ex)); }
        finally
        {
            _busy = false;
            ReconcileOnline(IsCurrent(generation));
        }
    }

    /// <summary>
    /// An async step is still relevant only while active, in the same generation, and on the
    /// current session.
    /// </summary>
    private bool IsCurrent(int generation) => _active && generation == _generation && IsCurrentSession;

    /// <summary>
    /// Plays one playback step and completes when the step is done. Without it, ApplyView shows new
    /// views immediately.
    /// </summary>
    public System.Func<DominoPlaybackStep, CancellationToken, Task>? PlayDominoAsync { get; set; }
    public event Action<Exception>? PlaybackFailed;

    /// <summary>
    /// Computes speech summaries from the old and new views, then starts playback when there is a
    /// plan, a hook and an active table. It returns true if playback started, in which case _view
    /// reaches next only when playback ends.
    /// </summary>
    private bool ApplyView(DominoView next, bool animate)
    {
        DominoTurnDiagnostics.Observe(View, next, _version, _online is not null, IsSpectator, animate);
        if (next.MatchId != View.MatchId || next.RoundNumber != View.RoundNumber)
        {
            _selectedTileId = null;
            Set(ref _selectionMessage, string.Empty, nameof(SelectionMessage));
        }
        // The round is treated as just ended only when animating into a finished status from a
        // different round or from an unfinished status.
        bool roundEnded = animate && next.Status is DominoStatus.RoundCompleted or DominoStatus.Completed &&
            (View.RoundNumber != next.RoundNumber || View.Status is not (DominoStatus.RoundCompleted or DominoStatus.Completed));
        _roundSummary = roundEnded ? DominoRoundSpeech.Result(next) : string.Empty;
        OpponentActionText = animate ? DominoPlayback.OpponentActionSummary(View, next) : string.Empty;
        DominoPlayback? playback = animate ? DominoPlayback.Create(View, next) : null;
        // Entering a new active match replaces the diff plan with a 2000 ms deal cue followed by a
        // 180 ms own-turn cue.
        if (animate && View.MatchId != next.MatchId && next.Status == DominoStatus.Active)
            playback = new(
                [new(next, DominoCue.Deal, 2000), new(next, DominoCue.OwnTurn, 180)], string.Empty);
        _drawSummary = (OpponentActionText.Length > 0 ? OpponentActionText + ". " : string.Empty) +
                        playback?.DrawSummary;
        if (playback is not null)
            foreach (DominoPlaybackStep step in playback.Steps.Where(step => step.Cue == DominoCue.LastTile))
                if (step.View.TurnPlayerId is { } id)
                    _drawSummary += id == ViewerId ? L.DominoSpeech_YourLastTile : L.DominoSpeech_LastTile(PlayerName(id));
        // Adds each score increase in all-fives within the same match. For example, a score going
        // from 15 to 25 reports a gain of 10. In team play only the first listed member of each
        // parity group is checked.
        if (animate && View.MatchId == next.MatchId && DominoRules.IsAllFives(next.RulesVersion))
        {
            int viewerSeat = next.Players.FirstOrDefault(player => player.ParticipantId == next.ViewerId)?.SeatIndex ?? -1;
            foreach (DominoPlayerView player in next.TeamPlay
                         ? next.Players.GroupBy(candidate => candidate.SeatIndex % 2).Select(team => team.First())
                         : next.Players)
            {
                int gained = player.Score - (View.Players.FirstOrDefault(old => old.ParticipantId == player.ParticipantId)?.Score ?? player.Score);
                if (gained > 0)
                    _drawSummary += L.DominoSpeech_Gained(IsSpectator && next.TeamPlay ? L.DominoSpeech_TeamNumber(player.SeatIndex % 2 + 1)
                        : next.TeamPlay ? player.SeatIndex % 2 == viewerSeat % 2 ? L.DominoSpeech_YourTeam : L.DominoSpeech_OtherTeam
                        : PlayerName(player.ParticipantId), gained, player.Score);
            }
        }
        // Without playback the new view is shown at once.
        if (playback is null || PlayDominoAsync is null || !_active)
        {
            _view = next;
            return false;
        }
        CancellationTokenSource cancellation = new();
        _playbackCancellation = cancellation;
        _presentationTarget = next;
        ClientDiagnostics.Record(DominoDiagnostics.Source, DominoDiagnostics.PresentationStarted,
            DominoDiagnostics.Domain, next.MatchId.ToString(), ("sequence",
                View.ActionSequence), ("nextSequence", next.ActionSequence), ("steps", playback.Steps.Count),
            ("milliseconds", playback.Steps.Sum(step => step.Milliseconds)));
        // Starts the playback. IsPresenting is already true through _presentationTarget, so
        // commands are disabled while it runs.
        PresentationTask = PlayAsync(playback, next, cancellation);
        return true;
    }

    /// <summary>
    /// Yields first so that ApplyView returns before the first step runs. Cancellation is swallowed
    /// only when it came from this playback's own token, and other failures go to PlaybackFailed.
    /// In finally, only the playback that is still current settles the final view and announces; a
    /// superseded or suspended one just disposes its token source.
    /// </summary>
    private async Task PlayAsync(DominoPlayback plan, DominoView next, CancellationTokenSource cancellation)
    {
        await Task.Yield();
        try
        {
            int index = 0;
            foreach (DominoPlaybackStep step in plan.Steps)
            {
                cancellation.Token.ThrowIfCancellationRequested();
                ClientDiagnostics.Record(DominoDiagnostics.Source, DominoDiagnostics.PresentationStepStarted,
                    DominoDiagnostics.Domain, next.MatchId.ToString(), ("sequence", next.ActionSequence),
                    ("index", index++), ("cue", step.Cue),
                    ("underTurn", DominoTurnDiagnostics.Seat(step.View, step.View.TurnPlayerId)),
                    ("chainLength", step.View.Board.Count));
                _view = step.View;
                RaiseStateChanged();
                await PlayDominoAsync!(step, cancellation.Token);
            }
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        catch (Exception error) { PlaybackFailed?.Invoke(error); }
        finally
        {
            ClientDiagnostics.Record(DominoDiagnostics.Source, DominoDiagnostics.PresentationFinished,
                DominoDiagnostics.Domain, next.MatchId.ToString(), ("sequence", next.ActionSequence),
                ("cancelled", cancellation.IsCancellationRequested));
            if (_playbackCancellation == cancellation)
            {
                _view = next;
                _presentationTarget = null;
                _playbackCancellation = null;
                RaiseStateChanged();
                // After a suspension, SuspendPresentation has already set the view, so nothing is
                // announced here.
                if (_active && !cancellation.IsCancellationRequested)
                {
                    if (!_busy && !_dialog)
                        Message(RoundAnnouncement(), true);
                    if (_online is not null)
                        ReconcileOnline(true);
                }
            }
            cancellation.Dispose();
        }
    }

    /// <summary>
    /// Playback can be replaced while it is being awaited, so the loop repeats until the task it
    /// awaited is still the current one.
    /// </summary>
    private async Task AwaitPresentationAsync()
    {
        Task presentation;
        do
        {
            presentation = PresentationTask;
            await presentation;
        }
        while (presentation != PresentationTask);
    }

    /// <summary>
    /// After the viewer's own draw, a drawn tile that fits is either played at once or selected
    /// with focus moved to the end choices. The draw is marked handled before acting. The method
    /// then calls itself, so a newer own draw that became the last action in the meantime is
    /// handled as well, while the marker stops the same draw being resolved again.
    /// </summary>
    private async Task ContinueDrawAsync()
    {
        if (!_active || !CanPlay || _resolvingDraw || View.LastActions is not { } lastActions || lastActions.LastOrDefault() is not { Kind: DominoActionKind.Draw } last || last.PlayerId != ViewerId ||
            last.DrawnTile is not { } drawn || View.Hand.All(tile => tile.Id != drawn.Id) ||
            _handledDraw == (View.MatchId, last.Sequence))
            return;
        IReadOnlyList<DominoEnd> ends = DominoTable.LegalEnds(View.Board, drawn, View.RulesVersion);
        if (ends.Count == 0)
            return;
        _handledDraw = (View.MatchId, last.Sequence);
        _resolvingDraw = true;
        try
        {
            // One legal end, or identical end values outside all-fives, leaves nothing to choose,
            // so ActivateTileAsync plays it directly.
            if (ends.Count == 1 || !AllFives && OpenEnds.Select(end => end.Value).Distinct().Count() == 1)
                await ActivateTileAsync(drawn.Id);
            else
            {
                // The selection is cleared first because Select toggles, and an already selected
                // drawn tile would otherwise be deselected.
                _selectedTileId = null;
                Select(drawn.Id);
                Raise(nameof(StatusText));
                FocusRequested?.Invoke(DominoFocusTarget.PlayChoices, drawn.Id);
            }
        }
        finally { _resolvingDraw = false; }
        await ContinueDrawAsync();
    }

    /// <summary>
    /// Jumps to the target view, cancels the running playback, and makes the next online snapshot
    /// apply without animation.
    /// </summary>
    public void SuspendPresentation()
    {
        _skipPlayback = true;
        if (_presentationTarget is not null)
            _view = _presentationTarget;
        _presentationTarget = null;
        CancellationTokenSource? cancellation = _playbackCancellation;
        _playbackCancellation = null;
        cancellation?.Cancel();
        RaiseStateChanged();
    }

    /// <summary>
    /// Uses the bot's choice for the viewer. A tile move becomes the selection and the hand focus,
    /// while a draw or pass is only spoken.
    /// </summary>
    private void Suggest()
    {
        if (IsOnline || !CanPlay)
            return;
        DominoAction action = DominoBot.Choose(View);
        if (action.TileId is { } id)
        {
            _selectedTileId = id;
            Raise(nameof(SelectedTileId));
            DominoTile tile = View.Hand.First(tile => tile.Id == id);
            Alert(L.Domino_Suggestion(GameNumberSpeech.DominoPair(tile.A, tile.B), DominoText.EndName(action.End)));
            if (_active)
                FocusRequested?.Invoke(DominoFocusTarget.Hand, id);
        }
        else
            Alert(action.Kind == DominoActionKind.Draw ? L.Domino_SuggestDraw : L.Domino_SuggestPass);
    }

    /// <summary>
    /// The dialog flag disables options and new game while the rules dialog is open. Focus returns
    /// to the options control only if the table is still in the same generation.
    /// </summary>
    private async Task ShowOptionsAsync()
    {
        if (_dialog) return;
        ClearChainRequested?.Invoke();
        _dialog = true;
        RaiseStateChanged();
        int generation = _generation;
        try { await _dialogs.AlertAsync(L.Domino_Rules, _controlHelp, L.Domino_Understood); }
        catch (Exception ex) { Alert(_errorMessage(ex)); }
        finally
        {
            _dialog = false;
            RaiseStateChanged();
            if (_active && generation == _generation)
                FocusRequested?.Invoke(DominoFocusTarget.Options, null);
        }
    }

    /// <summary>
    /// Waits up to 50 × 100 ms, that is 5 seconds, for a running action to finish, then rechecks
    /// everything. Spectators leave spectating. A finished or inactive online seat, and any
    /// completed match, leave directly. A connected active player withdraws. Offline or
    /// disconnected play asks for confirmation first.
    /// </summary>
    public async Task RequestLeaveAsync()
    {
        if (!_active || _dialog || _leaving) return;
        for (int step = 0; step < 50 && _busy && _active; step++)
            await Task.Delay(100);
        if (!_active || _dialog || _leaving || _busy) return;
        int generation = _generation;
        try
        {
            if (IsSpectator)
            {
                await _online!.LeaveSpectatingAsync();
                _leaving = true;
                LeaveRequested?.Invoke();
                return;
            }
            bool active = IsOnline && IsCurrentSession && !Completed && !Self.HasWithdrawn && !Self.Eliminated;
            if (Completed || IsOnline && !active)
            {
                if (_online?.ObservingEliminatedMatchId == View.MatchId)
                    await _online.LeaveEliminatedObservationAsync();
                _leaving = true;
                LeaveRequested?.Invoke();
                return;
            }
            // When commands can be issued, the resign or decline action runs through
            // WithdrawAsync, and the session withdrawal follows only if the server does not yet
            // show the viewer as gone. Otherwise the viewer confirms and the session withdrawal is
            // called directly.
            if (active && Connected)
            {
                if (CanIssue)
                {
                    if (await WithdrawAsync(true) && !_leaving && _active && Connected && !LeftOnServer)
                        await WithdrawOnServerAsync(generation);
                    return;
                }
                _dialog = true;
                RaiseStateChanged();
                bool continueWaiting;
                try { continueWaiting = await ConfirmWithdrawAsync(); }
                finally { _dialog = false; RaiseStateChanged(); }
                if (!continueWaiting || !_active || generation != _generation) return;
                await WithdrawOnServerAsync(generation);
                return;
            }
            _dialog = true;
            RaiseStateChanged();
            try
            {
                string prompt = IsOnline ? L.Domino_LeaveDisconnected : L.Domino_LeavePractice;
                if (!await _dialogs.ConfirmAsync(L.Domino_LeaveTable, prompt, L.Domino_Yes,
                        L.Domino_No))
                    return;
                if (!_active || generation != _generation) return;
                _leaving = true;
                LeaveRequested?.Invoke();
            }
            finally { _dialog = false; RaiseStateChanged(); }
        }
        catch (Exception error) { Alert(_errorMessage(error)); }
    }

    /// <summary>
    /// Calls the session withdrawal while busy. It leaves only if the server now shows the match
    /// ended or the viewer withdrawn; otherwise it alerts that the withdrawal is pending.
    /// </summary>
    private async Task WithdrawOnServerAsync(long generation)
    {
        _busy = true;
        RaiseStateChanged();
        try { await _online!.WithdrawAsync(); }
        finally { _busy = false; RaiseStateChanged(); }
        if (!_active || generation != _generation || _leaving)
            return;
        if (LeftOnServer)
        {
            _leaving = true;
            LeaveRequested?.Invoke();
        }
        else
            Alert(L.Domino_WithdrawalPending);
    }

    /// <summary>
    /// The question depends on whether the match is still preparing, is team play, or has three
    /// players.
    /// </summary>
    private Task<bool> ConfirmWithdrawAsync() => _dialogs.ConfirmAsync(Preparing ? L.Domino_DeclineTitle : L.Domino_WithdrawTitle,
        Preparing ? L.Domino_DeclineQuestion : View.TeamPlay ? L.Domino_TeamWithdrawQuestion : View.Players.Count == 3 ? L.Domino_ThreeWithdrawQuestion : L.Domino_WithdrawQuestion,
        L.Domino_Yes, L.Domino_No);

    /// <summary>
    /// Returns true once a confirmed action has been submitted through ApplyAsync, whatever its
    /// outcome, and false when nothing was sent.
    /// </summary>
    private async Task<bool> WithdrawAsync(bool confirm)
    {
        if (IsSpectator)
        {
            await _online!.LeaveSpectatingAsync();
            LeaveRequested?.Invoke();
            return false;
        }
        if (!_active || !CanIssue || !IsOnline || Completed)
            return false;
        // While preparing, the action cancels before the start; after that it resigns.
        DominoActionKind kind = Preparing ? DominoActionKind.CancelBeforeStart : DominoActionKind.Resign;
        int generation = _generation;
        _dialog = true;
        RaiseStateChanged();
        try
        {
            if (confirm && !await ConfirmWithdrawAsync())
                return false;
            if (!_active || generation != _generation) return false;
            // ApplyAsync returns immediately while _dialog is set, so the flag must be cleared
            // before the call.
            _dialog = false;
            await ApplyAsync(new(kind), kind == DominoActionKind.Resign ? L.Domino_YouWithdrew : L.Domino_YouDeclined);
            // Leaves when the match ended, the local view shows the viewer withdrawn, or the
            // server already does.
            if (_active && !_leaving && (Completed || View.Players.Any(player => player.ParticipantId == ViewerId && player.HasWithdrawn) || LeftOnServer))
            { _leaving = true; LeaveRequested?.Invoke(); }
            return true;
        }
        finally { _dialog = false; RaiseStateChanged(); }
    }

    /// <summary>
    /// True when the queue ticket was cancelled, or when the session's snapshot for this match is
    /// finished, aborted, or shows the viewer withdrawn.
    /// </summary>
    private bool LeftOnServer
    {
        get
        {
            if (_online?.Queue?.Status == QueueTicketStatus.Cancelled) return true;
            DominoView? final = _online?.Snapshot?.View;
            return final is not null && final.MatchId == View.MatchId &&
                (final.Status is DominoStatus.Completed or DominoStatus.Aborted ||
                 final.Players.Any(player => player.ParticipantId == ViewerId && player.HasWithdrawn));
        }
    }

    /// <summary>
    /// Online this only leads back through RequestLeaveAsync. Offline, an unfinished match needs
    /// confirmation before being replaced.
    /// </summary>
    private async Task StartNewGameAsync()
    {
        if (_dialog)
            return;
        if (IsOnline)
        {
            await RequestLeaveAsync();
            return;
        }
        _dialog = true;
        RaiseStateChanged();
        int generation = _generation;
        try
        {
            if (!Completed && !await _dialogs.ConfirmAsync(L.Domino_NewMatchTitle, L.Domino_NewMatchQuestion,
                L.Domino_Start, L.Domino_KeepCurrent))
                return;
            if (!_active || generation != _generation)
                return;
            // Increments the generation so continuations from the old match, such as an auto-start
            // or an awaited playback, stop acting on the new one.
            _generation++;
            int nextGeneration = _generation;
            _state = CreateState();
            ApplyView(DominoEngine.View(_state, ViewerId), true);
            _selectedTileId = null;
            ClearChainRequested?.Invoke();
            RaiseStateChanged();
            await AwaitPresentationAsync();
            if (IsCurrent(nextGeneration))
            {
                Message(L.Domino_NewPractice + TableDescription);
                FocusNextAction();
            }
        }
        catch (Exception error) { Alert(_errorMessage(error)); }
        finally
        {
            _dialog = false;
            RaiseStateChanged();
        }
    }

    /// <summary>
    /// The first match builds seats with the viewer in seat 0, bots elsewhere, and manual draw only
    /// for the viewer when requested. Later matches reuse the same participants. The viewer's ready
    /// is applied at once.
    /// </summary>
    private DominoState CreateState()
    {
        DominoParticipant[] players = _state is null
            ? Enumerable.Range(0, _playerCount).Select(seat => new DominoParticipant(seat == 0 ? ViewerId : Guid.NewGuid(), seat, seat > 0, seat == 0 && _manualDraw)).ToArray()
            : _state.Players.Select(player => new DominoParticipant(player.ParticipantId, player.SeatIndex, player.IsBot, player.ManualDraw)).ToArray();
        return DominoEngine.Apply(DominoEngine.Create(Guid.NewGuid(), players, _secretFactory(), _rulesVersion), ViewerId, new(DominoActionKind.Ready));
    }

    /// <summary>
    /// Focuses the first hand tile when the hand has one; otherwise it focuses new game when the
    /// match is complete, or ready otherwise.
    /// </summary>
    private void FocusNextAction()
    {
        if (!_active) return;
        DominoTile? tile = View.Hand.FirstOrDefault();
        if (tile is not null)
            FocusRequested?.Invoke(DominoFocusTarget.Hand, tile.Id);
        else
            FocusRequested?.Invoke(Completed ? DominoFocusTarget.NewGame : DominoFocusTarget.Ready, null);
    }

    /// <summary>
    /// Speech-only messages leave the visible selection message unchanged. The text is spoken only
    /// while active, but the visible message is stored either way.
    /// </summary>
    public void Message(string text, bool speechOnly = false)
    {
        GameActionTrace.Mark("domino.message", ("active", _active), ("speechOnly", speechOnly));
        if (!speechOnly) Set(ref _selectionMessage, text, nameof(SelectionMessage));
        if (_active) Announcement?.Invoke(TableSpeech.SpeechText(this, text), speechOnly);
    }

    /// <summary>
    /// Shows the alert only while active, then also records and speaks it as a message, optionally
    /// with different speech text.
    /// </summary>
    private void Alert(string text, string? speech = null)
    {
        GameActionTrace.Mark("domino.alert", ("active", _active), ("explicitSpeech", speech is not null));
        if (_active) AlertRequested?.Invoke(text);
        Message(speech ?? text);
    }

    /// <summary>
    /// Updates the round timer before refreshing, so NextRoundSeconds reads the fresh timestamp. It
    /// then re-evaluates every command and, unless a draw is already being resolved, starts a new
    /// draw continuation.
    /// </summary>
    private void RaiseStateChanged()
    {
        UpdateRoundTimer();
        Raise(null);
        foreach (AsyncCommand command in new[] { DrawCommand, PassCommand, ReadyCommand, DeclineCommand, WithdrawCommand, PlayLeftCommand, PlayRightCommand, RetryCommand, OptionsCommand, NewGameCommand, SuggestCommand, ReadTableCommand })
            command.NotifyCanExecuteChanged();
        if (!_resolvingDraw)
            DrawContinuationTask = ContinueDrawAsync();
    }

    /// <summary>
    /// Maps engine error codes to rule-specific texts. Any unknown or null code gets the generic
    /// failure text.
    /// </summary>
    private static string RejectionText(string? code) => code switch
    {
        "invalid_domino_end" => L.Domino_EndMismatch,
        DominoErrorCodes.RequiredMove => L.Domino_MoveAvailable,
        DominoErrorCodes.StockEmpty => L.Domino_StockEmpty,
        DominoErrorCodes.DrawRequired => L.Domino_MustDraw,
        DominoErrorCodes.NotTurn => L.Domino_NotYourTurn,
        DominoErrorCodes.Eliminated => L.Domino_EliminatedError,
        _ => L.Domino_MoveFailed
    };

    /// <summary>
    /// The session's own error text takes precedence. Otherwise the command outcome picks a
    /// conflict, busy or forbidden text.
    /// </summary>
    private static string RejectionText(CommandResult result) => OnlineText.CommandError(result.ErrorCode) ?? result.Outcome switch
    {
        CommandOutcome.VersionConflict => L.Domino_VersionConflict,
        CommandOutcome.Busy => L.Domino_ServerBusy,
        CommandOutcome.Forbidden => L.Domino_Forbidden,
        _ => L.Domino_Rejected
    };

    /// <summary>
    /// The round summary is returned only once and then cleared. Without one, the pending draw
    /// summary and status are read, with the ends optional; with one, the status is added only when
    /// the match is over.
    /// </summary>
    private string RoundAnnouncement(bool includeBoard = true)
    {
        string result = _roundSummary;
        _roundSummary = string.Empty;
        return result.Length == 0 ? _drawSummary + StatusText + (includeBoard ? ". " + EndsDescription : string.Empty)
            : result + (View.Status == DominoStatus.Completed ? ". " + StatusText : string.Empty);
    }

    /// <summary>
    /// True only after playback ends and while the last applied view carried an opponent action
    /// summary.
    /// </summary>
    public bool HasOpponentAction => !IsPresenting && OpponentActionText.Length > 0;
    public bool IsPresenting => _presentationTarget is not null;
}
