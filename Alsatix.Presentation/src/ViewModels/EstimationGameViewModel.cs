/*
 * Drives one Estimation card table, either online through a PlatformSession or offline against
 * bots through a local EstimationGame, and turns its state into the text, sounds and commands the
 * page uses. Online, each session Changed notification is routed through the dispatch delegate to
 * RefreshOnline, which adopts only snapshots with a higher Version and passes them to ApplyOnline
 * for announcements and sounds. Offline, each accepted move bumps Version and builds a synthetic
 * last action; ReadLocal rebuilds the view, and the result goes through the same ApplyOnline path
 * before LocalSaved is raised. Enter and Leave bracket a visit: Leave increments _visit and
 * cancels _lifetime, so async sends, dialogs and the bot loop drop any result that belongs to an
 * earlier visit.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Estimation;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// La table d'Estimation, en ligne ou en local contre des robots.
/// </summary>
public sealed class EstimationGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Null means a local game; IsLocal is derived solely from this field.
    /// </summary>
    private readonly PlatformSession? _online;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Asked by IsCurrentSession whether this page still belongs to the active table; the local
    /// constructor makes it always return true.
    /// </summary>
    private readonly Func<bool> _current;
    /// <summary>
    /// OnOnlineChanged hands its refresh to this delegate instead of running it directly.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// The match and viewer ids are fixed at construction, from the first snapshot online or as new
    /// random Guids locally. IsCurrentSession compares later snapshots against them.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    /// <summary>
    /// Set only by the local constructor; every local path uses it together with _local is not null
    /// checks.
    /// </summary>
    private EstimationGame? _local;
    /// <summary>
    /// Created by Enter and cancelled and disposed by Leave; the bot loop watches its token.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    /// <summary>
    /// Completed by RequestNextRoundAsync or by Leave to cut short the bot loop's pause between
    /// rounds.
    /// </summary>
    private TaskCompletionSource? _skipPause;
    private bool _visible;
    /// <summary>
    /// True while a send, retry or leave dialog is in progress; it blocks CanAct and
    /// LeaveCurrentAsync.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set to Connected only at the end of RefreshOnline, after ApplyOnline has run, so the refresh
    /// that Enter triggers updates the view without announcing the action that happened while the
    /// page was hidden.
    /// </summary>
    private bool _audioReady;
    /// <summary>
    /// Keeps EnsureLocalBot from running two loops at once.
    /// </summary>
    private bool _botRunning;
    private bool _exiting;
    /// <summary>
    /// Incremented by every Leave; async methods capture it and ignore their own completion if it
    /// changed meanwhile.
    /// </summary>
    private long _visit;
    /// <summary>
    /// TickCount64 at which the current round-over view appeared; NextRoundSeconds counts its ten
    /// seconds down from here.
    /// </summary>
    private long _roundEndedAt;

    /// <summary>
    /// Empty when there is no view, for example after RefreshOnline has cleared it for a stale
    /// session.
    /// </summary>
    public IEnumerable<TablePlayerIdentity> TablePlayers =>
        View?.Players.Select(Identity) ?? [];

    /// <summary>
    /// Nombre d'un siege, enrichi de son identite et de son pays.
    /// </summary>
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        // When no player holds the seat, every nullable field below is null and the comparison
        // with _viewer is false, so seat 2 falls back to the label L.NinetyNine_Player(3).
        EstimationPlayerView? player
            = View?.Players.FirstOrDefault(item => item.SeatIndex == seat);
        return TablePlayerIdentity.Create(
            player?.DisplayName,
            player?.CountryCode,
            player?.ParticipantId == _viewer
                ? L.Common_You
                : L.NinetyNine_Player(seat + 1),
            player?.ParticipantId == _viewer,
            PlayerName(seat),
            player?.Champion);
    }

    private TablePlayerIdentity Identity(EstimationPlayerView player)
        => SeatIdentity(player.SeatIndex);
    private void Announce(string? text)
    {
        // Blank text is dropped, so a Describe result with no parts produces no announcement.
        if (!string.IsNullOrWhiteSpace(text))
        {
            AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, text));
        }
    }


    /// <summary>
    /// Erreur transitoire affichee au joueur. L'annonce est aussi diffusee,
    /// mais ces erreurs ne doivent pas devenir le texte de resultat du jeu.
    /// </summary>
    public event Action<string>? AlertRequested;

    /// <summary>
    /// The alert goes to AlertRequested and is also spoken through Announce.
    /// </summary>
    private void Alert(string text)
    {
        AlertRequested?.Invoke(text);
        Announce(text);
    }

    public EstimationView? View { get; private set; }
    public long Version { get; private set; }
    public bool IsLocal => _online is null;

    public bool IsSpectator { get; }

    /// <summary>
    /// La vue appartient encore à la table/session actuellement active.
    /// Une page Cards conservée derrière un nouveau match ne doit plus
    /// envoyer ses coups ni reprendre la partie.
    /// </summary>
    public bool IsCurrentSession => IsLocal
        || (_current() && _online?.EstimationSnapshot?.View is { } online
            && online.MatchId == _match && online.ViewerId == _viewer);

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so everything after IsLocal applies only online: the
    /// session must be connected, not recovering, and its last error must not be one of the three
    /// listed. A null LastError passes the pattern.
    /// </summary>
    private bool Connected => IsLocal
        || _online?.ConnectionState == SessionConnectionState.Connected
        && !_online.IsRecoveringFromInterruption
        && _online.LastError
            is not PlatformSession.ConnectionLost
            and not Messages.ReconnectFailed
            and not Messages.SignedOut;

    public bool IsBusy => _busy;

    /// <summary>
    /// Locally the null-conditional checks on _online all pass, so only visibility, _busy and the
    /// spectator flag matter there.
    /// </summary>
    private bool CanAct => _online?.PrivatePlaySuspended != true
        && _visible
        && !_busy
        && IsCurrentSession
        && Connected
        && !IsSpectator
        && _online?.PendingCommand is null
        && _online?.IsSending != true;

    private EstimationPlayerView? Viewer
        => View?.Players.FirstOrDefault(player => player.ParticipantId == _viewer);

    /// <summary>
    /// -1 when the viewer has no seat, such as a spectator.
    /// </summary>
    public int ViewerSeat => Viewer?.SeatIndex ?? -1;
    private bool Withdrawn => Viewer?.Withdrawn ?? false;
    /// <summary>
    /// Requires Playing status, the viewer holding the turn and not having withdrawn; every
    /// move-related property builds on this.
    /// </summary>
    private bool MyTurn => View is { Status: SessionState.Playing } state
        && state.TurnPlayerId == _viewer && !Withdrawn;

    public bool CanPlay => CanAct && MyTurn;
    public string Phase => View?.Phase ?? SessionState.None;

    /// <summary>
    /// The View! is reached only after MyTurn has shown View is non-null.
    /// </summary>
    public bool Choosing => MyTurn && !IsSpectator
        && Phase is EstimationGame.Calling or EstimationGame.Estimating
        && View!.LegalMoves.Count > 0;

    /// <summary>
    /// Only online: shown when the connection is down or a command is still pending, but not while
    /// the session is already recovering by itself or during a send.
    /// </summary>
    public bool ShowRetry => _online?.IsRecoveringFromInterruption != true
        && !IsLocal && IsCurrentSession
        && !_busy && (!Connected || _online?.PendingCommand is not null);

    public IReadOnlyList<NinetyNineCardView> Hand => View?.Hand
        ?? Array.Empty<NinetyNineCardView>();

    public IReadOnlyList<EstimationMove> LegalMoves => MyTurn
        ? View!.LegalMoves
        : Array.Empty<EstimationMove>();

    public bool CanPass => LegalMoves.Contains(EstimationMove.Pass);

    /// <summary>
    /// A card is marked unplayable only during the viewer's own turn in the card-playing phase; at
    /// any other time every card counts as playable.
    /// </summary>
    public bool Playable(int cardId) => !MyTurn || Phase != EstimationGame.Playing
        || LegalMoves.Contains(EstimationMove.Card(cardId));

    public EstimationRoundScore? SettledRound => View is { Status: SessionState.RoundOver }
        ? View.LastRound : null;

    /// <summary>
    /// Locally the viewer may always skip the pause while visible; online it also needs CanAct and
    /// a server flag saying this viewer has not yet asked for the next round.
    /// </summary>
    public bool CanRequestNextRound => SettledRound is not null && !IsSpectator
        && !Withdrawn && (IsLocal
            ? _visible
            : CanAct && Viewer?.NextRoundReady == false);

    /// <summary>
    /// For example, 3,200 ms after the round ended this gives ceil((10,000 − 3,200) / 1000) = 7;
    /// past ten seconds Math.Max keeps it at 0.
    /// </summary>
    public int NextRoundSeconds => SettledRound is null ? 0
        : (int)Math.Ceiling(Math.Max(0L,
            10_000L
            - (Environment.TickCount64 - _roundEndedAt)) / 1000d);

    public string ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);

    /// <summary>
    /// Cases are tried in order, so the last arm covers Playing and any other status not listed
    /// above it.
    /// </summary>
    public string Status => View switch
    {
        null => L.NinetyNine_Unavailable,
        { Status: SessionState.Waiting } => L.NinetyNine_Waiting,
        { Status: SessionState.Cancelled } => L.NinetyNine_Cancelled,
        { Status: SessionState.Finished } view => view.WinnerIds.Contains(_viewer)
            ? L.NinetyNine_Won : L.NinetyNine_WinnerStatus(WinnerName),
        { Status: SessionState.RoundOver } view => L.Scopa_RoundOver(
            view.LastRound?.Round ?? view.Round),
        { } view => !Withdrawn && view.TurnPlayerId == _viewer
            ? L.Estimation_YourTurn : Withdrawn
                ? L.NinetyNine_EliminatedStatus
                : L.NinetyNine_Turn(PlayerName(view.CurrentPlayer))
    };

    /// <summary>
    /// Empty during normal play and the round summary, where other text is shown; a withdrawn
    /// player still sees the status.
    /// </summary>
    public string Prompt => View switch
    {
        null => Status,
        { Status: SessionState.RoundOver } => SessionState.None,
        { Status: SessionState.Playing } when Withdrawn => Status,
        { Status: SessionState.Playing } => SessionState.None,
        _ => Status
    };

    /// <summary>
    /// A loss is reported through TableResult.For with a flag telling whether the viewer held a
    /// seat as a player, together with the winner and scores.
    /// </summary>
    public TableResult? Result => View switch
    {
        { Status: SessionState.Cancelled } => new TableResult(TableOutcome.Ended, Status),
        { Status: SessionState.Finished } view => view.WinnerIds.Contains(_viewer)
            ? new TableResult(TableOutcome.Won, ScoreLine)
            : TableResult.For(ViewerSeat >= 0 && !IsSpectator, false,
                $"{L.NinetyNine_Winner(WinnerName)} · {ScoreLine}"),
        _ => null
    };

    /// <summary>
    /// Empty until the view names a winning seat.
    /// </summary>
    private string WinnerName => View?.Winner is { } seat ? ShortName(seat) : SessionState.None;

    /// <summary>
    /// Values 0 to 3 map to the four suits in the order listed; any other value, such as -1, means
    /// no trump.
    /// </summary>
    public static string TrumpName(int trump) => trump switch
    {
        0 => L.NinetyNine_Clubs,
        1 => L.NinetyNine_Diamonds,
        2 => L.NinetyNine_Hearts,
        3 => L.NinetyNine_Spades,
        _ => L.Estimation_NoTrump
    };

    public static string DescribeCall(int tricks, int trump)
        => L.Estimation_CallText(tricks, TrumpName(trump));

    /// <summary>
    /// Empty until a caller exists, which a negative Caller rules out.
    /// </summary>
    public string CallText => View is { Caller: >= 0 } view
        ? DescribeCall(view.CallTricks, view.Trump)
        : SessionState.None;

    /// <summary>
    /// Ce que le siege a ecrit a sa table au dernier enchere: l'annonce
    /// (tricks + atout), une passe, ou sa prise une fois montree.
    /// Vide avant l'enchere et pour celui qui n'a encore rien dit.
    /// </summary>
    public string Said(int seat)
    {
        // Only during Playing status does a seat say anything; a missing seat also yields empty
        // text.
        EstimationPlayerView? player = View?.Status == SessionState.Playing
            ? View.Players.FirstOrDefault(item => item.SeatIndex == seat) : null;
        if (player is null)
        {
            return SessionState.None;
        }
        // While calling, the caller shows the winning call and those who passed show a pass; while
        // estimating, the caller keeps the call and others show their estimate once it is 0 or
        // more. In card play nothing is shown.
        return View!.Phase switch
        {
            EstimationGame.Calling => seat == View.Caller
                ? CallText : player.Passed
                    ? L.Estimation_Pass : SessionState.None,
            EstimationGame.Estimating => seat == View.Caller
                ? CallText : player.Estimate >= 0
                    ? player.Estimate.ToString(UiText.Culture) : SessionState.None,
            _ => SessionState.None
        };
    }

    /// <summary>
    /// Le recapitulatif de la derniere donne en lignes structurees,
    /// celles qu'affiche le mode écrit accessible.
    /// </summary>
    public IReadOnlyList<EstimationRoundLine> RoundLines
        => SettledRound?.Seats.Select(seat => new EstimationRoundLine(
            ShortName(seat.Seat), seat.Estimate, seat.Tricks, seat.Points,
            seat.Total, seat.Caller, seat.Estimate == seat.Tricks)).ToArray()
            ?? Array.Empty<EstimationRoundLine>();

    /// <summary>
    /// Le recapitulatif de fin de donne: pour chaque siege, son estimation, le
    /// nombre de levees faites, les points gagnes ou perdus et le total.
    /// </summary>
    public string RoundDescription => SettledRound is { } round
        ? L.ScopaTable_RoundTitle(round.Round) + L.Common_ClauseSeparator
            + string.Join(L.Common_ClauseSeparator, round.Seats.Select(seat =>
                L.Estimation_RoundSeat(ShortName(seat.Seat), seat.Estimate,
                    seat.Tricks, seat.Points))) + L.Common_ClauseSeparator + ScoreLine
        : SessionState.None;

    public string ScoreLine => View is { } view
        ? L.Scopa_Score(string.Join(L.Common_ListSeparator, view.Players.Select(player =>
            L.Scopa_ScoreItem(ShortName(player.SeatIndex), player.Score)))) : SessionState.None;

    /// <summary>
    /// Falls back to the empty-table text when no card is on the trick.
    /// </summary>
    public string TrickLine => View is { Trick.Count: > 0 } view
        ? L.Estimation_OnTable(string.Join(L.Common_ListSeparator, view.Trick.Select(card =>
            L.Estimation_TrickCard(ShortName(card.Seat), DescribeCard(card.Card)))))
        : L.Estimation_TableEmpty;

    /// <summary>
    /// Each entry joins a short name to SeatDetail, and the whole list ends with a period.
    /// </summary>
    private string SeatsLine => View is { } view
        ? string.Join(L.Common_ListSeparator, view.Players.Select(player =>
            ShortName(player.SeatIndex) + " · " + SeatDetail(player))) + "."
        : SessionState.None;

    /// <summary>
    /// Le sous-titre d'un siege: son score lorsqu'il n'a pas encore annoncé,
    /// sinon ses levees faites, son estimation et son score.
    /// </summary>
    public static string SeatDetail(EstimationPlayerView p)
        => p.Estimate < 0
            ? L.EstimationTable_SeatPoints(p.Score)
            : L.EstimationTable_Seat(p.Tricks, p.Estimate, p.Score);

    /// <summary>
    /// Empty parts are filtered out, so before any call and outside card play only the seats line
    /// remains.
    /// </summary>
    public string SummaryDescription => View is { } view
        ? string.Join(" · ", new[]
        {
            view.Caller >= 0
                ? L.Estimation_CallerSet(ShortName(view.Caller), CallText)
                : SessionState.None,
            view.Phase == EstimationGame.Playing ? TrickLine : SessionState.None,
            SeatsLine
        }.Where(line => line.Length > 0))
        : L.NinetyNine_Unavailable;

    /// <summary>
    /// Combines status, the round badge and the summary into one spoken description.
    /// </summary>
    public string StateDescription => View is { } view
        ? Status + L.Common_ClauseSeparator
        + L.EstimationTable_Badge(view.Round, view.Rounds)
        + L.Common_ClauseSeparator + SummaryDescription
        : L.NinetyNine_Unavailable;

    public event Action<string>? AnnouncementRequested;
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    public event Action<EstimationCardShown>? CardShown;
    public event Action? LeaveRequested;
    public event Action<EstimationSavedState>? LocalSaved;

    /// <summary>
    /// Pause avant chaque coup d'un robot de la partie locale.
    /// </summary>
    public TimeSpan BotDelay { get; init; } = TimeSpan.FromMilliseconds(1200);

    /// <summary>
    /// Online construction throws ArgumentException when the session has no Estimation snapshot;
    /// match and viewer ids are frozen from that first snapshot.
    /// </summary>
    public EstimationGameViewModel(PlatformSession online, IUserDialogs dialogs,
        Func<bool> current, Action<Action> dispatch)
    {
        _online = online;
        _dialogs = dialogs;
        _current = current;
        _dispatch = dispatch;
        IsSpectator = online.IsSpectating;
        EstimationSnapshot snapshot = online.EstimationSnapshot
            ?? throw new ArgumentException(L.Errors_NoMatch, nameof(online));
        View = snapshot.View;
        Version = snapshot.Version;
        _match = View.MatchId;
        _viewer = View.ViewerId;
    }

    /// <summary>
    /// Local construction either starts a new game or restores a saved one; no session exists, so
    /// IsLocal is true.
    /// </summary>
    public EstimationGameViewModel(IUserDialogs dialogs, Action<Action> dispatch,
        EstimationSavedState? saved = null)
    {
        _dialogs = dialogs;
        _dispatch = dispatch;
        _current = () => true;
        _match = Guid.NewGuid();
        _viewer = Guid.NewGuid();
        _local = saved is null
            ? new EstimationGame()
            : EstimationGame.Restore(saved);
        // A null last action means the first ApplyOnline announces nothing for the initial state.
        View = ReadLocal(null);
    }

    /// <summary>
    /// Calling Leave first makes a repeated Enter safe: it unsubscribes, cancels the old lifetime
    /// and bumps _visit before a new visit starts.
    /// </summary>
    public void Enter()
    {
        Leave();
        _visible = true;
        _lifetime = new CancellationTokenSource();
        if (_online is not null) _online.Changed += OnOnlineChanged;
        // Restarts the ten-second countdown at every entry; ApplyOnline moves it only when a new
        // round-over transition arrives.
        _roundEndedAt = Environment.TickCount64;
        RefreshOnline();
        _audioReady = Connected;
        // Runs last, once _visible and _lifetime are set, because EnsureLocalBot returns early
        // without them.
        EnsureLocalBot();
    }

    /// <summary>
    /// Order matters: bumping _visit first makes any pending async continuation see a stale visit,
    /// and completing _skipPause wakes a paused bot loop so it can observe !_visible and stop.
    /// </summary>
    public void Leave()
    {
        _visible = false;
        _audioReady = false;
        _visit++;
        _skipPause?.TrySetResult();
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        if (_online is not null) _online.Changed -= OnOnlineChanged;
        // Cleared here because SendAsync and RetryAsync skip their own reset once the visit has
        // changed.
        _busy = false;
    }

    /// <summary>
    /// Appelé quand le prénom d'un joueur déjà affiché est confirmé par le serveur.
    /// </summary>
    public void AccountChanged() => OnOnlineChanged();

    private void OnOnlineChanged()
    {
        // The _visible check runs inside the dispatched action, because Leave may happen between
        // scheduling and running it.
        _dispatch(() =>
        {
            if (_visible)
            {
                RefreshOnline();
            }
        });
    }

    private void RefreshOnline()
    {
        // A page that no longer matches the active session drops its view and falls silent instead
        // of showing another match.
        if (!IsCurrentSession)
        {
            View = null;
            _audioReady = false;
            Raise();
            return;
        }
        // At an unchanged Version only the player list is replaced, so names and countries update
        // without replaying any action.
        if (View is not null && _online?.EstimationSnapshot is { } presentation
            && presentation.Version == Version)
        {
            View = View with { Players = presentation.View.Players };
        }
        // Only strictly newer versions are applied; equal or older snapshots are ignored.
        if (_online?.EstimationSnapshot is { } snapshot && snapshot.Version > Version)
        {
            ApplyOnline(snapshot.View);
            Version = snapshot.Version;
        }
        _audioReady = Connected;
        Raise();
    }

    private void ApplyOnline(EstimationView next)
    {
        EstimationView? previous = View;
        View = next;
        // Stamps the time only on the transition into round-over, so repeated round-over snapshots
        // do not restart the countdown.
        if (next.Status == SessionState.RoundOver
            && previous?.Status != SessionState.RoundOver)
        {
            _roundEndedAt = Environment.TickCount64;
        }
        // An action with a Sequence no higher than the previous one was already handled; with no
        // previous view the baseline is 0.
        if (next.LastAction is not { } action
            || action.Sequence <= (previous?.LastAction?.Sequence ?? 0))
        {
            return;
        }
        // Card animations run whenever the page is visible, even when announcements are suppressed
        // below.
        if (_visible && action.Move is { Kind: EstimationMoveKind.Card } played)
        {
            CardShown?.Invoke(new EstimationCardShown(
                action.Player, played.CardId, action.TrickWinner));
        }
        if (!_visible || !_audioReady || !Connected)
        {
            return;
        }
        Announce(Describe(action, previous, next));
        // Sounds are planned from the difference between two views, so the first view gets no
        // sounds.
        if (previous is not null)
        {
            SoundRequested?.Invoke(
                AdditionalGameSoundPlan.Estimation(previous, next));
        }
    }

    /// <summary>
    /// Builds one spoken line from the latest action: what the mover did, then the call, trick and
    /// round consequences, then a prompt when the turn comes to the viewer.
    /// </summary>
    private string Describe(EstimationLastActionView action, EstimationView? previous,
        EstimationView next)
    {
        // The viewer's own moves are not narrated back to them; Add skips them, while the result
        // lines further down are still added.
        bool own = next.Players.FirstOrDefault(player => player.SeatIndex == action.Player)
            ?.ParticipantId == _viewer;
        var parts = new List<string>();
        switch (action.Move)
        {
            case { Kind: EstimationMoveKind.Pass }:
                Add(L.Estimation_Pass);
                break;
            case { Kind: EstimationMoveKind.Call } call:
                // When this call settled the caller, the caller line added further down already
                // states it, so it is not repeated here.
                if (!action.CallerSet)
                {
                    Add(DescribeCall(call.Tricks, call.Trump));
                }
                break;
            case { Kind: EstimationMoveKind.Estimate } estimate:
                Add(estimate.Tricks.ToString(UiText.Culture));
                break;
            // Any remaining non-null move is treated as a played card.
            case { } move:
                Add(DescribeCard(OnlineEstimationRules.Card(move.CardId)));
                break;
            // Without a move only resign and next-round actions add text; other kinds fall through
            // with nothing.
            case null when action.Kind == nameof(EstimationActionKind.Resign):
                parts.Add(L.NinetyNine_Resigned(PlayerName(action.Player)));
                break;
            case null when action.Kind == nameof(EstimationActionKind.NextRound):
                parts.Add(L.Estimation_RoundStarted(next.Round));
                break;
        }
        void Add(string text) { if (!own) parts.Add(L.Race_BriefPlayer(ShortName(action.Player), text)); }
        // Announced whenever the bidding produced a caller, whoever moved.
        if (action.CallerSet && next.Caller >= 0)
        {
            parts.Add(L.Estimation_CallerSet(ShortName(next.Caller),
                DescribeCall(next.CallTricks, next.Trump)));
        }
        if (action.TrickWinner is int taker)
        {
            parts.Add(L.Estimation_TrickTo(ShortName(taker)));
        }
        if (action.RoundEnded && next.LastRound is { } ended)
        {
            parts.Add(L.NinetyNine_RoundEnded(ended.Round).Trim() + " · " + ScoreLine);
        }
        if (next.Status == SessionState.Finished)
        {
            parts.Add(Status);
        }
        else if (next.Status == SessionState.Playing)
        {
            // The prompt is spoken only when the turn has just reached the viewer, the phase
            // changed, or a trick just closed. If the viewer already held the turn in the same
            // phase and no trick ended, no prompt is repeated.
            bool bid = previous?.TurnPlayerId != _viewer
                    || previous.Phase != next.Phase || action.TrickWinner is not null;
            if (next.TurnPlayerId == _viewer && !Withdrawn && bid)
            {
                // During calling, when Pass is not among the legal moves, the viewer is told they
                // must call.
                parts.Add(next.Phase == EstimationGame.Calling
                && !next.LegalMoves.Contains(EstimationMove.Pass)
                    ? L.Estimation_MustCall
                    : L.Estimation_YourTurn);
            }
        }
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Le prénom d'un siège comme le serveur et les autres le voient, ou
    /// «Joueur&#160;N» tant qu'aucun prénom n'est arrivé.
    /// </summary>
    public string PlayerName(int seat)
    {
        EstimationPlayerView? player = View?.Players.FirstOrDefault(item => item.SeatIndex == seat);
        if (player is null)
        {
            return L.NinetyNine_Player(seat + 1);
        }
        // The viewer's own name is wrapped by L.NinetyNine_SelfName, falling back to the "you"
        // label when no name has arrived.
        return player.ParticipantId == _viewer
            ? L.NinetyNine_SelfName(player.DisplayName ?? L.Common_You)
            : player.DisplayName ?? L.NinetyNine_Player(seat + 1);
    }

    public string ShortName(int seat)
    {
        EstimationPlayerView? player = View?.Players.FirstOrDefault(item => item.SeatIndex == seat);
        if (player is null)
        {
            return L.NinetyNine_Player(seat + 1);
        }
        // Unlike PlayerName, the viewer is always shown as the "you" label here.
        return player.ParticipantId == _viewer ? L.Common_You : player.DisplayName ?? L.NinetyNine_Player(seat + 1);
    }

    public static string DescribeCard(NinetyNineCardView card)
        => NinetyNineGameViewModel.DescribeCard(card);

    /// <summary>
    /// Joue la carte lorsqu'elle est permise, sinon annonce la carte ou ce qui
    /// empêche de la jouer.
    /// </summary>
    public async Task ActivateCardAsync(int cardId)
    {
        // Ids that are not in the hand are ignored without any announcement.
        NinetyNineCardView? card = Hand.FirstOrDefault(item => item.Id == cardId);
        if (card is null)
        {
            return;
        }
        // Checks run from most general to most specific, so each message matches the first reason
        // the card cannot be played.
        if (View?.Status != SessionState.Playing || IsSpectator
            || Phase != EstimationGame.Playing)
        {
            Announce(DescribeCard(card));
        }
        else if (View.TurnPlayerId != _viewer)
        {
            Announce(L.NinetyNine_NotYourTurn + DescribeCard(card));
        }
        else if (!CanPlay)
        {
            // When nothing is pending or being sent, the blocking reason is described by Status;
            // otherwise the viewer is told to wait for the previous command.
            Announce(_online?.PendingCommand is null && _online?.IsSending != true && !_busy
                ? Status
                : L.NinetyNine_WaitPrevious);
        }
        else if (!LegalMoves.Contains(EstimationMove.Card(cardId)))
        {
            // With a lead card on the table, its Id divided by 13 is passed to TrumpName to name
            // the suit to follow; for example Id 27 gives 2, the third suit in that list.
            Alert(View!.Trick.Count == 0 ? DescribeCard(card)
                : L.Estimation_MustFollow(TrumpName(View.Trick[0].Card.Id / 13)));
        }
        else
        {
            await PlayAsync(EstimationMove.Card(cardId));
        }
    }

    public async Task PlayAsync(EstimationMove move)
    {
        // Checked again here because PlayAsync is also called directly, not only from
        // ActivateCardAsync.
        if (!CanPlay || !LegalMoves.Contains(move))
        {
            return;
        }
        if (_local is not null)
        {
            // Locally the move is applied at once, then the bots are started to play up to the
            // viewer's next turn.
            Apply(_local.Play(move));
            EnsureLocalBot();
        }
        else
        {
            await SendAsync(new EstimationAction(EstimationActionKind.Play, move));
        }
    }

    /// <summary>
    /// Le bilan de fin de donees se feche seul apres dix secondes, sauf si l'un
    /// des joueurs le ferme le premier.
    /// </summary>
    public async Task RequestNextRoundAsync()
    {
        if (!CanRequestNextRound)
        {
            return;
        }
        // Locally nothing is sent: completing the pause lets the bot loop start the next round
        // immediately.
        if (_local is not null)
        {
            _skipPause?.TrySetResult();
            return;
        }
        await SendAsync(new EstimationAction(EstimationActionKind.NextRound, null));
    }

    /// <summary>
    /// Marks the table busy for the duration of the command; the session's next snapshot, not the
    /// command result, is what updates the view.
    /// </summary>
    private async Task SendAsync(EstimationAction action)
    {
        if (!CanAct || _online is null) return;
        long visit = _visit;
        _busy = true;
        Raise();
        try
        {
            CommandResult result = await _online.SendEstimationActionAsync(action);
            // Failures are reported only if the same visit is still on screen and the session is
            // current.
            if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess)
            {
                Alert(OnlineText.CommandError(result.ErrorCode) ?? L.NinetyNine_NotConfirmed);
            }
        }
        catch (Exception exception)
        {
            if (_visible && visit == _visit)
            {
                Alert(OnlineText.Error(exception));
            }
        }
        finally
        {
            // If the visit changed, Leave has already cleared _busy and a newer visit may own it,
            // so nothing is reset.
            if (_visible && visit == _visit)
            {
                _busy = false;
                RefreshOnline();
            }
        }
    }

    public async Task RetryAsync()
    {
        // Not gated by CanAct, so it still works while disconnected; it either resends the pending
        // command or asks for a fresh state.
        if (!_visible || _busy || !IsCurrentSession || _online is null) return;
        long visit = _visit;
        _busy = true;
        Raise();
        try
        {
            if (_online.PendingCommand is not null)
            {
                await _online.SendPendingCommandAsync(CancellationToken.None);
            }
            else
            {
                await _online.RefreshAsync(CancellationToken.None);
            }
        }
        catch (Exception exception)
        {
            if (_visible && visit == _visit)
            {
                Alert(OnlineText.Error(exception));
            }
        }
        finally
        {
            if (_visible && visit == _visit) { _busy = false; RefreshOnline(); }
        }
    }

    public async Task LeaveAsync()
    {
        if (!_visible || _exiting) return;
        _exiting = true;
        try
        {
            // Dialog and close must not be queued behind a slow command.
            for (int i = 0; i < 50 && _busy && _visible; i++)
                await Task.Delay(100);
            await LeaveCurrentAsync();
        }
        finally
        {
            _exiting = false;
        }
    }

    private bool LeftTable => View is { Status: SessionState.Finished or SessionState.Cancelled }
        || Withdrawn;

    /// <summary>
    /// Decides between leaving without asking, when the online table is already over or watched,
    /// and confirming first and then declining, resigning or withdrawing.
    /// </summary>
    private async Task LeaveCurrentAsync()
    {
        if (!_visible || _busy) return;
        long visit = _visit;
        // These flags are computed before the dialog, so the message and later decisions reflect
        // the state the viewer saw when asking to leave.
        bool ended = IsSpectator || !IsCurrentSession || LeftTable;
        bool network = !IsLocal && !ended && Connected;
        bool canSend = network && _online?.PendingCommand is null && _online?.IsSending != true;
        // Spectators first stop spectating, and only a current session is told.
        if (ended && !IsLocal)
        {
            if (IsSpectator && IsCurrentSession && _online is not null)
            {
                await _online.LeaveSpectatingAsync();
            }
            if (_visible && visit == _visit)
            {
                LeaveRequested?.Invoke();
            }
            return;
        }
        _busy = true;
        Raise();
        bool confirmed;
        try
        {
            // The network case takes precedence over ended when choosing the message; the locally
            // ended case still goes through the practice message.
            confirmed = await _dialogs.ConfirmAsync(
                L.Estimation_LeaveTitle,
                IsLocal ? L.NinetyNine_LeavePractice :
                network ? View?.Status == SessionState.Waiting ? L.NinetyNine_LeaveWaiting : L.NinetyNine_LeavePlaying :
                ended ? L.NinetyNine_LeaveFinished : L.NinetyNine_LeaveOffline,
                L.NinetyNine_Yes, L.NinetyNine_No);
        }
        finally
        {
            // Resets the busy flag only if no Leave happened while the dialog was open.
            if (visit == _visit) { _busy = false; Raise(); }
        }
        if (!confirmed || !_visible || visit != _visit)
        {
            return;
        }
        // If another match became active during the dialog, the page just closes without sending
        // anything for it.
        if (!IsCurrentSession)
        {
            LeaveRequested?.Invoke();
            return;
        }
        if (canSend)
        {
            // A table still waiting declines; a started one resigns.
            EstimationAction action = new(View?.Status == SessionState.Waiting
                ? EstimationActionKind.Decline : EstimationActionKind.Resign, null);
            await SendAsync(action);
        }
        // Withdraws only when the send did not already take the viewer off the table; a failure is
        // reported but leaving continues below.
        if (network && _online is not null && !LeftTable)
        {
            try { await _online.WithdrawAsync(); }
            catch (Exception exception)
            {
                if (_visible && visit == _visit) Alert(OnlineText.Error(exception));
            }
            if (_visible && visit == _visit) RefreshOnline();
        }
        // Online, if the withdrawal has not yet shown up in the view, the page stays open with a
        // pending-withdrawal alert.
        if (!network || LeftTable) LeaveRequested?.Invoke();
        else if (_visible && visit == _visit) Alert(L.NinetyNine_WithdrawalPending);
    }

    private EstimationView ReadLocal(EstimationLastActionView? action)
    {
        // Called only on local instances, where _local is set.
        EstimationGame game = _local!;

        // Seat 0 is always the viewer; each bot gets a Guid built only from its seat index, so it
        // stays the same across rebuilds.
        EstimationPlayerView[] players = Enumerable.Range(0, game.PlayerCount)
            .Select(index => new EstimationPlayerView(
                index == 0 ? _viewer : new Guid(index, 0, 0, new byte[8]),
                index, index != 0, true, false,
                game.Score(index), game.Estimate(index), game.Tricks(index), game.HandCount(index), game.Passed(index),
                false, index == 0 ? L.Common_You : L.NinetyNine_Bot(index), null, null))
            .ToArray();
        // A winner makes the game finished, otherwise a finished round means round-over, otherwise
        // play continues.
        string phase = game.Winner is not null ? SessionState.Finished
            : game.RoundOver ? SessionState.RoundOver : SessionState.Playing;
        // Turn id and legal moves are filled only during play, and legal moves only when seat 0
        // holds the turn.
        bool playing = phase == SessionState.Playing;
        return new EstimationView(
            _match, game.RulesVersion, phase, _viewer, game.PlayerCount, game.CurrentPlayer,
            playing ? players[game.CurrentPlayer].ParticipantId : null, game.Round, 4,
            game.Phase, game.Dealer, game.Caller, game.CallTricks, game.Trump, game.Winner,
            game.Winner is { } seat ? new[] { players[seat].ParticipantId } : Array.Empty<Guid>(),
            players, game.Trick, game.LastTrick, game.LastTrickWinner, game.Hand(0),
            playing && game.CurrentPlayer == 0 ? game.LegalMoves() : Array.Empty<EstimationMove>(),
            game.LastRound, null, action,
            action is null ? Array.Empty<EstimationLastActionView>() : new[] { action },
            null);
    }

    private void Apply(EstimationResult result)
    {
        // Rejected moves change nothing: no version bump and no save.
        if (!result.Accepted) return;
        // The new Version doubles as the action sequence, so ApplyOnline treats it as newer than
        // the last one.
        long sequence = Version + 1;
        Version = sequence;
        ApplyLocal(new EstimationLastActionView(sequence, nameof(EstimationActionKind.Play),
            result.Player, result.Move, result.CallerSet, result.TrickWinner,
            result.RoundEnded, result.Round));
    }

    /// <summary>
    /// Même règle qu'un résultat reçu: l'action est annoncée, mais seul un
    /// état accepté devient la vue courante et autorise l'écrit local.
    /// </summary>
    private void ApplyLocal(EstimationLastActionView action)
    {
        // Routed through ApplyOnline so local moves get the same announcements, sounds and card
        // animations as online ones.
        ApplyOnline(ReadLocal(action));
        // Saves after every accepted change, including bot moves and new rounds.
        LocalSaved?.Invoke(_local!.Save());
        Raise();
    }

    /// <summary>
    /// Fait jouer les robots de la partie locale jusqu'au tour du joueur,
    /// avec la pause du bilan entre deux donnes.
    /// </summary>
    private async void EnsureLocalBot()
    {
        // Needs a local game, a visible page and a live lifetime; a second call while a loop runs
        // returns at once.
        if (_local is null || _botRunning || !_visible || _lifetime is null)
        {
            return;
        }
        _botRunning = true;
        CancellationToken token = _lifetime.Token;
        try
        {
            // Loops until the game has a winner or it is seat 0's turn in an open round; a
            // finished round also keeps the loop running so it can start the next one.
            while (!token.IsCancellationRequested && _local.Winner is null
                && (_local.RoundOver || _local.CurrentPlayer != 0))
            {
                if (_local.RoundOver)
                {
                    _skipPause = new TaskCompletionSource(
                        TaskCreationOptions.RunContinuationsAsynchronously);
                    // The pause ends after the remaining NextRoundSeconds or as soon as _skipPause
                    // completes; cancelling the token ends the delay without throwing out of
                    // WhenAny.
                    await Task.WhenAny(Task.Delay(NextRoundSeconds * 1000, token),
                        _skipPause.Task);
                    if (token.IsCancellationRequested || !_visible)
                    {
                        return;
                    }
                    _local.StartNextRound();
                    long started_version = Version + 1;
                    Version = started_version;
                    // The next-round action uses the dealer as its player and gets a sequence one
                    // above the current Version.
                    ApplyLocal(new EstimationLastActionView(started_version,
                        nameof(EstimationActionKind.NextRound), _local.Dealer, null, false,
                        null, false, _local.Round));
                    continue;
                }
                await Task.Delay(BotDelay, token);
                if (token.IsCancellationRequested || !_visible)
                {
                    return;
                }
                Apply(_local.Play(EstimationBot.Choose(_local)));
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // La table est fermée pendant la pause: le tour reste attendu.
        }
        finally
        {
            _botRunning = false;
            // If Leave and a new Enter happened while this loop was paused, Enter's call returned
            // because _botRunning was still true; restarting here with the new lifetime resumes
            // the bots.
            if (_visible && _local?.Winner is null && _lifetime is not null
                && token.IsCancellationRequested)
            {
                EnsureLocalBot();
            }
        }
    }
}
