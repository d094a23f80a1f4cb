/*
 * Presents a Scopa table from one of two sources: an online session's versioned snapshots, or a
 * device-only ScopaGame whose other seats are bots. Online, session change events go through the
 * dispatcher into ApplyState, which adopts only newer snapshot versions through Deliver. Locally,
 * the viewer's plays and the bot loop call Apply, which re-projects the game into the same view
 * shape and passes it to the same Deliver. Deliver turns each new action into speech, sound and
 * move events. Enter must run before anything can act. Leave bumps a visit counter, and async work
 * captures it so it can drop results that finish after the screen was left.
 */
using System.ComponentModel;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Scopa;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// Presents a Scopa table, played online or against bots on this device, with spoken descriptions.
/// </summary>
public sealed class ScopaGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Null for a device game, and IsLocal is derived from that null.
    /// </summary>
    private readonly PlatformSession? _online;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// For local games this always returns true. Online, IsCurrentSession combines it with a match
    /// and viewer check, so a snapshot for another table clears the view.
    /// </summary>
    private readonly Func<bool> _current;
    /// <summary>
    /// Supplied by the owner; ApplyChanged sends every session change notification through it
    /// before touching state.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Online, the match and viewer ids come from the first snapshot; locally they are new Guids,
    /// and Project gives the viewer id to seat 0.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    /// <summary>
    /// Set only by the device-only constructor, so it stays null for online tables.
    /// </summary>
    private ScopaGame? _local;
    /// <summary>
    /// Created by Enter, then cancelled and disposed by Leave. The bot loop takes its token and
    /// treats a null value as not entered.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    /// <summary>
    /// Completed by Leave or RequestNextRoundAsync to cut short the bot loop's wait between rounds.
    /// </summary>
    private TaskCompletionSource? _skipPause;
    private bool _visible;
    private bool _busy;
    /// <summary>
    /// Deliver speaks and plays sounds only while this is set. It is cleared on Leave and when the
    /// session stops being current, and is re-set only after ApplyState has delivered, so the state
    /// caught up on entry is never announced.
    /// </summary>
    private bool _audioReady;
    /// <summary>
    /// Stops a second bot loop from starting while one is suspended in an await.
    /// </summary>
    private bool _botRunning;
    /// <summary>
    /// Keeps LeaveAsync from running twice while it waits for a send or a confirmation dialog.
    /// </summary>
    private bool _exiting;
    /// <summary>
    /// Each Leave increments this. Async methods capture it before awaiting and skip alerts and
    /// state changes when it has moved on.
    /// </summary>
    private long _visit;
    /// <summary>
    /// The tick at which the round pause began; NextRoundSeconds counts a 12-second window from
    /// here.
    /// </summary>
    private long _roundEndedAt;
    /// <summary>
    /// When a card has more capture choices than this, only the number of ways is spoken rather
    /// than each one.
    /// </summary>
    private const int SpokenWays = 4;

    /// <summary>The accessibility identity of each participant.</summary>
    public IEnumerable<TablePlayerIdentity> TablePlayers
        => (View?.Players ?? []).Select(player => SeatIdentity(player.SeatIndex));

    /// <summary>The identity for one seat, even when no participant sits there.</summary>
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        // An empty seat gives null name, country and champion fields, and falls back to a
        // one-based label, so seat 2 is spoken as player 3.
        var player = View?.Players.FirstOrDefault(candidate => candidate.SeatIndex == seat);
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

    /// <summary>
    /// Passes the text through TableSpeech.SpeechText before raising AnnouncementRequested.
    /// </summary>
    private void Speak(string text)
        => AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, text));

    /// <summary>Announces an action required of the local player.</summary>
    public event Action<string>? AlertRequested;

    private void Alert(string text)
    {
        // Raises both the visible alert and the spoken announcement for the same text.
        AlertRequested?.Invoke(text);
        Speak(text);
    }

    /// <summary>The table projection currently presented.</summary>
    public ScopaView? View { get; private set; }
    /// <summary>
    /// The snapshot version behind View. ApplyState adopts only strictly greater versions, and
    /// local games increment it once per applied action or new round.
    /// </summary>
    public long Version { get; private set; }
    public bool IsLocal => _online is null;
    /// <summary>
    /// Fixed at construction; it stays false for device games.
    /// </summary>
    public bool IsSpectator { get; }

    /// <summary>True while this local copy is still the signed-in account's selected table.</summary>
    public bool IsCurrentSession
        => IsLocal
        || (_current() && _online?.ScopaSnapshot?.View is { } view
            && view.MatchId == _match && view.ViewerId == _viewer);

    /// <summary>False between a disconnect and the authenticated restore sent on its replacement connection.</summary>
    private bool Connected
        => IsLocal
        || _online is { ConnectionState: SessionConnectionState.Connected }
        && _online.IsRecoveringFromInterruption is false
        && _online.LastError != PlatformSession.OperationTimedOut
           && _online.LastError != PlatformSession.ConnectionLost
           && _online.LastError != AccountErrorCodes.AuthenticationRequired;

    public bool IsBusy => _busy;

    /// <summary>
    /// Every online-only condition is written with a null-conditional, so for a local game each one
    /// passes. There, only visibility, not being busy and not being a spectator matter.
    /// </summary>
    private bool CanAct
        => _online?.PrivatePlaySuspended != true
        && _visible && !_busy
        && IsCurrentSession && Connected && !IsSpectator
        && _online?.PendingCommand is null
        && _online?.IsSending is not true;

    /// <summary>
    /// Null for a spectator with no seat, which makes ViewerSeat -1 and Withdrawn false.
    /// </summary>
    private ScopaPlayerView? Viewer
        => View?.Players.FirstOrDefault(player => player.ParticipantId == _viewer);
    public int ViewerSeat => Viewer?.SeatIndex ?? -1;
    private bool Withdrawn => Viewer?.Withdrawn ?? false;

    /// <summary>True exactly when the local player should receive valued capture choices.</summary>
    public bool CanPlay
        => CanAct && View?.Status == ScopaStatus.Playing && View.TurnPlayerId == _viewer;

    /// <summary>
    /// Shown only online, while not busy, and when the session is not recovering on its own. It
    /// needs either a lost connection or an unconfirmed pending command.
    /// </summary>
    public bool ShowRetry
        => _online?.IsRecoveringFromInterruption is not true && !IsLocal && IsCurrentSession
        && !_busy
        && (!Connected || _online?.PendingCommand is not null);

    /// <summary>
    /// Hand and TableCards are empty lists rather than null while no view is held.
    /// </summary>
    public IReadOnlyList<NinetyNineCardView> Hand
        => View?.Hand ?? [];

    public IReadOnlyList<NinetyNineCardView> TableCards
        => View?.Table ?? [];

    /// <summary>The settled round, present only while awaiting the next round.</summary>
    public ScopaRoundScore? SettledRound
        => View is { Status: ScopaStatus.AwaitingNextRound, LastRound: { } round } ? round : null;

    /// <summary>
    /// Locally, only visibility is needed, because the bot loop is waiting on the pause. Online, it
    /// also needs CanAct and the server not yet recording this player as ready; a null Viewer makes
    /// the comparison false.
    /// </summary>
    public bool CanRequestNextRound
        => SettledRound is { } && !IsSpectator && !Withdrawn
           && (IsLocal ? _visible : CanAct && Viewer?.NextRoundReady == false);

    /// <summary>
    /// Remaining pause rounded up, with 12000 ms counted from _roundEndedAt. For example, 4500 ms
    /// elapsed leaves 7500 ms, which is 8 seconds; after 12 s it stays at 0.
    /// </summary>
    public int NextRoundSeconds
        => SettledRound is null
            ? 0
            : (int)Math.Ceiling(Math.Max(0, 12000 - (Environment.TickCount64 - _roundEndedAt)) / 1000d);

    public string ConnectionProblem
        => OnlineText.ConnectionProblem(_online, IsCurrentSession);

    /// <summary>
    /// Checked in order: no view, waiting, cancelled, complete, round over. Anything else is
    /// treated as play in progress, where a withdrawn viewer sees the eliminated text before any
    /// turn text.
    /// </summary>
    public string Status
        => View switch
        {
            null => L.NinetyNine_Unavailable,
            { Status: ScopaStatus.WaitingForPlayers } => L.NinetyNine_Waiting,
            { Status: ScopaStatus.Cancelled } => L.NinetyNine_Cancelled,
            { Status: ScopaStatus.Complete } view => view.WinnerIds.Contains(_viewer)
                ? L.NinetyNine_Won : L.NinetyNine_WinnerStatus(WinnerName),
            { Status: ScopaStatus.AwaitingNextRound } view => L.Scopa_RoundOver(view.LastRound?.Round ?? view.Round),
            var view => Withdrawn
                ? L.NinetyNine_EliminatedStatus
                : view.TurnPlayerId == _viewer
                    ? L.NinetyNine_YourTurn
                    : L.NinetyNine_Turn(PlayerName(view.CurrentPlayer)),
        };

    /// <summary>
    /// Empty during the round pause and on other players' turns, so the prompt speaks up only when
    /// the viewer must play.
    /// </summary>
    public string Prompt
        => View switch
        {
            null => Status,
            { Status: ScopaStatus.AwaitingNextRound } => UiText.Empty,
            { Status: ScopaStatus.Playing } view => Withdrawn ? Status
                : view.TurnPlayerId == _viewer ? L.NinetyNine_PlayPrompt : UiText.Empty,
            _ => Status,
        };

    /// <summary>
    /// Null while the game is running. A non-winner's outcome depends on whether they held a seat
    /// and were not spectating, and always includes the score line.
    /// </summary>
    public TableResult? Result
        => View switch
        {
            { Status: ScopaStatus.Cancelled } => new TableResult(TableOutcome.Ended, Status),
            { Status: ScopaStatus.Complete } view => view.WinnerIds.Contains(_viewer)
                ? new TableResult(TableOutcome.Won, ScoreLine)
                : TableResult.For(ViewerSeat >= 0 && !IsSpectator, false,
                    L.NinetyNine_Winner(WinnerName) + UiText.Space + ScoreLine),
            _ => null,
        };

    /// <summary>
    /// Names the side of the winning seat rather than the single player, so team wins read as a
    /// team.
    /// </summary>
    private string WinnerName => View?.Winner is int seat
        ? SideName(View.Players.First(player => player.SeatIndex == seat).Side)
        : UiText.Empty;

    /// <summary>
    /// Sorted distinct side numbers. In individual play, withdrawn players' sides are dropped; in
    /// team play every side stays.
    /// </summary>
    public IReadOnlyList<int> Sides
        => View is { } v
            ? v.Players.Where(player => v.TeamPlay || !player.Withdrawn).Select(player => player.Side)
                .Distinct().Order().ToArray()
            : [];

    /// <summary>
    /// In individual play a side is named by the short name of its one seat. In team play, a seated
    /// viewer hears "your team" or "other team", and others hear the names of the side's first two
    /// seats.
    /// </summary>
    public string SideName(int side)
    {
        var view = View;
        if (view is null)
        {
            return UiText.Empty;
        }
        var seats = view.Players.Where(player => player.Side == side).Select(player => player.SeatIndex).ToArray();
        if (seats.Length == 0)
        {
            return UiText.Empty;
        }
        if (!view.TeamPlay)
        {
            return ShortName(seats[0]);
        }
        var me = Viewer;
        return me is { } && !IsSpectator
            ? me.Side == side ? L.Scopa_YourTeam : L.Scopa_OtherTeam
            : L.Scopa_TeamOf(PlayerName(seats[0]), PlayerName(seats[1]));
    }

    /// <summary>Side names in the settled round's order.</summary>
    public IReadOnlyList<string> RoundNames
        => SettledRound is null
            ? []
            : [.. SettledRound.Sides.Select(c => SideName(c.Side))];

    /// <summary>
    /// Seven rows, each holding per-side values in round.Sides order. The last argument turns an
    /// awarded side number into its index in that order: with Sides ordered as side 1 then side 0
    /// and CardsTo 0, the highlight index is 1. A null award leaves no highlight.
    /// </summary>
    public IReadOnlyList<ScopaRoundRow> RoundRows
    {
        get
        {
            if (SettledRound is not { } round) { return []; }
            return
            [
                Row(L.Scopa_ItemCards, side => side.Cards, round.CardsTo),
                Row(L.Scopa_ItemDiamonds, side => side.Diamonds, round.DiamondsTo),
                Row(L.Scopa_ItemSevens, side => side.Sevens, round.SevensTo),
                Row(L.Scopa_ItemSevenOfDiamonds, side => side.SevenOfDiamonds ? 1 : 0,
                    round.SevenOfDiamondsTo),
                Row(L.Scopa_ItemSweeps, side => side.Sweeps, null),
                Row(L.Scopa_ItemRound, side => side.Points, null),
                Row(L.Scopa_ItemTotal, side => side.Total, null),
            ];

            ScopaRoundRow Row(string item, Func<ScopaSideRound, int> value, int? side)
                => new(item, round.Sides.Select(value).ToArray(),
                    side is { } s ? round.Sides.ToList().FindIndex(x => x.Side == s) : null);
        }
    }

    /// <summary>
    /// Pairs each row value with RoundNames by position, which lines up because both follow
    /// round.Sides order.
    /// </summary>
    public string RoundDescription
        => SettledRound is not { } round
            ? UiText.Empty
            : L.ScopaTable_RoundTitle(round.Round) + Environment.NewLine
                + string.Join(Environment.NewLine, RoundRows.Select(c => L.Scopa_Award(c.Item,
                    string.Join(L.Common_ListSeparator, c.Values.Select((v, i) => L.Scopa_ScoreItem(RoundNames[i], v)))))) + UiText.ListSuffix;

    /// <summary>
    /// A side's points are read from its first listed player, so teammates are expected to carry
    /// the same total.
    /// </summary>
    public string ScoreLine
        => L.Scopa_Score(string.Join(L.Common_ListSeparator, Sides.Select(side => L.Scopa_ScoreItem(SideName(side), View!.Players.First(player => player.Side == side).Points))));

    /// <summary>
    /// An empty table still ends with the list suffix, so sentences stay punctuated.
    /// </summary>
    private string TableLine
        => TableCards.Count == 0 ? L.Scopa_TableEmpty + UiText.ListSuffix : L.Scopa_OnTable(JoinCards(TableCards));

    public string SummaryDescription
        => View is { } v
            ? TableLine + UiText.Space + L.Scopa_Deck(v.DeckCount)
                + UiText.Space + ScoreLine
            : L.NinetyNine_Unavailable;

    /// <summary>
    /// Status, then the round and deck badge, then the summary, each on its own line.
    /// </summary>
    public string StateDescription
        => View is { } v
            ? Status + Environment.NewLine + L.ScopaTable_Badge(v.Round, v.DeckCount) + Environment.NewLine + SummaryDescription
            : L.NinetyNine_Unavailable;

    /// <summary>The pause before each device bot plays.</summary>
    public System.TimeSpan BotDelay { get; init; } = System.TimeSpan.FromSeconds(2);

    /// <summary>
    /// Deliver raises SoundRequested, MoveShown and announcements; LocalSaved fires after each
    /// local change with the state to persist.
    /// </summary>
    public event Action<string>? AnnouncementRequested;
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    public event Action<ScopaMoveShown>? MoveShown;
    public event Action? LeaveRequested;
    public event Action<ScopaSavedState>? LocalSaved;

    /// <summary>
    /// Throws ArgumentException when the session holds no Scopa snapshot; spectating is read once,
    /// here.
    /// </summary>
    public ScopaGameViewModel(PlatformSession online, IUserDialogs dialogs, Func<bool> current,
        Action<Action> dispatch)
    {
        _online = online;
        _dialogs = dialogs;
        _current = current;
        _dispatch = dispatch;
        IsSpectator = online.IsSpectating;
        var snapshot = online.ScopaSnapshot ?? throw new ArgumentException(L.Errors_NoMatch, nameof(online));
        View = snapshot.View;
        Version = snapshot.Version;
        _match = View.MatchId;
        _viewer = View.ViewerId;
    }

    /// <summary>Starts or restores a device-only Scopa game.</summary>
    public ScopaGameViewModel(int count, IUserDialogs dialogs, Action<Action> dispatch,
        ScopaSavedState? saved = null)
    {
        _dialogs = dialogs;
        _dispatch = dispatch;
        // A device table is always the current session.
        _current = () => true;
        _match = Guid.NewGuid();
        _viewer = Guid.NewGuid();
        // A saved state resumes exactly where it stopped; otherwise a new game starts for the
        // given player count.
        _local = saved is null ? new ScopaGame(count) : ScopaGame.Restore(saved);
        View = Project();
    }

    public void Enter()
    {
        // Leave runs first so a repeated Enter never subscribes ApplyChanged twice or leaks the
        // old lifetime.
        Leave();
        _visible = true;
        _lifetime = new CancellationTokenSource();
        if (_online is not null)
        {
            _online.Changed += ApplyChanged;
        }

        // Starts the round pause from entry, so a restored round-over state still gets a full
        // countdown.
        _roundEndedAt = Environment.TickCount64;
        ApplyState();
        _audioReady = Connected;
        // Restarts the bots if it is their turn or a round is waiting to be dealt.
        RunBotAsync();
    }

    public void Leave()
    {
        // Visibility is cleared and the visit bumped before the pause is released, so a bot loop
        // woken here sees it is no longer visible and returns.
        _visible = false;
        _audioReady = false;
        _visit++;
        _skipPause?.TrySetResult();
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        if (_online is not null)
        {
            _online.Changed -= ApplyChanged;
        }

        // Cleared here because the abandoned operation's finally block skips its own reset once
        // the visit changes.
        _busy = false;
    }

    public void AccountChanged()
        => ApplyChanged();

    private void ApplyChanged()
        => _dispatch(ApplyIfVisible);

    private void ApplyIfVisible()
    {
        // Changes already queued on the dispatcher can still arrive after Leave unsubscribes, and
        // they are dropped here.
        if (_visible)
        {
            ApplyState();
        }
    }

    private void ApplyState()
    {
        // The signed-in account has moved to another table, so nothing from the old one stays on
        // screen.
        if (!IsCurrentSession)
        {
            View = null;
            _audioReady = false;
            Raise();
            return;
        }
        // A snapshot with the same version only replaces the player list, so player-list updates
        // refresh without triggering announcements.
        if (View is not null && _online?.ScopaSnapshot is { Version: var v } refreshed && v == Version)
        {
            View = View with { Players = refreshed.View.Players };
        }
        // Only a newer version is delivered, so a replayed snapshot never announces twice.
        if (_online?.ScopaSnapshot is { Version: var version, View: var incoming } && version > Version)
        {
            Deliver(incoming);
            Version = version;
        }
        // Set after Deliver, which keeps the delivery made during Enter silent.
        _audioReady = Connected;
        Raise();
    }

    private void Deliver(ScopaView incoming)
    {
        var previous = View;
        View = incoming;
        // Records the start of the pause only on the transition into it, so repeated snapshots
        // during the pause don't restart the countdown.
        if (incoming.Status == ScopaStatus.AwaitingNextRound && previous?.Status != ScopaStatus.AwaitingNextRound)
        {
            _roundEndedAt = Environment.TickCount64;
        }

        // Only an action with a higher sequence than the previous view's is shown; with no
        // previous view the threshold is 0.
        if (incoming.LastAction is not { } action || action.Sequence <= (previous?.LastAction?.Sequence ?? 0))
        {
            return;
        }
        // The move animation runs whenever visible, even while audio is not ready.
        if (_visible && action.Play is { } play)
        {
            MoveShown?.Invoke(new ScopaMoveShown(play.CardId, ScopaGame.Cards(play.Capture), action.Sweep));
        }
        if (!_visible || !_audioReady || !Connected)
        {
            return;
        }
        Speak(Announce(action, previous, incoming));
        // Sound plans are built by comparing two views, so the first view delivered plays none.
        if (previous is not null)
        {
            SoundRequested?.Invoke(AdditionalGameSoundPlan.Scopa(previous, incoming));
        }
    }

    private string Announce(ScopaLastActionView action, ScopaView? previous, ScopaView incoming)
    {
        var description = UiText.Empty;
        if (action.Play is { } play)
        {
            var card = DescribeCard(ScopaGame.Card(play.CardId));
            // A capture mask of 0 means the card was laid on the table rather than capturing.
            description = play.Capture == 0
                ? L.Scopa_PlayedToTable(PlayerName(action.Player), card)
                : L.Scopa_PlayedCapture(PlayerName(action.Player), card, JoinCards(play.Capture));
            if (action.Sweep)
            {
                description += L.Scopa_Sweep(SideName(incoming.Players.First(player => player.SeatIndex == action.Player).Side));
            }
            // Leftover table cards at the round's end are named with the side that received them,
            // when there were any.
            if (action.LeftoverSide is { } to && action.Leftover != 0)
            {
                description += L.Scopa_Leftover(SideName(to));
            }
        }
        else if (action.Kind == nameof(ScopaActionKind.Resign))
        {
            description = L.NinetyNine_Resigned(PlayerName(action.Player));
        }
        else if (action.Kind == nameof(ScopaActionKind.NextRound))
        {
            description = L.Scopa_RoundStarted(incoming.Round) + TableLine;
        }
        if (action.RoundEnded && incoming.LastRound is { } scored)
        {
            // A round-ending action appends the round's awards and the running score to whatever
            // move started the description.
            description += L.NinetyNine_RoundEnded(scored.Round) + UiText.Space + RoundScoreDescription(scored);
        }
        // Hand cards whose ids were absent from the previous hand count as newly dealt; with no
        // previous view, every card counts.
        var cards = Hand.Where(c => !(previous?.Hand.Any(old => old.Id == c.Id) ?? false)).ToArray();
        if (cards.Length != 0)
        {
            description += L.NinetyNine_NewCards + string.Join(L.Common_ListSeparator,
                cards.Select(DescribeCard)) + UiText.ListSuffix;
        }
        // Every announcement ends with the current status, so the listener always hears whose turn
        // follows.
        return description + UiText.Space + Status;
    }

    private string RoundScoreDescription(ScopaRoundScore score)
    {
        // Cards, diamonds and sevens are always listed, with a null award read as a tie; the seven
        // of diamonds is listed only when someone took it.
        var items = new List<string>
        {
            AwardDescription(L.Scopa_ItemCards, score.CardsTo),
            AwardDescription(L.Scopa_ItemDiamonds, score.DiamondsTo),
            AwardDescription(L.Scopa_ItemSevens, score.SevensTo),
        };
        if (score.SevenOfDiamondsTo is not null)
        {
            items.Add(AwardDescription(L.Scopa_ItemSevenOfDiamonds, score.SevenOfDiamondsTo));
        }
        return string.Join(L.Common_ListSeparator, items) + Environment.NewLine + ScoreLine;
    }

    private string AwardDescription(string item, int? side)
    {
        return L.Scopa_Award(item, side is { } value ? SideName(value) : L.Scopa_Tie);
    }

    /// <summary>The display name of a seat, marking the local player's own.</summary>
    public string PlayerName(int seat)
    {
        // Unlike ShortName, the viewer's own seat is wrapped in the self-name form, and an empty
        // seat reads as a one-based player label.
        var player = View?.Players.FirstOrDefault(c => c.SeatIndex == seat);
        return player is null ? L.NinetyNine_Player(seat + 1)
            : player.ParticipantId == _viewer ? L.NinetyNine_SelfName(player.DisplayName ?? L.Common_You)
            : player.DisplayName ?? L.NinetyNine_Player(seat + 1);
    }

    /// <summary>The short name of a seat: "you" for the local player.</summary>
    public string ShortName(int seat)
    {
        var player = View?.Players.FirstOrDefault(c => c.SeatIndex == seat);
        return player is null ? L.NinetyNine_Player(seat + 1)
            : player.ParticipantId == _viewer ? L.Common_You
            : player.DisplayName ?? L.NinetyNine_Player(seat + 1);
    }

    /// <summary>
    /// Reuses the Ninety-Nine card wording, since both games share the card view type.
    /// </summary>
    public static string DescribeCard(NinetyNineCardView card) => NinetyNineGameViewModel.DescribeCard(card);

    /// <summary>Joins card names with commas and "and" before the last.</summary>
    public static string JoinCards(IReadOnlyList<NinetyNineCardView> cards)
    {
        // One or no names are returned as they are. Three names A, B, C become A, B joined by the
        // list separator, then the "and" text, then C.
        var names = cards.Select(DescribeCard).ToArray();
        return names.Length < 2
            ? string.Concat(names)
            : string.Join(L.Common_ListSeparator, names[..^1]) + L.Scopa_And + names[^1];
    }

    /// <summary>Joins the names of the cards in a capture mask.</summary>
    public static string JoinCards(long mask)
        => JoinCards(ScopaGame.Cards(mask).Select(ScopaGame.Card).ToArray());

    /// <summary>
    /// Names only the captured cards, because the played card is already known from the selection.
    /// </summary>
    public static string DescribePlay(ScopaPlay play)
        => L.ScopaTable_TakeAction(JoinCards(play.Capture));

    /// <summary>Screen-reader alternatives for one selected hand card.</summary>
    public IReadOnlyList<ScopaPlay> PlaysFor(int cardId)
        => CanPlay
            ? Valued((View?.LegalPlays ?? []).Where(play => play.CardId == cardId),
                View?.Table.Count ?? 0)
            : [];

    /// <summary>Sweeps first, then captures holding card 16, more cards, more diamonds and more sevens.</summary>
    public static IReadOnlyList<ScopaPlay> Valued(IEnumerable<ScopaPlay> plays, int tableCount)
        => plays.OrderByDescending(c => c.Capture != 0 && ScopaGame.Cards(c.Capture).Count == tableCount)
            .ThenByDescending(c => (c.Capture >> 16 & 1) != 0)
            .ThenByDescending(c => ScopaGame.Cards(c.Capture).Count)
            .ThenByDescending(c => ScopaGame.Cards(c.Capture).Count(ScopaGame.IsDiamond))
            .ThenByDescending(c => ScopaGame.Cards(c.Capture).Count(id => ScopaGame.Rank(id) == 7))
            .ToArray();

    /// <summary>
    /// Returns choices only when the caller must offer them. A single legal play is made
    /// immediately, and a refusal is explained aloud. The checks run in order, so the spoken reason
    /// matches the first condition that fails.
    /// </summary>
    public async Task<IReadOnlyList<ScopaPlay>> ActivateCardAsync(int cardId)
    {
        if (Hand.FirstOrDefault(card => card.Id == cardId) is not { } card)
        {
            return [];
        }
        if (View?.Status != ScopaStatus.Playing || IsSpectator)
        {
            Speak(DescribeCard(card) + Environment.NewLine + Status);
            return [];
        }
        if (View.TurnPlayerId != _viewer)
        {
            Speak(L.NinetyNine_NotYourTurn + DescribeCard(card) + Environment.NewLine + Status);
            return [];
        }
        if (!CanPlay)
        {
            // Distinguishes waiting for an earlier command or dialog from other reasons, such as a
            // lost connection.
            var wait = _online?.PendingCommand is not null || _online?.IsSending == true || _busy
                ? L.NinetyNine_WaitPrevious : Status;
            Speak(wait);
            return [];
        }
        var choices = PlaysFor(cardId);
        // With no legal play, both branches below are skipped and an empty list comes back
        // silently.
        if (choices.Count == 1)
        {
            await PlayAsync(choices[0]);
            return [];
        }
        // Five or more ways, for example, are announced as a count; two to four are read out as
        // alternatives.
        if (choices.Count > SpokenWays)
        {
            Speak(L.Scopa_ManyWays(DescribeCard(card), choices.Count));
        }
        else if (choices.Count > 1)
        {
            Speak(DescribeCard(card) + L.NinetyNine_ChoosePrefix
                + string.Join(L.NinetyNine_OrSeparator, choices.Select(DescribePlay)) + UiText.ListSuffix);
        }
        return choices;
    }

    public void ActivateTableCard(int cardId)
    {
        if (TableCards.FirstOrDefault(card => card.Id == cardId) is { } card)
        {
            // Table cards are only described; selecting them never acts.
            Speak(DescribeCard(card));
        }
    }

    public Task PlayAsync(ScopaPlay play)
    {
        // Only a play present in the current view's legal list is accepted; anything else
        // completes without effect.
        if (CanPlay && View is { } v && v.LegalPlays.Contains(play))
        {
            if (_local is not null)
            {
                // Local plays apply synchronously, and then the bots get their turns.
                Apply(_local.Play(play));
                RunBotAsync();
                return Task.CompletedTask;
            }
            return ActAsync(new ScopaAction(ScopaActionKind.Play, play));
        }
        return Task.CompletedTask;
    }

    public async Task RequestNextRoundAsync()
    {
        if (!CanRequestNextRound)
        {
            return;
        }
        if (_local is not null)
        {
            // Locally, releasing the pause lets the bot loop deal the next round at once.
            _skipPause?.TrySetResult();
            return;
        }
        await ActAsync(new ScopaAction(ScopaActionKind.NextRound));
    }

    private async Task ActAsync(ScopaAction action)
    {
        if (!CanAct || _online is null)
        {
            return;
        }
        // The visit is captured before awaiting so a result arriving after Leave changes nothing.
        var visit = _visit;
        _busy = true;
        Raise();
        try
        {
            var result = await _online.SendScopaActionAsync(action);
            // Rejections are reported only to the same visit of a still-current session.
            if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess)
            {
                Alert(OnlineText.CommandError(result.ErrorCode) ?? L.NinetyNine_NotConfirmed);
            }
        }
        catch (Exception ex)
        {
            if (_visible && visit == _visit)
            {
                Alert(OnlineText.Error(ex));
            }
        }
        finally
        {
            // When the visit changed, Leave has already cleared busy, so this reset is skipped.
            if (_visible && visit == _visit)
            {
                _busy = false;
                ApplyState();
            }
        }
    }

    /// <summary>Retries the exact pending play or reloads supported authenticated state.</summary>
    public async Task RetryAsync()
    {
        // Online only, and never while another operation holds busy.
        if (!_visible || _busy || !IsCurrentSession || _online is not { } session)
        {
            return;
        }

        var visit = _visit;
        _busy = true;
        Raise();
        try
        {
            // A pending command is resent as it stands; otherwise the whole authenticated state is
            // reloaded.
            if (session.PendingCommand is not null)
            {
                await session.SendPendingCommandAsync();
            }
            else
            {
                await session.RefreshAsync();
            }
        }
        catch (Exception ex)
        {
            if (_visible && visit == _visit)
            {
                Alert(OnlineText.Error(ex));
            }
        }
        finally
        {
            if (_visible && visit == _visit)
            {
                _busy = false;
                ApplyState();
            }
        }
    }

    public async Task LeaveAsync()
    {
        if (!_visible || _exiting)
        {
            return;
        }

        _exiting = true;
        try
        {
            // Waits at most 50 times 100 ms, about five seconds, for an in-flight operation before
            // asking to leave.
            for (var i = 0; i < 50 && _busy && _visible; i++)
            {
                await Task.Delay(100);
            }
            await LeaveAsyncCore();
        }
        finally
        {
            _exiting = false;
        }
    }

    /// <summary>
    /// Finished, cancelled, or the viewer already withdrawn: leaving then needs no resignation.
    /// </summary>
    private bool LeftTable
        => View?.Status is ScopaStatus.Complete or ScopaStatus.Cancelled || Withdrawn;

    private async Task LeaveAsyncCore()
    {
        if (!_visible || _busy)
        {
            return;
        }
        var visit = _visit;
        // Spectators, stale sessions and players who have already left the table all exit without
        // resigning.
        var spectator = IsSpectator || !IsCurrentSession || LeftTable;
        // Resigning applies only to a seated, connected online player; send also requires that no
        // other command is in flight.
        var ended = !IsLocal && !spectator && Connected;
        var send = ended && _online?.PendingCommand is null && _online?.IsSending != true;
        // Online spectator-like exits skip the confirmation; only a real spectator on the current
        // session stops spectating first.
        if (spectator && !IsLocal)
        {
            if (IsSpectator && IsCurrentSession && _online is { })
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
            // Practice, waiting room, active game, finished table or offline each get their own
            // confirmation text.
            var text = IsLocal
                ? L.NinetyNine_LeavePractice
                : ended ? View?.Status == ScopaStatus.WaitingForPlayers
                    ? L.NinetyNine_LeaveWaiting
                    : L.NinetyNine_LeavePlaying
                : spectator ? L.NinetyNine_LeaveFinished : L.NinetyNine_LeaveOffline;
            confirmed = await _dialogs.ConfirmAsync(L.Scopa_LeaveTitle, text, L.NinetyNine_Yes, L.NinetyNine_No);
        }
        finally
        {
            if (visit == _visit)
            {
                _busy = false;
                Raise();
            }
        }
        // A declined dialog, or one answered after the screen was left, does nothing.
        if (!confirmed || !_visible || visit != _visit)
        {
            return;
        }
        // If the table changed while the dialog was open, the screen is closed without acting on
        // the new table.
        if (!IsCurrentSession)
        {
            LeaveRequested?.Invoke();
            return;
        }
        if (send)
        {
            // Declines before the match starts and resigns once it is under way.
            await ActAsync(new ScopaAction(View?.Status == ScopaStatus.WaitingForPlayers
                ? ScopaActionKind.Decline : ScopaActionKind.Resign));
        }
        // Withdraws when the table still isn't left after resigning, with failures alerted only to
        // the same visit.
        if (ended && _online is { } session && !LeftTable)
        {
            try
            {
                await session.WithdrawAsync();
            }
            catch (Exception ex)
            {
                if (_visible && visit == _visit)
                {
                    Alert(OnlineText.Error(ex));
                }
            }
            if (_visible && visit == _visit)
            {
                ApplyState();
            }
        }
        // Local and offline exits close at once, as does any exit that has left the table. An
        // online exit still seated reports that withdrawal is pending.
        if (!ended || LeftTable)
        {
            LeaveRequested?.Invoke();
        }
        else if (_visible && visit == _visit)
        {
            Alert(L.NinetyNine_WithdrawalPending);
        }
    }

    private ScopaView Project(ScopaLastActionView? action = null)
    {
        var game = _local!;
        // Seat 0 is the viewer, and bots get ids built from their seat index. Pile size, sweeps
        // and score are read from each seat's side, so teammates show the same values.
        var players = Enumerable.Range(0, game.PlayerCount).Select(index => new ScopaPlayerView(
            index == 0 ? _viewer : new Guid(index, 0, 0, new byte[8]), index, index != 0, true, false,
            game.Side(index), game.Score(game.Side(index)), game.Pile(game.Side(index)).Count,
            game.Sweeps(game.Side(index)), game.HandCount(index), false,
            index == 0 ? L.Common_You : L.NinetyNine_Bot(index), null, null)).ToArray();
        // A winner takes precedence over a finished round.
        var status = game.Winner is not null ? ScopaStatus.Complete
            : game.RoundOver ? ScopaStatus.AwaitingNextRound : ScopaStatus.Playing;
        // The turn id is null outside play, and legal plays are listed only when seat 0 is to
        // move, which is what CanPlay relies on.
        return new ScopaView(_match, game.RulesVersion, status, _viewer, game.PlayerCount,
            game.CurrentPlayer, status == ScopaStatus.Playing ? players[game.CurrentPlayer].ParticipantId : null,
            game.TeamPlay, game.Round, game.DeckCount, game.Winner,
            game.Winner is int winner ? players.Where(player => player.Side == game.Side(winner))
                .Select(player => player.ParticipantId).ToArray() : [],
            players, game.Table, game.Hand(0), status == ScopaStatus.Playing && game.CurrentPlayer == 0
                ? game.LegalPlays() : [], game.LastRound, null, action, action is null ? [] : [action], null);
    }

    private void Apply(ScopaResult result)
    {
        if (!result.Accepted)
        {
            return;
        }
        // The incremented version doubles as the action sequence, so Deliver's sequence check
        // always passes for a new local action.
        var version = ++Version;
        Deliver(new ScopaLastActionView(version, nameof(ScopaActionKind.Play), result.Player, result.Play,
            result.Sweep, result.RoundEnded, result.Round, result.Leftover, result.LeftoverSide));
    }

    /// <summary>
    /// Re-projects after each local change, then saves, so the stored state always matches what was
    /// shown.
    /// </summary>
    private void Deliver(ScopaLastActionView action)
    {
        Deliver(Project(action));
        LocalSaved?.Invoke(_local!.Save());
        Raise();
    }

    private async void RunBotAsync()
    {
        // Returns early if a loop is already suspended, which is why the finally block below may
        // restart it.
        if (_local is null || _botRunning || !_visible || _lifetime is null)
        {
            return;
        }
        _botRunning = true;
        var cancel = _lifetime.Token;
        try
        {
            while (!cancel.IsCancellationRequested && _local.Winner is null
                && (_local.RoundOver || _local.CurrentPlayer != 0))
            {
                if (_local.RoundOver)
                {
                    // Continuations run asynchronously, so completing the source from Leave or
                    // RequestNextRoundAsync doesn't resume this loop inside that call.
                    _skipPause = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    // The delay is cancelled by Leave, and WhenAny doesn't throw, so the check
                    // right after decides whether to stop.
                    await Task.WhenAny(Task.Delay(NextRoundSeconds * 1000, cancel), _skipPause.Task);
                    if (cancel.IsCancellationRequested || !_visible)
                    {
                        return;
                    }
                    // The new round is delivered under the dealer's seat, with no play attached.
                    _local.StartNextRound();
                    Version++;
                    Deliver(new ScopaLastActionView(Version, nameof(ScopaActionKind.NextRound), _local.Dealer, null,
                        false, false, _local.Round, 0, null));
                    continue;
                }
                // A cancelled delay throws OperationCanceledException, which the catch below
                // absorbs.
                await Task.Delay(BotDelay, cancel);
                if (cancel.IsCancellationRequested || !_visible)
                {
                    return;
                }
                Apply(_local.Play(ScopaBot.Choose(_local)));
            }
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            // Leaving the screen stops the bots.
        }
        finally
        {
            // Cleared before the restart check so the restarted call isn't refused.
            _botRunning = false;
            // If Leave and then Enter happened while this loop was suspended, that Enter's
            // RunBotAsync was refused; a live new lifetime and a cancelled old token mean the loop
            // restarts here.
            if (_visible && _local?.Winner is null && _lifetime is not null && cancel.IsCancellationRequested)
            {
                RunBotAsync();
            }
        }
    }
}
