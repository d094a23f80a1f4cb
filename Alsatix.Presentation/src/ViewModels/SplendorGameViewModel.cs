/*
 * Drives one Splendor table in one of two modes. Online, it mirrors a PlatformSession's snapshot;
 * in practice, it wraps a locally owned SplendorGame whose other seats are played by SplendorBot.
 * Enter subscribes to session changes and Leave undoes that subscription, incrementing _visit so
 * any awaited dialog, submission or retry that resumes later discards its result. Session changes
 * go through _dispatch into ApplyOnline, which adopts only newer snapshot versions and speaks each
 * new last action once through Adopt. Player gestures build a selected card, a captured move or a
 * gem draft. These are checked with IsLegal and sent through PlayAsync, which either plays the
 * engine and resumes bots, or submits to the server while _busy blocks further input.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Splendor;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// Interaction table for Splendor: the shared platform board for online play,
/// or the complete engine owned locally for practice. Actions use
/// two-step choices; no gesture submits without a legal match.
/// </summary>
public sealed class SplendorGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Null only for a practice table. IsLocal, Connected, CanAct and every submission path branch
    /// on it, and the null-conditional tests below let practice pass the online checks.
    /// </summary>
    readonly PlatformSession _online;
    readonly IUserDialogs _dialogs;
    /// <summary>
    /// Host check that this table still belongs to the active session. The practice constructor
    /// replaces it with a function that always returns true.
    /// </summary>
    readonly System.Func<bool> _current;
    /// <summary>
    /// Refresh routes every session change through this callback, so ApplyOnline runs wherever the
    /// host's dispatcher places it rather than directly inside the Changed handler.
    /// </summary>
    readonly System.Action<System.Action> _dispatch;

    /// <summary>
    /// Fixed at construction. IsCurrentSession compares the session's snapshot against these two,
    /// so a snapshot for another match or another account hides the board. In practice both are
    /// fresh random Guids.
    /// </summary>
    readonly System.Guid _match;
    readonly System.Guid _viewer;
    /// <summary>
    /// Non-null only in practice. PlayAsync, Played, LocalView and RunLocalBots depend on it.
    /// </summary>
    SplendorGame _local;
    /// <summary>
    /// Created by Enter and cancelled and disposed by Leave. The bot loop takes its token, so
    /// leaving interrupts a pending bot delay.
    /// </summary>
    System.Threading.CancellationTokenSource _lifetime;
    /// <summary>
    /// _busy blocks CanAct while a submission, retry or leave dialog is outstanding. _audioReady
    /// gates speech and sound in Adopt. _botRunning keeps a single bot loop, and _exiting stops
    /// LeaveAsync from running twice at once.
    /// </summary>
    bool _visible, _busy, _audioReady, _botRunning, _exiting;
    /// <summary>
    /// Incremented by every Leave. Async paths capture it before awaiting and compare it
    /// afterwards. For example, a sheet opened at visit 3 whose answer arrives after leaving (visit
    /// 4) is ignored.
    /// </summary>
    long _visit;

    /// <summary>
    /// One identity per seat, in the order of View.Players, built through SeatIdentity. It is empty
    /// while there is no view.
    /// </summary>
    public System.Collections.Generic.IEnumerable<TablePlayerIdentity> TablePlayers
        => (View?.Players ?? System.Array.Empty<SplendorPlayerView>()).Select(p => SeatIdentity(p.SeatIndex));

    /// <summary>
    /// What the announcement system and accessibility tools must speak for
    /// a reference to a seat.
    /// </summary>
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        // A seat missing from the view yields a null player. The comparison with _viewer is then
        // false, so the label falls back to the numbered player; seat 0 reads as player 1.
        var player = View?.Players.FirstOrDefault(p => p.SeatIndex == seat);
        return TablePlayerIdentity.Create(
            player?.DisplayName,
            player?.CountryCode,
            player?.ParticipantId == _viewer ? L.Common_You : L.Splendor_Player(seat + 1),
            player?.ParticipantId == _viewer,
            PlayerName(seat),
            champion: player?.Champion);
    }

    /// <summary>
    /// Every spoken line passes through TableSpeech.SpeechText with this table as its ITableSpeech
    /// before being raised. With no subscriber, the text is dropped.
    /// </summary>
    void Announce(string m)
        => AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, m, false, null));

    public event Action<string> AlertRequested;
    /// <summary>
    /// An alert is raised on its own event and also spoken as an ordinary announcement.
    /// </summary>
    void Alert(string m)
    {
        AlertRequested?.Invoke(m);
        Announce(m);
    }

    // Shared board.
    public SplendorView View { get; private set; }
    /// <summary>
    /// Online, this is the version of the last adopted snapshot. In practice, Played increments it
    /// for each accepted move and uses the new value as the last action's sequence.
    /// </summary>
    public long Version { get; private set; }

    // Selections.
    public int? SelectedCardId { get; private set; }

    /// <summary>
    /// Local versus online is decided solely by whether a session was supplied.
    /// </summary>
    public bool IsLocal => _online == null;

    /// <summary>Spectators follow the live board read-only; they never play.</summary>
    public bool IsSpectator { get; }

    /// <summary>
    /// Practice is always current. Online, the host check must pass and the session's snapshot must
    /// still name the same match and viewer; after an account or table switch this turns false and
    /// ApplyOnline blanks the board.
    /// </summary>
    public bool IsCurrentSession => IsLocal || (_current()
        && _online?.SplendorSnapshot?.View is { } v
        && v.MatchId == _match && v.ViewerId == _viewer);
    /// <summary>
    /// Counts as disconnected while recovering from an interruption, or when the last error is
    /// access denied, session changed or authentication required, even if the connection state
    /// reads Connected.
    /// </summary>
    bool Connected
        => IsLocal ||
        (_online is { ConnectionState: SessionConnectionState.Connected, IsRecoveringFromInterruption: false }
            and not { LastError: ErrorCodes.AccessDenied
                or ErrorCodes.SessionChanged or AccountErrorCodes.AuthenticationRequired });
    public bool IsBusy => _busy;
    /// <summary>
    /// Gathers every precondition for sending anything. In practice _online is null, so
    /// PendingCommand == null and IsSending != true both hold, and the remaining terms reduce to
    /// visible, not busy and not a spectator.
    /// </summary>
    bool CanAct => _online?.PrivatePlaySuspended != true && _visible && !_busy && IsCurrentSession
        && Connected && !IsSpectator && _online?.PendingCommand == null && _online?.IsSending != true;
    /// <summary>
    /// Returns -1 for a viewer without a seat. Callers index View.Players with this value directly,
    /// treating a seat index as its list position.
    /// </summary>
    public int ViewerSeat => View?.Players.FirstOrDefault(p => p.ParticipantId == _viewer)?.SeatIndex ?? -1;
    /// <summary>
    /// CanPlay narrows CanAct to a running game on the viewer's own turn. It gates every move
    /// gesture and the choice sheets.
    /// </summary>
    public bool CanPlay => CanAct && View?.Status == SplendorStatus.Playing
        && View.TurnPlayerId == _viewer;
    /// <summary>
    /// Offered only online, on the current session, when idle and not already recovering, and only
    /// while disconnected or while a command still awaits confirmation.
    /// </summary>
    public bool ShowRetry => _online?.IsRecoveringFromInterruption != true
        && !IsLocal && IsCurrentSession && !_busy
        && (!Connected || _online?.PendingCommand != null);

    // Tableau, with legal actions cross-referenced for speech.
    public System.Collections.Generic.IReadOnlyList<SplendorCard> Cards
        => (View?.Market ?? System.Array.Empty<SplendorCard>())
           .Concat(View?.Reserved ?? System.Array.Empty<SplendorCard>()).ToArray();

    /// <summary>The complete choice captured; confirmed as one action.</summary>
    public SplendorMove SelectedMove { get; private set; }

    /// <summary>
    /// With a card selected, this returns that card's listed moves, except that the listed Buy is
    /// swapped for SelectedMove when that is a Buy, so a payment changed by SubstituteGold is what
    /// shows. Without a card, it holds only the captured move, such as a completed gem draft or
    /// return.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<SplendorMove> LegalPlays
    {
        get
        {
            // Nothing is legal off-turn, while busy or for a spectator.
            if (!CanPlay || View == null) return System.Array.Empty<SplendorMove>();
            if (SelectedCardId is { } id)
                return View.LegalPlays.Where(m => m.CardId == id)
                    .Select(m => m.Kind == SplendorMoveKind.Buy && SelectedMove is { Kind: SplendorMoveKind.Buy }
                        ? SelectedMove : m)
                    .ToArray();
            return SelectedMove == null ? System.Array.Empty<SplendorMove>() : [SelectedMove];
        }
    }

    /// <summary>
    /// Buy and Return are validated by SplendorOptions against the view rather than matched to the
    /// list. A gold-substituted payment or a drafted return is therefore accepted without being a
    /// listed entry. Every other kind must equal a listed play under SplendorGame.Same.
    /// </summary>
    public bool IsLegal(SplendorMove m) => View != null && (m.Kind switch
    {
        SplendorMoveKind.Buy => View.Phase == SplendorStatus.Action
            && SplendorOptions.ValidPayment(View, m.CardId, m.Tokens),
        SplendorMoveKind.Return => SplendorOptions.ValidReturn(View, m.Tokens),
        _ => View.LegalPlays.Any(x => SplendorGame.Same(x, m)),
    });

    /// <summary>Why a live table cannot be reached, or null.</summary>
    public string ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    /// <summary>
    /// A draft with any nonzero count counts as a selection even when no move has been captured
    /// yet.
    /// </summary>
    public bool HasSelection => SelectedCardId != null || SelectedMove != null || _draft.Any(d => d > 0);
    /// <summary>
    /// A changed session outranks everything, then practice, then an unconfirmed command, then the
    /// connection state.
    /// </summary>
    public string ConnectionStatus => IsCurrentSession
        ? IsLocal ? L.Splendor_Local : _online?.PendingCommand != null ? L.Splendor_Confirming
            : Connected ? L.Splendor_Connected : L.Splendor_Disconnected
        : L.Splendor_SessionChanged;

    /// <summary>
    /// One spoken line for the board from the viewer's side. This covers waiting, cancelled,
    /// results, the viewer's withdrawal, the viewer's phase-specific prompt, or whose turn it is.
    /// </summary>
    public string Status
    {
        get
        {
            var v = View;
            if (v == null) return L.Splendor_Unavailable;
            if (v.Status == SplendorStatus.Waiting)
                return L.Splendor_Waiting;
            if (v.Status == SplendorStatus.Cancelled)
                return L.Splendor_Cancelled;
            // A winner list containing the viewer reads as tied when it has more than one entry
            // and as won otherwise. A list without the viewer names every winner in seat order.
            if (v.Status == SplendorStatus.Completed)
                return v.WinnerIds.Contains(_viewer) ? (v.WinnerIds.Count > 1 ? L.Splendor_Tied : L.Splendor_Won)
                    : L.Splendor_WinnerStatus + string.Join(L.Common_ListSeparator,
                        v.Players.Where(p => v.WinnerIds.Contains(p.ParticipantId)).Select(p => PlayerName(p.SeatIndex)));
            // Withdrawal is checked first. On the viewer's turn in the returning phase, the count
            // to return is the current player's tokens above ten; 12 held reads as return 2.
            return ViewerSeat >= 0 && v.Players[ViewerSeat].Withdrawn ? L.Splendor_WithdrawnStatus
                : v.TurnPlayerId == _viewer
                ? v.Phase == SplendorStatus.Returning ? L.Splendor_ReturnExcess(v.Players[v.CurrentPlayer].Tokens.Sum() - 10)
                : v.Phase == SplendorStatus.NobleChoice ? L.Splendor_NoblePrompt
                : L.Splendor_YourAction
                : L.Splendor_Turn(PlayerName(v.CurrentPlayer));
        }
    }

    /// <summary>The table state spoken when the board is entered,
    /// refreshed, or focused, with the prompt for your own turn.</summary>
    public string Prompt
    {
        get
        {
            var v = View;
            // Outside a running game, or for a withdrawn viewer, the prompt is simply Status.
            if (v == null || v.Status != SplendorStatus.Playing) return Status;
            if (ViewerSeat >= 0 && v.Players[ViewerSeat].Withdrawn) return Status;
            var endgame = v.FinalRound ? L.Splendor_FinalRound : "";
            // On another player's turn during a normal round, both parts are empty and the prompt
            // is an empty string. On the viewer's turn, returning and noble choice reuse Status's
            // specific instructions instead of the general action prompt.
            var you = v.TurnPlayerId == _viewer
                ? (v.FinalRound ? L.Splendor_FinalRoundTail : "")
                    + (v.Phase == SplendorStatus.Returning || v.Phase == SplendorStatus.NobleChoice ? Status
                        : L.Splendor_ActionPrompt)
                : "";
            return endgame + you;
        }
    }

    /// <summary>
    /// Null while the game runs or there is no view. A completed game gives Draw when the viewer
    /// shares the win, Won when alone, and otherwise a result built by TableResult.For, flagged
    /// with whether the viewer held a seat as a player.
    /// </summary>
    public TableResult Result
    {
        get
        {
            var v = View;
            if (v == null) return null;
            if (v.Status == SplendorStatus.Cancelled)
                return new TableResult(TableOutcome.Ended, Status);
            if (v.Status == SplendorStatus.Completed)
                return v.WinnerIds.Contains(_viewer)
                    ? v.WinnerIds.Count > 1
                        ? new TableResult(TableOutcome.Draw, L.Splendor_SharedLead + WinnerNames(v))
                        : new TableResult(TableOutcome.Won, "")
                    : TableResult.For(ViewerSeat >= 0 && !IsSpectator, false, L.Splendor_Winner + WinnerNames(v));
            return null;
        }
    }

    /// <summary>
    /// Winners are named in seat order, with the viewer's own name marked by PlayerName.
    /// </summary>
    string WinnerNames(SplendorView v) => string.Join(L.Common_ListSeparator,
        v.Players.Where(p => v.WinnerIds.Contains(p.ParticipantId)).Select(p => PlayerName(p.SeatIndex)));

    /// <summary>
    /// Full spoken board: status, round (1 when there is no view), final-round sentence, bank, then
    /// each player's points, tokens, bonuses and reserved count. Missing arrays read as none.
    /// </summary>
    public string StateDescription => Status
        + L.Splendor_Round(View?.Round ?? 1)
        + (View?.FinalRound ?? false ? L.Splendor_FinalRoundSentence : "")
        + L.Splendor_BankPrefix + DescribeTokens(View?.Bank ?? System.Array.Empty<int>()) + ". "
        + string.Join(". ", (View?.Players ?? System.Array.Empty<SplendorPlayerView>())
            .Select(p => L.Splendor_PlayerState(PlayerName(p.SeatIndex), p.Points,
                DescribeTokens(p.Tokens ?? System.Array.Empty<int>()),
                DescribeTokens(p.Bonuses ?? System.Array.Empty<int>()), p.ReservedCount)));

    // Event-driven output: pass any NVDA/JAWS speech to it.
    public event Action<string> AnnouncementRequested;

    /// <summary>Positional sound plans for the purchase, reservation and income a
    /// participant's move earned, fired beside the spoken summary.</summary>
    public event Action<System.Collections.Generic.IReadOnlyList<GameSoundStep>> SoundRequested;
    /// <summary>
    /// Raised when the host may close the table. This happens after a finished or spectated table
    /// is left, after a confirmed leave took effect, when the session changed during the
    /// confirmation, or when a practice leave is confirmed.
    /// </summary>
    public event Action LeaveRequested;

    /// <summary>
    /// The practice engine's save, handed to its host after every accepted
    /// move, so the session continues where it was left.
    /// </summary>
    public event Action<SplendorSavedState> LocalSaved;

    /// <summary>Gems being taken: one of up to three colours, or two of one
    /// while four remain, or gems being returned.</summary>
    int[] _draft = new int[6];
    /// <summary>
    /// Online construction requires a Splendor snapshot and throws ArgumentException without one.
    /// It does not subscribe to anything; Enter does that.
    /// </summary>
    public SplendorGameViewModel(PlatformSession online, IUserDialogs dialogs,
        System.Func<bool> current, System.Action<System.Action> dispatch)
    {
        _online = online; _dialogs = dialogs; _current = current; _dispatch = dispatch;
        // Spectating is fixed for the table's lifetime.
        IsSpectator = online.IsSpectating;
        var snapshot = online.SplendorSnapshot ?? throw new System.ArgumentException("No table", nameof(online));
        // The first snapshot fixes the match and viewer identities that IsCurrentSession later
        // checks.
        View = snapshot.View;
        Version = snapshot.Version;
        _match = View.MatchId; _viewer = View.ViewerId;
    }

    /// <summary>
    /// <paramref name="saved"/> resumes a practice game already in progress
    /// rather than dealing a fresh one, restoring the table to exactly where
    /// the player left it.
    /// </summary>
    public SplendorGameViewModel(int count, IUserDialogs dialogs,
        System.Action<System.Action> dispatch, SplendorSavedState saved = null)
    {
        // Practice has no session, so IsSpectator stays false and every ?. session test passes.
        _dialogs = dialogs; _dispatch = dispatch; _current = () => true;
        _match = System.Guid.NewGuid(); _viewer = System.Guid.NewGuid();
        // With no save, a fresh game is dealt for count players. Otherwise the saved game resumes.
        _local = saved == null ? new SplendorGame(count) : SplendorGame.Restore(saved);
        // The first local view carries no last action, so nothing is announced on construction.
        View = LocalView();
    }

    /// <summary>
    /// Calling Enter twice is harmless: Leave first drops any previous subscription and lifetime.
    /// </summary>
    public void Enter()
    {
        Leave();
        _visible = true;
        _lifetime = new();
        if (_online != null) _online.Changed += Refresh;
        // Runs while _audioReady is still false from Leave, so the board present on entry is
        // adopted silently.
        ApplyOnline();
        _audioReady = Connected;
        // In practice, bots resume at once if a bot seat is to move, for example after restoring a
        // save.
        RunLocalBots();
    }

    /// <summary>
    /// Can be called repeatedly. It clears _busy so a later Enter can act at once; any submission
    /// still awaiting will see a changed _visit in its finally block and leave state alone.
    /// </summary>
    public void Leave()
    {
        _visible = false;
        _audioReady = false;
        _visit++;
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        if (_online != null) _online.Changed -= Refresh;
        _busy = false;
    }

    /// <summary>
    /// Re-applies the snapshot. If the account no longer matches the fixed viewer, IsCurrentSession
    /// fails and the board is blanked.
    /// </summary>
    public void AccountChanged() => Refresh();

    void Refresh() => _dispatch(Apply);

    /// <summary>
    /// Changes that arrive after Leave are dropped here, even if the dispatcher runs them late.
    /// </summary>
    void Apply()
    {
        if (_visible) ApplyOnline();
    }

    void ApplyOnline()
    {
        // The session now belongs to another match or account, so the board, selections and draft
        // are cleared and speech is muted.
        if (!IsCurrentSession)
        {
            View = null;
            SelectedCardId = null; SelectedMove = null; _draft = new int[6];
            _audioReady = false; Raise();
            return;
        }
        // A snapshot of the same version only refreshes the players; it
        // never replays that action as another announcement or sound.
        if (View != null && _online?.SplendorSnapshot is { } settled
            && settled.Version == Version)
            View = View with { Players = settled.View.Players };
        // Only a strictly newer version is adopted. Holding version 7, a snapshot of version 6 is
        // ignored and one of version 8 is adopted, after which Version becomes 8.
        if (_online?.SplendorSnapshot is { } current && current.Version > Version)
        {
            Adopt(current.View);
            Version = current.Version;
        }
        // Set after adopting, so a change adopted while disconnected stays silent and only later
        // changes are spoken once connected.
        _audioReady = Connected;
        Raise();
    }

    void Adopt(SplendorView v)
    {
        var previous = View;
        View = v;
        // Any change of sequence, forward or not, drops the selection and draft, because they were
        // built against the previous legal plays.
        if (v.LastAction?.Sequence != previous?.LastAction?.Sequence)
        { SelectedCardId = null; SelectedMove = null; _draft = new int[6]; }
        // Speech requires a strictly higher sequence than before. With no previous view, the
        // comparison starts from 0.
        if (_visible && _audioReady && Connected
            && v.LastAction is { } action && action.Sequence > (previous?.LastAction?.Sequence ?? 0))
        {
            // A play reads as the player followed by the move, and a resignation reads as its own
            // sentence. Any other action kind contributes no text.
            var text = action.Play is { } move
                ? PlayerName(action.Player) + L.Splendor_Did + AnnounceMove(move) + "." : action.Kind == nameof(SplendorActionKind.Resign)
                ? L.Splendor_Resigned(PlayerName(action.Player)) : "";
            // A noble visit is any noble in a player's list that the same seat did not hold in the
            // previous view.
            text += L.Common_ClauseSeparator + string.Join(L.Common_ClauseSeparator,
                v.Players.SelectMany(p => (p.Nobles ?? System.Array.Empty<int>())
                    .Where(n => previous?.Players[p.SeatIndex].Nobles?.Contains(n) != true)
                    .Select(n => L.Splendor_NobleVisit(PlayerName(p.SeatIndex)))));
            // The final-round notice is spoken only on the transition into the final round.
            if (v.FinalRound && previous?.FinalRound != true)
                text += L.Splendor_FinalRoundStarted;
            // Status is appended unless the game is running on someone else's turn, so the viewer
            // hears their own prompt, the result or the end of the game. TargetNote adds any
            // target news.
            Announce(text + (v.Status == SplendorStatus.Playing && v.TurnPlayerId != _viewer
                ? "" : L.Common_ClauseSeparator + Status) + TargetNote(previous, v, action));
            // Sound plans compare two views, so the first adopted view produces none.
            if (previous != null)
                SoundRequested?.Invoke(Presentation.Services.AdditionalGameSoundPlan.Splendor(previous, v));
        }
    }

    /// <summary>
    /// Points per player in seat order, with withdrawn players marked.
    /// </summary>
    public string SummaryDescription => View?.Players is { } players
        ? string.Join(L.Common_ListSeparator, players.Select(p => L.Splendor_PlayerPoints(
            PlayerName(p.SeatIndex), p.Points) + (p.Withdrawn ? L.Splendor_WithdrawnSuffix : "")))
            + L.Splendor_Target : L.Splendor_Unavailable;

    /// <summary>
    /// Unknown seats read as a numbered player, starting from 1. The viewer's seat is wrapped by
    /// SelfName, falling back to "You" when unnamed.
    /// </summary>
    public string PlayerName(int seat)
    {
        var p = View?.Players.FirstOrDefault(x => x.SeatIndex == seat);
        if (p == null) return L.Splendor_Player(seat + 1);
        // The viewer's own seat is marked as theirs.
        return p.ParticipantId == _viewer ? L.Splendor_SelfName(p.DisplayName ?? L.Common_You)
            : p.DisplayName ?? L.Splendor_Player(seat + 1);
    }

    /// <summary>
    /// Colours 0 to 4 are the gems and 5 is gold. Any other value yields empty text.
    /// </summary>
    public static string GemName(int color) => color switch
    {
        0 => L.Splendor_Diamond, 1 => L.Splendor_Sapphire, 2 => L.Splendor_Emerald,
        3 => L.Splendor_Ruby, 4 => L.Splendor_Onyx, 5 => L.Splendor_Gold, _ => ""
    };

    /// <summary>A card's bonus colour, in the card's own words rather than the gem's.</summary>
    public static string CardColour(int color) => color switch
    {
        0 => L.Splendor_CardWhite, 1 => L.Splendor_CardBlue,
        2 => L.Splendor_CardGreen, 3 => L.Splendor_CardRed,
        4 => L.Splendor_CardBlack, _ => ""
    };

    /// <summary>
    /// The list index is the colour and zero counts are skipped. For example, [0,2,0,1,0,0] reads
    /// as 2 sapphire, then 1 ruby. All zero, or an empty list, reads as none.
    /// </summary>
    public static string DescribeTokens(System.Collections.Generic.IReadOnlyList<int> tokens)
    {
        var text = string.Join(L.Common_ListSeparator, tokens.Select((v, c) => (v, c)).Where(x => x.v > 0)
            .Select(x => x.v + L.Splendor_Count + GemName(x.c)));
        return text is { Length: > 0 } ? text : L.Splendor_None;
    }

    /// <summary>
    /// Cards without points omit the point count.
    /// </summary>
    public static string DescribeCard(SplendorCard c) => c.Points <= 0
        ? L.Splendor_CardSpeech(CardColour(c.Bonus), DescribeTokens(c.Cost))
        : L.Splendor_CardSpeechPoints(CardColour(c.Bonus), c.Points, DescribeTokens(c.Cost));

    /// <summary>Point-bearing detail without gem prices, for a card choice
    /// sheet: the prices are the choices themselves, never repeated there.</summary>
    public static string BriefCard(SplendorCard c) => c.Points <= 0
        ? CardColour(c.Bonus)
        : L.Splendor_CardBriefPoints(CardColour(c.Bonus), c.Points);

    /// <summary>
    /// Null for spectators, unseated viewers and withdrawn players. That switches card and noble
    /// speech to plain descriptions and disables the target assistance.
    /// </summary>
    SplendorPlayerView Me => IsSpectator || View is not { } v || ViewerSeat < 0
        || v.Players[ViewerSeat].Withdrawn ? null : v.Players[ViewerSeat];

    /// <summary>
    /// Lists the coloured gems still short, then the gold still needed when SplendorAssist reports
    /// any.
    /// </summary>
    public static string NeedText(SplendorNeed need) => need.Ready ? L.Splendor_CardReady
        : L.Splendor_Missing(DescribeTokens(need.Short))
            + (need.Gold > 0 ? L.Splendor_MissingGold(need.Gold) : "");

    /// <summary>Announces a card with what the player still needs to afford it,
    /// worked out locally.</summary>
    public string CardSpeech(SplendorCard c)
    {
        // Viewers without a playing seat hear the full price. Seated players hear the brief card,
        // what they still need, and whether it is reserved or their target.
        var me = Me;
        if (me == null || View == null) return DescribeCard(c);
        return BriefCard(c) + L.Common_ListSeparator
            + NeedText(SplendorAssist.Need(me, c))
            + (View.Reserved.Any(r => r.Id == c.Id) ? L.Splendor_ReservedTag : "")
            + (TargetCardId == c.Id ? L.Splendor_TargetTag : "");
    }

    /// <summary>Announces a gem with the bank count, your own holding and bonus.</summary>
    public string GemSpeech(int color)
    {
        var v = View;
        if (v == null) return GemName(color);
        // Uses ViewerSeat directly rather than Me, so a withdrawn player still hears their own
        // holdings.
        var mine = ViewerSeat >= 0 ? v.Players[ViewerSeat] : null;
        // Gold has no bonus, so it takes its own phrasing with the bank and holding only.
        var text = color == 5
            ? L.Splendor_GoldSpeech(v.Bank[5], mine?.Tokens?[5] ?? 0)
            : L.Splendor_GemSpeech(GemName(color), v.Bank[color],
                mine?.Tokens?[color] ?? 0, mine?.Bonuses?[color] ?? 0);
        // Adds how many of this colour the target still lacks, but only while the target is not
        // yet affordable.
        if (color < 5 && Me is { } me && Target is { } target
            && SplendorAssist.Need(me, target) is { Ready: false } need && need.Short[color] > 0)
            text += L.Splendor_GemForTarget(need.Short[color]);
        // During a draft, the pending count for this colour is appended.
        return _draft[color] > 0 ? text + L.Splendor_PickedCount(_draft[color]) : text;
    }

    /// <summary>
    /// Levels 1 to 3 map to DeckCounts[0] to [2]. Without a view, the count is 0.
    /// </summary>
    public string DeckSpeech(int level) => L.Splendor_Deck(level, View?.DeckCounts[level - 1] ?? 0);
    public static string NobleSpeech(SplendorNoble n) => L.Splendor_NobleSpeech(DescribeTokens(n.Cost));

    /// <summary>
    /// NobleShort gives a shortfall per colour. All zero means the noble is earned; otherwise the
    /// shortfall is read. Without a seat, only the noble's cost is spoken.
    /// </summary>
    public string NobleText(SplendorNoble n)
    {
        var me = Me;
        return me != null ? (SplendorAssist.NobleShort(me, n) is var need && need.All(x => x == 0)
            ? L.Splendor_NobleEarned : L.Splendor_NobleMissing(DescribeTokens(need))) : NobleSpeech(n);
    }

    // ---- Your plans: a purchase target, and closest-card guidance ----

    /// <summary>The card being worked toward, kept across action refreshes.</summary>
    public int? TargetCardId { get; private set; }

    /// <summary>That card, when still on the table.</summary>
    public SplendorCard Target => TargetCardId is { } id ? Cards.FirstOrDefault(c => c.Id == id) : null;

    /// <summary>
    /// Assistance needs a playing seat and a running game.
    /// </summary>
    public bool CanAssist => Me != null && View?.Status == SplendorStatus.Playing;

    /// <summary>Chooses a card as the purchase target, or clears it.</summary>
    public void ToggleTarget(int id)
    {
        var me = Me;
        // Ignores ids not on the table and viewers without a playing seat.
        if (me == null || Cards.FirstOrDefault(c => c.Id == id) is not { } card) return;
        // Choosing the current target again clears it.
        if (TargetCardId == id) { TargetCardId = null;  Raise(); Announce(L.Splendor_TargetCleared); return; }
        TargetCardId = id; Raise();
        // The new target is spoken together with what it still needs.
        Announce(L.Splendor_TargetChosen(NeedText(SplendorAssist.Need(me, card))));
    }

    public string TargetDescription => Me is { } me && Target is { } target
        ? BriefCard(target) + L.Common_ListSeparator + NeedText(SplendorAssist.Need(me, target))
        : L.Splendor_NoTarget;

    /// <summary>
    /// Viewers without a seat hear the whole board instead.
    /// </summary>
    public string MineDescription => Me is { } me
        ? L.Splendor_Mine(DescribeTokens(me.Tokens ?? System.Array.Empty<int>()),
            DescribeTokens(me.Bonuses ?? System.Array.Empty<int>()), me.Points, me.ReservedCount)
        : StateDescription;

    /// <summary>The cards closest to the viewer's tokens, nearest first.</summary>
    public System.Collections.Generic.IReadOnlyList<(string Text, int Id)> ClosestChoices()
    {
        // Numbered from 1 in the order SplendorAssist.Closest returns. Each entry carries its card
        // id, so a chosen text maps back to a card.
        if (Me is not { } me || View is not { } v) return System.Array.Empty<(string, int)>();
        return SplendorAssist.Closest(v, me).Select((x, i) => ($"{i + 1}. {CardSpeech(x.Card)}", x.Card.Id)).ToArray();
    }

    /// <summary>Opens the nearest cards; choosing one opens that card's sheet.</summary>
    public async System.Threading.Tasks.Task OpenClosestAsync()
    {
        var choices = ClosestChoices();
        // With no seat or no view, only the status is spoken.
        if (choices.Count == 0) { Announce(Status); return; }
        var visit = _visit;
        var answer = await _dialogs.ChooseAsync(L.Splendor_Closest, L.Common_Back,
            choices.Select(x => x.Text).ToArray());
        // A dismissal, or a visit that ended while the dialog was open, leaves everything as it
        // was.
        if (visit != _visit || answer == null) return;
        // The numbered prefix keeps texts distinct, so the first match is the chosen card.
        foreach (var (text, id) in choices) if (text == answer) { await OpenCardAsync(id); return; }
    }

    /// <summary>Collects in one move what the target still needs: two of a
    /// colour when the bank holds four, otherwise one of each available colour.</summary>
    public async System.Threading.Tasks.Task TakeForTargetAsync()
    {
        // Order of refusals: no seat, not playable in the normal phase, no target, target already
        // affordable, then no take found by SplendorAssist.TakeFor. Each refusal speaks its reason
        // instead of playing.
        if (View is not { } v || Me is not { } me) return;
        if (!CanPlay || v.Phase != SplendorStatus.Action) { Announce(Status); return; }
        if (Target is null) { Announce(L.Splendor_NoTarget); return; }
        if (SplendorAssist.Need(me, Target).Ready) { Announce(L.Splendor_TargetReady); return; }
        if (SplendorAssist.TakeFor(v, me, Target) is not { } move) { Announce(L.Splendor_NothingForTarget); return; }
        // Any half-built selection is dropped so the assisted take replaces it. PlayAsync still
        // rejects the take if IsLegal does not accept it.
        SelectedCardId = null; SelectedMove = null; _draft = new int[6];
        await PlayAsync(move);
    }

    /// <summary>What became of the target card: gone from the table, or what
    /// it still needs at the start of your turn or after your own gem take.</summary>
    string TargetNote(SplendorView previous, SplendorView v, SplendorLastActionView e)
    {
        // Only a seated, non-spectating viewer with a target gets target news.
        if (TargetCardId is not { } id || IsSpectator || ViewerSeat < 0)
            return "";
        // removed holds the target card while it is still on the table; null means it has left the
        // market and reserve.
        var removed = v.Market.Concat(v.Reserved).FirstOrDefault(c => c.Id == id);
        if (removed == null)
        {
            // A target that left is cleared. The viewer's own purchase of it is silent; anything
            // else reports the target gone.
            TargetCardId = null;
            return e.Player == ViewerSeat && e.Play is { Kind: SplendorMoveKind.Buy } m && m.CardId == id ? ""
                : L.Common_ListSeparator + L.Splendor_TargetGone;
        }
        // A turn start means the viewer's turn in the normal phase, after a view where it was
        // someone else's turn.
        var turnStarts = v.Status == SplendorStatus.Playing && v.TurnPlayerId == _viewer
            && v.Phase == SplendorStatus.Action && previous?.TurnPlayerId != _viewer;
        // Otherwise the target's need is spoken only after the viewer's own gem take.
        if (!turnStarts && (e.Player != ViewerSeat || e.Play is not { Kind: SplendorMoveKind.Take }))
            return "";
        // The need is recomputed from the new view's seat, so it reflects the gems just gained.
        var need = SplendorAssist.Need(v.Players[ViewerSeat], removed);
        return L.Common_ListSeparator + (need.Ready ? L.Splendor_TargetReady
            : L.Splendor_TargetMissing(DescribeTokens(need.Short) + (need.Gold > 0 ? L.Splendor_MissingGold(need.Gold) : "")));
    }

    // ---- Per-object actions: what a single gesture may do, in its own words ----

    /// <summary>Every available action for a card, in a fixed order: the legal
    /// purchase and reservation, then target and full price.</summary>
    public System.Collections.Generic.IReadOnlyList<(string Text, System.Action Do)> CardActions(int id)
    {
        // Unknown cards give no actions. Legal moves come first (only while playable), then the
        // target toggle for a seated player, then the full price, which is always offered.
        if (Cards.FirstOrDefault(c => c.Id == id) is not { } card) return System.Array.Empty<(string, System.Action)>();
        // Each move runs without awaiting; PlayAsync checks CanPlay and IsLegal again when
        // invoked.
        var list = CardChoices(id).Select(c => (c.Text, new System.Action(() => _ = PlayAsync(c.Move)))).ToList();
        if (Me != null) list.Add((TargetCardId == id ? L.Splendor_ClearTarget : L.Splendor_SetTarget, () => ToggleTarget(id)));
        list.Add((L.Splendor_FullPrice, () => Announce(DescribeCard(card))));
        return list;
    }

    /// <summary>The spoken choices behind a gem: taking two of it when legal,
    /// and taking toward the target.</summary>
    public System.Collections.Generic.IReadOnlyList<(string Text, System.Action Do)> GemActions(int color)
    {
        // Only coloured gems 0 to 4, in the normal phase, while playable.
        if (!CanPlay || View is not { Phase: SplendorStatus.Action } || color is < 0 or > 4)
            return System.Array.Empty<(string, System.Action)>();
        var list = new System.Collections.Generic.List<(string, System.Action)>();
        // The pair is offered only when the rules list it as legal.
        if (View.LegalPlays.FirstOrDefault(m => m.Kind == SplendorMoveKind.Take && m.Tokens?[color] == 2) is { } two)
            list.Add((L.Splendor_TakeTwo, () => _ = PlayAsync(two)));
        // Taking toward the target is always listed. Its refusals are spoken when it runs.
        list.Add((L.Splendor_TakeForTarget, () => _ = TakeForTargetAsync()));
        return list;
    }

    /// <summary>The spoken choices behind a deck press: reserve the top card.</summary>
    public System.Collections.Generic.IReadOnlyList<(string Text, System.Action Do)> DeckActions(int level)
    {
        // A hidden reserve from a deck is listed with a negative card id and the deck level.
        if (!CanPlay || View is not { Phase: SplendorStatus.Action }
            || View.LegalPlays.FirstOrDefault(m => m.Kind == SplendorMoveKind.Reserve && m.CardId < 0 && m.Level == level) is not { } reserve)
            return System.Array.Empty<(string, System.Action)>();
        return new[] { (L.Splendor_DeckReserve(level), new System.Action(() => _ = PlayAsync(reserve))) };
    }

    // ---- Announcement: every action spoken before confirmation ----

    /// <summary>How a played move reads aloud: a purchase or reservation by
    /// the card it names, a noble choice as such, anything else in full.</summary>
    public string AnnounceMove(SplendorMove m) => m switch
    {
        { Kind: SplendorMoveKind.Buy } when Card(m.CardId) is { } c
            => c.Points > 0 ? L.Splendor_BuyMovePoints(CardColour(c.Bonus), c.Points)
                : L.Splendor_BuyMove(CardColour(c.Bonus)),
        { Kind: SplendorMoveKind.Reserve, CardId: >= 0 } when Card(m.CardId) is { } c
            => L.Splendor_ReserveMove(CardColour(c.Bonus)),
        { Kind: SplendorMoveKind.Noble } => L.Splendor_NobleChosen,
        _ => DescribeMove(m),
    };

    /// <summary>
    /// Any exception from the catalog becomes null, so AnnounceMove falls through to DescribeMove
    /// for an unknown id.
    /// </summary>
    static SplendorCard Card(int id) { try { return SplendorCatalog.Card(id); } catch { return null; } }

    /// <summary>
    /// Card and noble ids are spoken from 1. A hidden reserve is spoken by its level, and any
    /// unlisted kind reads as a pass.
    /// </summary>
    public string DescribeMove(SplendorMove m) => m.Kind switch
    {
        SplendorMoveKind.Take => L.Splendor_TakePrefix + DescribeTokens(m.Tokens),
        SplendorMoveKind.Return => L.Splendor_ReturnPrefix + DescribeTokens(m.Tokens),
        SplendorMoveKind.Buy => L.Splendor_Buy(m.CardId + 1, DescribeTokens(m.Tokens)),
        SplendorMoveKind.Reserve => m.CardId < 0 ? L.Splendor_ReserveHidden(m.Level)
            : L.Splendor_Reserve(m.CardId + 1),
        SplendorMoveKind.Noble => L.Splendor_ChooseNoble(m.NobleId + 1),
        _ => L.Splendor_Pass,
    };

    // ---- Selection: open a spoken sheet of exactly the legal choices ----

    public void SelectCard(int id)
    {
        // Unknown cards are ignored without speech.
        if (Cards.FirstOrDefault(c => c.Id == id) is not { } card) return;
        SelectedCardId = id;
        // Preselects the listed purchase as the payment, which SubstituteGold edits and
        // ResetPayment restores. It is null when the card cannot be bought now.
        SelectedMove = View?.LegalPlays.FirstOrDefault(m => m.CardId == id && m.Kind == SplendorMoveKind.Buy);
        _draft = new int[6];
        Raise();
        // Still announced when not playable, marked as read-only.
        Announce(DescribeCard(card) + ". " + (CanPlay ? L.Splendor_Review : L.Splendor_ReadOnly));
    }

    public void SelectMove(SplendorMove move)
    {
        // Replaces any card selection and draft. Legality is checked only when PlayAsync runs.
        SelectedCardId = null; SelectedMove = move; _draft = new int[6]; Raise();
        Announce(DescribeMove(move));
    }

    /// <summary>Keyboard draft of gems: the phase states what a selection means.</summary>
    public void SelectGem(int color)
    {
        // Keyboard cycling only captures a move; confirming it plays through PlayAsync.
        if (!CanPlay || View is not { } v) return;
        if (v.Phase == SplendorStatus.Returning)
        {
            SelectedCardId = null;
            var mine = v.Players[v.CurrentPlayer].Tokens;
            var excess = mine.Sum() - 10;
            // Each press steps the colour through 0 up to the smaller of the held count and the
            // excess, then wraps. Holding 3 rubies with 12 tokens (excess 2), presses give 1, 2,
            // 0.
            _draft[color] = (_draft[color] + 1) % (System.Math.Min(mine[color], excess) + 1);
            var draft = _draft;
            // The move copies the draft, so later presses do not change a captured return. It
            // exists only while ValidReturn accepts the draft.
            SelectedMove = SplendorOptions.ValidReturn(v, draft)
                ? new SplendorMove(SplendorMoveKind.Return, -1, 0, [.. draft], -1) : null;
            Raise();
            Announce(L.Splendor_ReturnTokens + DescribeTokens(draft)
                + (SelectedMove == null ? L.Splendor_AdjustReturn : L.Splendor_ConfirmReturn));
        }
        else if (v.Phase == SplendorStatus.Action && color != 5)
        {
            SelectedCardId = null;
            // Coloured gems cycle 0, 1, 2, 0. A move is captured only when the whole draft equals
            // a listed take exactly.
            _draft[color] = (_draft[color] + 1) % 3;
            SelectedMove = v.LegalPlays.FirstOrDefault(m => m.Kind == SplendorMoveKind.Take && Same(m));
            Raise();
            Announce(L.Splendor_GemSelection + DescribeTokens(_draft)
                + (SelectedMove == null ? L.Splendor_CompleteSelection : L.Splendor_Ready));
        }
    }

    /// <summary>
    /// Compares all six counts in order, including gold.
    /// </summary>
    bool Same(SplendorMove m) => m.Kind == SplendorMoveKind.Take && m.Tokens.AsSpan().SequenceEqual(_draft);

    public int DraftCount(int color) => _draft[color];

    /// <summary>Direct native press of a gem: accumulate a legal draft and
    /// play it as soon as it is complete, without adding review steps.</summary>
    public async System.Threading.Tasks.Task PressGemAsync(int color)
    {
        // Out-of-range colours and an absent view are ignored.
        if (View is not { } v || color is < 0 or > 5) return;
        // Off-turn or busy, a press only speaks the gem.
        if (!CanPlay) { Announce(GemSpeech(color)); return; }
        if (v.Phase == SplendorStatus.Returning)
        {
            var mine = v.Players[v.CurrentPlayer].Tokens;
            var excess = mine.Sum() - 10;
            // Adds one of the colour while below the held count and the draft total is below the
            // excess; otherwise the colour resets to 0. With excess 2 and one ruby held, presses
            // give 1, then 0.
            if (_draft[color] < mine[color] && _draft.Sum() < excess) _draft[color]++;
            else _draft[color] = 0;
            var d = new SplendorMove(SplendorMoveKind.Return, -1, 0, [.. _draft], -1);
            // Plays as soon as the total reaches the excess and the return is legal, with no
            // review step.
            if (_draft.Sum() == excess && IsLegal(d)) { await PlayAsync(d); return; }
            Raise();
            Announce(L.Splendor_ReturnPick(DescribeTokens(_draft), excess - _draft.Sum()));
        }
        else if (v.Phase == SplendorStatus.Action)
        {
            // Gold cannot be taken, and an empty bank colour not already in the draft is only
            // spoken.
            if (color == 5 || (v.Bank[color] == 0 && _draft[color] == 0))
            { Announce(GemSpeech(color)); return; }
            SelectedCardId = null; SelectedMove = null;
            // A lone single pressed again becomes a pair when the bank holds at least four.
            // Another press on a drafted colour clears it, and a new colour after a pair starts a
            // fresh draft. With four emeralds in the bank, two presses give [0,0,2,0,0,0].
            if (_draft[color] == 1 && _draft.Sum() == 1 && v.Bank[color] >= 4) _draft[color] = 2;
            else if (_draft[color] > 0) _draft[color] = 0;
            else { if (_draft.Any(c => c == 2)) _draft = new int[6]; _draft[color] = 1; }
            // The draft is played the moment it equals any listed take, including a shorter one
            // when the rules list it.
            if (v.LegalPlays.FirstOrDefault(m => m.Kind == SplendorMoveKind.Take && Same(m)) is { } ready)
                await PlayAsync(ready);
            else { Raise(); Announce(_draft.Sum() == 0 ? L.Splendor_PickCleared : L.Splendor_Picked(DescribeTokens(_draft))); }
        }
    }

    /// <summary>Every action choice for a card, in a fixed order; speech names
    /// each option once. The spoken sheet lists the legal payment concretely.</summary>
    public System.Collections.Generic.IReadOnlyList<(string Text, SplendorMove Move)> CardChoices(int id)
    {
        // Only while playable in the normal phase. The purchase comes first, reading as free when
        // its payment totals zero, then the reservation, which mentions gold while the bank holds
        // any.
        if (!CanPlay || View is not { Phase: SplendorStatus.Action }) return System.Array.Empty<(string, SplendorMove)>();
        var list = new System.Collections.Generic.List<(string, SplendorMove)>();
        if (View.LegalPlays.FirstOrDefault(m => m.Kind == SplendorMoveKind.Buy && m.CardId == id) is { } buy)
            list.Add((buy.Tokens.Sum() == 0 ? L.Splendor_BuyFree : L.Splendor_BuyOption(DescribeTokens(buy.Tokens)), buy));
        if (View.LegalPlays.FirstOrDefault(m => m.Kind == SplendorMoveKind.Reserve && m.CardId == id) is { } reserve)
            list.Add((View.Bank[5] > 0 ? L.Splendor_ReserveGoldOption : L.Splendor_ReserveOption, reserve));
        return list;
    }

    /// <summary>A press opens the card's legal choices in a spoken sheet; with
    /// none, it only announces the card.</summary>
    public async System.Threading.Tasks.Task PressCardAsync(int id)
    {
        if (Cards.FirstOrDefault(c => c.Id == id) is not { } card || View is not { } v) return;
        // A card with no legal choice is only spoken; the unavailable note is added when the
        // viewer could otherwise act.
        if (CardChoices(id) is { Count: 0 })
        { Announce(CardSpeech(card) + (CanPlay && v.Phase == SplendorStatus.Action
            ? L.SplendorTable_CardUnavailable : "")); return; }
        await OpenCardAsync(id);
    }

    /// <summary>Opens a card's sheet immediately: its legal moves, the target
    /// toggle for a seated player, and the full price.</summary>
    public async System.Threading.Tasks.Task OpenCardAsync(int id)
    {
        if (Cards.FirstOrDefault(c => c.Id == id) is not { } card || View is not { } v) return;
        var choices = CardChoices(id);
        // The target toggle is offered only to a seated player.
        var target = Me != null ? (TargetCardId == id ? L.Splendor_ClearTarget : L.Splendor_SetTarget) : null;
        var options = choices.Select(c => c.Text)
            .Concat(target != null ? new[] { target } : System.Array.Empty<string>())
            .Append(L.Splendor_FullPrice).ToArray();
        // The last action's sequence before the dialog is compared afterwards to detect a turn
        // settling while the sheet was open.
        var seen = v.LastAction?.Sequence;
        var visit = _visit;
        // The card stays marked as selected while its sheet is open, and the draft is discarded.
        SelectedCardId = id;
        _draft = new int[6];
        Raise();
        var answer = await _dialogs.ChooseAsync(CardSpeech(card), L.Common_Back, options);
        // Leaving during the dialog abandons the answer.
        if (visit != _visit) return;
        SelectedCardId = null;
        Raise();
        if (answer == null) return;
        // Text comparison maps the answer back; target is null without a seat, and a null answer
        // has already returned.
        if (answer == target) { ToggleTarget(id); return; }
        if (answer == L.Splendor_FullPrice) { Announce(DescribeCard(card)); return; }
        // A turn can settle while the sheet is open: never play a stale choice.
        if (View?.LastAction?.Sequence == seen
            && choices.FirstOrDefault(c => c.Text == answer).Move is { } move && IsLegal(move))
            await PlayAsync(move);
    }

    /// <summary>Activates a reserve deck: require the confirming second choice.</summary>
    public async System.Threading.Tasks.Task PressDeckAsync(int level)
    {
        if (View is not { } v) return;
        if (level is < 1 or > 3) return;
        // Only a listed hidden reserve of this level can be played; otherwise the deck is just
        // spoken.
        var reserve = CanPlay && v.Phase == SplendorStatus.Action
            ? v.LegalPlays.FirstOrDefault(m => m.Kind == SplendorMoveKind.Reserve && m.CardId < 0 && m.Level == level) : null;
        if (reserve == null) { Announce(DeckSpeech(level)); return; }
        var visit = _visit;
        var seen = v.LastAction?.Sequence;
        var ready = L.Splendor_DeckReserve(level);
        // A single-option sheet serves as the confirming second choice.
        var answer = await _dialogs.ChooseAsync(DeckSpeech(level), L.Common_Back, [ready]);
        // A dismissal, or a visit that ended, stops here.
        if (visit != _visit || answer != ready) return;
        // A turn can settle while the second choice is open: reserve only
        // when nothing has been played since.
        if (View is { } now && now.LastAction?.Sequence == seen && IsLegal(reserve)) await PlayAsync(reserve);
    }

    // ---- Nobles ----

    /// <summary>Takes a noble while the choice is open; otherwise speaks what it still needs.</summary>
    public async System.Threading.Tasks.Task PressNobleAsync(int id)
    {
        // Nobles not in the view are ignored.
        if (View?.Nobles.FirstOrDefault(n => n.Id == id) is not { } n) return;
        var m = new SplendorMove(SplendorMoveKind.Noble, -1, 0, null, id);
        // Played only in the noble-choice phase when legal; otherwise it speaks what the noble
        // still needs.
        if (CanPlay && View.Phase == SplendorStatus.NobleChoice && IsLegal(m)) await PlayAsync(m);
        else Announce(NobleText(n));
    }

    // ---- Pass: available only when no play is possible ----

    /// <summary>Passing is offered only when the rules list it as a legal move.</summary>
    public bool CanPass => CanPlay && View?.LegalPlays.Any(m => m.Kind == SplendorMoveKind.Pass) == true;
    /// <summary>
    /// When passing is not listed, this completes without doing anything.
    /// </summary>
    public Task PassAsync() => CanPass
        ? PlayAsync(new SplendorMove(SplendorMoveKind.Pass, -1, 0, null, -1))
        : Task.CompletedTask;

    /// <summary>Replace one chosen purchase gem with gold.</summary>
    public void SubstituteGold(int color)
    {
        // Needs a selected purchase that still spends at least one of this coloured gem, and gold
        // spent below the current player's held gold. Paying [0,2,0,0,0,0] while holding one gold
        // gives [0,1,0,0,0,1]; a second substitution is refused.
        if (!CanPlay || View is not { } v || SelectedMove is not { } move
            || move.Kind != SplendorMoveKind.Buy || move.Tokens is not { } tokens
            || color is < 0 or > 4
            || tokens[color] <= 0 || tokens[5] >= v.Players[v.CurrentPlayer].Tokens[5]) return;
        // Copies the array so the listed move keeps its original payment; the with-expression
        // makes a new move.
        var next = tokens.ToArray();
        next[color]--;
        next[5]++;
        SelectedMove = move with { Tokens = next };
        Raise();
        Announce(DescribeMove(SelectedMove));
    }

    /// <summary>Restores the selected card's listed payment by selecting it again.</summary>
    public void ResetPayment()
    {
        // Without a selected card, nothing happens.
        if (SelectedCardId is { } id) SelectCard(id);
    }

    public void ClearSelection()
    {
        SelectedCardId = null; SelectedMove = null; _draft = new int[6]; Raise();
    }

    /// <summary>Plays through the server (online) or engine (local) — always
    /// after the complete move has been spoken for confirmation.</summary>
    public async Task PlayAsync(SplendorMove play)
    {
        // Checked again here because the sheets and delayed callers may reach this after the board
        // has changed.
        if (!CanPlay || !IsLegal(play)) return;
        // Practice applies the engine's result through Played, then lets bots respond.
        if (_local != null) { Played(_local.Play(play)); RunLocalBots(); return; }
        await Submit(new SplendorAction(SplendorActionKind.Play, play));
    }

    async Task Submit(SplendorAction action)
    {
        // Rechecks CanAct because leaving or another command may have intervened since the
        // gesture.
        if (!CanAct || _online == null) return;
        var visit = _visit;
        // Busy blocks further actions until the finally block below.
        _busy = true;
        Raise();
        try
        {
            var result = await _online.SplendorActionAsync(action);
            // Failures are alerted only on the same visit and session, using the code's text or a
            // generic fallback.
            if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess)
                Alert(OnlineText.CommandError(result.ErrorCode) ?? L.Splendor_NotConfirmed);
        }
        catch (Exception ex) { if (_visible && visit == _visit) Alert(OnlineText.Error(ex)); }
        finally
        {
            // Re-applying afterwards adopts the confirmed version if the session already holds it.
            if (_visible && visit == _visit) { _busy = false; ApplyOnline(); }
        }
    }

    public async Task RetryAsync()
    {
        // Unlike Submit, retrying needs no connection, since reconnecting is its purpose.
        if (!_visible || _busy || !IsCurrentSession || _online == null) return;
        var visit = _visit;
        _busy = true; Raise();
        try
        {
            // An unconfirmed command is resent; otherwise the snapshot is refreshed.
            if (_online.PendingCommand != null)
                await _online.SendPendingCommandAsync();
            else
                await _online.RefreshAsync();
        }
        catch (Exception ex) { if (_visible && visit == _visit) Alert(OnlineText.Error(ex)); }
        finally
        {
            if (_visible && visit == _visit) { _busy = false; ApplyOnline(); }
        }
    }

    /// <summary>
    /// Waits for a running submission for at most 50 × 100 ms, about five seconds, then leaves
    /// regardless. _exiting ignores repeated calls meanwhile.
    /// </summary>
    public async Task LeaveAsync()
    {
        if (!_visible || _exiting) return;
        _exiting = true;
        try
        {
            for (var attempt = 0; attempt < 50 && _busy && _visible; attempt++)
                await Task.Delay(100);
            await LeaveTableAsync();
        }
        finally
        {
            _exiting = false;
        }
    }

    /// <summary>
    /// Leaving is a rules event, not merely navigation: a seated player
    /// confirms, then leaves a waiting table or resigns a running one and
    /// withdraws; spectators and finished tables leave without asking.
    /// </summary>
    async Task LeaveTableAsync()
    {
        if (!_visible || _busy) return;
        var visit = _visit;
        // Finished covers spectators, a changed session, a completed or cancelled game, and a
        // withdrawn viewer.
        var finished = IsSpectator || !IsCurrentSession
            || View?.Status is SplendorStatus.Completed or SplendorStatus.Cancelled
            || (View?.Players.Any(p => p.ParticipantId == _viewer && p.Withdrawn) ?? false);
        // Seated applies only online, unfinished and connected. canSend also needs no unconfirmed
        // or in-flight command.
        var seated = !IsLocal && !finished && Connected;
        var canSend = seated && _online?.PendingCommand == null && _online?.IsSending != true;
        // Finished online tables close without asking, after a current spectator stops spectating.
        if (finished && !IsLocal)
        {
            if (IsSpectator && IsCurrentSession && _online != null)
                await _online.LeaveSpectatingAsync();
            if (_visible && visit == _visit) LeaveRequested?.Invoke();
            return;
        }
        // Marked busy during the confirmation so no move can be played behind the dialog.
        _busy = true; Raise();
        bool confirmed;
        try
        {
            // Practice always gets the practice message; otherwise the message follows seated,
            // waiting, finished or offline.
            confirmed = await _dialogs.ConfirmAsync(L.Splendor_LeaveTitle,
                IsLocal ? L.Splendor_LeavePractice
                : seated ? View?.Status == SplendorStatus.Waiting ? L.Splendor_LeaveWaiting : L.Splendor_LeavePlaying
                : finished ? L.Splendor_LeaveFinished : L.Splendor_LeaveOffline,
                L.Splendor_Yes, L.Splendor_No);
        }
        finally
        {
            // Busy is cleared only on the same visit, because Leave has already cleared it
            // otherwise.
            if (visit == _visit) { _busy = false; Raise(); }
        }
        if (!confirmed || !_visible || visit != _visit) return;
        // A session that changed during the dialog is simply closed.
        if (!IsCurrentSession) { LeaveRequested?.Invoke(); return; }
        // A waiting table is left; a running game is resigned.
        if (canSend)
            await Submit(new SplendorAction(View?.Status == SplendorStatus.Waiting
                ? SplendorActionKind.Decline : SplendorActionKind.Resign, null));
        // Withdrawal follows only when the action has not already taken the viewer off the table.
        if (seated && _online != null && !LeftTable)
        {
            try { await _online.WithdrawAsync(); }
            catch (Exception ex) { if (_visible && visit == _visit) Alert(OnlineText.Error(ex)); }
            if (_visible && visit == _visit) ApplyOnline();
        }
        if (IsSpectator && _online != null)
            await _online.LeaveSpectatingAsync();
        // Closes when the viewer held no online seat or has left. Otherwise it stays open and
        // reports the withdrawal as pending.
        if (!seated || LeftTable) LeaveRequested?.Invoke();
        else if (_visible && visit == _visit) Alert(L.Splendor_WithdrawalPending);
    }

    /// <summary>
    /// The viewer has left once the game is over or their seat is withdrawn.
    /// </summary>
    bool LeftTable => View?.Status is SplendorStatus.Completed or SplendorStatus.Cancelled
        || (View?.Players.Any(c => c.ParticipantId == _viewer && c.Withdrawn) ?? false);

    // ---- Background ----

    /// <summary>Gives every consecutive bot seat one deliberate, cancellable
    /// step at a time. The loop stops on the human seat, on game end
    /// or on departure rather than playing opponents out in one unattended run.</summary>
    async void RunLocalBots()
    {
        // Runs only in practice, once at a time, while visible with a lifetime. Every seat except
        // 0 is a bot.
        if (_local == null || _botRunning || !_visible || _lifetime is not { } life) return;
        _botRunning = true;
        var cancel = life.Token;
        try
        {
            while (!cancel.IsCancellationRequested && !_local.Completed && _local.CurrentPlayer != 0)
            {
                // Two seconds between bot moves. Leave's cancellation ends the delay with
                // OperationCanceledException, caught below.
                await Task.Delay(2000, cancel);
                if (cancel.IsCancellationRequested || !_visible) break;
                var seats = View.Players;
                // The bot observes from the current seat with Guid.Empty as viewer and the present
                // seat list.
                var move = SplendorBot.Choose(_local.Observe(_match, Guid.Empty, seats, _local.CurrentPlayer));
                // Each bot move is adopted and announced like any other.
                Played(_local.Play(move));
            }
        }
        catch (System.OperationCanceledException) when (cancel.IsCancellationRequested) { }
        finally
        {
            _botRunning = false;
            // Covers a Leave then Enter during a delay: Enter's call returned early while
            // _botRunning was still true, so the cancelled loop starts a new one on the new
            // lifetime if a bot is to move.
            if (_visible && _local is { Completed: false, CurrentPlayer: not 0 } && _lifetime is not null
                && cancel.IsCancellationRequested)
                RunLocalBots();
        }
    }

    void Played(SplendorResult d)
    {
        // Results the engine did not accept change nothing.
        if (!d.Accepted) return;
        // Bumping Version gives the action a higher sequence, so Adopt announces it; version 4
        // becomes sequence 5.
        var sequence = Version + 1; Version = sequence;
        var action = new SplendorLastActionView(sequence, nameof(SplendorActionKind.Play), d.Player, d.Play);
        Adopt(LocalView(action));
        // The save is raised after every accepted move, bots' included.
        LocalSaved?.Invoke(_local.Save());
        Raise();
    }
    /// <summary>
    /// The view is always from seat 0, and its history holds only the latest action.
    /// </summary>
    SplendorView LocalView(SplendorLastActionView action = null)
    {
        // Seats are rebuilt for every view from their index alone.
        var players = Enumerable.Range(0, _local.PlayerCount).Select(Seat).ToArray();
        return _local.Observe(_match, _viewer, players, 0, null, action,
            action == null ? System.Array.Empty<SplendorLastActionView>() : [action]);
    }
    // The practice table's seats: "You" at seat 0, bots at the others.
    SplendorPlayerView Seat(int index) => new(index == 0 ? _viewer : new Guid(index, 0, 0, new byte[8]),
        index, index != 0, true, false, 0, null, null, null, null, 0,
        index == 0 ? L.Common_You : L.Splendor_Bot(index), null, null);
}
