/*
 * Drives a chess board screen that works in one of two modes: an offline practice game backed by
 * ChessTrainingSession, or an online match mirrored from a PlatformSession snapshot. After
 * construction exactly one of _session and _online is non-null. User input arrives through 64
 * per-square commands, drag and drop, and the action commands. Each path checks gates such as
 * CanPlay or CanIssue, may open a modal through IUserDialogs, then either changes the local
 * session or submits a ChessAction online. Online changes reach Absorb through the Changed event
 * and the dispatch delegate. Every state change ends in Refresh, and a generation counter lets
 * awaited dialogs and bot turns notice that they have gone stale.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.Chess;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// Implements ITableSpeech so Announce can pass this instance to TableSpeech.SpeechText when
/// building spoken text.
/// </summary>
public sealed class ChessViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Yields one identity per player in the current online view. It is empty offline or whenever
    /// _view is null.
    /// </summary>
    public IEnumerable<TablePlayerIdentity> TablePlayers =>
        (_view?.Players ?? Array.Empty<ChessPlayerView>()).Select(player => SeatIdentity(player.Side));

    /// <summary>
    /// Finds the player seated on the given side string. With no such player, the name, country and
    /// champion flag are null and own is false. The kind label is L.Chess_White only when side
    /// equals the om.apj!.ki() value; otherwise it is L.Chess_Black.
    /// </summary>
    public TablePlayerIdentity SeatIdentity(string side)
    {
        var player = _view?.Players.FirstOrDefault(player => player.Side == side);
        var team =  player?.DisplayName;
        var country = player?.CountryCode;
        var kind = side == om.apj!.ki() ? L.Chess_White : L.Chess_Black;
        // Offline _view is null, so player is null and own is always false there.
        var own = player is not null && player.ParticipantId == _viewerId;
        return TablePlayerIdentity.Create(team, country, kind, own, champion: player?.Champion);
    }
    /// <summary>
    /// Offline game; null whenever an online session was supplied.
    /// </summary>
    private readonly ChessTrainingSession? _session;
    /// <summary>
    /// Online platform session; null in offline practice.
    /// </summary>
    private readonly PlatformSession? _online;
    /// <summary>
    /// Extra condition folded into IsCurrentSession and several error paths; defaults to always
    /// true.
    /// </summary>
    private readonly Func<bool> _isCurrentSession;
    /// <summary>
    /// Runs the Changed and AccountChanged callbacks; the default runs the action inline on the
    /// calling thread.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Captured once from the initial snapshot. IsCurrentSession compares later snapshots against
    /// this value and _viewerId to detect that the platform moved to another match or viewer.
    /// </summary>
    private readonly Guid? _matchId;
    private readonly Guid? _viewerId;
    /// <summary>
    /// Holds 64 commands keyed "a1" to "h8", built once in the constructor. Its keys are also the
    /// valid coordinates that SelectAsync accepts and that Refresh iterates.
    /// </summary>
    private readonly Dictionary<string, AsyncCommand> _squareCommands = [];
    private readonly Dictionary<string, ChessSquareState> _squares = [];
    /// <summary>
    /// Version of the last adopted snapshot. It starts at -1, so the first snapshot with version 0
    /// or higher is taken as newer.
    /// </summary>
    private long _version = -1;
    private ChessView? _view;
    /// <summary>
    /// Cache of legal moves recomputed by each Refresh; selection, drag and claim checks read this
    /// cache rather than the game.
    /// </summary>
    private IReadOnlyList<ChessMove> _legal = [];
    private string _selection = L.Chess_SelectionPrompt;
    /// <summary>
    /// True while an online submission or retry is awaited. CanIssue reads it, so it blocks other
    /// actions, and RequestLeaveAsync waits on it.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set once LeaveRequested has been raised so leaving fires only once; ActivateAsync resets it.
    /// </summary>
    private bool _leaving;
    /// <summary>
    /// Last ConnectionText recorded by Absorb, kept so only a change of connection state is
    /// announced.
    /// </summary>
    private string _connectionNotice = om.apj!.k();
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Coordinate of the selected piece, or null when nothing is selected or dragged.
    /// </summary>
    private string? _source;
    private bool _visible;
    /// <summary>
    /// True while this view model shows a modal. The command predicate built by Async returns false
    /// then, and SelectAsync ignores clicks.
    /// </summary>
    private bool _dialog;
    /// <summary>
    /// Incremented by Deactivate, by new game resets, by adopting a newer snapshot and by losing
    /// the session. Async flows capture it before awaiting and drop their result if it changed.
    /// </summary>
    private long _generation;
    /// <summary>
    /// Index cast to ChessTrainingMode by NewGameAsync; the setter keeps it in the range 0 to 2.
    /// </summary>
    private int _newGameModeIndex;

    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    public event Action<string>? AnnouncementRequested;
    public event Action<string>? NoticeRequested;
    public event Action<string>? FocusRequested;
    public event Action<string, Exception>? ErrorReported;
    public event Action? LeaveRequested;
    /// <summary>
    /// Rewritten on every square selection so error reports can say which square, selection and
    /// position were involved.
    /// </summary>
    public string DiagnosticContext { get; private set; } = om.apj!.k();
    public string? Source => _source;
    public bool IsActive => _visible;
    public bool IsSpectator { get; }
    public bool IsOnline => _online is not null;
    /// <summary>
    /// Always true offline. Online it needs the delegate to agree, and the platform's current
    /// snapshot must still carry the match id and viewer id captured at construction.
    /// </summary>
    public bool IsCurrentSession => !IsOnline || (_isCurrentSession() &&
        _online?.ChessSnapshot is { } snapshot && snapshot.View.MatchId == _matchId &&
        snapshot.View.ViewerId == _viewerId);
    /// <summary>
    /// Online, the game counts as completed when the view status equals either of two om.apj
    /// values; offline the game outcome decides.
    /// </summary>
    public bool Completed => IsOnline
        ? (_view?.Status == om.apj!.BG() || _view?.Status == om.apj!.bW())
        : _session!.Game.Outcome.IsFinished;
    /// <summary>
    /// Needs a connected, non-recovering session whose LastError is none of the three om.apj
    /// values. It is false offline because _online is null.
    /// </summary>
    private bool Connected => _online is
    {
        ConnectionState: SessionConnectionState.Connected,
        IsRecoveringFromInterruption: false
    } && !(_online.LastError == om.apj!.IB() || _online.LastError == om.apj!.Ib() || _online.LastError == om.apj!.IC());
    /// <summary>
    /// Shared gate for any action. Offline it reduces to not busy, since spectator is false and the
    /// session is always current. Online it also needs a connection, no pending command and no send
    /// in progress.
    /// </summary>
    private bool CanIssue => _online?.PrivatePlaySuspended != true && !IsSpectator && !_busy && IsCurrentSession && (!IsOnline || (Connected &&
        _online.PendingCommand is null && !_online.IsSending));
    /// <summary>
    /// On top of CanIssue, online play needs the view status to equal om.apj!.Q() and the viewer to
    /// be on turn. Offline the session decides.
    /// </summary>
    private bool CanPlay => CanIssue && (IsOnline
        ? _view?.Status == om.apj!.Q() && _view.ViewerSide == _view.Turn
        : _session!.CanPlay);
    public ChessMaterialSummary Material { get; private set; } = ChessMaterialSummary.Empty;

    public ChessViewModel(IUserDialogs dialogs, ChessTrainingSession? session = null, PlatformSession? online = null,
        Func<bool>? isCurrentSession = null, Action<Action>? dispatch = null)
    {
        _dialogs = dialogs;
        _online = online;
        IsSpectator = online?.IsSpectating ?? false;
        _isCurrentSession = isCurrentSession ?? (() => true);
        _dispatch = dispatch ?? (Action => Action());
        // An online session must already hold a chess snapshot, because the match and viewer ids
        // are taken from it.
        if (online is not null && online.ChessSnapshot is null) throw new ArgumentException(om.apj.kM(), om.apj.ds());
        _view = online?.ChessSnapshot?.View;
        _matchId = _view?.MatchId;
        _viewerId = _view?.ViewerId;
        // A training session is created only when none is given and the game is offline; online it
        // stays null.
        _session = online is null ? session ?? new ChessTrainingSession() : null;
        ReadStateCommand = Async(() =>
        {
            Announce(Status + om.apj.s()! + LastMove +
                (IsOnline ? om.apj.s() + ConnectionText : om.apj!.k()));
            return Task.CompletedTask;
        });
        CancelSelectionCommand = Async(() =>
        {
            ClearSelection();
            return Task.CompletedTask;
        });
        // Enabled only while the bot is due to move and not already thinking, so a stalled bot
        // turn can be started again.
        RetryBotCommand = Async(RunBotAsync, () => RetryVisible);
        NewGameCommand = Async(NewGameAsync);
        ResignCommand = Async(ResignAsync, () => CanIssue && !Completed && ShowResign);
        ClaimDrawCommand = Async(ClaimDrawAsync, () => ShowClaimDraw);
        // Online, the command is enabled unless the viewer's own offer is pending. With viewer X:
        // no offer gives false != true, so enabled; an offer by X gives false on both parts, so
        // disabled; an offer by another player is enabled. Offline, AgreementVisible alone
        // decides.
        AgreeDrawCommand = Async(AgreeDrawAsync, () => CanIssue && AgreementVisible && (IsOnline
            ? _view.DrawOfferedBy.HasValue != _viewerId.HasValue ||
            _view.DrawOfferedBy.HasValue && _view.DrawOfferedBy.Value != _viewerId!.Value
            : true));
        // Enabled during preparation only while the viewer's own player entry is not yet ready.
        ReadyCommand = Async(() => SubmitOnlineAsync(new(ChessActionKind.Ready)), () => CanIssue && Preparing &&
            !_view.Players.First(player => player.ParticipantId == _viewerId).Ready);
        // Declining goes through ConfirmResignAsync with its confirmation dialog before a Decline
        // action is sent.
        DeclineCommand = Async(() => ConfirmResignAsync(confirm: true), () => CanIssue && Preparing);
        DeclineDrawCommand = Async(() => SubmitOnlineAsync(new(ChessActionKind.DeclineDraw)), () => CanIssue && ShowDeclineDraw);
        RetryOnlineCommand = Async(RetryOnlineAsync, () => !_busy && ShowOnlineRetry);
        LeaveCommand = Async(RequestLeaveAsync, () => !_leaving);
        // Row 0 maps to rank 8 and column 0 to file a. So row 0, column 0 is "a8", and row 7,
        // column 7 is "h1".
        for (var row = 0; row < 8; ++row) for (var column = 0; column < 8; ++column)
        {
            var coordinate = $"{(char)('a' + column)}{(char)('8' - row)}";
            // Square commands are enabled whenever the screen is visible. SelectAsync applies the
            // finer checks, and failures are reported under an om.apj label.
            _squareCommands.Add(coordinate, new AsyncCommand(() => SelectAsync(coordinate), () => _visible,
                ex => ErrorReported?.Invoke(om.apj.LC()!, ex)));
        }
        // Builds the initial square states and legal moves so bindings have data before
        // activation.
        Refresh();
    }

    /// <summary>
    /// Gives every action command the same gate (visible, no dialog, plus the optional predicate).
    /// Any exception is reported and the user sees Chess_RequestFailed.
    /// </summary>
    private AsyncCommand Async(Func<Task> action, Func<bool>? enabled = null) => new(action, () => _visible && !_dialog && (enabled?.Invoke() ?? true), ex =>
    {
        ErrorReported?.Invoke(om.apj!.nS()!, ex);
        Notice(L.Chess_RequestFailed);
    });
    public AsyncCommand SquareCommand(string coordinate) => _squareCommands[coordinate];
    /// <summary>
    /// Audio stays muted during re-entry, so the refresh does not replay sounds for moves already
    /// on the board.
    /// </summary>
    public async Task ActivateAsync()
    {
        _audioAllowed = false;
        _visible = true;
        _leaving = false;
        if (_online is not null)
        {
            // The handler is removed before it is added so repeated activations never subscribe
            // Publish twice.
            _online.Changed -= Publish;
            _online.Changed += Publish;
            // Catches up on snapshots that arrived while inactive, without announcing them.
            Absorb(false);
        }
        _session?.Resume();
        Refresh();
        _audioAllowed = true;
        // Lets the bot move at once if it is due, for example after a reset while hidden.
        await RunBotAsync();
    }

    public void Deactivate()
    {
        _audioAllowed = false;
        _visible = false;
        // Invalidates any dialog or bot turn still awaiting, so its result is ignored after
        // return.
        _generation++;
        if (_online is not null) _online.Changed -= Publish;
        _session?.Suspend();
        Refresh();
    }

    public async Task SelectAsync(string coordinate)
    {
        // Unknown coordinates and clicks during a dialog or while hidden are ignored.
        if (!_visible || _dialog || !_squareCommands.ContainsKey(coordinate)) return;
        DiagnosticContext = $"Sélection {coordinate}, source {_source}, FEN «{Fen}», version {_version}";
        Raise(om.apj!.nw()!);
        // Exceptions from the move flow are reported, shown as Chess_MoveFailed, and followed by a
        // refresh so the board matches the game again.
        try { await SelectCoreAsync(coordinate); }
        catch (Exception exception)
        {
            ErrorReported?.Invoke(om.apj.LC()!, exception);
            Notice(L.Chess_MoveFailed);
            Refresh();
        }
    }

    public bool BeginDrag(string coordinate)
    {
        // A drag may start only on a square that is the origin of at least one cached legal move.
        if (!CanPlay || _dialog || !_legal.Any(move => move.From == coordinate)) return false;
        _source = coordinate;
        Refresh();
        return true;
    }

    public bool CanDrop(string from, string to) => CanPlay && !_dialog && _source == from && _legal.Any(move => move.From == from && move.To == to);
    /// <summary>
    /// A drop is handled as a click on the destination while the source is already selected, so it
    /// shares the selection, promotion and submission flow.
    /// </summary>
    public Task DropAsync(string from, string to) => CanDrop(from, to) ? SelectAsync(to) : Task.CompletedTask;

    private async Task SelectCoreAsync(string coordinate)
    {
        // When play is not allowed, the user hears why (connection text online) instead of a
        // selection.
        if (!CanPlay) { Announce(IsOnline ? ConnectionText + om.apj.s() + Status : Status); return; }
        var piece = PieceAt(coordinate);
        // Clicking the selected square again clears the selection.
        if (coordinate == _source) { ClearSelection(); return; }
        // A new selection happens when nothing is selected, or when the click lands on another
        // piece of the side to move, which reselects. Any other click is treated as a destination.
        if (_source is null || piece?.Side == Turn)
        {
            if (piece is null) { Announce(L.Chess_EmptyPrompt); return; }
            if (piece.Side != Turn) { Announce(L.Chess_OpponentPiece); return; }
            _source = coordinate;
            Refresh();
            // Distinct collapses the four promotion moves to one square into a single spoken
            // destination.
            var destinations = _legal.Where(move => move.From == coordinate).Select(move => move.To).Distinct().ToArray();
            Announce(L.Chess_Selected(PieceName(piece), coordinate) + (destinations.Length == 0
                ? L.Chess_NoLegalMove : L.Chess_Destinations + string.Join(L.Common_ListSeparator, destinations) + om.apj.GW()!));
            return;
        }
        // The destination is not checked against _legal here; an illegal target is rejected by the
        // session or server and reported.
        var candidate = new ChessMove(_source!, coordinate, null);
        // A promotion dialog opens only if some legal move with this origin and target carries a
        // promotion piece.
        if (_legal.Where(move => move.From == candidate.From && move.To == candidate.To).ToArray().Any(move => move.Promotion is not null))
        {
            var generation = _generation;
            SetDialog(true);
            ChessPieceKind[] pieces = [ChessPieceKind.Queen, ChessPieceKind.Rook, ChessPieceKind.Bishop, ChessPieceKind.Knight];
            var labels = pieces.Select(PieceName).ToArray();
            string? selection;
            try
            {
                // Any answer not among the labels, including cancel or null, gives index -1 below
                // and cancels the promotion.
                selection = await _dialogs.ChooseAsync(L.Chess_PromotionTitle, L.Common_Cancel, labels); }
            finally
            {
                SetDialog(false);
            }
            // The promotion is dropped if the screen was hidden, the game reset or a new snapshot
            // arrived while the dialog was open.
            if (!_visible || generation != _generation) return;
            var index = Array.IndexOf(labels, selection);
            ChessPieceKind? promotion = index < 0 ? null : pieces[index];
            if (promotion is null) { Announce(L.Chess_PromotionCancelled); FocusRequested?.Invoke(coordinate); return; }
            candidate = candidate with { Promotion = promotion };
            FocusRequested?.Invoke(coordinate);
        }
        if (IsOnline)
        {
            // Online, the selection is kept when the server rejects the move, so the user can pick
            // another target.
            if (await SubmitOnlineAsync(new(ChessActionKind.Move, ToIntent(candidate))))
            {
                _source = null;
                Refresh();
            }
            return;
        }
        // Offline moves go straight to the session. Rejection codes are turned into text by
        // Rejection, and the piece stays selected.
        var result = _session!.Play(candidate);
        if (!result.Accepted) { Notice(Rejection(result.Error)); return; }
        _source = null;
        Refresh();
        Announce(WithState(MoveDescription(result.Ply!)));
        // The bot reply is not awaited; RunBotAsync handles its own failures.
        _ = RunBotAsync();
    }

    /// <summary>
    /// Runs one bot move offline only, and only when it is the bot's turn and no bot move is
    /// already running.
    /// </summary>
    private async Task RunBotAsync()
    {
        if (!_visible || _session is null || !_session.IsBotTurn || _session.IsThinking) return;
        var generation = _generation;
        try
        {
            var turn = _session.PlayBotTurnAsync();
            // Refreshes before awaiting so the thinking state reaches Status and the commands.
            Refresh();
            var result = await turn;
            // A bot result that arrives after deactivation or a reset is discarded without
            // touching the display.
            if (!_visible || generation != _generation) return;
            Refresh();
            if (result is not null) Announce(result.Ply is { } ply ? WithState(MoveDescription(ply)) : Status);
        }
        catch (Exception exception)
        {
            ErrorReported?.Invoke(om.apj!.nU()!, exception);
            if (!_visible || generation != _generation) return;
            Refresh();
            Notice(L.Chess_BotFailed);
        }
    }
    /// <summary>
    /// Enum.Parse throws for side, kind and promotion names the enums do not define.
    /// </summary>
    private static ChessSide Side(string value) => Enum.Parse<ChessSide>(value);
    private static ChessMoveIntent ToIntent(ChessMove move) => new(move.From, move.To, move.Promotion?.ToString());
    private static ChessMove ToMove(ChessMoveIntent intent) => new(intent.From, intent.To, intent.Promotion is null ? null : Enum.Parse<ChessPieceKind>(intent.Promotion));
    /// <summary>
    /// Rebuilds a ply from the online view; any captured piece is given the side opposite the
    /// mover.
    /// </summary>
    private static ChessPly? ToPly(ChessPlyView? snapshot) => snapshot is null ? null : new ChessPly(ToMove(snapshot.Move), new ChessPiece(Side(snapshot.Side),
        Enum.Parse<ChessPieceKind>(snapshot.Piece)), snapshot.Captured is null ? null : new ChessPiece(ChessSides.Opposite(Side(snapshot.Side)), Enum.Parse<ChessPieceKind>(snapshot.Captured)),
        snapshot.IsCastling, snapshot.IsEnPassant, om.apj!.k());

    /// <summary>
    /// Appends the full status when the game is over, else a check suffix when the side to move is
    /// in check.
    /// </summary>
    private string WithState(string p) =>
        p + (Completed ? om.apj!.s()! + Status : IsCheck ? L.Chess_InCheck : om.apj!.k());

    /// <summary>
    /// Selection always keeps the latest text, but speech is raised only while visible.
    /// </summary>
    private void Announce(string text)
    {
        Selection = text;
        if (_visible) AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, text, false, null));
    }

    /// <summary>
    /// A notice also updates Selection and speech through Announce.
    /// </summary>
    private void Notice(string text)
    {
        if (_visible) NoticeRequested?.Invoke(text);
        Announce(text);
    }

    /// <summary>
    /// Every command is re-evaluated, because the Async predicate depends on _dialog.
    /// </summary>
    private void SetDialog(bool open)
    {
        _dialog = open;
        RaiseCommands();
    }

    /// <summary>
    /// First tries an immediate claim on the current position; if that is not possible, offers the
    /// moves after which a draw could be claimed.
    /// </summary>
    private async Task ClaimDrawAsync()
    {
        if (_dialog || !_visible || !CanPlay) return;
        // Online, when the server marks the position claimable, the claim is sent without a
        // dialog.
        if (IsOnline && _view!.CanClaimDraw) { await SubmitOnlineAsync(new(ChessActionKind.ClaimDraw)); return; }
        if (!IsOnline && _session!.ClaimDraw())
        {
            _source = null;
            Refresh();
            Announce(Status);
            return;
        }
        // Online the server supplies the claim moves. Offline every cached legal move is tested
        // with ClaimableDraw.
        var moves = IsOnline ? _view!.DrawClaimMoves.Select(ToMove).ToArray() : _legal.Where(move => _session!.Game.ClaimableDraw(move) is not ChessEnding.None).ToArray();
        if (moves.Length == 0) { Notice(L.Chess_NoClaim); return; }
        var generation = _generation;
        SetDialog(true);
        try
        {
            var labels = moves.Select(ClaimDescription).ToArray();
            var selection = await _dialogs.ChooseAsync(L.Chess_ClaimTitle, L.Chess_Cancel, labels);
            var index = Array.IndexOf(labels, selection);
            // A cancelled choice, or one made after the screen changed, sends nothing.
            if (index < 0 || !_visible || generation != _generation) return;
            if (IsOnline)
                await SubmitOnlineAsync(new(ChessActionKind.ClaimDraw, ToIntent(moves[index])));
            else if (_session!.ClaimDraw(moves[index])) { _source = null; Refresh(); Announce(Status); }
        }
        finally
        {
            SetDialog(false);
        }
    }

    /// <summary>
    /// Online it either accepts a pending offer from the opponent or sends a new offer. Offline,
    /// where AgreementVisible needs two-player mode, confirming ends the game as an agreed draw.
    /// </summary>
    private async Task AgreeDrawAsync()
    {
        if (_dialog || !_visible || !CanIssue || !AgreementVisible) return;
        if (IsOnline)
        {
            var generation = _generation;
            // Accepting is decided before the dialog opens, so the dialog text and the action sent
            // always match.
            var accepting = ShowDeclineDraw;
            SetDialog(true);
            try
            {
                var confirmed = await _dialogs.ConfirmAsync(accepting ? L.Chess_AcceptDraw : L.Chess_OfferDraw, accepting
                ? L.Chess_AcceptDrawQuestion : L.Chess_OfferDrawQuestion, accepting ? L.Chess_Accept : L.Chess_SendOffer, L.Chess_Continue);
                if (confirmed && _visible && generation == _generation)
                    await SubmitOnlineAsync(new(accepting ? ChessActionKind.AcceptDraw : ChessActionKind.OfferDraw));
            }
            finally
            {
                SetDialog(false);
            }
            return;
        }
        var oldGeneration = _generation;
        SetDialog(true);
        try
        {
            var result = await _dialogs.ConfirmAsync(L.Chess_AgreementTitle, L.Chess_AgreementQuestion, L.Chess_Agree, L.Chess_Continue);
            if (!result || !_visible || oldGeneration != _generation) return;
            _session!.Game.AgreeDraw();
            _source = null;
            Refresh();
            Announce(Status);
        }
        finally
        {
            SetDialog(false);
        }
    }

    /// <summary>
    /// Returns true only when the server accepted or replayed the action. While awaiting, _busy
    /// makes CanIssue false, which disables other actions and makes RequestLeaveAsync wait.
    /// </summary>
    private async Task<bool> SubmitOnlineAsync(ChessAction action)
    {
        if (!_visible || _online is null || !CanIssue) return false;
        _busy = true;
        Refresh();
        try
        {
            // A result that arrives after the screen was hidden or the session changed is ignored.
            var result = await _online.SubmitChessActionAsync(action); if (!_visible || !IsCurrentSession) return false;
            // The resulting snapshot is adopted before announcing, so LastMove already describes
            // the move just sent.
            Absorb(false);
            if (result.Outcome is CommandOutcome.Accepted or CommandOutcome.Replayed)
            {
                Announce(action.Kind == ChessActionKind.Move ? WithState(LastMove) : Status);
                return true;
            }
            // A version conflict and a transport error get their own texts. Other codes use
            // OnlineText.CommandError first and fall back to the local Rejection mapping.
            Notice(result.Outcome is CommandOutcome.VersionConflict ? L.Chess_VersionConflict
                : result.Outcome is CommandOutcome.TransportError ? L.Chess_Pending
                : OnlineText.CommandError(result.ErrorCode) ?? Rejection(result.ErrorCode)); return false;
        }
        catch (Exception exception)
        {
            ErrorReported?.Invoke(om.apj.ns()!, exception); if (_visible && _isCurrentSession())
                Notice(OnlineText.Error(exception)); return false;
        }
        finally
        {
            // Runs on every path so a failed submission never leaves the view stuck busy.
            _busy = false;
            if (_visible) Refresh();
        }
    }

    private async Task NewGameAsync()
    {
        // Online there is no new game; the command leaves the match instead.
        if (IsOnline)
        {
            await RequestLeaveAsync();
            return;
        }
        if (_dialog || !_visible) return;
        var generation = _generation;
        var mode = (ChessTrainingMode)NewGameModeIndex;
        SetDialog(true);
        try
        {
            // A confirmation is needed only when a game in progress has at least one move; a
            // finished or empty game is replaced at once.
            if (_session!.Game.History.Count > 0 && !_session.Game.Outcome.IsFinished &&
                !await _dialogs.ConfirmAsync(L.Chess_NewGame, L.Chess_ReplaceGame, L.Chess_Start, L.Chess_Cancel)) return;
            if (!_visible || generation != _generation) return;
            // Incremented before Reset so a bot turn still pending from the old game is discarded.
            _generation++;
            _session.Reset(mode);
            _source = null;
            Refresh();
            Announce(L.Chess_Started + Status);
            // Focus moves to one of two om.apj coordinates, chosen by whether the human plays
            // Black.
            FocusRequested?.Invoke(mode == ChessTrainingMode.HumanBlack ? om.apj.nt()! : om.apj.nT()!);
        }
        finally
        {
            SetDialog(false);
        }
        // Reached only after a successful reset, because each early return skips it. It lets the
        // bot open the game when it plays White.
        _ = RunBotAsync();
    }

    private async Task RetryOnlineAsync()
    {
        if (_online is null || _busy || !_visible || !IsCurrentSession) return;
        _busy = true;
        Refresh();
        try
        {
            // Reloads state and then resends any command whose confirmation never arrived.
            await _online.RefreshAsync();
            if (_online.PendingCommand is not null) await _online.SendPendingCommandAsync();
            if (_visible) { Absorb(false); Announce(ConnectionText + om.apj.s()! + Status); }
        }
        catch (Exception exception) { if (_visible && _isCurrentSession()) Notice(OnlineText.Error(exception)); }
        finally
        {
            _busy = false;
            if (_visible) Refresh();
        }
    }

    /// <summary>
    /// Confirmation comes first. Online the resignation is then submitted; offline the session
    /// resigns at once.
    /// </summary>
    private async Task ResignAsync()
    {
        if (_dialog || !_visible || Completed || !CanIssue) return;
        var generation = _generation;
        SetDialog(true);
        try
        {
            var confirmed = await _dialogs.ConfirmAsync(L.Chess_Resign, L.Chess_ConfirmResign, L.Chess_Yes, L.Chess_No);
            if (!confirmed || !_visible || generation != _generation) return;
            if (IsOnline)
            {
                await SubmitOnlineAsync(new(ChessActionKind.Resign));
                return;
            }
            _session!.Resign();
            _source = null;
            Refresh();
            Announce(Status);
        }
        finally
        {
            SetDialog(false);
        }
    }

    /// <summary>
    /// Sends a Decline during preparation and leaves only if the server accepted it. Both callers
    /// in this class pass confirm as true.
    /// </summary>
    private async Task ConfirmResignAsync(bool confirm)
    {
        if (!_visible || _dialog || !CanIssue || !Preparing) return;
        var generation = _generation;
        SetDialog(true);
        try
        {
            if (confirm && !await _dialogs.ConfirmAsync(L.Chess_LeaveMatch, L.Chess_DeclineQuestion, L.Chess_Yes, L.Chess_No)) return;
            if (!_visible || generation != _generation) return;
            if (await SubmitOnlineAsync(new(ChessActionKind.Decline))) LeaveSession();
        }
        finally
        {
            SetDialog(false);
        }
    }

    /// <summary>
    /// Waits up to 50 times 100 ms, five seconds in all, for an in-flight submission, then gives up
    /// if still busy.
    /// </summary>
    public async Task RequestLeaveAsync()
    {
        if (!_visible || _dialog || _leaving) return;
        for (var i = 0; i < 50 && _busy && _visible; i++) await Task.Delay(100);
        if (!_visible || _dialog || _busy) return;
        // Spectators, finished games and a lost session leave without a question; a current
        // spectator first stops spectating.
        if (IsSpectator || Completed || IsOnline && !IsCurrentSession)
        {
            if (IsSpectator && IsCurrentSession) await _online!.LeaveSpectatingAsync();
            LeaveSession();
            return;
        }
        // Offline practice, or an online match without a connection, only asks whether to leave.
        if (!IsOnline || !Connected)
        {
            var generation = _generation;
            SetDialog(true);
            try
            {
                if (!await _dialogs.ConfirmAsync(L.Chess_LeaveTitle, !IsOnline
                    ? L.Chess_LeavePractice : L.Chess_LeaveOffline, L.Chess_Yes, L.Chess_No)) return;
                if (_visible && generation == _generation) LeaveSession();
            }
            finally
            {
                SetDialog(false);
            }
            return;
        }
        // Connected but unable to issue commands, for example with a pending command, the view
        // asks and then withdraws through the platform. It leaves only if the snapshot then shows
        // one of the two completed statuses; otherwise it reports that withdrawal is pending.
        if (!CanIssue)
        {
            var generation = _generation;
            SetDialog(true);
            bool confirmed;
            try
            {
                confirmed = await _dialogs.ConfirmAsync(Preparing ? L.Chess_LeaveMatch : L.Chess_Resign, Preparing
                    ? L.Chess_DeclineQuestion : L.Chess_ConfirmResign, L.Chess_Yes, L.Chess_No); }
            finally
            {
                SetDialog(false);
            }
            if (!confirmed || !_visible || generation != _generation) return;
            try { await _online!.WithdrawAsync(); } catch (Exception exception) { Notice(OnlineText.Error(exception)); }
            var disposed = _visible && generation == _generation && _online?.ChessSnapshot?.View is { } view
                && (view.Status == om.apj!.BG() || view.Status == om.apj!.bW());
            if (disposed) LeaveSession();
            else if (_visible) Notice(L.Chess_WithdrawalPending);
            return;
        }
        // In the normal online case, leaving means declining during preparation, or resigning and
        // then leaving once the game is over.
        if (Preparing) await ConfirmResignAsync(confirm: true);
        else
        {
            await ResignAsync();
            if (Completed) LeaveSession();
        }
    }

    /// <summary>
    /// Raises LeaveRequested at most once per activation.
    /// </summary>
    private void LeaveSession()
    {
        if (!_visible || _leaving) return;
        _leaving = true;
        LeaveRequested?.Invoke();
    }

    private void ClearSelection()
    {
        _source = null;
        Refresh();
        Announce(L.Chess_SelectionCleared + Status);
    }

    /// <summary>
    /// Changed handler: absorbs the new snapshot with announcements, routed through the dispatch
    /// delegate and skipped while hidden.
    /// </summary>
    private void Publish() => _dispatch(() => { if (_visible) Absorb(true); });

    private void Absorb(bool announce)
    {
        if (_online is null) return;
        // The session counts as moved when it is still current but its snapshot is for another
        // match, and either a queue ticket is waiting or matched or a snapshot exists. Such a move
        // ends this screen.
        var moved = _isCurrentSession() && _online.ChessSnapshot?.View.MatchId != _matchId;
        if (moved)
            moved = _online.Queue?.Status is QueueTicketStatus.Waiting or QueueTicketStatus.Matched || _online.ChessSnapshot is not null;
        if (moved)
        {
            LeaveSession();
            return;
        }
        // When the session no longer belongs to this viewer and match, the view is dropped and
        // pending flows are invalidated.
        if (!IsCurrentSession)
        {
            _view = null;
            _source = null;
            _generation++;
            Selection = L.Chess_ChangedRecover;
            Refresh();
            return;
        }
        var notice = _connectionNotice;
        var lastMove = _view?.LastMove;
        var changed = false;
        // A snapshot with the same version only refreshes the player list, so player details can
        // change without a new game state.
        if (_view is not null && _online.ChessSnapshot is { Version: var local } newer && local == _version)
        {
            _view = _view with { Players = newer.View.Players };
        }
        // Only a strictly newer version replaces the view, so replays of older snapshots are
        // ignored.
        if (_online.ChessSnapshot is { Version: var remote } snapshot && remote > _version)
        {
            _view = snapshot.View;
            _version = snapshot.Version;
            _generation++;
            changed = true;
            // A selection survives only if the match is still in the om.apj!.Q() status, the
            // viewer is on turn, and the square still holds a piece of the side to move.
            if (_source is not null && (_view.Status != om.apj.Q() || _view.ViewerSide != _view.Turn || PieceAt(_source)?.Side != Turn))
                _source = null;
        }
        Refresh();
        _connectionNotice = ConnectionText;
        // A new last move is announced with its state, any other change with the status; with no
        // game change, only a change in connection text is spoken.
        if (announce && !_busy && changed) Announce(lastMove != _view?.LastMove && _view?.LastMove is not null
            ? WithState(LastMove) : Status);
        else if (announce && !_busy && notice != ConnectionText) Announce(ConnectionText);
    }

    /// <summary>
    /// Re-checks through Absorb, via the dispatcher, whether the session still belongs to this view
    /// after an account change.
    /// </summary>
    public void AccountChanged()
    {
        _dispatch(() => { if (_visible) AccountLeft(); });
        void AccountLeft()
        {
            if (_visible) Absorb(true);
        }
    }

    /// <summary>
    /// Online moves come from the view as intents and become ChessMove values; a missing view
    /// yields no moves.
    /// </summary>
    private IReadOnlyList<ChessMove> Legal() =>
        IsOnline ? (_view?.LegalMoves ?? Array.Empty<ChessMoveIntent>()).Select(ToMove).ToArray()
        : _session!.Game.LegalMoves();
    private ChessPiece? PieceAt(string coordinate) => IsOnline
        ? _view?.Board.FirstOrDefault(piece => piece.Square == coordinate) is { } piece
            ? new ChessPiece(Side(piece.Side), Enum.Parse<ChessPieceKind>(piece.Kind)) : null
        : _session!.Game.PieceAt(coordinate);
    /// <summary>
    /// Online with no view, the turn falls back to the side string from om.apj!.ki().
    /// </summary>
    private ChessSide Turn => IsOnline ? Side(_view?.Turn ?? om.apj!.ki()!) : _session!.Game.Turn;
    private ChessOutcome Outcome => IsOnline
        ? new ChessOutcome(Enum.Parse<ChessEnding>(_view?.Ending ?? om.apj!.kJ()!), _view?.Winner is null ? null : Side(_view.Winner))
        : _session!.Game.Outcome;
    public string Fen => _session?.Game.Fen ?? om.apj!.k()!;
    private bool IsCheck => IsOnline ? _view?.IsCheck ?? false : _session!.Game.IsCheck;
    public bool BlackPerspective => IsOnline ? _view?.ViewerSide == om.apj!.kj() : _session!.Mode == ChessTrainingMode.HumanBlack;
    /// <summary>
    /// Maps a coordinate to a display row and column. From White's side, "a8" is (0, 0) and "h1" is
    /// (7, 7). From Black's side, "a8" is ('8' - '1', 'h' - 'a') = (7, 7) and "h1" is (0, 0).
    /// Anything other than a file a to h followed by a rank 1 to 8 throws.
    /// </summary>
    public (int Row, int Column) DisplayCell(string coordinate)
    {
        if (coordinate.Length is not 2 || coordinate[0] is < 'a' or > 'h' || coordinate[1] is < '1' or > '8')
            throw new ArgumentException(om.apj!.kK(), om.apj.kk());

        return BlackPerspective
            ? (coordinate[1] - '1', 'h' - coordinate[0])
            : (8 - (coordinate[1] - '0'), coordinate[0] - 'a');
    }
    /// <summary>
    /// For a lost session the status is spoken instead; a disconnected online match gets a prefix
    /// before the turn.
    /// </summary>
    public string TurnAnnouncement => IsCurrentSession
        ? (IsOnline && !Connected ? L.Chess_DisconnectedState : om.apj!.k()) + TurnDescription : Status;
    /// <summary>
    /// Online, a turn that is not the viewer's is named by the player's display name, falling back
    /// to the side name. Offline, two-player mode or the bot's turn names the side.
    /// </summary>
    private string TurnDescription => !Preparing && !Completed ? IsOnline
        ? IsSpectator || _view!.ViewerSide != _view.Turn
        ? L.Chess_Turn(_view!.Players.First(player => player.Side == _view.Turn).DisplayName ?? PieceName(Turn))
        : L.Chess_YourTurn
        : _session!.Mode == ChessTrainingMode.TwoPlayers || _session.HumanSide != Turn ? L.Chess_Turn(PieceName(Turn)) : L.Chess_YourTurn : Status;
    public string Selection { get => _selection; private set => Set(ref _selection, value); }
    public string Status => ChessStatus();
    /// <summary>
    /// Picks the first matching case in order: lost session or finished game, preparation,
    /// spectating, an offer from the opponent, the viewer's own pending offer, otherwise the
    /// om.apj!.k() value.
    /// </summary>
    public string Prompt => (IsOnline && !IsCurrentSession) || Completed ? Status
        : Preparing ? ReadyText
        : IsSpectator ? L.Chess_Spectating : ShowDeclineDraw ? L.Chess_OpponentDraw : IsOnline &&
        _view?.DrawOfferedBy == _viewerId ? L.Chess_DrawSent : om.apj!.k()!;
    public TableResult? Result
    {
        get
        {
            // No result until the game is finished, and none for a lost online session.
            if (IsOnline && !IsCurrentSession || !Completed) return null;
            if (_view?.Status == om.apj.bW()) return new TableResult(TableOutcome.Ended, Status);
            // Spectators and offline two-player games have no own side, so they end as Ended
            // rather than won, lost or drawn.
            ChessSide? side = IsOnline ? IsSpectator ? null : Side(_view!.ViewerSide)
                : _session!.Mode == ChessTrainingMode.TwoPlayers ? null : _session.HumanSide;
            var winner = Outcome.Winner;
            var outcome = side is null ? TableOutcome.Ended
                : winner is null ? TableOutcome.Draw
                : winner == side ? TableOutcome.Won : TableOutcome.Lost;
            return new TableResult(outcome, Status);
        }
    }
    /// <summary>
    /// Describes the latest ply online or offline, or Chess_NoMove when there is none.
    /// </summary>
    public string LastMove => (IsOnline ? ToPly(_view?.LastMove) : _session!.Game.History.LastOrDefault()) is { } ply
        ? MoveDescription(ply) : L.Chess_NoMove;
    public bool AgreementVisible => !IsSpectator && (IsOnline ? _view?.Status == om.apj!.Q() : _session!.Mode == ChessTrainingMode.TwoPlayers);
    public bool RetryVisible => !IsOnline && _session!.IsBotTurn && !_session.IsThinking;
    public bool Preparing => IsOnline && _view?.Status == om.apj!.gs();
    public bool ShowResign => !IsSpectator && (IsOnline ? _view?.Status == om.apj!.Q() : true);
    /// <summary>
    /// Offline it checks the current position and every cached legal move; online it trusts the
    /// server's flag and claim list.
    /// </summary>
    public bool ShowClaimDraw => CanPlay && (!IsOnline ? _session!.Game.ClaimableDraw() is not ChessEnding.None
        || _legal.Any(move => _session.Game.ClaimableDraw(move) is not ChessEnding.None) : _view!.CanClaimDraw || _view.DrawClaimMoves.Count > 0);
    public bool ShowLocalSetup => !IsOnline;
    public bool ShowReturn => IsOnline && (IsSpectator || Completed || !IsCurrentSession);
    /// <summary>
    /// Hidden while the session recovers on its own. Otherwise it appears for a current online
    /// session that is disconnected or has an unconfirmed command.
    /// </summary>
    public bool ShowOnlineRetry => _online?.IsRecoveringFromInterruption != true && IsOnline && IsCurrentSession && (!Connected || _online.PendingCommand is not null);
    /// <summary>
    /// True only for an offer made by someone other than the viewer in a game that is not yet
    /// finished.
    /// </summary>
    public bool ShowDeclineDraw => IsOnline && _view?.DrawOfferedBy is { } offeredBy && offeredBy != _viewerId && !Completed;
    public bool ShowAgreementOption => AgreementVisible && !ShowDeclineDraw;
    public string ReadyText => L.Chess_Preparing;
    public string AgreementText => ShowDeclineDraw ? L.Chess_AcceptDraw : !IsOnline ? L.Chess_Agreement : L.Chess_OfferDraw;
    public string ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    public string ConnectionText => IsOnline ? !IsCurrentSession ? L.Chess_SessionChanged
        : _online!.IsRecoveringFromInterruption ? L.Chess_Recovering
        : _online.PendingCommand is not null ? L.Chess_Confirming
        : Connected ? L.Chess_Connected : L.Chess_Disconnected : om.apj!.k()!;
    public IReadOnlyDictionary<string, ChessSquareState> Squares => _squares;
    /// <summary>
    /// Values outside 0 to 2 are ignored, leaving the previous mode.
    /// </summary>
    public int NewGameModeIndex { get => _newGameModeIndex; set { if (value is >= 0 and <= 2) Set(ref _newGameModeIndex, value); } }
    public AsyncCommand ReadStateCommand { get; }
    public AsyncCommand CancelSelectionCommand { get; }
    public AsyncCommand RetryBotCommand { get; }
    public AsyncCommand NewGameCommand { get; }
    public AsyncCommand ResignCommand { get; }
    public AsyncCommand ClaimDrawCommand { get; }
    public AsyncCommand AgreeDrawCommand { get; }
    public AsyncCommand ReadyCommand { get; }
    public AsyncCommand DeclineCommand { get; }
    public AsyncCommand DeclineDrawCommand { get; }
    public AsyncCommand RetryOnlineCommand { get; }
    public AsyncCommand LeaveCommand { get; }
    private static string ClaimDescription(ChessMove move) => L.Chess_ClaimMove(move.From, move.To)
        + (move.Promotion is { } p ? L.Chess_PromotionSuffix + PieceName(p) : om.apj!.k());
    /// <summary>
    /// Maps error codes shared by the session and the server to user texts; null and unknown codes
    /// give Chess_MoveError.
    /// </summary>
    private static string Rejection(string? error) => error switch
    {
        _ when error == om.apj!.kz() => L.Chess_IllegalMove,
        _ when error == om.apj!.gW() => L.Chess_NotYourTurn,
        _ when error == om.apj!.kZ() => L.Chess_KingInCheck,
        _ when error == om.apj!.La() => L.Chess_DrawNotClaimable,
        _ when error == om.apj!.Hc() => L.Chess_Finished,
        _ when error == om.apj!.LA() => L.Chess_NotYourPiece,
        _ when error == om.apj!.HJ() => L.Chess_WaitingAcceptance,
        _ when error == om.apj!.LB() => L.Chess_NoDrawOffer,
        _ when error == om.apj!.Lb() => L.Chess_WaitBot,
        _ => L.Chess_MoveError,
    };
    private static string PieceName(ChessSide side) => side == ChessSide.White ? L.Chess_White : L.Chess_Black;
    private static string PieceName(ChessPieceKind kind) => ChessMaterialSummary.Name(kind);
    private static string PieceName(ChessPiece piece) => L.Chess_Piece(PieceName(piece.Kind), piece.Side == ChessSide.White ? L.Chess_WhitePiece : L.Chess_BlackPiece);
    /// <summary>
    /// Builds one sentence from the moving piece and squares, then adds capture, castling, en
    /// passant and promotion parts only when they apply.
    /// </summary>
    private static string MoveDescription(ChessPly ply) => L.Chess_Move(PieceName(ply.Piece), ply.Move.From, ply.Move.To)
        + (ply.Captured is not null ? L.Chess_Captured(PieceName(ply.Captured)) : om.apj!.k()) + (ply.IsCastling ? L.Chess_Castling : om.apj.k())
        + (ply.IsEnPassant ? L.Chess_EnPassant : om.apj.k()) + (ply.Move.Promotion is { } p
            ? L.Chess_Promotion + PieceName(p) + om.apj!.GW() : om.apj!.k()!);
    /// <summary>
    /// Audio state remembers what was last heard, so RecordAudio plays sounds only for changes.
    /// _audioAllowed mutes the first refresh after activation.
    /// </summary>
    private bool _audioAllowed;
    private bool _audioConnected;
    private long _audioVersion = -1;
    private ChessPly? _audioPly;
    private ChessOutcome? _audioOutcome;
    private Guid? _audioOffer;
    /// <summary>
    /// Audio is recorded first, then legal moves, square states, material and notifications are
    /// rebuilt from the current source, whether session or view.
    /// </summary>
    private void Refresh()
    {
        RecordAudio();
        _legal = Legal();
        // The last move is highlighted only while the session is current.
        var last = IsCurrentSession ? IsOnline ? ToPly(_view?.LastMove) : _session!.Game.History.LastOrDefault() : null;
        foreach (var coordinate in _squareCommands.Keys)
        {
            var piece = PieceAt(coordinate);
            var selected = coordinate == _source;
            var selectable = _source is not null && _legal.Any(move => move.From == _source && move.To == coordinate);
            var checkPiece = piece?.Kind == ChessPieceKind.King && piece.Side == Turn && IsCheck;
            // The label gets an om.apj suffix for selected, else check, else legal target. The
            // spoken text names the piece, file and rank, plus any selected, legal and check
            // suffixes.
            _squares[coordinate] = new(coordinate, piece, selected, selectable, checkPiece,
                coordinate + (selected ? om.apj.kn() : checkPiece ? om.apj.kN() : selectable ? om.apj.km() : om.apj.k()),
                piece is not null ? $"{PieceName(piece)}{om.apj.s()}{coordinate[0]}{om.apj.s()}{coordinate[1]}{(selected ? L.Chess_SelectedSuffix : om.apj.k())}{(selectable ? L.Chess_LegalSuffix : om.apj.k())}{(checkPiece ? L.Chess_CheckSuffix : om.apj.k())}" : $"{coordinate[0]}{om.apj.s()}{coordinate[1]}",
                last is not null && (last.Move.From == coordinate || last.Move.To == coordinate));
        }
        // Offline captures are counted per side and kind; for example, two captured white pawns
        // become one entry ("White", "Pawn", 2).
        var captured = IsOnline ? _view?.CapturedPieces
            : _session!.Game.History.Where(ply => ply.Captured is not null).Select(ply => ply.Captured!).GroupBy(piece => (piece.Side, piece.Kind))
            .Select(group => new ChessCapturedPieceView(group.Key.Side.ToString(), group.Key.Kind.ToString(), group.Count())).ToArray();
        // Material is summed from the pieces on the board plus the captured list, and is empty
        // when the session is lost.
        Material = IsCurrentSession ? ChessMaterialSummary.Create(Squares.Values.Where(square => square.Piece is not null).Select(square => square.Piece!), captured) : ChessMaterialSummary.Empty;
        Raise(om.apj.kO());
        foreach (var property in new string[] { om.apj.ko()!, om.apj!.kP()!, om.apj!.Ku()!, om.apj!.kp()!, om.apj!.kQ()!, om.apj!.kq()!, om.apj!.kR(), om.apj.kr()!, om.apj!.kS()!, om.apj!.ks()!, om.apj!.kT()!, om.apj!.kt()!, om.apj!.kU()!, om.apj!.ku()!, om.apj!.kV()!, om.apj!.kv()!, om.apj!.kW()!, om.apj!.kw()!, om.apj.kX(), om.apj!.kx()!, om.apj!.kY()!, om.apj!.ky()! })
            Raise(property);
        RaiseCommands();
    }

    private void RaiseCommands()
    {
        foreach (var command in _squareCommands.Values) command.NotifyCanExecuteChanged();
        foreach (var command in new AsyncCommand[] { ReadStateCommand, CancelSelectionCommand, RetryBotCommand, NewGameCommand,
            ResignCommand, ClaimDrawCommand, AgreeDrawCommand, ReadyCommand, DeclineCommand, DeclineDrawCommand, RetryOnlineCommand, LeaveCommand })
            command.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Sounds play only while visible, unmuted and current. Online it also needs a connection now
    /// and at the last record, and a version at most one past the last one. So with _audioVersion
    /// 5, version 6 plays sounds, while a jump to version 8 after a resync stays silent.
    /// </summary>
    private void RecordAudio()
    {
        var ply = IsOnline ? ToPly(_view?.LastMove) : _session!.Game.History.LastOrDefault();
        var outcome = Outcome;
        var offer = _view?.DrawOfferedBy;
        var sounds = _visible && _audioAllowed && IsCurrentSession
            && (!IsOnline || Connected && _audioConnected && _version <= _audioVersion + 1)
            ? ChessSoundPlan.Create(ply is not null && ply != _audioPly ? ply : null, IsCheck,
                outcome.IsFinished && _audioOutcome != outcome ? outcome : null,
                IsSpectator || !IsOnline && _session!.Mode == ChessTrainingMode.TwoPlayers ? null : IsOnline
                ? Side(_view!.ViewerSide) : _session!.HumanSide,
                offer is not null && offer != _audioOffer && offer != _viewerId) : [];
        // Baselines are stored even when nothing was played, so a silent resync is not replayed by
        // the next refresh.
        _audioPly = ply;
        _audioOutcome = outcome;
        _audioOffer = offer;
        _audioConnected = Connected;
        _audioVersion = _version;
        if (sounds.Count > 0) SoundRequested?.Invoke(sounds);
    }

    /// <summary>
    /// Picks the first matching case in order: lost session, the om.apj!.bW() status, a finished
    /// outcome, then an online or offline description of ownership, turn and check.
    /// </summary>
    private string ChessStatus()
    {
        if (IsOnline && !IsCurrentSession) return L.Chess_UnavailableAccount;
        if (_view?.Status == om.apj.bW()) return L.Chess_MatchDeclined;
        var outcome = Outcome;
        if (outcome.IsFinished) return outcome.Ending switch
        {
            ChessEnding.Checkmate => L.Chess_Checkmate(PieceName(outcome.Winner!.Value)),
            ChessEnding.Timeout => L.Chess_Timeout(PieceName(outcome.Winner!.Value)),
            ChessEnding.DrawOnTime => L.Chess_DrawOnTime,
            ChessEnding.Resignation => L.Chess_Resignation(PieceName(outcome.Winner!.Value)),
            ChessEnding.DrawAfterResignation => L.Chess_DrawAfterResign,
            ChessEnding.Stalemate => L.Chess_Stalemate,
            ChessEnding.InsufficientMaterial => L.Chess_Insufficient,
            ChessEnding.ThreefoldRepetition => L.Chess_Threefold,
            ChessEnding.FivefoldRepetition => L.Chess_Fivefold,
            ChessEnding.FiftyMoves => L.Chess_FiftyMoves,
            ChessEnding.SeventyFiveMoves => L.Chess_SeventyFive,
            _ => L.Chess_DrawAgreed
        };
        if (IsOnline)
        {
            // Names the first player whose id differs from the viewer's as the opponent, falling
            // back to Chess_Player.
            var opponentName = _view!.Players.First(p => p.ParticipantId != _viewerId).DisplayName ?? L.Chess_Player;
            var owner = IsSpectator ? L.Chess_Watching : L.Chess_OnlineOwnership(PieceName(Side(_view.ViewerSide)), opponentName);
            return Preparing ? owner + L.Chess_PreparingFull
                : owner + L.Chess_Turn(PieceName(Turn)) + (IsCheck ? L.Chess_InCheck : om.apj.k()) +
                (ShowDeclineDraw ? L.Chess_OpponentDrawSentence : _view.DrawOfferedBy == _viewerId ? L.Chess_DrawSentSentence : om.apj.k());
        }
        // Offline, the text names two-player mode or the human's side, then the turn, check and
        // whether the bot is thinking.
        return (_session!.Mode == ChessTrainingMode.TwoPlayers ? L.Chess_TwoPlayers : L.Chess_Ownership(PieceName(_session.HumanSide))) +
            L.Chess_Turn(PieceName(Turn)) + (IsCheck ? L.Chess_InCheck : om.apj!.k()) + (_session.IsThinking ? L.Chess_BotThinking : om.apj!.k());
    }
}
