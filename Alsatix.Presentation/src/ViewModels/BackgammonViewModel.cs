/*
 * Drives a backgammon table in one of two modes: a local practice game on an in-process engine,
 * with an optional bot in seat 1, or an online match mirrored from a platform session. Online,
 * session change events go through the dispatch delegate to Snapshot, which adopts any newer
 * snapshot and raises presentation events, sounds and speech for each action whose sequence is
 * newer than the last one shown. Locally, SubmitAsync feeds commands to the engine, Apply rebuilds
 * the view record from engine state, and RunBotAsync then plays seat 1. Enter must run before
 * commands take effect, and every async operation captures the visit counter so work started
 * before a Leave stops touching state. Derived gates such as CanAct, LegalMoves and Plays decide
 * which user commands are accepted.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.Backgammon;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class BackgammonViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Null in practice mode; IsOnline and most branches test this field.
    /// </summary>
    private readonly PlatformSession? _online;
    /// <summary>
    /// Extra gate checked by IsCurrentSession; the practice constructor makes it always true.
    /// </summary>
    private readonly Func<bool> _current;
    /// <summary>
    /// Runs session change handling on the caller's chosen context; the practice constructor
    /// invokes actions inline.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Together with _viewer, lets IsCurrentSession detect that the session snapshot now belongs to
    /// a different match or participant.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    /// <summary>
    /// In practice mode, when false, MyTurn is true for either seat so one person plays both
    /// colours.
    /// </summary>
    private readonly bool _bot;
    private BackgammonGame? _local;
    private bool _visible;
    /// <summary>
    /// Set while a command, a retry or the bot loop is running; blocks CanAct.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// True while PlayAsync submits the steps of a combined play; this empties LegalMoves so no
    /// other move can interleave.
    /// </summary>
    private bool _chain;
    /// <summary>
    /// Holds whether the previous snapshot was taken while connected, so catch-up after a reconnect
    /// or the first load plays no sound.
    /// </summary>
    private bool _audioReady;
    /// <summary>
    /// Total length of the last sound plan; the bot waits at least this long before its next
    /// action.
    /// </summary>
    private int _soundMilliseconds;
    /// <summary>
    /// Incremented by each Leave; async work compares its captured value with this field to find
    /// out it is stale.
    /// </summary>
    private int _visit;
    /// <summary>
    /// _plays and _targets cache the result of Plays for the view instance held in _playsView.
    /// </summary>
    private IReadOnlyList<BackgammonPlay> _plays = Array.Empty<BackgammonPlay>();
    private IReadOnlyList<BackgammonMove> _targets = Array.Empty<BackgammonMove>();
    public IEnumerable<TablePlayerIdentity> TablePlayers => View?.Players.Select(Identity) ?? [];

    /// <summary>
    /// Seat 0 is always the viewer and seat 1 the bot or a second local player. The board points
    /// come from the engine, and the other board fields start empty or zero until the first Apply,
    /// so the first available command is a roll.
    /// </summary>
    public BackgammonViewModel(bool bot = true, byte[]? seed = null, string rulesVersion = BackgammonRules.Version)
    {
        _current = () => true;
        _dispatch = action => action();
        _bot = bot;
        _match = Guid.NewGuid();
        _viewer = Guid.NewGuid();
        _local = new BackgammonGame(seed, rulesVersion);
        View = new BackgammonView(_match, rulesVersion, BackgammonState.Active, _viewer,
            [
                new BackgammonPlayerView(_viewer, 0, false, true, false, L.Common_You, null, null),
                new BackgammonPlayerView(Guid.NewGuid(), 1, bot, true, false, bot ? L.Backgammon_Bot : L.Backgammon_Black, null, null)
            ],
            _local.Points.ToArray(), new int[2], new int[2], 0, _viewer, [], [], true, null, 0, [], null, null, null,
            LockedPoints(_local), _local.Scores?.ToArray(), _local.Round);
    }

    /// <summary>
    /// Throws ArgumentException when the session carries no backgammon snapshot; the adopted
    /// Version is the baseline Snapshot compares newer versions against.
    /// </summary>
    public BackgammonViewModel(PlatformSession online, Func<bool> current, Action<Action> dispatch)
    {
        _online = online;
        IsSpectator = online.IsSpectating;
        _current = current;
        _dispatch = dispatch;
        var snapshot = online.BackgammonSnapshot ?? throw new ArgumentException("The session has no backgammon match.");
        View = snapshot.View;
        Version = snapshot.Version;
        _match = View.MatchId;
        _viewer = View.ViewerId;
    }

    /// <summary>
    /// Returns a lock array only for the Mahbusa variant; the null otherwise makes PointDescription
    /// and SummaryDescription, which require length 24, report no pinned pieces.
    /// </summary>
    private static int[]? LockedPoints(BackgammonGame game) => game.Variant != BackgammonVariant.Mahbusa ? null : game.Locked.ToArray();
    public string GameName => GameDisplayName.Backgammon(View?.RulesVersion);

    /// <summary>
    /// Calling Leave first prevents a double subscription to Changed and advances the visit
    /// counter, which retires any async work from the previous visit.
    /// </summary>
    public void Enter()
    {
        Leave();
        _visible = true;
        if (_online is not null)
        {
            _online.Changed += OnSessionChanged;
            Snapshot();
        }
        else _ = RunBotAsync();
        // Set after Snapshot, and Leave has already cleared it, so entering the table never plays
        // sounds for catch-up actions.
        _audioReady = Connected;
        Raise();
    }

    /// <summary>
    /// Does not wait for in-flight tasks; those tasks see the new visit number and skip their own
    /// cleanup, which is why _busy and _chain are reset here.
    /// </summary>
    public void Leave()
    {
        _visible = false; _audioReady = false; _soundMilliseconds = 0; _visit++; _busy = false; _chain = false;
        if (_online is not null) _online.Changed -= OnSessionChanged;
    }

    public void AccountChanged() => OnSessionChanged();
    /// <summary>
    /// The dispatched action checks visibility only when it runs, because Leave may happen between
    /// the event and the dispatch.
    /// </summary>
    private void OnSessionChanged() => _dispatch(ApplyIfVisible);
    private void ApplyIfVisible() { if (_visible) Snapshot(); }
    private void Raise() => Raise(null);

    /// <summary>
    /// Handles three cases. If the session moved to another match or viewer, the view is cleared.
    /// At the same version, only the player list is refreshed. At a newer version, the snapshot is
    /// adopted and its new actions are presented; for example, with a last shown sequence of 7 and
    /// recent actions 6 to 9, only 8 and 9 are raised and spoken, followed by the status.
    /// </summary>
    private void Snapshot()
    {
        if (!IsCurrentSession) { View = null; SelectedPoint = null; Raise(); return; }
        // Player details can change without a version bump, so they are merged into the current
        // view instead of being ignored.
        if (View is not null && _online?.BackgammonSnapshot is { } same && same.Version == Version)
            View = View with { Players = same.View.Players };
        if (_online?.BackgammonSnapshot is { } snapshot && snapshot.Version > Version)
        {
            var old = View;
            var sequence = View?.LastAction?.Sequence ?? 0;
            View = snapshot.View; Version = snapshot.Version;
            var actions = (View.RecentActions ?? Array.Empty<BackgammonLastAction>()).Where(item => item.Sequence > sequence).ToArray();
            SelectedPoint = null;
            foreach (var action in actions) ActionPresented?.Invoke(action);
            // Sound plays only if the session was connected before this snapshot and still is, and
            // a prior view exists to compare against.
            if (_audioReady && Connected && old is not null) PresentAction(old, View);
            if (actions.Length != 0) Say(string.Join(UiText.LabelSeparator, actions.Select(DescribeAction)) + UiText.LabelSeparator + Status);
        }
        _audioReady = Connected;
        Raise();
    }

    /// <summary>
    /// With no player in that seat, the fallback label is a one-based player number, for example
    /// seat 1 becomes player 2.
    /// </summary>
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        var player = View?.Players.FirstOrDefault(p => p.SeatIndex == seat);
        return TablePlayerIdentity.Create(
            player?.DisplayName, player?.CountryCode,
            player is not null && player.ParticipantId == _viewer ? L.Common_You : L.Backgammon_Player(seat + 1),
            player is not null && player.ParticipantId == _viewer, PlayerName(seat), player?.Champion);
    }

    private TablePlayerIdentity Identity(BackgammonPlayerView player) => SeatIdentity(player.SeatIndex);
    private void Say(string text) => AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, text));
    public BackgammonView? View { get; private set; }
    public string Feedback { get; private set; } = "";
    public int? SelectedPoint { get; private set; }
    public long Version { get; private set; }
    /// <summary>
    /// Pause between the steps of a combined play; zero or less skips the delay.
    /// </summary>
    public TimeSpan PlayStepPause { get; set; } = TimeSpan.FromMilliseconds(380);
    public bool IsSpectator { get; }
    public bool IsOnline => _online is not null;
    /// <summary>
    /// Online, this turns false once the session snapshot shows a different match or viewer, for
    /// example after an account change.
    /// </summary>
    public bool IsCurrentSession => _current() && (_online is null || _online.BackgammonSnapshot?.View is { } view && view.MatchId == _match && view.ViewerId == _viewer);
    /// <summary>
    /// Practice is always connected. Online, the session must be connected, not recovering, and its
    /// last error must not be one of three account or reopen errors, which are compared as
    /// localized strings.
    /// </summary>
    private bool Connected => _online is null || (_online.ConnectionState == SessionConnectionState.Connected && !_online.IsRecoveringFromInterruption && _online.LastError != L.Error_AccountChanged && _online.LastError != L.Error_OpenAgain && _online.LastError != L.Error_SignInAgain);
    /// <summary>
    /// The "!= true" comparisons let practice mode, where _online is null, pass the online-only
    /// conditions.
    /// </summary>
    public bool CanAct => _online?.PrivatePlaySuspended != true && !IsSpectator && _visible && !_busy && IsCurrentSession && Connected && _online?.PendingCommand is null && _online?.IsSending != true;
    public bool IsBusy => _busy || _chain;
    public int ViewerSeat => View?.Players.FirstOrDefault(p => p.ParticipantId == _viewer)?.SeatIndex ?? 0;
    /// <summary>
    /// In practice without a bot, any active turn counts as the viewer's.
    /// </summary>
    public bool MyTurn => !IsSpectator && View is { Status: BackgammonState.Active } v && (v.CurrentPlayer == ViewerSeat || (!IsOnline && !_bot));
    /// <summary>
    /// A roll is allowed only once the previous dice are used up; MyTurn has already proven View
    /// non-null.
    /// </summary>
    public bool CanRoll => CanAct && MyTurn && View!.RemainingDice.Length == 0;
    public bool IsOtherTurn => _visible && IsCurrentSession && View is { Status: BackgammonState.Active } && !MyTurn;
    public bool CanReady => CanAct && View is { Status: BackgammonState.WaitingReady } v && v.Players.Any(p => p.ParticipantId == _viewer && !p.Ready);
    /// <summary>
    /// Online only: offers a retry when disconnected or when a command is pending, and not while
    /// anything is busy, sending or recovering.
    /// </summary>
    public bool ShowRetry => _online?.IsRecoveringFromInterruption != true && IsOnline && IsCurrentSession && !_busy && _online?.IsSending != true && (!Connected || _online.PendingCommand is not null);
    /// <summary>
    /// Empty during a combined play or whenever the viewer cannot act, so the checks that depend on
    /// it reject input in those states.
    /// </summary>
    public IReadOnlyList<BackgammonMove> LegalMoves => CanAct && MyTurn && !_chain ? View?.LegalMoves ?? [] : [];
    public IReadOnlyList<BackgammonMove> SelectedMoves => SelectedPoint is not { } point ? [] : LegalMoves.Where(m => m.From == point).ToArray();
    /// <summary>
    /// Full plays, including multi-step ones, computed by BackgammonPlays.For and cached per view
    /// instance; each Apply, snapshot and player merge creates a new view record, which refreshes
    /// the cache.
    /// </summary>
    public IReadOnlyList<BackgammonPlay> Plays
    {
        get
        {
            if (LegalMoves.Count == 0 || View is not { } view) return [];
            if (!ReferenceEquals(_playsView, view))
            {
                _playsView = view;
                _plays = BackgammonPlays.For(view);
                // Pairs each play's overall start and end with its first die and removes
                // duplicates using the move type's equality.
                _targets = _plays.Select(play => new BackgammonMove(play.From, play.To, play.Steps[0].Die)).Distinct().ToArray();
            }
            return _plays;
        }
    }
    /// <summary>
    /// Checking Plays first keeps stale targets from an earlier view from being returned once no
    /// moves remain.
    /// </summary>
    public IReadOnlyList<BackgammonMove> PlayTargets => Plays.Count == 0 ? [] : _targets;
    public IReadOnlyList<BackgammonPlay> SelectedPlays => SelectedPoint is not { } point ? [] : Plays.Where(play => play.From == point).ToArray();
    private BackgammonView? _playsView;

    /// <summary>
    /// A completed set with two scores announces the set result; otherwise win points of 2 and 3
    /// add the gammon and backgammon suffixes. An active game prefixes the round score, then names
    /// the opening roll or the player to move, followed by either the roll prompt or the remaining
    /// dice.
    /// </summary>
    public string Status => View switch
    {
        null => L.Backgammon_Unavailable,
        { Status: BackgammonState.WaitingReady } => L.Backgammon_Waiting,
        { Status: BackgammonState.Cancelled } => L.Backgammon_Cancelled,
        { Status: BackgammonState.Completed } v => v.Scores is { Length: 2 } s ? L.Backgammon_WonSet(PlayerName(v.Winner ?? 0), s[0], s[1]) : L.Backgammon_Won(PlayerName(v.Winner ?? 0), v.WinPoints) + (v.WinPoints == 2 ? L.Backgammon_Gammon : v.WinPoints == 3 ? L.Backgammon_Backgammon : ""),
        var v => (v.Scores is { Length: 2 } scores ? L.Backgammon_RoundScore(v.Round, scores[0], scores[1]) : "") + (v.Opening ? L.Backgammon_Opening : L.Backgammon_Turn(PlayerName(v.CurrentPlayer)) + (v.RemainingDice.Length == 0 ? L.Backgammon_Roll : L.Backgammon_Remaining(string.Join(L.Backgammon_And, v.RemainingDice.Select(GameNumberSpeech.Dice)))))
    };
    /// <summary>
    /// Can be an empty string while the game is active in a single-game match that is past the
    /// opening.
    /// </summary>
    public string Prompt => View is { Status: BackgammonState.Active } v
        ? string.Join(", ", new[] { v.Scores is { Length: 2 } ? L.Backgammon_Round(v.Round) : "", v.Opening ? L.Backgammon_Opening : "" }.Where(text => text.Length > 0))
        : Status;
    /// <summary>
    /// A completed game counts as a result for the viewer only when they are not spectating and the
    /// game is online or against the bot; a null winner is treated as seat 0.
    /// </summary>
    public TableResult? Result => View switch
    {
        { Status: BackgammonState.Cancelled } => new TableResult(TableOutcome.Ended, Status),
        { Status: BackgammonState.Completed } v => TableResult.For(!IsSpectator && (IsOnline || _bot), (v.Winner ?? 0) == ViewerSeat, Status),
        _ => null
    };
    public string TurnAnnouncement => IsCurrentSession ? (Connected ? "" : L.Backgammon_DisconnectedState) + Status : L.Backgammon_UnavailableAccount;
    /// <summary>
    /// Reads the dice once the viewer has rolled on their own turn; in every other state with a
    /// view it offers the roll label.
    /// </summary>
    public string OwnDiceDescription => View is null || (MyTurn && !CanRoll) ? DiceDescription : L.BackgammonTable_Roll;
    /// <summary>
    /// Only a pair of dice is described; any other length is reported as not rolled.
    /// </summary>
    public string DiceDescription => View is { Dice.Length: 2 } v ? L.Backgammon_Dice(GameNumberSpeech.DicePair(v.Dice[0], v.Dice[1])) + (v.RemainingDice.Length == 0 ? L.Backgammon_RollDone : L.Backgammon_Remaining(string.Join(L.Backgammon_And, v.RemainingDice.Select(GameNumberSpeech.Dice)))) : L.Backgammon_NotRolled;
    public string ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    public string ConnectionDescription { get {
            if (!IsOnline) return L.Backgammon_Practice;
            if (!IsCurrentSession) return L.Backgammon_Changed;
            if (_online!.PendingCommand is not null) return L.Backgammon_Confirming;
            return Connected ? L.Backgammon_Connected : L.Backgammon_Disconnected;
        } }
    public event Action<string>? AnnouncementRequested;
    public event Action<BackgammonLastAction>? ActionPresented;
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    /// <summary>
    /// The sound plan comes from comparing the previous view with the new one.
    /// </summary>
    private void PresentAction(BackgammonView old, BackgammonView fresh)
    {
        var steps = BoardEventSoundPlan.Backgammon(old, fresh); _soundMilliseconds = steps.Sum(step => step.Milliseconds);
        if (steps.Length != 0) SoundRequested?.Invoke(steps);
    }
    /// <summary>
    /// For each seat, lists pieces borne off, then either the number of that seat's pinned points
    /// when the Mahbusa lock array has any, or else its bar count when above zero.
    /// </summary>
    public string SummaryDescription => View is { } view
        ? (view.Scores is { Length: 2 } scores ? L.Backgammon_Set(scores[0], scores[1]) : "") + string.Join(L.Common_ListSeparator, new[] { 0, 1 }.Select(p => {
            var off = L.Backgammon_PlayerOff(PlayerName(p), Colour(p), view.Off[p]);
            return off + (view.Locked is { Length: 24 } locked && locked.Count(item => item == p) > 0 ? L.Backgammon_LockedCount(locked.Count(item => item == p)) : view.Bar[p] > 0 ? L.Backgammon_BarCount(view.Bar[p]) : "");
        })) + UiText.ListSuffix
        : L.Backgammon_Unavailable;
    /// <summary>
    /// A named viewer gets the self-name form; an unnamed bot gets the bot label, and any other
    /// unnamed player gets a one-based seat number.
    /// </summary>
    public string PlayerName(int player) { var p = View?.Players.FirstOrDefault(p => p.SeatIndex == player); return p is null ? L.Backgammon_Player(player + 1) : p.ParticipantId == _viewer ? L.Backgammon_SelfName(p.DisplayName ?? L.Common_You) : p.DisplayName ?? (p.IsBot ? L.Backgammon_Bot : L.Backgammon_Player(player + 1)); }
    public string Colour(int player) => player == 0 ? L.Backgammon_White : L.Backgammon_Black;
    /// <summary>
    /// Flips numbering for seat 1 so each viewer counts from their own side: point 1 reads as 24,
    /// and 24 as 1.
    /// </summary>
    public int Number(int point) => ViewerSeat == 1 ? 25 - point : point;

    /// <summary>
    /// Point 0 is the bar and 25 is borne off; points 1 to 24 index Points[point - 1], where a
    /// positive value means white pieces, a negative value black, and the magnitude is the count.
    /// For example, -3 at point 6 reads as black 3 at point 19 for a seat 1 viewer.
    /// </summary>
    public string PointDescription(int point)
    {
        if (View is not { } view) return L.Backgammon_BoardUnavailable;
        if (point == 0)
        {
            var active = view.CurrentPlayer; var opponent = 1 - active;
            // Rules versions for which StacksStart returns true report no bar.
            if (BackgammonRules.StacksStart(view.RulesVersion)) return L.Backgammon_NoBar;
            return view.Bar[0] + view.Bar[1] > 0 ? L.Backgammon_Bar(Colour(active), view.Bar[active], Colour(opponent), view.Bar[opponent]) : L.Backgammon_EmptyBar;
        }
        if (point == 25) return L.Backgammon_Off(view.Off[0], view.Off[1]);
        var value = view.Points[point - 1]; var moveCount = LegalMoves.Count(item => item.From == point);
        // Lock entries of zero or more hold the seat whose colour pins that point.
        var lockedText = view.Locked is { Length: 24 } locked && locked[point - 1] >= 0 ? L.Backgammon_Pinned(Colour(locked[point - 1])) : "";
        return L.Backgammon_PointPrefix(Number(point)) + (value != 0 ? $"{Colour(value > 0 ? 0 : 1)} {Math.Abs(value)}" : L.Backgammon_Empty) + lockedText + (moveCount > 0 ? L.Backgammon_AvailableSuffix : "") + (SelectedPoint == point ? L.Backgammon_SelectedSuffix : "");
    }

    /// <summary>
    /// Conditions are checked in order and the first match wins, so ended and waiting states take
    /// precedence over turn guidance.
    /// </summary>
    public string MoveGuidance => !IsCurrentSession ? L.Backgammon_Unavailable : View?.Status is BackgammonState.Completed or BackgammonState.Cancelled ? L.Backgammon_Ended : View?.Status == BackgammonState.WaitingReady ? L.Backgammon_AwaitStart : IsSpectator ? L.Backgammon_Spectating : !MyTurn ? L.Backgammon_WaitTurn : CanRoll ? L.Backgammon_RollPrompt : SelectedMoves.Count > 0 ? L.Backgammon_DestinationPrompt : _chain ? L.Backgammon_Completing : LegalMoves.Any(m => m.From == 0) ? L.Backgammon_BarFirst : LegalMoves.Count > 0 ? L.Backgammon_ChoosePrompt : L.Backgammon_Continuing;
    public string DescribeMove(BackgammonMove m) => (m.To == 25 ? L.Backgammon_BearOff : L.Backgammon_ToPoint(Number(m.To))) + L.Backgammon_WithDie(GameNumberSpeech.Dice(m.Die));

    /// <summary>
    /// Kind is a string compared with enum member names; a move that ends a round adds the round
    /// points and, while there is no overall winner, the next-round notice.
    /// </summary>
    public string DescribeAction(BackgammonLastAction a)
    {
        var player = PlayerName(a.Player);
        var text = a.Kind switch
        {
            nameof(BackgammonActionKind.Roll) => (a.Golden ? L.Backgammon_Golden : "") + L.Backgammon_Rolled(string.Join(L.Backgammon_And, (a.Dice ?? []).Select(GameNumberSpeech.Dice))),
            nameof(BackgammonActionKind.Move) when a.Move is { } m => DescribeMove(m.From, m.To) + (a.Hit ? L.Backgammon_Hit : a.Locked ? L.Backgammon_PinnedOpponent : "") + (a.RoundPoints is { } rp ? L.Backgammon_RoundWon(rp) + (a.Winner is null ? L.Backgammon_NextRound : "") : ""),
            nameof(BackgammonActionKind.Resign) => L.Backgammon_Resigned,
            nameof(BackgammonActionKind.Ready) => L.Backgammon_Accepted,
            _ => L.Backgammon_FinishedRequest
        };
        return player + UiText.LabelSeparator + text;
    }

    /// <summary>
    /// Ignored during a combined play. A point with no legal move gets feedback explaining why:
    /// roll first, enter from the bar first, or no move from there. Otherwise the point is selected
    /// and its destinations are read out.
    /// </summary>
    public void Select(int point)
    {
        if (!CanAct || _chain) return;
        if (IsOtherTurn) { Say(L.Backgammon_NotYourTurn); return; }
        if (!LegalMoves.Any(m => m.From == point)) { Feedback = CanRoll ? L.Backgammon_RollFirst : LegalMoves.Any(m => m.From == 0) ? L.Backgammon_EnterFirst : L.Backgammon_NoMove; Raise(); Say(Feedback); return; }
        Feedback = ""; SelectedPoint = point; Raise();
        Say(PointDescription(point) + UiText.LabelSeparator + string.Join(L.Backgammon_Or, SelectedPlays.Select(DestinationLabel)));
    }
    public void ClearSelection() { SelectedPoint = null; Raise(); }
    public IReadOnlyList<(BackgammonPlay Move, string Description)> MoveChoices => Plays.Select(item => (item, PlayLabel(item))).ToArray();
    private string DescribeMove(int from, int to) => (from == 0 ? L.Backgammon_FromBar : L.Backgammon_From(Number(from))) + " " + (to == 25 ? L.Backgammon_ToOff : L.Backgammon_To(Number(to)));
    /// <summary>
    /// Lists every die a play uses, so a combined play names each step.
    /// </summary>
    private static string StepsLabel(BackgammonPlay play) => L.Backgammon_WithDie(string.Join(L.Backgammon_And, play.Steps.Select(m => GameNumberSpeech.Dice(m.Die))));
    private string Via(BackgammonPlay play) => play.Via is { } point ? L.Backgammon_Via(Number(point)) : "";
    public string MoveLabel(BackgammonMove move) => DescribeMove(move.From, move.To) + L.Backgammon_WithDie(GameNumberSpeech.Dice(move.Die));
    public string PlayLabel(BackgammonPlay play) => DescribeMove(play.From, play.To) + StepsLabel(play) + Via(play);
    public string DestinationLabel(BackgammonPlay play) => (play.To == 25 ? L.Backgammon_DestinationOff : L.Backgammon_Destination(Number(play.To))) + StepsLabel(play) + Via(play);

    /// <summary>
    /// Points 1 to 24 that hold pieces, plus 0 if any piece is on the bar and 25 if any is borne
    /// off.
    /// </summary>
    public IReadOnlyList<int> OccupiedPoints => View is { } view && IsCurrentSession ? Enumerable.Range(1, 24).Where(p => view.Points[p - 1] != 0).Concat(view.Bar.Any(v => v != 0) ? [0] : []).Concat(view.Off.Any(v => v != 0) ? [25] : []).ToArray() : [];
    public string PointInformation(int point) => PointDescription(point);
    /// <summary>
    /// The UI captures this when offering a move and passes it back; any change in visit, version,
    /// turn, dice or ability to act makes the stamp differ, so the stale choice is re-announced
    /// instead of sent.
    /// </summary>
    public string PieceActionStamp => $"{_visit}:{Version}:{View?.LastAction?.Sequence}:{View?.CurrentPlayer}:{CanAct}:{MyTurn}:{_chain}:{string.Join(',', View?.RemainingDice ?? [])}";
    public Task ChooseMoveAsync(BackgammonMove move, string stamp)
    {
        if (!_visible || !IsCurrentSession) return Task.CompletedTask;
        if (stamp != PieceActionStamp) { Say(PointInformation(move.From)); return Task.CompletedTask; }
        return MoveAsync(move);
    }
    public Task ChoosePlayAsync(BackgammonPlay play, string stamp)
    {
        if (!_visible || !IsCurrentSession) return Task.CompletedTask;
        if (stamp != PieceActionStamp) { Say(PointInformation(play.From)); return Task.CompletedTask; }
        return PlayAsync(play);
    }

    /// <summary>
    /// A single-step play goes to MoveAsync. A combined play sends its steps one at a time and
    /// waits between them for the board to confirm the previous step before continuing.
    /// </summary>
    public async Task PlayAsync(BackgammonPlay play)
    {
        if (IsOtherTurn) { Say(L.Backgammon_NotYourTurn); return; }
        if (!play.Combined)
        {
            await MoveAsync(play.Steps[0]);
            return;
        }
        // _chain is tested directly because LegalMoves is already empty whenever it is set.
        if (_chain || !LegalMoves.Contains(play.Steps[0])) return;
        var started = _visit; _chain = true; SelectedPoint = null; Raise();
        try
        {
            for (var i = 0; i < play.Steps.Count; i++)
            {
                var move = play.Steps[i];
                // LegalMoves is empty during the chain, so each step is checked against the view's
                // own legal moves.
                if (!_visible || started != _visit || !(CanAct && MyTurn && View is { } current && current.LegalMoves.Contains(move)))
                {
                    // A notice is given only if some steps were already sent and the visit is
                    // still current.
                    if (i > 0 && _visible && started == _visit) { Feedback = L.Backgammon_Interrupted; Say(Feedback); }
                    break;
                }
                var before = View?.LastAction?.Sequence ?? 0;
                await SubmitAsync(new BackgammonAction(BackgammonActionKind.Move, move));
                if (i == play.Steps.Count - 1) break;
                // Polls every 50 ms for up to 5000 ms until the last action sequence changes or an
                // error sets feedback; in practice mode Apply updates the view synchronously, so
                // the loop exits at once.
                for (var waited = 0; waited < 5000 && _visible && started == _visit && View?.LastAction?.Sequence == before && Feedback.Length == 0; waited += 50)
                    await Task.Delay(50);
                // Continues only if the confirmed action is exactly this move; a hit adds 420 ms
                // to the pause.
                if (!_visible || started != _visit || View?.LastAction is not { Kind: nameof(BackgammonActionKind.Move) } action || action.Move != move) break; if (PlayStepPause > TimeSpan.Zero) await Task.Delay(PlayStepPause + TimeSpan.FromMilliseconds(action.Hit ? 420 : 0));
            }
        }
        finally { if (_visible && started == _visit) { _chain = false; Raise(); } }
    }
    public Task RollAsync()
    {
        if (IsOtherTurn) { Say(L.Backgammon_NotYourTurn); return Task.CompletedTask; }
        // When dice remain on the viewer's turn, explains what is still to be played instead of
        // rolling.
        if (!CanRoll && MyTurn && View?.RemainingDice.Length > 0) { Say(DicePressText); return Task.CompletedTask; }
        return CanRoll ? SubmitAsync(new BackgammonAction(BackgammonActionKind.Roll)) : Task.CompletedTask;
    }
    public string DicePressText
    {
        get
        {
            if (View is not { } view || view.RemainingDice.Length == 0) return MoveGuidance;
            if (!CanAct) return ConnectionDescription;
            var remaining = string.Join(L.Backgammon_And, view.RemainingDice.Select(GameNumberSpeech.Dice));
            if (LegalMoves.Count == 0) return MoveGuidance;
            // When bar pieces must enter, names the distinct dice values that allow entry.
            if (LegalMoves.Any(m => m.From == 0))
                return L.Backgammon_EnterBar(string.Join(L.Backgammon_Or, LegalMoves.Where(m => m.From == 0).Select(m => m.Die).Distinct().Select(GameNumberSpeech.Dice)));
            return view.RemainingDice.Length == 1 ? L.Backgammon_UnplayedMove(remaining) : L.Backgammon_UnplayedMoves(remaining);
        }
    }
    /// <summary>
    /// A move not in LegalMoves is dropped without feedback.
    /// </summary>
    public Task MoveAsync(BackgammonMove move)
    {
        if (IsOtherTurn) { Say(L.Backgammon_NotYourTurn); return Task.CompletedTask; }
        return LegalMoves.Contains(move) ? SubmitAsync(new BackgammonAction(BackgammonActionKind.Move, move)) : Task.CompletedTask;
    }
    public Task ReadyAsync() => CanReady ? SubmitAsync(new BackgammonAction(BackgammonActionKind.Ready)) : Task.CompletedTask;
    /// <summary>
    /// While waiting for players to be ready, resigning sends a decline instead.
    /// </summary>
    public Task ResignAsync() => CanAct ? SubmitAsync(new BackgammonAction(View?.Status == BackgammonState.WaitingReady ? BackgammonActionKind.Decline : BackgammonActionKind.Resign)) : Task.CompletedTask;

    /// <summary>
    /// Marks the table busy, sends online commands to the session or applies practice commands to
    /// the engine, then clears busy and refreshes through Snapshot only if the visit is still
    /// current.
    /// </summary>
    private async Task SubmitAsync(BackgammonAction action)
    {
        if (!CanAct) return;
        var started = _visit;
        _busy = true; Feedback = ""; Raise();
        try
        {
            if (_online is not null)
            {
                var result = await _online.BackgammonActionAsync(action);
                // A refused command shows the mapped error text, falling back to a generic
                // refusal.
                if (_visible && started == _visit && !result.IsSuccess) Feedback = OnlineText.CommandError(result.ErrorCode) ?? L.Backgammon_Refused;
            }
            else if (_local is { } game)
            {
                if (action.Kind == BackgammonActionKind.Resign)
                {
                    // Resigns on behalf of the seat whose turn it is and builds the result record
                    // by hand for Apply.
                    game.Resign(game.CurrentPlayer);
                    Apply(new BackgammonResult(true, game.CurrentPlayer, nameof(BackgammonActionKind.Resign), null, null, false, false, false));
                }
                else
                {
                    // Rejected engine results change nothing in the view.
                    var result = action.Kind == BackgammonActionKind.Roll ? game.Roll() : game.Move(action.Move); if (result.Accepted) Apply(result);
                }
            }
        }
        catch (Exception error) { if (_visible && started == _visit) Feedback = OnlineText.Error(error); }
        finally { if (_visible && started == _visit) { _busy = false; Snapshot(); } }
        // After a practice command, gives the bot its turn; RunBotAsync returns at once unless
        // seat 1 is to move.
        if (!IsOnline && _visible && started == _visit) await RunBotAsync();
    }

    /// <summary>
    /// Builds the next last action with a sequence one higher than the current one, copies engine
    /// state into a new view record, and marks the game completed with no turn holder once the
    /// engine reports a winner.
    /// </summary>
    private void Apply(BackgammonResult result)
    {
        var game = _local!;
        var action = new BackgammonLastAction((View.LastAction?.Sequence ?? 0) + 1, result.Kind, result.Player, result.Dice, result.Move, result.Hit,
            game.Winner, false, result.Locked, result.RoundPoints);
        var old = View;
        View = View with
        {
            Points = game.Points.ToArray(), Bar = game.Bar.ToArray(), Off = game.Off.ToArray(), CurrentPlayer = game.CurrentPlayer,
            TurnPlayerId = game.Winner is null ? View.Players[game.CurrentPlayer].ParticipantId : null,
            Dice = game.Dice.ToArray(), RemainingDice = game.RemainingDice.ToArray(), Opening = game.Opening,
            Winner = game.Winner, WinPoints = game.WinPoints, Status = game.Winner is null ? BackgammonState.Active : BackgammonState.Completed,
            LegalMoves = game.LegalMoves(), LastAction = action, Locked = LockedPoints(game), Scores = game.Scores?.ToArray(), Round = game.Round
        };
        SelectedPoint = null; ActionPresented?.Invoke(action); PresentAction(old!, View); Say(DescribeAction(action) + UiText.LabelSeparator + Status); Raise();
    }

    /// <summary>
    /// Plays seat 1 while it is to move: rolls when no dice remain, otherwise picks a move. Each
    /// wait is 680 ms after a roll or 450 ms otherwise, extended to the length of the last sound.
    /// </summary>
    private async Task RunBotAsync()
    {
        if (!_bot || _local is null || _busy) return;
        var started = _visit; _busy = true; Raise();
        try
        {
            while (_visible && started == _visit && _local.Winner is null && _local.CurrentPlayer == 1)
            {
                await Task.Delay(Math.Max(View?.LastAction?.Kind == nameof(BackgammonActionKind.Roll) ? 680 : 450, _soundMilliseconds));
                if (!_visible || started != _visit) return;
                if (_local.RemainingDice.Length == 0) Apply(_local.Roll());
                else
                {
                    var game = _local;
                    // The move is chosen on a restored copy of the engine on the thread pool, so
                    // the search leaves the live game untouched.
                    var move = await Task.Run(BackgammonGame.Restore(game.Save()).ChooseBotMove);
                    // Drops the chosen move if the table was left or the engine instance was
                    // replaced during the search.
                    if (!_visible || started != _visit || game != _local) return;
                    Apply(game.Move(move));
                }
            }
        }
        finally { if (_visible && started == _visit) { _busy = false; Raise(); } }
    }

    /// <summary>
    /// Resends the pending command if there is one, otherwise refreshes the session, then
    /// reconciles through Snapshot.
    /// </summary>
    public async Task RetryAsync()
    {
        if (_online is null || _busy || !_visible || !IsCurrentSession) return;
        var started = _visit; _busy = true; Raise();
        try { if (_online.PendingCommand is not null) await _online.SendPendingCommandAsync(); else await _online.RefreshAsync(); }
        catch (Exception error) { if (_visible && started == _visit) Feedback = OnlineText.Error(error); }
        finally { if (_visible && started == _visit) { _busy = false; Snapshot(); } }
    }
}
