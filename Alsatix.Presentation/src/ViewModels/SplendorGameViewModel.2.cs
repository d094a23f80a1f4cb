/*
 * Runs one Splendor table for the user, either over an online platform session or as a local game
 * against bots. Enter subscribes to session changes and starts the bots. Refresh pulls newer
 * snapshots into View, and Apply compares each new view with the previous one to clear the
 * selection and to raise speech and sound events. Presses on gems, cards, decks and nobles build a
 * move in the selection fields, check it with IsLegal and pass it to PlayAsync. PlayAsync plays it
 * on the local game or submits it online. Leave bumps a visit counter, so that work resumed after
 * an await drops its result once the table has been left or re-entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Splendor;

namespace Alsatix.Presentation.ViewModels;

public sealed class SplendorGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Null in the local constructor; IsLocal, Connected and every online branch depend on whether
    /// this is set.
    /// </summary>
    private readonly PlatformSession? _online;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// IsCurrentSession consults this predicate online; the local constructor replaces it with one
    /// that always returns true.
    /// </summary>
    private readonly Func<bool> _current;
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Match and viewer ids are fixed at construction. IsCurrentSession compares them with each
    /// later snapshot to tell whether the session still shows this table for this viewer.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    /// <summary>
    /// Set only by the local constructor; PlayAsync, Accept and RunBot use it to tell local play
    /// from online play.
    /// </summary>
    private SplendorGame? _local;
    /// <summary>
    /// Created by Enter and cancelled by Leave; RunBot takes its token, so leaving the table stops
    /// the bot loop.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    private bool _visible, _busy, _audioReady, _botRunning, _exiting;
    /// <summary>
    /// Incremented by every Leave. Async methods capture it before an await and skip their
    /// follow-up if it has changed, so a dialog or request that finishes after leaving cannot act
    /// on the table.
    /// </summary>
    private long _visit;
    /// <summary>
    /// Six counts indexed by colour: 0 to 4 are gems and 5 is gold, as GemName maps them. Every
    /// selection change replaces it with a fresh zeroed array.
    /// </summary>
    private int[] _draft = new int[6];
    /// <summary>
    /// Yields one identity per player row, in View order, and is empty while there is no view.
    /// </summary>
    public global::System.Collections.Generic.IEnumerable<global::Alsatix.Presentation.Services.TablePlayerIdentity> TablePlayers { get { return (View?.Players ?? global::System.Array.Empty<global::Alsatix.Contracts.SplendorPlayerView>()).Select(delegate(global::Alsatix.Contracts.SplendorPlayerView p) { return SeatIdentity(p.SeatIndex); }); } }
    /// <summary>
    /// A seat with no player row still gets an identity: display name and country are null and the
    /// label is the one-based number, so seat 2 becomes player 3.
    /// </summary>
    public global::Alsatix.Presentation.Services.TablePlayerIdentity SeatIdentity(global::System.Int32 seat)
    {
        var row = View?.Players.FirstOrDefault(delegate(global::Alsatix.Contracts.SplendorPlayerView p) { return p.SeatIndex == seat; });
        var display = row?.DisplayName;
        var country = row?.CountryCode;
        var you = row?.ParticipantId == _viewer ? global::Alsatix.Localization.L.Common_You : global::Alsatix.Localization.L.Splendor_Player(seat + 1);
        return global::Alsatix.Presentation.Services.TablePlayerIdentity.Create(display, country, you, row?.ParticipantId == _viewer, PlayerName(seat), row?.Champion);
    }
    /// <summary>
    /// Raises AnnouncementRequested with the text that TableSpeech.SpeechText builds from this
    /// table and the given reason.
    /// </summary>
    private void PlayerIdentityChanged(string reason) { AnnouncementRequested?.Invoke(global::Alsatix.Presentation.Services.TableSpeech.SpeechText(this, reason)); }
    public event Action<string>? AlertRequested;
    /// <summary>
    /// Sends the same text both as an alert and as a spoken announcement.
    /// </summary>
    private void Alert(string reason)
    {
        AlertRequested?.Invoke(reason);
        PlayerIdentityChanged(reason);
    }
    public SplendorView? View { get; private set; }
    /// <summary>
    /// Local play increments this in Accept. Online it is copied from the snapshot and only moves
    /// forward in Refresh.
    /// </summary>
    public long Version { get; private set; }
    public int? SelectedCardId { get; private set; }
    public bool IsLocal => _online is null;
    public bool IsSpectator { get; }
    public bool IsCurrentSession
    {
        get
        {
            if (IsLocal)
                return true;
            // Online, the table is current only while the predicate holds, a snapshot exists, and
            // it is for the same match and the same viewer.
            if (!_current() || _online?.SplendorSnapshot?.View is not { } snapshot
                || snapshot.MatchId != _match)
                return false;
            return snapshot.ViewerId == _viewer;
        }
    }
    private bool Connected
    {
        get
        {
            var result = IsLocal;
            if (!result)
            {
                // Online counts as connected only when connected, not recovering, and with no last
                // error equal to one of the three account messages listed here.
                result = _online?.ConnectionState == SessionConnectionState.Connected
                    && _online?.IsRecoveringFromInterruption != true
                    && _online?.LastError is not ("Your session expired. Sign in to continue."
                        or "This device is already signed in elsewhere."
                        or "This account has been deleted.");
            }
            return result;
        }
    }
    public bool IsBusy => _busy;
    /// <summary>
    /// All of these gates must pass before any command is sent; a spectator can never act.
    /// </summary>
    private bool CanAct => _online?.PrivatePlaySuspended != true
        && _visible
        && !_busy
        && IsCurrentSession
        && Connected
        && !IsSpectator
        && _online?.PendingCommand is null
        && _online?.IsSending != true;
    /// <summary>
    /// -1 when the viewer has no player row, as for a spectator or while View is null.
    /// </summary>
    public int ViewerSeat => View?.Players.FirstOrDefault(delegate(global::Alsatix.Contracts.SplendorPlayerView p) { return p.ParticipantId == _viewer; })?.SeatIndex ?? -1;
    /// <summary>
    /// CanPlay also requires an active game and the viewer's turn.
    /// </summary>
    public bool CanPlay => CanAct
        && View?.Status == SplendorStatus.Active
        && View.TurnPlayerId == _viewer;
    /// <summary>
    /// Offers a retry online only while idle and not recovering, and only when disconnected or a
    /// command still awaits confirmation.
    /// </summary>
    public bool ShowRetry => _online?.IsRecoveringFromInterruption != true && !IsLocal && IsCurrentSession && !_busy
        && (!Connected || _online?.PendingCommand is not null);
    /// <summary>
    /// Market cards followed by reserved cards; SelectCard and PressCardAsync look ids up here.
    /// </summary>
    public IReadOnlyList<SplendorCard> Cards
        => [.. (View?.Market ?? []).Concat(View?.Reserved ?? [])];
    public SplendorMove? SelectedMove { get; private set; }
    public IReadOnlyList<SplendorMove> LegalPlays
    {
        get
        {
            if (!CanPlay || View is null)
                return [];
            // With a card selected, this lists that card's legal moves, but a legal Buy is
            // replaced by the selected Buy move. A payment edited by SubstituteGold then shows in
            // place of the default one.
            if (SelectedCardId is { } id)
                return [.. View.LegalPlays.Where(delegate(global::Alsatix.Contracts.SplendorMove m) { return m.CardId == id; }).Select(delegate(global::Alsatix.Contracts.SplendorMove m) { return m.Kind == SplendorMoveKind.Buy && SelectedMove is { Kind: SplendorMoveKind.Buy } payment ? payment : m; })];
            return SelectedMove is { } selected ? [selected] : [];
        }
    }
    /// <summary>
    /// A Buy is judged by ValidPayment in the Payment phase rather than by exact match, so edited
    /// payments can pass. A Return is judged by ValidReturn, since drafted returns need not be
    /// listed. Every other kind must match a listed legal play according to SplendorGame.Same.
    /// </summary>
    public bool IsLegal(SplendorMove m)
    {
        if (View is not { } v) return false;
        return m.Kind == SplendorMoveKind.Buy ? v.Phase == SplendorPhase.Payment && SplendorOptions.ValidPayment(v, m.CardId, m.Tokens)
            : m.Kind == SplendorMoveKind.Return ? SplendorOptions.ValidReturn(v, m.Tokens)
            : v.LegalPlays.Any(delegate(global::Alsatix.Contracts.SplendorMove x) { return SplendorGame.Same(x, m); });
    }
    public string? ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    /// <summary>
    /// True when a card, a move or any draft count is chosen.
    /// </summary>
    public bool HasSelection => SelectedCardId is not null || SelectedMove is not null
        || _draft.Any(delegate(int value) { return value > 0; });
    /// <summary>
    /// The order of checks matters: a changed session wins over local, and local wins over
    /// confirming, connected and disconnected.
    /// </summary>
    public string ConnectionStatus => !IsCurrentSession ? global::Alsatix.Localization.L.Splendor_SessionChanged : IsLocal ? global::Alsatix.Localization.L.Splendor_Local
        : _online?.PendingCommand is not null ? global::Alsatix.Localization.L.Splendor_Confirming
        : Connected ? global::Alsatix.Localization.L.Splendor_Connected : global::Alsatix.Localization.L.Splendor_Disconnected;
    public string Status
    {
        get
        {
            if (View is not { } v) return global::Alsatix.Localization.L.Splendor_Unavailable;
            // The default arm covers active play. On the viewer's turn in the Return phase it
            // states the excess over ten tokens, so holding 12 tokens asks for 2 to be returned.
            return v.Status switch
            {
                SplendorStatus.Waiting => global::Alsatix.Localization.L.Splendor_Waiting,
                SplendorStatus.Cancelled => global::Alsatix.Localization.L.Splendor_Cancelled,
                SplendorStatus.Completed => v.WinnerIds.Contains(_viewer) ? v.WinnerIds.Count > 1 ? global::Alsatix.Localization.L.Splendor_Tied : global::Alsatix.Localization.L.Splendor_Won : global::Alsatix.Localization.L.Splendor_WinnerStatus + string.Join(global::Alsatix.Localization.L.Common_ListSeparator, v.Players.Where(delegate(global::Alsatix.Contracts.SplendorPlayerView p) { return v.WinnerIds.Contains(p.ParticipantId); }).Select(delegate(global::Alsatix.Contracts.SplendorPlayerView p) { return PlayerName(p.SeatIndex); })),
                _ => ViewerSeat >= 0 && v.Players[ViewerSeat].Withdrawn ? global::Alsatix.Localization.L.Splendor_WithdrawnStatus
                    : v.TurnPlayerId == _viewer ? v.Phase == SplendorPhase.Return ? global::Alsatix.Localization.L.Splendor_ReturnExcess(v.Players[v.CurrentPlayer].Tokens.Sum() - 10)
                        : v.Phase == SplendorPhase.Noble ? global::Alsatix.Localization.L.Splendor_NoblePrompt : global::Alsatix.Localization.L.Splendor_YourAction
                    : global::Alsatix.Localization.L.Splendor_Turn(PlayerName(v.CurrentPlayer))
            };
        }
    }
    public string Prompt
    {
        get
        {
            // Outside active play, or once the viewer has withdrawn, the prompt is just the
            // status.
            if (View is not { } v || v.Status != SplendorStatus.Active)
                return Status;
            if (ViewerSeat >= 0 && v.Players[ViewerSeat].Withdrawn)
                return Status;
            var prefix = v.FinalRound ? global::Alsatix.Localization.L.Splendor_FinalRound : "";
            // On the viewer's own turn the final round adds a repeat marker. Return and Noble
            // phases reuse the status text, and other players' turns give only the prefix.
            return prefix + (v.TurnPlayerId == _viewer
                ? (v.FinalRound ? global::Alsatix.Localization.L.Common_Repeat : "") + (v.Phase is SplendorPhase.Return or SplendorPhase.Noble ? Status : global::Alsatix.Localization.L.Splendor_ActionPrompt)
                : "");
        }
    }
    /// <summary>
    /// A draw when the viewer is one of several winners, a win when the viewer is the only winner.
    /// Otherwise TableResult.For is told whether the viewer holds a seat and is not spectating.
    /// </summary>
    public TableResult? Result => View is not { } v ? null : v.Status switch
    {
        SplendorStatus.Cancelled => new TableResult(TableOutcome.Ended, Status),
        SplendorStatus.Completed => v.WinnerIds.Contains(_viewer)
            ? v.WinnerIds.Count > 1 ? new TableResult(TableOutcome.Draw, global::Alsatix.Localization.L.Splendor_SharedLead + WinnerNames(v))
                : new TableResult(TableOutcome.Won)
            : TableResult.For(ViewerSeat >= 0 && !IsSpectator, false, global::Alsatix.Localization.L.Splendor_Winner + WinnerNames(v)),
        _ => null,
    };
    private string WinnerNames(SplendorView v)
        => string.Join(global::Alsatix.Localization.L.Common_ListSeparator,
            v.Players.Where(p => v.WinnerIds.Contains(p.ParticipantId)).Select(p => PlayerName(p.SeatIndex)));
    /// <summary>
    /// The round defaults to 1 and the bank to no tokens when there is no view; each player then
    /// gets one line.
    /// </summary>
    public string StateDescription => $"{Status}{global::Alsatix.Localization.L.Splendor_Round(View?.Round ?? 1)}{(View?.FinalRound == true ? global::Alsatix.Localization.L.Splendor_FinalRoundSentence : "")}{global::Alsatix.Localization.L.Splendor_BankPrefix}{DescribeTokens(View?.Bank ?? [])}\n" +
        string.Join("\n", (View?.Players ?? []).Select(delegate(global::Alsatix.Contracts.SplendorPlayerView p) { return global::Alsatix.Localization.L.Splendor_PlayerState(PlayerName(p.SeatIndex), p.Points, DescribeTokens(p.Tokens ?? []), DescribeTokens(p.Bonuses ?? []), p.ReservedCount); }));
    public event Action<string>? AnnouncementRequested;
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    public event Action? LeaveRequested;
    public event Action<SplendorSavedState>? LocalSaved;
    /// <summary>
    /// Throws ArgumentException when the session has no Splendor snapshot, because the match,
    /// viewer and starting version all come from it.
    /// </summary>
    public SplendorGameViewModel(PlatformSession online, IUserDialogs dialogs, Func<bool> current, Action<Action> dispatch)
    {
        _online = online; _dialogs = dialogs; _current = current; _dispatch = dispatch;
        IsSpectator = online.IsSpectating;
        var snapshot = online.SplendorSnapshot ?? throw new ArgumentException(global::Alsatix.Localization.L.SplendorTable_SnapshotRequired, nameof(online));
        View = snapshot.View; Version = snapshot.Version; _match = View.MatchId; _viewer = View.ViewerId;
    }
    /// <summary>
    /// Local play uses fresh random ids for match and viewer, and restores a saved game when one is
    /// given. The first view has no last action.
    /// </summary>
    public SplendorGameViewModel(int count, IUserDialogs dialogs, Action<Action> dispatch, SplendorSavedState? saved = null)
    {
        _dialogs = dialogs; _dispatch = dispatch; _current = delegate() { return true; };
        _match = Guid.NewGuid(); _viewer = Guid.NewGuid();
        _local = saved is null ? new SplendorGame(count) : SplendorGame.Restore(saved);
        View = LocalView(null);
    }
    /// <summary>
    /// Calling Leave first makes a repeated Enter safe: the handler is never subscribed twice and
    /// the old lifetime is cancelled. Leave also clears _audioReady, so the catch-up Apply inside
    /// this first Refresh announces nothing already on screen.
    /// </summary>
    public void Enter()
    {
        Leave();
        _visible = true; _lifetime = new CancellationTokenSource();
        if (_online is not null) _online.Changed += OnlineChanged;
        Refresh(); _audioReady = Connected;
        RunBot();
    }
    public void Leave()
    {
        // The busy flag is cleared last, and pending continuations see the changed visit and skip
        // their own cleanup.
        _visible = false; _audioReady = false; _visit++;
        _lifetime?.Cancel(); _lifetime?.Dispose(); _lifetime = null;
        if (_online is not null) _online.Changed -= OnlineChanged;
        _busy = false;
    }
    public void AccountChanged() => OnlineChanged();
    /// <summary>
    /// Changes may arrive on any thread; the refresh is dispatched and checks visibility again when
    /// it runs.
    /// </summary>
    private void OnlineChanged() => _dispatch(delegate() { if (_visible) Refresh(); });
    private void Refresh()
    {
        // When the session no longer shows this table, the view and every selection are dropped
        // and audio is disabled.
        if (!IsCurrentSession)
        {
            View = null; SelectedCardId = null; SelectedMove = null; _draft = new int[6]; _audioReady = false;
            Raise();
            return;
        }
        // A snapshot with the same version copies only its player rows, such as names or
        // withdrawals. Apply is not called, so the user's selection is kept.
        if (View is not null && _online?.SplendorSnapshot is { } sameVersion
                && sameVersion.Version == Version)
            View = View with { Players = sameVersion.View.Players };
        // Only a strictly newer version is applied; older or equal snapshots change nothing.
        if (_online?.SplendorSnapshot is { } updated && updated.Version > Version)
        {
            Apply(updated.View);
            Version = updated.Version;
        }
        // Audio is enabled only after the apply above, so it takes effect from the next action.
        _audioReady = Connected;
        Raise();
    }
    private void Apply(SplendorView next)
    {
        var previous = View;
        View = next;
        // Any change in the last action's sequence number means the board moved, so a half-built
        // selection is discarded.
        if (next.LastAction?.Sequence != previous?.LastAction?.Sequence)
        {
            SelectedCardId = null; SelectedMove = null; _draft = new int[6];
        }
        // Announces only a sequence number higher than the previous one, and only while visible,
        // audio-ready and connected.
        if (_visible && _audioReady && Connected && next.LastAction is { } action
            && action.Sequence > (previous?.LastAction?.Sequence ?? 0))
        {
            // Builds the text from the move or resignation, then a visit for each noble id a seat
            // gained compared with the same seat before, then a final-round notice when it has
            // just begun. Status is added when the game ended or it is now the viewer's turn.
            var announcement = (action.Play is { } play ? global::Alsatix.Localization.L.Splendor_Move(PlayerName(action.Player), AnnounceMove(play)) : action.Kind == nameof(SplendorActionKind.Resign) ? global::Alsatix.Localization.L.Splendor_Resigned(PlayerName(action.Player)) : "")
                + " " + string.Join(" ", next.Players.SelectMany(delegate(global::Alsatix.Contracts.SplendorPlayerView p)
                    { return (p.Nobles ?? []).Where(delegate(int id) { return previous?.Players[p.SeatIndex].Nobles?.Contains(id) != true; }).Select(delegate(int id) { return global::Alsatix.Localization.L.Splendor_NobleVisit(PlayerName(p.SeatIndex)); }); }))
                + (next.FinalRound && previous?.FinalRound != true ? global::Alsatix.Localization.L.Splendor_FinalRoundStarted : "")
                + (next.Status != SplendorStatus.Active || next.TurnPlayerId == _viewer
                    ? " " + Status : "");
            PlayerIdentityChanged(announcement);
            // Sounds need a previous view to compare with, so the first view plays none.
            if (previous is not null)
                SoundRequested?.Invoke(AdditionalGameSoundPlan.Splendor(previous, next));
        }
    }
    public string SummaryDescription
    {
        get
        {
            if (View is not { } v) return global::Alsatix.Localization.L.Splendor_Unavailable;
            // Lists each player's points, marks withdrawn players, then adds the target text.
            return string.Join(global::Alsatix.Localization.L.Common_ListSeparator, v.Players.Select(delegate(global::Alsatix.Contracts.SplendorPlayerView p) { return global::Alsatix.Localization.L.Splendor_PlayerPoints(PlayerName(p.SeatIndex), p.Points) + (p.Withdrawn ? global::Alsatix.Localization.L.Splendor_WithdrawnSuffix : ""); })) + global::Alsatix.Localization.L.Splendor_Target;
        }
    }
    public string PlayerName(int seat)
    {
        var p = View?.Players.FirstOrDefault(delegate(global::Alsatix.Contracts.SplendorPlayerView x) { return x.SeatIndex == seat; });
        // The viewer's name is wrapped in the self-name form. Unknown seats and missing names fall
        // back to the one-based player number.
        return p is null ? global::Alsatix.Localization.L.Splendor_Player(seat + 1) : p.ParticipantId == _viewer ? global::Alsatix.Localization.L.Splendor_SelfName(p.DisplayName ?? global::Alsatix.Localization.L.Common_You) : p.DisplayName ?? global::Alsatix.Localization.L.Splendor_Player(seat + 1);
    }
    /// <summary>
    /// Colour index to token name, with 5 as gold; unknown indices give an empty string.
    /// </summary>
    public static string GemName(int color) => color switch
    {
        0 => global::Alsatix.Localization.L.Splendor_Diamond, 1 => global::Alsatix.Localization.L.Splendor_Sapphire, 2 => global::Alsatix.Localization.L.Splendor_Emerald,
        3 => global::Alsatix.Localization.L.Splendor_Ruby, 4 => global::Alsatix.Localization.L.Splendor_Onyx, 5 => global::Alsatix.Localization.L.Splendor_Gold, _ => "",
    };
    /// <summary>
    /// Card bonus colours only go from 0 to 4, since gold is not a card colour here.
    /// </summary>
    public static string CardColour(int color) => color switch
    {
        0 => global::Alsatix.Localization.L.Splendor_CardWhite, 1 => global::Alsatix.Localization.L.Splendor_CardBlue, 2 => global::Alsatix.Localization.L.Splendor_CardGreen, 3 => global::Alsatix.Localization.L.Splendor_CardRed, 4 => global::Alsatix.Localization.L.Splendor_CardBlack, _ => "",
    };
    public static string DescribeTokens(IReadOnlyList<int> tokens)
    {
        // The element index is the colour, and zero counts are skipped. For example, [1,0,2,0,0,0]
        // gives 1 diamond and 2 emerald joined by the list separator.
        var parts = string.Join(global::Alsatix.Localization.L.Common_ListSeparator, tokens.Select(delegate(int c, int n) { return (Count: c, Color: n); }).Where(delegate((int Count, int Color) t) { return t.Count > 0; }).Select(delegate((int Count, int Color) t) { return $"{t.Count} {GemName(t.Color)}"; }));
        // All-zero or empty lists are spoken as none.
        return parts.Length == 0 ? global::Alsatix.Localization.L.Splendor_None : parts;
    }
    /// <summary>
    /// Cards worth no points use the shorter speech without a points figure.
    /// </summary>
    public static string DescribeCard(SplendorCard c) => c.Points <= 0
        ? global::Alsatix.Localization.L.Splendor_CardSpeech(CardColour(c.Bonus), DescribeTokens(c.Cost))
        : global::Alsatix.Localization.L.Splendor_CardSpeechPoints(CardColour(c.Bonus), c.Points, DescribeTokens(c.Cost));
    public string CardSpeech(SplendorCard c)
    {
        // Marks a card affordable only when the viewer can play in the Payment phase and a legal
        // Buy for that card exists.
        var purchasable = CanPlay && View?.Phase == SplendorPhase.Payment
            && View.LegalPlays.Any(delegate(global::Alsatix.Contracts.SplendorMove m) { return m.Kind == SplendorMoveKind.Buy && m.CardId == c.Id; });
        return DescribeCard(c) + (purchasable ? global::Alsatix.Localization.L.Splendor_Affordable : "");
    }
    public string GemSpeech(int color)
    {
        if (View is not { } v) return GemName(color);
        var you = ViewerSeat >= 0 ? v.Players[ViewerSeat] : null;
        // Gold reports bank and held counts only, while gems also report the viewer's bonus; a
        // spectator's own counts read as 0.
        var basis = color == 5
            ? global::Alsatix.Localization.L.Splendor_GoldSpeech(v.Bank[5], you?.Tokens?[5] ?? 0)
            : global::Alsatix.Localization.L.Splendor_GemSpeech(GemName(color), v.Bank[color], you?.Tokens?[color] ?? 0, you?.Bonuses?[color] ?? 0);
        return basis + (_draft[color] > 0 ? global::Alsatix.Localization.L.Splendor_PickedCount(_draft[color]) : "");
    }
    /// <summary>
    /// Levels go from 1 to 3, so DeckCounts is read at level minus one.
    /// </summary>
    public string DeckSpeech(int level) => global::Alsatix.Localization.L.Splendor_Deck(level, View?.DeckCounts[level - 1] ?? 0);
    public static string NobleSpeech(SplendorNoble n) => global::Alsatix.Localization.L.Splendor_NobleSpeech(DescribeTokens(n.Cost));
    public string AnnounceMove(SplendorMove m)
    {
        // A card found in the catalog is named by colour and points. Hidden reserves, unknown
        // cards and other kinds fall back to DescribeMove.
        if (m.Kind == SplendorMoveKind.Buy && CardOrNull(m.CardId) is { } bought)
            return bought.Points > 0
                ? global::Alsatix.Localization.L.Splendor_BuyMovePoints(CardColour(bought.Bonus), bought.Points)
                : global::Alsatix.Localization.L.Splendor_BuyMove(CardColour(bought.Bonus));
        if (m.Kind == SplendorMoveKind.Reserve && m.CardId >= 0
            && CardOrNull(m.CardId) is { } reserved)
            return global::Alsatix.Localization.L.Splendor_ReserveMove(CardColour(reserved.Bonus));
        if (m.Kind == SplendorMoveKind.Noble)
            return global::Alsatix.Localization.L.Splendor_NobleChosen;
        return DescribeMove(m);
    }
    private static SplendorCard? CardOrNull(int id)
    {
        // Any exception from the catalog lookup becomes null, so an unknown id is not announced as
        // a card.
        try { return SplendorCatalog.Card(id); }
        catch { return null; }
    }
    /// <summary>
    /// Card and noble ids are spoken one-based. A Reserve with a negative card id is a face-down
    /// reserve from a deck level.
    /// </summary>
    public string DescribeMove(SplendorMove m) => m.Kind switch
    {
        SplendorMoveKind.Draw => global::Alsatix.Localization.L.Splendor_TakePrefix + DescribeTokens(m.Tokens),
        SplendorMoveKind.Return => global::Alsatix.Localization.L.Splendor_ReturnPrefix + DescribeTokens(m.Tokens),
        SplendorMoveKind.Buy => global::Alsatix.Localization.L.Splendor_Buy(m.CardId + 1, DescribeTokens(m.Tokens)),
        SplendorMoveKind.Reserve => m.CardId < 0 ? global::Alsatix.Localization.L.Splendor_ReserveHidden(m.Level) : global::Alsatix.Localization.L.Splendor_Reserve(m.CardId + 1),
        SplendorMoveKind.Noble => global::Alsatix.Localization.L.Splendor_ChooseNoble(m.NobleId + 1),
        _ => global::Alsatix.Localization.L.Splendor_Pass,
    };
    public void SelectCard(int id)
    {
        // Ids not among market or reserved cards are ignored.
        var c = Cards.FirstOrDefault(delegate(global::Alsatix.Contracts.SplendorCard x) { return x.Id == id; }); if (c is null) return;
        // Preselects the card's legal Buy move as the default payment and clears any gem draft.
        SelectedCardId = id; SelectedMove = View?.LegalPlays.FirstOrDefault(delegate(global::Alsatix.Contracts.SplendorMove m) { return m.CardId == id && m.Kind == SplendorMoveKind.Buy; }); _draft = new int[6]; Raise();
        Alert(DescribeCard(c) + "\n" + (CanPlay ? global::Alsatix.Localization.L.Splendor_Review : global::Alsatix.Localization.L.Splendor_ReadOnly));
    }
    public void SelectMove(SplendorMove move)
    {
        SelectedCardId = null; SelectedMove = move; _draft = new int[6]; Raise();
        Alert(DescribeMove(move));
    }
    public void SelectGem(int color)
    {
        // Only the player whose turn it is may draft, and only in the Return or Payment phase.
        if (!CanPlay || View is not { } v) return;
        if (v.Phase == SplendorPhase.Return)
        {
            SelectedCardId = null;
            var p = v.Players[v.CurrentPlayer];
            // The count per colour cycles from 0 up to the lower of the tokens held and the
            // excess. Holding 3 rubies with 12 tokens in all allows 2, so presses go 0, 1, 2, 0.
            var ownMost = Math.Min(p.Tokens[color], p.Tokens.Sum() - 10);
            _draft[color] = (_draft[color] + 1) % (ownMost + 1);
            SelectedMove = SplendorOptions.ValidReturn(v, _draft) ? new SplendorMove(SplendorMoveKind.Return, -1, 0, [.. _draft]) : null;
            Raise(); Alert(global::Alsatix.Localization.L.Splendor_ReturnTokens + DescribeTokens(_draft) + (SelectedMove is null ? global::Alsatix.Localization.L.Splendor_AdjustReturn : global::Alsatix.Localization.L.Splendor_ConfirmReturn)); return;
        }
        // In Payment, gold cannot be taken. Each gem cycles 0, 1, 2, and the move is chosen only
        // when the draft exactly equals a listed Draw.
        if (v.Phase != SplendorPhase.Payment || color == 5) return;
        SelectedCardId = null;
        _draft[color] = (_draft[color] + 1) % 3;
        SelectedMove = v.LegalPlays.FirstOrDefault(IsSelectedDraw);
        Raise(); Alert(global::Alsatix.Localization.L.Splendor_GemSelection + DescribeTokens(_draft) + (SelectedMove is null ? global::Alsatix.Localization.L.Splendor_CompleteSelection : global::Alsatix.Localization.L.Splendor_Ready));
    }
    private bool IsSelectedDraw(SplendorMove m) => m.Kind == SplendorMoveKind.Draw && m.Tokens.SequenceEqual(_draft);
    public int DraftCount(int color) => _draft[color];
    /// <summary>
    /// Unlike SelectGem, this plays the move as soon as the draft completes a legal return or draw.
    /// </summary>
    public async Task PressGemAsync(int color)
    {
        if (View is not { } v || color is < 0 or > 5)
            return;
        if (!CanPlay)
        {
            Alert(GemSpeech(color));
            return;
        }
        if (v.Phase == SplendorPhase.Return)
        {
            var own = v.Players[v.CurrentPlayer].Tokens;
            var required = own.Sum() - 10;
            // Adds one of the colour while holdings and the remaining excess allow it, otherwise
            // resets that colour to 0. Once the required total is reached, another press clears
            // the pressed colour.
            _draft[color] = _draft[color] < own[color] && _draft.Sum() < required
                ? _draft[color] + 1 : 0;
            var giveBack = new SplendorMove(
                SplendorMoveKind.Return, -1, 0, [.. _draft]);
            // Plays at once when the draft returns exactly the excess and ValidReturn accepts it.
            if (_draft.Sum() == required && IsLegal(giveBack))
            {
                await PlayAsync(giveBack);
                return;
            }
            Raise();
            Alert(global::Alsatix.Localization.L.Splendor_ReturnPick(DescribeTokens(_draft), required - _draft.Sum()));
            return;
        }
        if (v.Phase != SplendorPhase.Payment)
            return;
        // Gold, or an empty bank colour that is not already drafted, is only described.
        if (color == 5 || v.Bank[color] == 0 && _draft[color] == 0)
        {
            Alert(GemSpeech(color));
            return;
        }
        SelectedCardId = null;
        SelectedMove = null;
        // A second press on a lone single pick makes it a double when the bank holds at least 4;
        // with 5 rubies, ruby then ruby again drafts 2 rubies. Otherwise a second press removes
        // that colour.
        if (_draft[color] == 1 && _draft.Sum() == 1 && v.Bank[color] >= 4)
            _draft[color] = 2;
        else if (_draft[color] > 0)
            _draft[color] = 0;
        else
        {
            // Starting a new colour after a double clears the double first, since a double cannot
            // be combined.
            if (_draft.Any(delegate(int n) { return n == 2; }))
                _draft = new int[6];
            _draft[color] = 1;
        }
        // Any exact match with a listed Draw is played right away, so there is no separate confirm
        // step.
        var answer = v.LegalPlays.FirstOrDefault(delegate(global::Alsatix.Contracts.SplendorMove m) { return m.Kind == SplendorMoveKind.Draw && m.Tokens.SequenceEqual(_draft); });
        if (answer is not null)
            await PlayAsync(answer);
        else
        {
            Raise();
            Alert(_draft.Sum() == 0 ? global::Alsatix.Localization.L.Splendor_PickCleared
                : global::Alsatix.Localization.L.Splendor_Picked(DescribeTokens(_draft)));
        }
    }
    public IReadOnlyList<(string Text, SplendorMove Move)> CardChoices(int id)
    {
        // At most two entries: the legal Buy and the legal Reserve for this card.
        if (!CanPlay || View is not { Phase: SplendorPhase.Payment } v)
            return [];
        var result = new List<(string, SplendorMove)>();
        var purchase = v.LegalPlays.FirstOrDefault(
            delegate(global::Alsatix.Contracts.SplendorMove m) { return m.Kind == SplendorMoveKind.Buy && m.CardId == id; });
        if (purchase is not null)
            result.Add((purchase.Tokens.Sum() == 0 ? global::Alsatix.Localization.L.Splendor_BuyFree : global::Alsatix.Localization.L.Splendor_BuyOption(DescribeTokens(purchase.Tokens)), purchase));
        var reserve = v.LegalPlays.FirstOrDefault(
            delegate(global::Alsatix.Contracts.SplendorMove m) { return m.Kind == SplendorMoveKind.Reserve && m.CardId == id; });
        // The reserve text changes when the bank still has gold.
        if (reserve is not null)
            result.Add((v.Bank[5] > 0 ? global::Alsatix.Localization.L.Splendor_ReserveGoldOption : global::Alsatix.Localization.L.Splendor_ReserveOption, reserve));
        return result;
    }
    public async Task PressCardAsync(int id)
    {
        if (Cards.FirstOrDefault(delegate(global::Alsatix.Contracts.SplendorCard x) { return x.Id == id; }) is not { } card
            || View is not { } before)
            return;
        // With no options, the card is only described, and a note is added when the viewer could
        // otherwise act.
        var choices = CardChoices(id);
        if (choices.Count == 0)
        {
            Alert(CardSpeech(card) + (CanPlay && before.Phase == SplendorPhase.Payment ? global::Alsatix.Localization.L.SplendorTable_CardUnavailable : ""));
            return;
        }
        // The last action and visit are captured before the dialog; if either has changed
        // afterwards, the choice is dropped.
        var visible = before.LastAction?.Sequence;
        var visit = _visit;
        SelectedCardId = id; _draft = new int[6]; Raise();
        var answer = await _dialogs.ChooseAsync(CardSpeech(card), global::Alsatix.Localization.L.Common_Back, [.. choices.Select(delegate((string Text, global::Alsatix.Contracts.SplendorMove Move) c) { return c.Text; })]);
        if (visit != _visit) return;
        SelectedCardId = null; Raise();
        if (View?.LastAction?.Sequence != visible) return;
        // The answer is matched back by its text, so a cancelled dialog finds no move and nothing
        // is played.
        var move = choices.FirstOrDefault(delegate((string Text, global::Alsatix.Contracts.SplendorMove Move) c) { return c.Text == answer; }).Move;
        if (move is not null && IsLegal(move)) await PlayAsync(move);
    }
    public async Task PressDeckAsync(int level)
    {
        if (View is not { } before || level is < 1 or > 3)
            return;
        var visible = before.LastAction?.Sequence;
        var visit = _visit;
        // A face-down reserve is the Reserve move with a negative card id and the pressed level.
        var move = CanPlay && before.Phase == SplendorPhase.Payment
            ? before.LegalPlays.FirstOrDefault(
                delegate(global::Alsatix.Contracts.SplendorMove m) { return m.Kind == SplendorMoveKind.Reserve && m.CardId < 0 && m.Level == level; })
            : null;
        if (move is null)
        {
            Alert(DeckSpeech(level));
            return;
        }
        var answer = global::Alsatix.Localization.L.Splendor_DeckReserve(level);
        var selected = await _dialogs.ChooseAsync(DeckSpeech(level),
            global::Alsatix.Localization.L.Common_Back, [answer]);
        // Plays only if the same visit, the same board and the confirming answer still hold, and
        // the move is still legal.
        if (visit == _visit && selected == answer
            && View?.LastAction?.Sequence == visible && IsLegal(move))
            await PlayAsync(move);
    }
    public async Task PressNobleAsync(int id)
    {
        if (View?.Nobles.FirstOrDefault(delegate(global::Alsatix.Contracts.SplendorNoble x) { return x.Id == id; }) is not { } noble)
            return;
        // Noble moves carry no card and no tokens; only the noble id, as the last argument,
        // matters.
        var move = new SplendorMove(
            SplendorMoveKind.Noble, -1, 0, null, id);
        // Outside the viewer's Noble phase, pressing a noble only describes its cost.
        if (CanPlay && View.Phase == SplendorPhase.Noble && IsLegal(move))
            await PlayAsync(move);
        else
            Alert(NobleSpeech(noble));
    }
    public bool CanPass => CanPlay && View?.LegalPlays.Any(
        delegate(global::Alsatix.Contracts.SplendorMove m) { return m.Kind == SplendorMoveKind.Pass; }) == true;
    /// <summary>
    /// Does nothing when no Pass is among the legal plays.
    /// </summary>
    public Task PassAsync() => CanPass
        ? PlayAsync(new(SplendorMoveKind.Pass))
        : Task.CompletedTask;
    public void SubstituteGold(int color)
    {
        // Works only on a selected Buy, for a gem colour actually paid, and only while the paid
        // gold is below the gold held.
        if (!CanPlay || View is not { } v || SelectedMove is not
            { Kind: SplendorMoveKind.Buy, Tokens: { } paid } ||
            color is < 0 or >= 5 ||
            paid[color] <= 0 || paid[5] >=
            v.Players[v.CurrentPlayer].Tokens[5])
            return;
        // Copies the payment before editing so the previous move's tokens are left as they were.
        // Paying [2,0,1,0,0,0] with 1 gold held and colour 0 gives [1,0,1,0,0,1]; a further press
        // is refused.
        var changed = paid.ToArray();
        changed[color]--; changed[5]++;
        SelectedMove = SelectedMove with { Tokens = changed };
        Raise(); Alert(DescribeMove(SelectedMove));
    }
    public void ResetPayment()
    {
        // Selecting the card again restores its default legal payment and drops any gold edits.
        if (SelectedCardId is { } id) SelectCard(id);
    }
    public void ClearSelection()
    {
        SelectedCardId = null; SelectedMove = null; _draft = new int[6]; Raise();
    }
    public async Task PlayAsync(SplendorMove play)
    {
        // Checks play rights and legality again, since callers may pass a move built earlier.
        if (!CanPlay || !IsLegal(play)) return;
        if (_local is not null)
        {
            // After a local move the bot loop is started for any bot seats that now have a turn.
            Accept(_local.Play(play)); RunBot();
        }
        else await Online(new(SplendorActionKind.Play, play));
    }
    private async Task Online(SplendorAction action)
    {
        // Marks the table busy so further input is blocked until the finally block refreshes.
        if (!CanAct || _online is null) return;
        var visit = _visit;
        _busy = true; Raise();
        try
        {
            var result = await _online.SubmitSplendorAsync(action);
            // A rejected command is reported only if the same visit is still showing the current
            // session.
            if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess)
                Alert(OnlineText.CommandError(result.ErrorCode) ?? global::Alsatix.Localization.L.Splendor_NotConfirmed);
        }
        catch (Exception exception) { if (_visible && visit == _visit) Alert(OnlineText.Error(exception)); }
        finally { if (_visible && visit == _visit) { _busy = false; Refresh(); } }
    }
    public async Task RetryAsync()
    {
        // The same visit guard as Online. It retries the pending command if one exists, otherwise
        // it requests a fresh snapshot.
        if (!_visible || _busy || !IsCurrentSession || _online is null) return;
        var visit = _visit;
        _busy = true; Raise();
        try
        {
            if (_online.PendingCommand is not null)
                await _online.RetryPendingCommandAsync();
            else
                await _online.RefreshAsync();
        }
        catch (Exception exception) { if (_visible && visit == _visit) Alert(OnlineText.Error(exception)); }
        finally { if (_visible && visit == _visit) { _busy = false; Refresh(); } }
    }
    /// <summary>
    /// The _exiting flag stops a second leave while one is running.
    /// </summary>
    public async Task LeaveAsync()
    {
        if (!_visible || _exiting) return;
        _exiting = true;
        try
        {
            // Waits up to 50 checks of 100 ms, about 5 seconds, for a running command to finish
            // before leaving.
            for (var i = 0; i < 50 && _busy && _visible; i++) await Task.Delay(100);
            await FinishLeaveAsync();
        }
        finally { _exiting = false; }
    }
    /// <summary>
    /// The viewer has left once the game is over or the viewer's own row is marked withdrawn.
    /// </summary>
    private bool LeftTable => View?.Status is SplendorStatus.Cancelled or SplendorStatus.Completed
        || View?.Players.Any(delegate(SplendorPlayerView p) { return p.ParticipantId == _viewer && p.Withdrawn; }) == true;
    private async Task FinishLeaveAsync()
    {
        if (!_visible || _busy) return;
        var visit = _visit;
        // The send decision is made before the dialog, from the connection state at that moment.
        var finished = IsSpectator || !IsCurrentSession || LeftTable;
        var withdraw = !IsLocal && !finished && Connected;
        var canSend = withdraw && _online?.PendingCommand is null && _online?.IsSending != true;
        // A finished online table leaves without confirmation, ending spectating first when
        // needed. Local games always ask.
        if (finished && !IsLocal)
        {
            if (IsSpectator && IsCurrentSession && _online is not null)
                await _online.LeaveSpectatingAsync();
            if (_visible && visit == _visit)
                LeaveRequested?.Invoke();
            return;
        }
        _busy = true; Raise();
        bool confirmed;
        try
        {
            // The message depends on the mode: local practice, withdrawal while waiting or
            // playing, a finished table, or offline.
            confirmed = await _dialogs.ConfirmAsync(global::Alsatix.Localization.L.Splendor_LeaveTitle,
                IsLocal ? global::Alsatix.Localization.L.Splendor_LeavePractice
                : withdraw ? View?.Status == SplendorStatus.Waiting ? global::Alsatix.Localization.L.Splendor_LeaveWaiting : global::Alsatix.Localization.L.Splendor_LeavePlaying
                : finished ? global::Alsatix.Localization.L.Splendor_LeaveFinished : global::Alsatix.Localization.L.Splendor_LeaveOffline,
                global::Alsatix.Localization.L.Splendor_Yes, global::Alsatix.Localization.L.Splendor_No);
        }
        finally
        {
            if (visit == _visit)
            {
                _busy = false;
                Raise();
            }
        }
        // A dialog answered after leaving, or a refusal, changes nothing.
        if (!confirmed || !_visible || visit != _visit) return;
        if (!IsCurrentSession) { LeaveRequested?.Invoke(); return; }
        if (canSend)
            await Online(new SplendorAction(View?.Status == SplendorStatus.Waiting ? SplendorActionKind.Cancel : SplendorActionKind.Resign));
        // The withdrawal is requested only if the command above did not already leave the table.
        if (withdraw && _online is not null && !LeftTable)
        {
            try { await _online.WithdrawAsync(); }
            catch (Exception exception)
                { if (_visible && visit == _visit) Alert(OnlineText.Error(exception)); }
            if (_visible && visit == _visit)
                Refresh();
        }
        if (IsSpectator && _online is not null)
            await _online.LeaveSpectatingAsync();
        // Leaves once no withdrawal was needed or the table shows the viewer gone. Otherwise the
        // user is told the withdrawal is pending.
        if (!withdraw || LeftTable)
            LeaveRequested?.Invoke();
        else if (_visible && visit == _visit)
            Alert(global::Alsatix.Localization.L.Splendor_WithdrawalPending);
    }
    private void Accept(SplendorResult result)
    {
        // A rejected move leaves version, view and saved state unchanged.
        if (!result.Accepted) return;
        // The incremented version also serves as the last action's sequence, so Apply sees a
        // higher number and announces the move.
        var version = ++Version;
        Apply(LocalView(new SplendorLastActionView(version, "Play", result.Player, result.Play)));
        LocalSaved?.Invoke(_local!.Save());
        Raise();
    }
    private async void RunBot()
    {
        // Seat 0 is the user; the loop plays bot seats only and never starts twice.
        if (_local is null || _botRunning || !_visible || _lifetime is null) return;
        _botRunning = true;
        var cancellation = _lifetime.Token;
        try
        {
            while (!cancellation.IsCancellationRequested && !_local.Completed && _local.CurrentPlayer != 0)
            {
                // Waits 2 seconds before each bot move; Leave cancels the wait through the
                // lifetime token.
                await Task.Delay(TimeSpan.FromSeconds(2), cancellation);
                if (cancellation.IsCancellationRequested || !_visible) return;
                var players = View!.Players;
                // The bot observes from its own seat with an empty viewer id.
                var move = SplendorBot.Choose(_local.Observe(_match, Guid.Empty, players, _local.CurrentPlayer));
                Accept(_local.Play(move));
            }
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        finally
        {
            _botRunning = false;
            // When a Leave and Enter came during the delay, Enter's own start returned early
            // because this loop was still running. The loop is restarted here on the new lifetime.
            if (_visible && _local?.Completed == false && _local.CurrentPlayer != 0
                && _lifetime is not null && cancellation.IsCancellationRequested) RunBot();
        }
    }
    private SplendorView LocalView(SplendorLastActionView? action)
    {
        // Only reachable in local mode, where _local is set.
        var local = _local!;
        var players = Enumerable.Range(0, local.PlayerCount)
            .Select(delegate(int seat)
            {
                return new SplendorPlayerView(
                    seat == 0 ? _viewer : new Guid(seat, 0, 0, new byte[8]),
                    seat, seat != 0, true, false, 0, null, null, null, null, 0,
                    seat == 0 ? global::Alsatix.Localization.L.Common_You : global::Alsatix.Localization.L.Splendor_Bot(seat));
            })
            .ToArray();
        // The view is observed from seat 0, the user's seat, and lists the given action as its
        // only history entry when one is given.
        return local.Observe(_match, _viewer, players, 0, null, action, action is null ? [] : [action]);
    }
}
