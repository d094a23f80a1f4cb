/*
 * Drives one Farkle table, either online through a PlatformSession or locally against bots through
 * a FarkleGame held in memory. Online, the session's Changed event is routed through the dispatch
 * callback into CaptureOnlineView, which adopts a snapshot only when its version is higher than
 * the one held. Locally, Accept raises Version itself and observes the game after each play. Enter
 * must run before play: it subscribes, creates the lifetime token used by the local reveal and bot
 * loops, and starts them. Leave cancels that token and bumps a visit counter that async commands
 * check after each await before touching state.
 */
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Farkle;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class FarkleGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Null in local mode; IsLocal and every online-only check are keyed off this field.
    /// </summary>
    private readonly PlatformSession? _online;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Asked by IsCurrentSession; the local constructor sets it to a lambda that always returns
    /// true.
    /// </summary>
    private readonly Func<bool> _current;
    /// <summary>
    /// OnChanged hands CaptureSnapshot to this caller-supplied dispatcher instead of capturing
    /// inline.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Fixed at construction, from the first snapshot online or as fresh Guids locally;
    /// IsCurrentSession compares later snapshots against this value and _viewer.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    /// <summary>
    /// Set only by the local constructor; PlayAsync uses it to choose between Accept and
    /// MutateAsync.
    /// </summary>
    private FarkleGame? _local;
    /// <summary>
    /// Created in Enter and cancelled and disposed in Leave; its token stops the local reveal and
    /// bot loops.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    private bool _visible;
    /// <summary>
    /// True while a command, retry or leave dialog is in flight; it blocks CanAct and guards
    /// against reentry.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Gates spoken announcements in ReplaceView; cleared by Leave and when the session is no
    /// longer current.
    /// </summary>
    private bool _audioReady;
    /// <summary>
    /// Keeps more than one BotLoopAsync from running at once.
    /// </summary>
    private bool _botRunning;
    private bool _exiting;
    /// <summary>
    /// The last local action built by Accept. Reveal steps observe the game with this same action,
    /// so the sequence does not change and ReplaceView treats them as reveals rather than new
    /// actions.
    /// </summary>
    private FarkleLastActionView? _localAction;
    /// <summary>
    /// The lifetime token a reveal loop is running under; BeginLocalReveal compares against it to
    /// avoid starting a second loop in the same visit.
    /// </summary>
    private CancellationToken? _revealToken;
    /// <summary>
    /// Incremented by Leave. Async methods capture it before awaiting and only touch state
    /// afterwards if it is unchanged, so late results from an earlier visit are dropped.
    /// </summary>
    private long _visit;

    public IEnumerable<TablePlayerIdentity> TablePlayers =>
        View?.Players.Select(Identity) ?? [];

    /// <summary>
    /// A seat with no player gets null display fields and a numbered fallback: seat 2 becomes
    /// Player 3. The viewer's seat is labelled as "you" and flagged true.
    /// </summary>
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        var player = View?.Players.FirstOrDefault(candidate => candidate.SeatIndex == seat);
        return TablePlayerIdentity.Create(
            player?.DisplayName,
            player?.CountryCode,
            player?.ParticipantId is Guid identity && identity == _viewer ? L.Common_You : L.Farkle_Player(seat + 1),
            player?.ParticipantId is Guid replacement && replacement == _viewer,
            PlayerName(seat),
            player?.Champion);
    }

    private TablePlayerIdentity Identity(FarklePlayerView player) =>
        SeatIdentity(player.SeatIndex);

    public event Action<string>? AnnouncementRequested;
    public event Action<string>? AlertRequested;

    /// <summary>
    /// Text passes through TableSpeech.SpeechText with this object as the ITableSpeech source
    /// before the event is raised.
    /// </summary>
    private void Speak(string text) =>
        AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, text));

    /// <summary>
    /// Raises the alert event and then also speaks the same text.
    /// </summary>
    private void Announce(string text)
    {
        AlertRequested?.Invoke(text);
        Speak(text);
    }

    public FarkleView? View { get; private set; }
    public long Version { get; private set; }
    public int SelectedMask { get; private set; }
    public bool IsLocal => _online is null;
    public bool IsSpectator { get; }
    /// <summary>
    /// Local games are always current. Online, the session's latest snapshot must still carry the
    /// same match and viewer; once it moves on, commands stop and CaptureOnlineView clears View.
    /// </summary>
    public bool IsCurrentSession =>
        IsLocal || (_current() && _online?.FarkleSnapshot?.View is { } view && view.MatchId == _match && view.ViewerId == _viewer);
    /// <summary>
    /// Online, the connection must be Connected, must not be recovering, and the last error must
    /// not be one of the three listed session errors.
    /// </summary>
    private bool Connected =>
        IsLocal || (_online is { ConnectionState: SessionConnectionState.Connected, IsRecoveringFromInterruption: false }
            && _online.LastError is not (PlatformSession.DestinationChanged or PlatformSession.ConnectionInterrupted or PlatformSession.ConnectionLost));
    public bool IsBusy => _busy;
    /// <summary>
    /// In local mode _online is null, so each null-conditional session check passes (null != true
    /// is true, a null pending command is null). Only visibility, busy and spectator status then
    /// matter.
    /// </summary>
    private bool CanAct => _online?.PrivatePlaySuspended != true && _visible && !_busy && IsCurrentSession && Connected && !IsSpectator
                           && _online?.PendingCommand is null && _online?.IsSending != true;
    /// <summary>
    /// -1 when there is no view or the viewer holds no seat, as for a spectator.
    /// </summary>
    public int ViewerSeat => View is null
        ? -1
        : View.Players.FirstOrDefault(player => player.ParticipantId == _viewer)?.SeatIndex ?? -1;
    /// <summary>
    /// Unlike OwnTurn, this also requires every CanAct gate, so it can be false on the viewer's own
    /// turn while a command is pending.
    /// </summary>
    public bool CanPlay => CanAct && View?.Status == FarkleStatuses.Active
                                  && View.TurnPlayerId == _viewer;
    public bool OwnTurn => View is { Status: FarkleStatuses.Active } view && !IsSpectator
                                                                          && view.TurnPlayerId == _viewer;
    /// <summary>
    /// While the game is active, a spectator always counts as watching another player's turn.
    /// </summary>
    public bool IsOtherTurn => _visible && IsCurrentSession && View is { Status: FarkleStatuses.Active }
        && (IsSpectator || View.TurnPlayerId != _viewer);
    /// <summary>
    /// Shown only online, when not recovering and not busy, and only if the connection is down or a
    /// command is still unconfirmed.
    /// </summary>
    public bool ShowRetry => _online?.IsRecoveringFromInterruption != true &&
                             !IsLocal && IsCurrentSession && !_busy &&
                             (!Connected || _online?.PendingCommand is not null);
    public bool Reveals => OnlineFarkleRules.Reveals(View?.RulesVersion);
    /// <summary>
    /// Empty unless the rules version reveals dice; otherwise it lists each legal Select move with
    /// text describing its dice.
    /// </summary>
    public IReadOnlyList<FarkleChoice> Choices =>
        View is null || !Reveals
            ? []
            : [.. View.LegalPlays
                .Where(move => move.Kind == FarkleMoveKind.Select)
                .Select(move => new FarkleChoice(move, FarkleText.Describe(View.Dice, move.Mask)))];
    public string RevealText => View is { RevealPending: true, Status: FarkleStatuses.Active }
        ? View.TurnPlayerId == _viewer
            ? L.Farkle_RevealingOwn
            : L.Farkle_Revealing
        : UiText.Empty;
    /// <summary>
    /// Zero when the selection overlaps held dice. For example, HeldMask 0b000011 and SelectedMask
    /// 0b000101 share bit 0, so the result is 0 rather than a score.
    /// </summary>
    public int SelectionPoints => View is null || (SelectedMask & View.HeldMask) != 0
        ? 0
        : FarkleScoring.Score(View.Dice, SelectedMask);
    public bool IsLegal(FarkleMove move) => View?.LegalPlays.Contains(move) == true;
    /// <summary>
    /// 50 when the current player's banked points are zero, otherwise 30. A first-time banker
    /// therefore needs 50.
    /// </summary>
    public int MinimumBank => View is { Players: var players }
                              && players[View.CurrentPlayer].Points == 0
        ? 50
        : 30;
    /// <summary>
    /// Below the minimum it reports the shortfall: TurnPoints 20 against a minimum of 30 yields
    /// BankMinimum(30, 10).
    /// </summary>
    public string BankDescription => View is null || View.Status != FarkleStatuses.Active
        ? UiText.Empty
        : View.TurnPoints >= MinimumBank
            ? L.Farkle_CanBank(View.TurnPoints)
            : L.Farkle_BankMinimum(MinimumBank, MinimumBank - View.TurnPoints);
    public string LastOutcome
    {
        get
        {
            // Any move kind other than Roll or Bank is worded as a keep. Zero values are dropped
            // from the rolled list, matching Die's treatment of 0 as unrolled.
            if (View?.LastAction is not { Play: { } play } action) return UiText.Empty;
            return PlayerName(action.Player) + UiText.LabelSeparator + (play.Kind switch
            {
                FarkleMoveKind.Roll => (action.Golden ? L.Farkle_GoldenRoll : L.Farkle_RollPrefix)
                    + string.Join(L.Common_ListSeparator, (action.Rolled ?? []).Where(value => value > 0))
                    + (action.Farkled ? L.Farkle_LostRoll(action.Points) : UiText.Empty),
                FarkleMoveKind.Bank => L.Farkle_Banked(action.Points),
                _ => L.Farkle_Kept(action.Points) + (action.HotDice ? L.Farkle_AllHeld : UiText.Empty)
            });
        }
    }
    /// <summary>
    /// Priority order: session changed, then local, then an unconfirmed command, then the
    /// connection state.
    /// </summary>
    public string ConnectionStatus => IsCurrentSession
        ? IsLocal
            ? L.Farkle_Local
            : _online?.PendingCommand is not null
                ? L.Farkle_Confirming
                : Connected ? L.Farkle_Connected : L.Farkle_Disconnected
        : L.Farkle_SessionChanged;
    public string? ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    public string Status
    {
        get
        {
            if (View is null)
                return L.Farkle_Unavailable;
            // Terminal statuses are checked first. In an active game the checks go in order: the
            // viewer has withdrawn, it is someone else's turn, then the phase decides the prompt.
            // A completed game with more than one winner that includes the viewer reads as a tie.
            return View.Status switch
            {
                FarkleStatuses.Pending => L.Farkle_Waiting,
                FarkleStatuses.Cancelled => L.Farkle_Cancelled,
                FarkleStatuses.Completed => View.WinnerIds.Contains(_viewer)
                    ? View.WinnerIds.Count > 1 ? L.Farkle_Tied : L.Farkle_Won
                    : L.Farkle_WinnerStatus + string.Join(L.Common_ListSeparator, View.Players
                        .Where(player => View.WinnerIds.Contains(player.ParticipantId))
                        .Select(player => PlayerName(player.SeatIndex))),
                _ when ViewerSeat >= 0 && View.Players[ViewerSeat].Withdrawn => L.Farkle_WithdrawnStatus,
                _ when View.TurnPlayerId != _viewer => L.Farkle_Turn(PlayerName(View.CurrentPlayer)),
                _ when View.Phase == FarklePhases.Roll => L.Farkle_YourRoll,
                _ when View.Phase == FarklePhases.Keep => Reveals ? L.Farkle_ChooseRevealed : L.Farkle_ChooseGroup,
                _ => L.Farkle_BankOrRoll
            };
        }
    }
    public string Prompt
    {
        get
        {
            // An inactive game or a withdrawn viewer falls back to Status. On other players' turns
            // the prompt is empty, and only the Roll phase has its own wording.
            if (View is not { Status: FarkleStatuses.Active } view || ViewerSeat >= 0
                && view.Players[ViewerSeat].Withdrawn)
                return Status;
            return view.TurnPlayerId != _viewer
                ? UiText.Empty
                : view.Phase == FarklePhases.Roll ? L.Farkle_RollSix : Status;
        }
    }
    /// <summary>
    /// A loss is reported through TableResult.For. Its first argument is true only when the viewer
    /// is seated and not spectating, so onlookers receive a different result than players.
    /// </summary>
    public TableResult? Result => View is null
        ? null
        : View.Status switch
        {
            FarkleStatuses.Cancelled => new(TableOutcome.Ended, Status),
            FarkleStatuses.Completed when View.WinnerIds.Contains(_viewer) =>
                View.WinnerIds.Count > 1
                    ? new(TableOutcome.Draw, L.Farkle_SharedLead + WinnerNames(View))
                    : new(TableOutcome.Won),
            FarkleStatuses.Completed => TableResult.For(
                ViewerSeat >= 0 && !IsSpectator,
                false,
                L.Farkle_Winner + WinnerNames(View)),
            _ => null
        };

    private string WinnerNames(FarkleView view) =>
        string.Join(L.Common_ListSeparator, view.Players
            .Where(player => view.WinnerIds.Contains(player.ParticipantId))
            .Select(player => PlayerName(player.SeatIndex)));

    /// <summary>
    /// With no view the target defaults to 1000 and turn points to 0. Each die is labelled by Die
    /// with its index.
    /// </summary>
    public string StateDescription =>
        Status + L.Farkle_StateTotals(View?.Target ?? 1000, View?.TurnPoints ?? 0)
        + BankDescription + L.Farkle_DicePrefix + string.Join(L.Common_ListSeparator, (View?.Dice ?? []).Select(Die))
        + ". " + (Choices.Count > 0 ? L.Farkle_GroupsPrefix + string.Join(L.Common_ListSeparator, Choices.Select(choice => choice.Text)) + ". " : UiText.Empty)
        + string.Join(". ", (View?.Players ?? []).Select(Banked));
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    public event Action? LeaveRequested;
    public event Action<FarkleSavedState>? LocalSaved;

    /// <summary>
    /// Throws ArgumentException when the session holds no Farkle snapshot; match, viewer, view and
    /// version all come from that snapshot.
    /// </summary>
    public FarkleGameViewModel(
        PlatformSession online,
        IUserDialogs dialogs,
        Func<bool> current,
        Action<Action> dispatch)
    {
        _online = online;
        _dialogs = dialogs;
        _current = current;
        _dispatch = dispatch;
        IsSpectator = online.IsSpectating;
        var snapshot = online.FarkleSnapshot
                       ?? throw new ArgumentException("The session holds no game snapshot.", nameof(online));
        View = snapshot.View;
        Version = snapshot.Version;
        _match = View.MatchId;
        _viewer = View.ViewerId;
    }

    /// <summary>
    /// Restores a saved game when one is given, otherwise starts a new game with count players. The
    /// first view is observed with no last action.
    /// </summary>
    public FarkleGameViewModel(int count, IUserDialogs dialogs, Action<Action> dispatch,
        FarkleSavedState? saved = null)
    {
        _dialogs = dialogs;
        _dispatch = dispatch;
        _current = () => true;
        _match = Guid.NewGuid();
        _viewer = Guid.NewGuid();
        _local = saved is null ? new(count) : FarkleGame.Restore(saved);
        View = Observe(null);
    }

    /// <summary>
    /// Leave runs first so a repeated Enter does not subscribe twice. _audioReady is still false
    /// from Leave while CaptureOnlineView catches up, so any catch-up snapshot is not announced.
    /// </summary>
    public void Enter()
    {
        Leave();
        _visible = true;
        _lifetime = new();
        if (_online is not null) _online.Changed += OnChanged;
        CaptureOnlineView();
        _audioReady = Connected;
        BeginLocalReveal();
        LocalBot();
    }

    /// <summary>
    /// Bumping _visit makes in-flight awaits discard their results, and cancelling the token ends
    /// the reveal and bot loops. _busy is cleared so a later Enter starts unblocked.
    /// </summary>
    public void Leave()
    {
        _visible = false;
        _audioReady = false;
        _visit++;
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        if (_online is not null) _online.Changed -= OnChanged;
        _busy = false;
    }

    public void AccountChanged() => OnChanged();

    private void OnChanged() => _dispatch(CaptureSnapshot);

    /// <summary>
    /// In local mode _online is null, so neither snapshot branch applies; the method only refreshes
    /// _audioReady and raises change notifications.
    /// </summary>
    private void CaptureOnlineView()
    {
        if (!IsCurrentSession)
        {
            View = null;
            SelectedMask = 0;
            _audioReady = false;
            Raise();
            return;
        }
        // At an unchanged version only the player list is refreshed, keeping the rest of the
        // current view.
        if (View is not null && _online?.FarkleSnapshot is { } metadata && metadata.Version == Version)
            View = View with { Players = metadata.View.Players };
        // Only strictly newer versions replace the view; equal or older snapshots are ignored
        // apart from the player refresh above.
        if (_online?.FarkleSnapshot is { } snapshot && snapshot.Version > Version) {
            ReplaceView(snapshot.View);
            Version = snapshot.Version;
        }
        _audioReady = Connected;
        Raise();
    }

    /// <summary>
    /// The selection is cleared whenever the last action's sequence differs. Speech and sound
    /// happen only when the sequence increases. Otherwise a higher RevealStage in the Keep phase
    /// with an unchanged sequence is spoken as a reveal step.
    /// </summary>
    private void ReplaceView(FarkleView next)
    {
        var previous = View;
        View = next;
        if (next.LastAction?.Sequence != previous?.LastAction?.Sequence)
            SelectedMask = 0;
        if (_visible && _audioReady && Connected && next.LastAction is { } action
            && action.Sequence > (previous?.LastAction?.Sequence ?? 0)) {
            var name = PlayerName(action.Player);
            var intro = name + UiText.LabelSeparator;
            var detail = action.Play?.Kind == FarkleMoveKind.Roll
                ? (action.Golden ? L.Farkle_RolledGolden : L.Farkle_Rolled)
                  + string.Join(L.Common_ListSeparator, (action.Rolled ?? []).Where(value => value > 0))
                : action.Play?.Kind == FarkleMoveKind.Select
                    ? L.Farkle_KeptGroup(action.Points)
                    : action.Play?.Kind == FarkleMoveKind.Bank
                        ? L.Farkle_Banked(action.Points)
                        : action.Kind == nameof(FarkleActionKind.Resign) ? L.Farkle_Withdrew : UiText.Empty;
            // Suffix priority: a farkle first, then a pending reveal, then all dice held, which
            // applies only after a Select.
            detail += action.Farkled ? L.Farkle_LostTurn(action.Points)
                : next.RevealPending ? L.Farkle_MoreReveal
                : action.HotDice && action.Play?.Kind == FarkleMoveKind.Select ? L.Farkle_AllHeld : "";
            Speak(intro + detail + ". " + Status);
            // The sound plan compares two views, so the first view after a null one gets speech
            // but no sound.
            if (previous is not null)
                SoundRequested?.Invoke(AdditionalGameSoundPlan.Farkle(previous, next));
        }
        else if (_visible && _audioReady && previous is not null && next.Phase == FarklePhases.Keep
                 && next.RevealStage > previous.RevealStage
                 && next.LastAction?.Sequence == previous.LastAction?.Sequence)
            Speak(DescribeReveal(previous, next));
    }

    /// <summary>
    /// For the player whose turn it is, this names Select groups whose masks were not legal before.
    /// Otherwise it names dice whose hidden bit cleared: previous HiddenMask 0b001100 and next
    /// 0b000100 reveal index 3, so next.Dice[3] is spoken.
    /// </summary>
    private string DescribeReveal(FarkleView previous, FarkleView next)
    {
        if (next.TurnPlayerId == _viewer && !IsSpectator) {
            var before = previous.LegalPlays.Select(move => move.Mask).ToHashSet();
            var groups = next.LegalPlays
                .Where(move => move.Kind == FarkleMoveKind.Select && !before.Contains(move.Mask))
                .Select(move => FarkleText.Describe(next.Dice, move.Mask))
                .ToArray();
            if (groups.Length > 0)
                return L.Farkle_GroupsAppeared + string.Join(L.Common_ListSeparator, groups)
                       + (next.RevealPending ? "" : L.Farkle_RevealDoneSuffix);
        }
        var values = Enumerable.Range(0, 6)
            .Where(i => (previous.HiddenMask & 1 << i) != 0 && (next.HiddenMask & 1 << i) == 0)
            .Select(i => next.Dice[i]).ToArray();
        return values.Length > 0
            ? L.Farkle_DieAppeared + string.Join(L.Common_ListSeparator, values) + (next.RevealPending ? "" : L.Farkle_RevealDoneSuffix)
            : L.Farkle_RevealDone;
    }

    public string SummaryDescription => View is null
        ? L.Farkle_Unavailable
        : string.Join(L.Common_ListSeparator, View.Players.Select(Summary))
          + L.Farkle_SummaryTotals(View.Target, View.TurnPoints);

    /// <summary>
    /// The viewer's name is wrapped in the self form, falling back to "you". Other players without
    /// a name get a numbered label from seat + 1.
    /// </summary>
    public string PlayerName(int seat)
    {
        var player = View?.Players.FirstOrDefault(candidate => candidate.SeatIndex == seat);
        return player is null ? L.Farkle_Player(seat + 1)
            : player.ParticipantId == _viewer ? L.Farkle_SelfName(player.DisplayName ?? L.Common_You)
            : player.DisplayName ?? L.Farkle_Player(seat + 1);
    }

    /// <summary>
    /// Checks run in order. On another player's turn it only speaks. Under reveal rules any index
    /// from 0 to 5 is described, never toggled. Otherwise a legal unheld die toggles its bit: index
    /// 2 flips 0b000100.
    /// </summary>
    public void SelectDie(int index)
    {
        if (IsOtherTurn) Speak(L.Farkle_NotYourTurn);
        else if (Reveals && View is { } revealing && index is >= 0 and <= 5) Speak(Describe(revealing, index));
        else if (!CanPlay || View is not { Phase: FarklePhases.Keep or FarklePhases.Free } view
                          || index is < 0 or > 5
                          || (view.HeldMask & 1 << index) != 0)
            return;
        else {
            SelectedMask ^= 1 << index;
            Raise();
            Speak(SelectedMask == 0
                ? L.Farkle_SelectionCleared
                : SelectionPoints > 0 ? L.Farkle_SelectedPoints(SelectionPoints) : L.Farkle_SelectionInvalid);
        }
    }

    /// <summary>
    /// Hidden, unrolled and held dice are reported first. For a free die it lists the choices
    /// containing it, or a no-group note when the viewer can play in the Keep phase.
    /// </summary>
    private string Describe(FarkleView view, int index)
    {
        if ((view.HiddenMask & 1 << index) != 0) return L.Farkle_DieHidden(index + 1);
        if (view.Dice[index] == 0) return L.Farkle_DieUnrolled(index + 1);
        if ((view.HeldMask & 1 << index) != 0)
            return L.Farkle_DieHeld(index + 1, view.Dice[index]);
        var choices = Choices.Where(choice => (choice.Move.Mask & 1 << index) != 0)
            .Select(choice => choice.Text).ToArray();
        return $"{L.Farkle_DieValue(index + 1, view.Dice[index])}{(choices.Length == 0 ? CanPlay && view.Phase == FarklePhases.Keep ? L.Farkle_NoGroup : "" : L.Farkle_Within + string.Join(L.Common_ListSeparator, choices) + L.Farkle_ChooseButtons)}";
    }

    public void ClearSelection() { SelectedMask = 0; Raise(); }

    /// <summary>
    /// A non-Select move is refused while dice are selected. Local plays apply immediately and then
    /// give the bots a chance to move; online plays go through MutateAsync.
    /// </summary>
    public async Task PlayAsync(FarkleMove play)
    {
        if (play.Kind == FarkleMoveKind.Roll && IsOtherTurn)
            Speak(L.Farkle_NotYourTurn);
        else if (CanPlay && IsLegal(play) && (SelectedMask == 0 || play.Kind == FarkleMoveKind.Select)) {
            if (_local is not null) {
                Accept(_local.Play(play));
                LocalBot();
            } else
                await MutateAsync(new FarkleAction(FarkleActionKind.Play, play));
        }
    }

    /// <summary>
    /// The visit is captured before sending. Errors are announced and _busy is reset only if the
    /// same visit is still showing, and the finally block recaptures the session view to pick up
    /// the outcome.
    /// </summary>
    private async Task MutateAsync(FarkleAction action)
    {
        if (!CanAct || _online is null) return;
        var visit = _visit;
        _busy = true;
        Raise();
        try {
            var result = await _online.SendFarkleActionAsync(action);
            if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess)
                Announce(OnlineText.CommandError(result.ErrorCode) ?? L.Farkle_NotConfirmed);
        } catch (Exception exception) {
            if (_visible && visit == _visit) Announce(OnlineText.Error(exception));
        } finally {
            if (_visible && visit == _visit) { _busy = false; CaptureOnlineView(); }
        }
    }

    /// <summary>
    /// Resends a pending command if there is one, otherwise refreshes from the server, using the
    /// same visit guard as MutateAsync.
    /// </summary>
    public async Task RetryAsync()
    {
        if (!_visible || _busy || !IsCurrentSession || _online is null) return;
        var visit = _visit;
        _busy = true;
        Raise();
        try {
            if (_online.PendingCommand is not null)
                await _online.SendPendingCommandAsync();
            else
                await _online.RefreshAsync();
        } catch (Exception exception) { if (_visible && visit == _visit) Announce(OnlineText.Error(exception)); }
        finally { if (_visible && visit == _visit) { _busy = false; CaptureOnlineView(); } }
    }

    /// <summary>
    /// Waits up to 50 polls of 100 ms, about five seconds, for an in-flight command to finish
    /// before asking to leave. _exiting blocks overlapping calls.
    /// </summary>
    public async Task LeaveAsync()
    {
        if (!_visible || _exiting) return;
        _exiting = true;
        try {
            for (var i = 0; i < 50 && _busy && _visible; i++) await Task.Delay(100);
            await ConfirmAndLeaveAsync();
        } finally { _exiting = false; }
    }

    /// <summary>
    /// Counts a withdrawal only for the viewer, because Withdrawn checks the participant id.
    /// </summary>
    private bool LeftTable => View?.Status is FarkleStatuses.Completed or FarkleStatuses.Cancelled
        || View?.Players.Any(Withdrawn) == true;

    /// <summary>
    /// Finished or spectating online games leave without a dialog. Otherwise the user confirms,
    /// then an unsent decline or resign is sent and a withdrawal is requested if the table is still
    /// not left. LeaveRequested fires only once leaving has taken effect.
    /// </summary>
    private async Task ConfirmAndLeaveAsync()
    {
        if (!_visible || _busy) return;
        var visit = _visit;
        var finished = IsSpectator || !IsCurrentSession
            || View?.Status is FarkleStatuses.Completed or FarkleStatuses.Cancelled
            || View?.Players.Any(Withdrawn) == true;
        // pending means an online game still in progress with a live connection. canSend is
        // captured before the dialog, so a command started meanwhile does not trigger a second
        // send.
        var pending = !IsLocal && !finished && Connected;
        var canSend = pending && _online?.PendingCommand is null && _online?.IsSending != true;
        if (finished && !IsLocal) {
            if (IsSpectator && IsCurrentSession && _online is not null)
                await _online.LeaveSpectatingAsync();
            if (_visible && visit == _visit) LeaveRequested?.Invoke();
            return;
        }
        bool confirmed;
        _busy = true;
        Raise();
        try {
            confirmed = await _dialogs.ConfirmAsync(
                L.Farkle_LeaveTitle,
                IsLocal ? L.Farkle_LeavePractice
                    : pending ? View?.Status == FarkleStatuses.Pending ? L.Farkle_LeaveWaiting : L.Farkle_LeavePlaying
                    : finished ? L.Farkle_LeaveFinished : L.Farkle_LeaveOffline,
                L.Farkle_Yes, L.Farkle_No);
        } finally { if (visit == _visit) { _busy = false; Raise(); } }
        if (!confirmed || !_visible || visit != _visit) return;
        if (!IsCurrentSession) { LeaveRequested?.Invoke(); return; }
        if (canSend)
            await MutateAsync(new(View?.Status == FarkleStatuses.Pending
                ? FarkleActionKind.Decline : FarkleActionKind.Resign));
        // LeftTable is re-read after the resign or decline, so the withdrawal is skipped when that
        // command already took effect.
        if (pending && _online is not null && !LeftTable) {
            try { await _online.WithdrawAsync(); }
            catch (Exception exception) { if (_visible && visit == _visit) Announce(OnlineText.Error(exception)); }
            if (_visible && visit == _visit) CaptureOnlineView();
        }
        if (IsSpectator && _online is not null)
            await _online.LeaveSpectatingAsync();
        // If the withdrawal has not been reflected yet, the view stays and the user is told it is
        // pending.
        if (!pending || LeftTable) LeaveRequested?.Invoke();
        else if (_visible && visit == _visit)
            Announce(L.Farkle_WithdrawalPending);
    }

    /// <summary>
    /// Starts at most one reveal loop per lifetime token and does nothing before Enter or when no
    /// reveal is pending.
    /// </summary>
    private void BeginLocalReveal()
    {
        if (_local is not { RevealPending: true } || _lifetime is null ||
            _revealToken == _lifetime.Token) return;
        _revealToken = _lifetime.Token;
        _ = CompleteLocalRevealAsync(_lifetime.Token);
    }

    /// <summary>
    /// Each step waits RevealStepMilliseconds, advances the reveal, observes with the same
    /// _localAction so ReplaceView takes its reveal branch, and saves. The token is cleared at the
    /// end only if it still belongs to this loop.
    /// </summary>
    private async Task CompleteLocalRevealAsync(CancellationToken token)
    {
        try {
            while (_local?.RevealPending == true) {
                await Task.Delay(OnlineFarkleRules.RevealStepMilliseconds, token);
                if (!_visible || token.IsCancellationRequested) return;
                if (_local.AdvanceReveal()) {
                    ReplaceView(Observe(_localAction));
                    LocalSaved?.Invoke(_local.Save());
                    Raise();
                }
            }
        } catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        finally { if (_revealToken == token) _revealToken = null; }
    }

    private void LocalBot()
    {
        if (_local is null || _botRunning || !_visible || _lifetime is null) return;
        _botRunning = true;
        CancellationToken token = _lifetime.Token;
        _ = BotLoopAsync(token);
    }

    /// <summary>
    /// Runs while seat 0, the viewer, is not the current player. It pauses 2 seconds before each
    /// bot move and waits in 300 ms steps for any reveal to finish. If the loop ends by
    /// cancellation while a new visit is active, finally restarts it, because Enter's own LocalBot
    /// call was blocked by _botRunning.
    /// </summary>
    private async Task BotLoopAsync(CancellationToken token)
    {
        try {
            while (!token.IsCancellationRequested && !_local!.Completed && _local.CurrentPlayer != 0) {
                await Task.Delay(2_000, token);
                if (token.IsCancellationRequested || !_visible) return;
                while (_local.RevealPending) {
                    await Task.Delay(300, token);
                    if (!_visible) return;
                }
                var players = View!.Players;
                var move = FarkleBot.Choose(_local.Observe(_match, Guid.Empty, players, _local.CurrentPlayer));
                Accept(_local.Play(move));
            }
        } catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        finally {
            _botRunning = false;
            if (_visible && _local?.Completed == false && _local.CurrentPlayer != 0 &&
                _lifetime is not null && token.IsCancellationRequested) LocalBot();
        }
    }

    /// <summary>
    /// Seat 0 is always the viewer's seat in the observed view, and every seat's player entry is
    /// built by Player.
    /// </summary>
    private FarkleView Observe(FarkleLastActionView? action)
    {
        var game = _local!;
        var players = Enumerable.Range(0, game.PlayerCount)
            .Select(Player).ToArray();
        return game.Observe(_match, _viewer, players, 0, null, action,
            action is null ? [] : [action]);
    }

    /// <summary>
    /// Locally Version doubles as the action sequence: Version 4 becomes sequence 5, which is
    /// higher than the previous action's, so ReplaceView announces it. Rejected plays change
    /// nothing.
    /// </summary>
    private void Accept(FarkleResult result)
    {
        if (!result.Accepted) return;
        var sequence = Version + 1;
        Version = sequence;
        ReplaceView(Observe(_localAction = new(
            sequence, nameof(FarkleActionKind.Play), result.Player,
            result.Play, result.Rolled, result.Points,
            result.Farkled, result.HotDice)));
        LocalSaved?.Invoke(_local!.Save());
        Raise();
        BeginLocalReveal();
    }

    /// <summary>
    /// Hidden dice read as coming soon, 0 reads as unrolled, and other values are marked held or
    /// available from HeldMask.
    /// </summary>
    private string Die(int value, int index) => L.Farkle_DiePrefix(index + 1) + ((View!.HiddenMask & 1 << index) != 0 ? L.Farkle_Soon
        : value == 0 ? L.Farkle_Unrolled : $"{value}" + ((View.HeldMask & 1 << index) != 0 ? L.Farkle_HeldSuffix : L.Farkle_AvailableSuffix));
    private string Banked(FarklePlayerView player) =>
        L.Farkle_BankedPlayer(PlayerName(player.SeatIndex), player.Points);
    private void CaptureSnapshot()
    {
        if (_visible) CaptureOnlineView();
    }
    private string Summary(FarklePlayerView player) =>
        L.Farkle_PlayerPoints(PlayerName(player.SeatIndex), player.Points)
        + (player.Withdrawn ? L.Farkle_WithdrawnSuffix : UiText.Empty);
    private bool Withdrawn(FarklePlayerView player) =>
        player.ParticipantId == _viewer && player.Withdrawn;

    /// <summary>
    /// Seat 0 uses the viewer's id and the "you" label. Other seats get a Guid built from the seat
    /// number and a bot label.
    /// </summary>
    private FarklePlayerView Player(int seat) => new(
        seat == 0 ? _viewer : new(seat, 0, 0, new byte[8]), seat, seat != 0, true, false, 0,
        seat == 0 ? L.Common_You : L.Farkle_Bot(seat));
}
