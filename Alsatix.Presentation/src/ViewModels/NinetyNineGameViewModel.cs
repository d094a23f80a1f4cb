/*
 * Runs one 99 card table, either against an online platform session or as a local game against
 * bots, and turns its redacted state into status, prompt and speech text. Online, the session's
 * Changed event is marshalled through the dispatch delegate into Refresh, which adopts newer
 * snapshot versions through ApplyView; ApplyView diffs the old and new view to announce actions
 * and request sounds. Locally, plays go straight to a NinetyNineGame, and Commit projects each
 * accepted result into a view, raises LocalSaved and feeds the same ApplyView path while
 * RunBotAsync plays the other seats. Enter must run before any input counts, because _visible and
 * _lifetime gate actions and the bot loop. Each Leave bumps _visit, so async work started during
 * an earlier visit discards its results.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.NinetyNine;
using Alsatix.Presentation.Services;
using static Alsatix.Localization.L;

namespace Alsatix.Presentation.ViewModels;

/// <summary>A participant-aware 99 table used by local and online games.</summary>
public sealed class NinetyNineGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Null for local play, and IsLocal and most of the online-only branches test exactly this.
    /// </summary>
    private readonly PlatformSession? _online;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Checked by IsCurrentSession on every read; the local constructor replaces it with a delegate
    /// that returns true.
    /// </summary>
    private readonly Func<bool> _current;
    /// <summary>
    /// OnChanged routes session notifications through this delegate before touching any state.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Match and viewer ids are fixed at construction; IsCurrentSession compares every later online
    /// snapshot against them.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    /// <summary>
    /// The local engine, null online; whether it is set picks the local branch in PlayAsync and
    /// allows RunBotAsync to run.
    /// </summary>
    private NinetyNineGame? _local;
    /// <summary>
    /// Created by Enter and cancelled and disposed by Leave, so each visit has its own token for
    /// the bot loop.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    private bool _visible;
    /// <summary>
    /// _busy blocks CanAct during sends and dialogs, _audioReady keeps the catch-up Refresh in
    /// Enter silent, _botRunning allows one bot loop at a time, and _exiting stops LeaveAsync from
    /// overlapping itself.
    /// </summary>
    private bool _busy, _audioReady, _botRunning, _exiting;
    /// <summary>
    /// Incremented by every Leave; async methods capture it and skip follow-up state changes when
    /// it no longer matches.
    /// </summary>
    private long _visit;

    /// <summary>Participant identities for accessible table choices.</summary>
    public IEnumerable<TablePlayerIdentity> TablePlayers =>
        View?.Players.Select(TablePlayer) ?? [];

    /// <summary>Stable identity for one seat across visits and participant replacements.</summary>
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        // Looks the player up by SeatIndex, not by list position; an empty seat still yields an
        // identity with null details and a one-based "Player n" label.
        var player = View?.Players.FirstOrDefault(p => p.SeatIndex == seat);
        return TablePlayerIdentity.Create(
            player?.DisplayName,
            player?.CountryCode,
            player?.ParticipantId == _viewer ? Localization.L.Common_You : NinetyNine_Player(seat + 1),
            player?.ParticipantId == _viewer,
            legacyName: PlayerName(seat),
            champion: player?.Champion);
    }

    /// <summary>One assertive human-readable table message.</summary>
    public event Action<string>? AlertRequested;
    /// <summary>Publishes one human-readable table message to assistive technology.</summary>
    private void Announce(string text)
    {
        // The raw text goes to alert listeners first, then SpeechText adapts the same text for the
        // spoken channel.
        AlertRequested?.Invoke(text);
        AnnouncementRequested?.Invoke(this.SpeechText(text));
    }
    /// <summary>Current accepted redacted projection.</summary>
    public NinetyNineView? View { get; private set; }
    /// <summary>Current monotonic projection version.</summary>
    public long Version { get; private set; }
    /// <summary>Card currently outlined for a spoken picker.</summary>
    public int? SelectedCardId { get; private set; }
    /// <summary>Whether this is local stored play.</summary>
    public bool IsLocal => _online is null;
    /// <summary>Whether the viewer is not seated in an online table.</summary>
    public bool IsSpectator { get; }
    /// <summary>Whether this instance still represents the active session and requested match.</summary>
    public bool IsCurrentSession => IsLocal || _current() && _online?.NinetyNineSnapshot?.View is { } snapshot
        && snapshot.MatchId == _match && snapshot.ViewerId == _viewer;
    /// <summary>
    /// Always true locally; online it needs a Connected state, no interruption recovery in
    /// progress, and a last error that is none of the three interruption kinds.
    /// </summary>
    private bool Connected => IsLocal || _online is { ConnectionState: SessionConnectionState.Connected, IsRecoveringFromInterruption: false }
        && _online.LastError is not (PlatformSession.ConnectionInterrupted or PlatformSession.OperationTimedOut or PlatformSession.ConnectionLost);
    /// <summary>Whether table input is processing.</summary>
    public bool IsBusy => _busy;
    /// <summary>
    /// Every condition must hold; the != true and is null comparisons on _online make the
    /// session-only checks pass in local play.
    /// </summary>
    private bool CanAct => _online?.PrivatePlaySuspended != true && _visible && !_busy && IsCurrentSession && Connected && !IsSpectator
        && _online?.PendingCommand is null && _online?.IsSending != true;
    /// <summary>Viewer seat, or -1 while observing.</summary>
    public int ViewerSeat => View?.Players.FirstOrDefault(p => p.ParticipantId == _viewer)?.SeatIndex ?? -1;
    /// <summary>Whether the current player can select a card.</summary>
    public bool CanPlay => CanAct && View?.Status == AuthoritativeStatuses.Active && View.TurnPlayerId == _viewer;
    /// <summary>Whether the user can retry or reconnect.</summary>
    public bool ShowRetry => _online?.IsRecoveringFromInterruption != true && !IsLocal && IsCurrentSession && !_busy
        && (!Connected || _online?.PendingCommand is not null);
    /// <summary>Current viewer hand in accessible order.</summary>
    public IReadOnlyList<NinetyNineCardView> Hand => View?.Hand ?? [];
    /// <summary>Legal redacted plays for the last authoritative table state.</summary>
    public IReadOnlyList<NinetyNinePlay> LegalPlays => CanPlay
        ? View?.LegalPlays.Where(p => p.CardId == SelectedCardId).ToArray() ?? []
        : [];
    /// <summary>Reliable transport status.</summary>
    public string ConnectionStatus => !IsCurrentSession ? NinetyNine_SessionChanged
        : IsLocal ? NinetyNine_Local
        : _online?.PendingCommand is not null ? NinetyNine_Confirming : !Connected ? NinetyNine_Disconnected : NinetyNine_Connected;
    /// <summary>Plain-language connection interruption shown beside the game.</summary>
    public string ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    /// <summary>Human-readable table status.</summary>
    public string Status
    {
        get
        {
            // With no accepted view, whether the session changed or nothing arrived yet, the table
            // reads as unavailable.
            if (View is not { } v) return NinetyNine_Unavailable;
            // Completed names the winner's seat, taking seat 0 when Winner is null; any other
            // status reports elimination before whose turn it is.
            return v.Status switch
            {
                AuthoritativeStatuses.Pending => NinetyNine_Waiting,
                AuthoritativeStatuses.Cancelled => NinetyNine_Cancelled,
                AuthoritativeStatuses.Completed => v.WinnerIds.Contains(_viewer) ? NinetyNine_Won
                    : NinetyNine_WinnerStatus(PlayerName(v.Winner.GetValueOrDefault())),
                _ => ViewerSeat >= 0 && v.Players[ViewerSeat].Eliminated ? NinetyNine_EliminatedStatus
                    : v.TurnPlayerId == _viewer ? NinetyNine_YourTurn : NinetyNine_Turn(PlayerName(v.CurrentPlayer)),
            };
        }
    }
    /// <summary>Current decision prompt.</summary>
    public string Prompt => View is not { Status: AuthoritativeStatuses.Active } v
        || ViewerSeat >= 0 && v.Players[ViewerSeat].Eliminated ? Status
        : v.TurnPlayerId != _viewer ? UiText.Empty : NinetyNine_PlayPrompt;
    /// <summary>Terminal result for dialogue and history.</summary>
    public TableResult? Result => View is not { } v ? null : v.Status switch
    {
        AuthoritativeStatuses.Cancelled => new TableResult(TableOutcome.Ended, Status),
        AuthoritativeStatuses.Completed => v.WinnerIds.Contains(_viewer) ? new TableResult(TableOutcome.Won, UiText.Empty)
            : TableResult.For(ViewerSeat >= 0 && !IsSpectator, false, NinetyNine_Winner(PlayerName(v.Winner.GetValueOrDefault()))),
        _ => null,
    };
    /// <summary>Spoken and automatable aggregate state.</summary>
    public string StateDescription => Status + NinetyNine_StateTotals(View?.Total ?? 0, View?.Round ?? 1)
        + (View?.Direction == -1 ? NinetyNine_Counterclockwise : NinetyNine_Clockwise)
        + string.Join(UiText.ListSeparator, View?.Players.Select(Standing) ?? []);

    /// <summary>Requests transient spoken output.</summary>
    public event Action<string>? AnnouncementRequested;
    /// <summary>Requests generated audio in causal order.</summary>
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    /// <summary>Completed or lost online session should be closed by navigation.</summary>
    public event Action? LeaveRequested;
    /// <summary>Locally progressed state should be persisted by its owner.</summary>
    public event Action<NinetyNineSavedState>? LocalSaved;

    /// <summary>Creates an online view model from the active platform snapshot.</summary>
    public NinetyNineGameViewModel(PlatformSession online, IUserDialogs dialogs,
        Func<bool> current, Action<Action> dispatch)
    {
        _online = online;
        _dialogs = dialogs;
        _current = current;
        _dispatch = dispatch;
        // Spectating is read once here, so a later change in the session does not turn this
        // instance into a seated one.
        IsSpectator = online.IsSpectating;
        // Construction fails without a 99 snapshot, because the match and viewer ids below come
        // only from it.
        var snapshot = online.NinetyNineSnapshot ?? throw new ArgumentException(L.Errors_NoMatch, nameof(online));
        View = snapshot.View;
        Version = snapshot.Version;
        _match = View.MatchId;
        _viewer = View.ViewerId;
    }

    /// <summary>Starts a privacy-preserving local table or restores one.</summary>
    public NinetyNineGameViewModel(int count, IUserDialogs dialogs, Action<Action> dispatch,
        NinetyNineSavedState? saved = null)
    {
        _dialogs = dialogs;
        _dispatch = dispatch;
        // A local table never goes stale, so IsCurrentSession is always true here.
        _current = static () => true;
        _match = Guid.NewGuid();
        // A fresh viewer id that Project puts on seat 0, so the viewer checks shared with online
        // play work unchanged.
        _viewer = Guid.NewGuid();
        // Builds a new table of count players, or restores a saved one.
        _local = saved is null ? new NinetyNineGame(count) : NinetyNineGame.Restore(saved);
        // The first projection has no last action, so nothing is announced for the starting state.
        View = Project(null);
    }

    /// <summary>Subscribes lifecycle handlers.</summary>
    public void Enter()
    {
        // Calling Leave first keeps a repeated Enter from subscribing Changed twice or leaking the
        // previous token source.
        Leave();
        _visible = true;
        _lifetime = new();
        if (_online is not null) _online.Changed += OnChanged;
        // Refresh runs while _audioReady is still false, so the state that built up while away is
        // not spoken; audio is enabled only afterwards, then a bot turn is started if one is due.
        Refresh(); _audioReady = Connected; RunBotAsync();
    }

    /// <summary>Cancels background interaction and unsubscribes.</summary>
    public void Leave()
    {
        _visible = false;
        _audioReady = false;
        // Invalidates the captured visit of every pending async continuation.
        _visit++;
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        if (_online is not null) _online.Changed -= OnChanged;
        // Clears _busy so the next visit is not locked out by a send abandoned in this one.
        _busy = false;
    }
    /// <summary>Refreshes a visible table for a newly signed-in account.</summary>
    public void AccountChanged() => OnChanged();

    /// <summary>
    /// _visible is checked when the dispatched callback runs, since Leave may happen between the
    /// notification and the dispatch.
    /// </summary>
    private void OnChanged() => _dispatch(() => { if (_visible) Refresh(); });

    private void Refresh()
    {
        // When the session or match no longer matches, the view is dropped and audio silenced
        // rather than showing another table's state.
        if (!IsCurrentSession)
        {
            View = null;
            SelectedCardId = null;
            _audioReady = false;
            Raise();
            return;
        }
        // At an equal version only the Players list is copied from the snapshot, so player details
        // can update without touching the hand or triggering announcements.
        if (View is { } current && _online?.NinetyNineSnapshot is { } presentation && presentation.Version == Version)
            View = current with { Players = presentation.View.Players };
        // Only strictly newer versions are applied, which keeps Version monotonic; in local play
        // _online is null and nothing happens here.
        if (_online?.NinetyNineSnapshot is { } snapshot && snapshot.Version > Version)
        {
            ApplyView(snapshot.View);
            Version = snapshot.Version;
        }
        _audioReady = Connected;
        Raise();
    }

    private void ApplyView(NinetyNineView value)
    {
        // The previous view is kept so the new one can be diffed for selection, announcements and
        // sounds.
        var previous = View;
        View = value;
        // A new round, or a newer Play by the viewer's own seat, clears the outlined card; for
        // example, with the previous sequence at 6, the viewer's play numbered 7 clears it.
        if (value.Round != previous?.Round || value.LastAction is { Kind: "Play" } own
            && own.Sequence > (previous?.LastAction?.Sequence ?? 0) && own.Player == ViewerSeat)
            SelectedCardId = null;
        // A selection whose card has left the hand is dropped as well.
        if (SelectedCardId is { } selected && !Hand.Any(card => card.Id == selected)) SelectedCardId = null;
        // Speaks only for a last action with a higher sequence than the previous one (0 when
        // none), so the same action is never repeated.
        if (_visible && _audioReady && Connected && value.LastAction is { } action
            && action.Sequence > (previous?.LastAction?.Sequence ?? 0))
        {
            // A play names the player, the card and the total after it; a Withdraw reads as a
            // resignation, and any other kind starts with empty text.
            string message = action.Play is { } play
                ? NinetyNine_Played(PlayerName(action.Player),
                    DescribeCard(NinetyNine.NinetyNineGame.Card(play.CardId)), action.After)
                : action.Kind == "Withdraw" ? NinetyNine_Resigned(PlayerName(action.Player)) : UiText.Empty;
            // Losses is indexed by seat, and each positive entry adds the loss plus the lives
            // remaining in the new view.
            if (action.Losses is { } losses) for (int i = 0; i < losses.Length; i++)
                if (losses[i] > 0) message += NinetyNine_LostLives(PlayerName(i), losses[i], value.Players[i].Lives);
            if (action.RoundEnded) message += NinetyNine_RoundEnded(action.Round);
            // A round start is only announced while the game is still active, not after the final
            // round.
            if (value.Round != previous?.Round && value.Status == AuthoritativeStatuses.Active)
                message += NinetyNine_RoundStarted(value.Round);
            // Within a round only cards absent from the previous hand count as new; for example, a
            // hand going from ids {3, 8} to {8, 12} announces only 12. A new round announces the
            // whole hand.
            var cards = value.Round == previous?.Round ? Hand.Where(card => !previous.Hand.Any(old => old.Id == card.Id)).ToArray() : Hand;
            if (cards.Count > 0) message += NinetyNine_NewCards + string.Join(L.Common_ListSeparator, cards.Select(DescribeCard)) + UiText.SentenceSeparator;
            // The resulting status is appended so every announcement ends with whose turn it is.
            Announce(message + UiText.Space + Status);
            // Sound needs a previous view to compare against, so the first accepted view plays
            // none.
            if (previous is not null) SoundRequested?.Invoke(AdditionalGameSoundPlan.NinetyNine(previous, value));
        }
    }

    /// <summary>Computed current scoreboard readout.</summary>
    public string SummaryDescription => View is not { } v ? NinetyNine_Unavailable
        : NinetyNine_SummaryTotal(v.Total) + string.Join(L.Common_ListSeparator, v.Players.Select(SeatText)) + UiText.SentenceSeparator;

    /// <summary>Display name for a seat.</summary>
    public string PlayerName(int seat)
    {
        var player = View?.Players.FirstOrDefault(p => p.SeatIndex == seat);
        if (player is null) return NinetyNine_Player(seat + 1);
        // The viewer's name is wrapped with the self form, falling back to the generic "you" text;
        // others fall back to a one-based seat label.
        return player.ParticipantId == _viewer ? NinetyNine_SelfName(player.DisplayName ?? L.Common_You) : player.DisplayName ?? NinetyNine_Player(seat + 1);
    }

    /// <summary>Accessible card description.</summary>
    public static string DescribeCard(NinetyNineCardView c) => NinetyNine_Card(c.Rank switch
    {
        1 => NinetyNine_Ace, 11 => NinetyNine_Jack, 12 => NinetyNine_Queen,
        13 => NinetyNine_King, _ => c.Rank.ToString(UiText.Culture),
    }, c.Suit switch
    { NinetyNine.NinetyNineGame.Hearts => NinetyNine_Hearts, NinetyNine.NinetyNineGame.Diamonds => NinetyNine_Diamonds,
        NinetyNine.NinetyNineGame.Clubs => NinetyNine_Clubs, NinetyNine.NinetyNineGame.Spades => NinetyNine_Spades, _ => c.Suit });

    /// <summary>Describes a pending card's legal redacted effect.</summary>
    public string DescribePlay(NinetyNinePlay p)
    {
        var v = View;
        if (v is null) return UiText.Empty;
        // The preview total and per-seat penalties are computed from the current view without
        // changing it.
        int next = NinetyNineGame.PreviewTotal(v.Total, p);
        int current = v.CurrentPlayer;
        var losses = NinetyNineGame.Penalties(v.Total, next, current,
            v.Players.Select(x => x.Lives).ToArray(), v.RulesVersion);
        int rank = NinetyNine.NinetyNineGame.Card(p.CardId).Rank;
        // active counts players with lives now; living counts those who would survive this play's
        // losses, indexed by SeatIndex.
        int active = v.Players.Count(x => x.Lives > 0);
        int living = v.Players.Count(x => x.Lives > losses[x.SeatIndex]);
        // Ace and ten show an add for non-negative values and a subtract-ten otherwise. The switch
        // below treats a two as Double when the total does not fall, so 40 becoming 80 reads
        // Double and 40 becoming 20 reads Halve. Queens and kings add 10.
        if (rank is 1 or 10) return p.Value >= 0 ? NinetyNine_Add(p.Value) : NinetyNine_SubtractTen;
        return rank switch
        {
            9 => NinetyNine_Hold,
            2 => next >= v.Total ? NinetyNine_Double : NinetyNine_Halve,
            11 => active == 2 ? NinetyNine_JackTwoPlayers : NinetyNine_JackSkip,
            4 => living <= 2 ? NinetyNine_AddFour : NinetyNine_AddFourReverse,
            _ => NinetyNine_Add(rank >= 12 ? 10 : rank),
        };
    }

    /// <summary>Keeps the current card outlined while speech asks for confirmation.</summary>
    public void SelectCard(int id)
    {
        // Ids not in the viewer's hand are ignored without any announcement.
        if (!Hand.Any(card => card.Id == id)) return;
        SelectedCardId = id;
        Raise();
        Announce(DescribeCard(Hand.First(card => card.Id == id)) + NinetyNine_ChooseValue);
    }

    /// <summary>Clears card confirmation without submitting.</summary>
    public void ClearSelection()
    {
        // Only the outline is cleared; no play is sent.
        SelectedCardId = null;
        Raise();
    }

    /// <summary>Legal exact redacted choices for the card.</summary>
    public IReadOnlyList<NinetyNinePlay> PlaysFor(int cardId) => CanPlay
        ? View?.LegalPlays.Where(p => p.CardId == cardId).ToArray() ?? []
        : [];

    /// <summary>Auto-plays an unambiguous card and announces effect choices otherwise.</summary>
    public async Task<IReadOnlyList<NinetyNinePlay>> ActivateCardAsync(int cardId)
    {
        // An unknown card returns no choices and says nothing.
        if (Hand.FirstOrDefault(c => c.Id == cardId) is not { } card) return [];
        // Checks run from broadest to narrowest, so the user hears the most specific reason the
        // card cannot be played.
        if (View?.Status != AuthoritativeStatuses.Active || IsSpectator)
        {
            Announce(DescribeCard(card) + UiText.ListSeparator + Status);
            return [];
        }
        if (View.TurnPlayerId != _viewer)
        {
            Announce(NinetyNine_NotYourTurn + DescribeCard(card) + UiText.ListSeparator + Status);
            return [];
        }
        if (!CanPlay)
        {
            // A command still in flight gets the wait message; other blocks report the connection
            // status.
            Announce(_online?.PendingCommand is not null || _online?.IsSending == true || _busy
                ? NinetyNine_WaitPrevious : ConnectionStatus);
            return [];
        }
        var plays = PlaysFor(cardId);
        // The card is outlined before any submission so the UI shows what is being played.
        SelectedCardId = cardId;
        Raise();
        // A single legal play is submitted at once and no choices are returned. Several are
        // announced and returned, and none returns an empty list with the card still outlined.
        if (plays.Count == 1)
        {
            await PlayAsync(plays[0]);
            return [];
        }
        if (plays.Count > 1)
            Announce(DescribeCard(card) + NinetyNine_ChoosePrefix
                + string.Join(NinetyNine_OrSeparator, plays.Select(DescribePlay)) + UiText.SentenceSeparator);
        return plays;
    }

    /// <summary>Submits a legal redacted move.</summary>
    public async Task PlayAsync(NinetyNinePlay play)
    {
        // Rejects any play not among the current LegalPlays, even one offered by an earlier view.
        if (!CanPlay || View?.LegalPlays.Contains(play) != true) return;
        if (_local is not null)
        {
            // Local plays apply synchronously, then the bot loop picks up the other seats.
            Commit(_local.Play(play));
            RunBotAsync();
            return;
        }
        await SubmitAsync(new NinetyNineAction(NinetyNineActionKind.Play, play));
    }

    private async Task SubmitAsync(NinetyNineAction action)
    {
        // CanAct includes !_busy, so a second submission is refused while one is in flight.
        if (!CanAct || _online is null) return;
        long visit = _visit;
        _busy = true; Raise();
        try
        {
            var result = await _online.SendNinetyNineActionAsync(action);
            // Only failures are announced here; a success arrives as a new snapshot through
            // Changed and Refresh. The finally clears _busy only in the same visit, since Leave
            // has already cleared it otherwise.
            if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess)
                Announce(OnlineText.CommandError(result.ErrorCode) ?? NinetyNine_NotConfirmed);
        }
        catch (Exception error) { if (_visible && visit == _visit) Announce(OnlineText.Error(error)); }
        finally { if (_visible && visit == _visit) { _busy = false; Refresh(); } }
    }

    /// <summary>Retries the former command or refreshes projection.</summary>
    public async Task RetryAsync()
    {
        // Resends the pending command when there is one, otherwise asks the session for a fresh
        // snapshot.
        if (!_visible || _busy || !IsCurrentSession || _online is null) return;
        long visit = _visit; _busy = true; Raise();
        try { if (_online.PendingCommand is not null) await _online.SendPendingCommandAsync();
            else await _online.RefreshAsync(); }
        catch (Exception error) { if (_visible && visit == _visit) Announce(OnlineText.Error(error)); }
        finally { if (_visible && visit == _visit) { _busy = false; Refresh(); } }
    }

    /// <summary>Leaves local practice, resigns an unstarted table, or withdraws an active participant.</summary>
    public async Task LeaveAsync()
    {
        // _exiting keeps a second leave request from running while the first waits or confirms.
        if (!_visible || _exiting) return;
        _exiting = true;
        try
        {
            // Polls up to 50 times at 100 ms, about five seconds, for in-flight work; if still
            // busy, LeaveCoreAsync returns without leaving.
            for (int waited = 0; waited < 50 && _busy && _visible; waited++) await Task.Delay(100);
            await LeaveCoreAsync();
        }
        finally { _exiting = false; }
    }

    /// <summary>
    /// True once the game is over or the viewer's own seat is marked withdrawn.
    /// </summary>
    private bool LeftTable => View?.Status is AuthoritativeStatuses.Completed or AuthoritativeStatuses.Cancelled
        || View?.Players.Any(Lost) == true;

    private async Task LeaveCoreAsync()
    {
        if (!_visible || _busy) return;
        long visit = _visit;
        // A spectator, a stale session, a finished game or an eliminated or withdrawn viewer has
        // nothing to withdraw from.
        bool finished = IsSpectator || !IsCurrentSession
            || View?.Status is AuthoritativeStatuses.Completed or AuthoritativeStatuses.Cancelled
            || View?.Players.Any(Eliminated) == true;
        // Withdrawal needs online play, an unfinished game and a live connection; submitting also
        // needs no command already pending or sending.
        bool withdraw = !IsLocal && !finished && Connected;
        bool submit = withdraw && _online?.PendingCommand is null && _online?.IsSending != true;
        // Finished online tables close without confirmation after releasing any spectating or
        // eliminated-observer state.
        if (finished && !IsLocal)
        {
            if (IsSpectator && IsCurrentSession && _online is not null)
                await _online.LeaveSpectatingAsync();
            if (_online?.ObservingEliminatedMatchId == _match)
                await _online.LeaveEliminatedObservationAsync();
            if (_visible && visit == _visit) LeaveRequested?.Invoke();
            return;
        }
        // _busy stays set while the dialog is open, blocking table input.
        _busy = true; Raise();
        bool confirmed;
        try
        {
            confirmed = await _dialogs.ConfirmAsync(NinetyNine_LeaveTitle,
                IsLocal ? NinetyNine_LeavePractice
                : withdraw ? View?.Status == AuthoritativeStatuses.Pending ? NinetyNine_LeaveWaiting : NinetyNine_LeavePlaying
                : finished ? NinetyNine_LeaveFinished : NinetyNine_LeaveOffline, NinetyNine_Yes, NinetyNine_No);
        }
        finally { if (visit == _visit) { _busy = false; Raise(); } }
        // Stops if the user declines, or the view was left or re-entered during the dialog.
        if (!confirmed || !_visible || visit != _visit) return;
        // If the session changed meanwhile there is nothing to withdraw from, so navigation closes
        // the table at once.
        if (!IsCurrentSession) { LeaveRequested?.Invoke(); return; }
        // A pending table is declined; an active one is resigned.
        if (submit) await SubmitAsync(new NinetyNineAction(View?.Status == AuthoritativeStatuses.Pending
            ? NinetyNineActionKind.Decline : NinetyNineActionKind.Resign, null));
        // If the viewer still has not left the table after the submit, a separate withdrawal is
        // requested and the view is refreshed.
        if (withdraw && _online is not null && !LeftTable)
        {
            try { await _online.WithdrawAsync(); }
            catch (Exception error) { if (_visible && visit == _visit) Announce(OnlineText.Error(error)); }
            if (_visible && visit == _visit) Refresh();
        }
        if (IsSpectator && _online is not null) await _online.LeaveSpectatingAsync();
        // Navigates away for local or offline leaving or a completed withdrawal; otherwise it only
        // announces that withdrawal is pending.
        if (!withdraw || LeftTable) LeaveRequested?.Invoke();
        else if (_visible && visit == _visit) Announce(NinetyNine_WithdrawalPending);
    }

    /// <summary>
    /// Only seat 0 is the viewer; the bots get a Guid built from their seat index, and their hands
    /// appear only as counts.
    /// </summary>
    private NinetyNineView Project(NinetyNineLastActionView? action)
    {
        var g = _local!;
        var players = Enumerable.Range(0, g.PlayerCount).Select(i => new NinetyNinePlayerView(
            i == 0 ? _viewer : new(i, 0, 0, new byte[8]), i, i != 0, true, false,
            g.Lives(i), g.Lives(i) == 0, g.Hand(i).Count,
            i == 0 ? L.Common_You : NinetyNine_Bot(i), null, null)).ToArray();
        // Stays Active until the engine has a winner, then clears the turn id and lists the
        // winner's participant id.
        return new(_match, g.RulesVersion, g.Winner is null ? AuthoritativeStatuses.Active : AuthoritativeStatuses.Completed,
            _viewer, g.PlayerCount, g.CurrentPlayer, g.Winner is null ? players[g.CurrentPlayer].ParticipantId : null,
            g.Total, g.Direction, g.Round, g.Winner,
            g.Winner is { } w ? [players[w].ParticipantId] : [], players, g.Hand(0),
            g.CurrentPlayer == 0 ? g.LegalPlays() : [], action, action is null ? [] : [action], null);
    }

    /// <summary>
    /// Rejected engine results change nothing.
    /// </summary>
    private void Commit(NinetyNineResult result)
    {
        if (!result.Accepted) return;
        // ++Version becomes the action sequence, so each accepted local play has a higher sequence
        // and ApplyView announces it.
        var action = new NinetyNineLastActionView(++Version, "Play", result.Player,
            result.Play, result.Before, result.After, result.Losses, result.RoundEnded, result.Round);
        ApplyView(Project(action));
        // The owner gets a save after every accepted play.
        LocalSaved?.Invoke(_local!.Save());
        Raise();
    }

    private async void RunBotAsync()
    {
        // Runs only locally, once at a time, while visible and within a visit's lifetime.
        if (_local is null || _botRunning || !_visible || _lifetime is null) return;
        _botRunning = true;
        // The token of the current visit is captured so a later Leave stops this loop.
        var lifetime = _lifetime.Token;
        try
        {
            // Plays every non-viewer turn in turn, with a two-second pause before each, until seat
            // 0 must move or the game has a winner.
            while (!lifetime.IsCancellationRequested && !_local.Winner.HasValue && _local.CurrentPlayer != 0)
            {
                await Task.Delay(2000, lifetime);
                if (lifetime.IsCancellationRequested || !_visible) return;
                var play = NinetyNineBot.Choose(_local);
                Commit(_local.Play(play));
            }
        }
        catch (OperationCanceledException) when (lifetime.IsCancellationRequested) { }
        finally
        {
            _botRunning = false;
            // Enter calls Leave then RunBotAsync, which returns early while the old loop still has
            // _botRunning set; this restart lets the cancelled loop hand over to the new visit's
            // lifetime when a bot is still to move.
            if (_visible && !_local?.Winner.HasValue == true
                && _local?.CurrentPlayer != 0 && _lifetime is not null && lifetime.IsCancellationRequested)
                RunBotAsync();
        }
    }

    private TablePlayerIdentity TablePlayer(NinetyNinePlayerView player) => SeatIdentity(player.SeatIndex);
    private string Standing(NinetyNinePlayerView player) => NinetyNine_PlayerLives(PlayerName(player.SeatIndex), player.Lives)
        + (player.Eliminated ? NinetyNine_OutSuffix : UiText.Empty);
    private string SeatText(NinetyNinePlayerView player) => PlayerName(player.SeatIndex) + UiText.Space
        + (player.Withdrawn ? NinetyNine_Withdrawn : player.Eliminated ? NinetyNine_Eliminated : NinetyNine_Lives(player.Lives));
    /// <summary>
    /// Lost counts only a withdrawn viewer, while Eliminated also counts elimination; LeftTable
    /// uses the first, LeaveCoreAsync's finished check the second.
    /// </summary>
    private bool Lost(NinetyNinePlayerView player) => player.ParticipantId == _viewer && player.Withdrawn;
    private bool Eliminated(NinetyNinePlayerView player) => player.ParticipantId == _viewer && (player.Eliminated || player.Withdrawn);
}
