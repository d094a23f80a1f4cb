/*
 * Runs one Mille Bornes table, either as a view of an online session's snapshots or as a private
 * local game against bots. Enter subscribes to session changes and starts the bot loop. Leave
 * bumps _visit and cancels _lifetime, so pending async work started earlier drops its results.
 * Newer snapshots or local results pass through AdoptView, which turns the actions between two
 * views into speech, sounds and a presentation event. Card, draw and discard requests are checked
 * against the current view and then reach SubmitAsync. Failures are spoken through ActionBlock and
 * Rejection. Automatic draws and reaction answers run after a delay and are keyed to Version.
 */
using System.Collections.Concurrent;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.MilleBornes;
using Alsatix.Presentation.Services;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

/// <summary>Authoritative online / private local Mille bornes table.</summary>
public sealed class MilleBornesGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Null in local mode; IsLocal and every online-only check depend on this.
    /// </summary>
    private readonly PlatformSession? _online;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Caller's predicate for whether this table is still the active one; the local constructor
    /// fixes it to true.
    /// </summary>
    private readonly Func<bool> _current;
    /// <summary>
    /// Runs work on the caller's context; session events and the ends of automatic delays go
    /// through it before touching state.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Match and viewer ids; IsCurrentSession compares the session's snapshot against them, and
    /// local mode makes fresh ones.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    private readonly MilleBornesGame? _local;
    /// <summary>
    /// Created by Enter and cancelled by Leave; its token ends automatic delays and the bot loop.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    /// <summary>
    /// _busy blocks new commands while a send or dialog is open; _audioReady stops announcements
    /// until a refresh completes while connected; _botRunning keeps to one bot loop; _exiting stops
    /// overlapping LeaveAsync calls.
    /// </summary>
    private bool _visible, _busy, _audioReady, _botRunning, _exiting;
    /// <summary>
    /// Incremented by Leave. Async work captures it and ignores its outcome if it changed: captured
    /// 3, Leave sets 4, and a finishing send then skips RefreshSnapshot.
    /// </summary>
    private long _visit;
    /// <summary>
    /// Upper bound on extra waiting for SpeechPending, polled every 200 ms, so at most 30 polls
    /// after the initial delay.
    /// </summary>
    private const int SpeechWaitMilliseconds = 6000;

    public MilleBornesView? View { get; private set; }
    /// <summary>
    /// Online it comes from the snapshot; locally it grows by one per applied action or expired
    /// reaction.
    /// </summary>
    public long Version { get; private set; }
    public int? SelectedCardId { get; private set; }
    public bool IsLocal => _online is null;
    public bool IsSpectator { get; }
    public bool IsBusy => _busy;
    /// <summary>
    /// Local is always current; online also needs the caller's predicate and a session snapshot for
    /// this same match and viewer.
    /// </summary>
    public bool IsCurrentSession => IsLocal || (_current() && _online?.MilleBornesSnapshot?.View is { } snapshot && snapshot.MatchId == _match && snapshot.ViewerId == _viewer);
    /// <summary>
    /// Online needs a Connected state, no recovery in progress, and a last error other than the
    /// three interruption kinds.
    /// </summary>
    private bool Connected => IsLocal || (_online is { ConnectionState: SessionConnectionState.Connected, IsRecoveringFromInterruption: false } && _online.LastError is not (PlatformSession.ConnectionInterrupted or PlatformSession.DestinationChanged or PlatformSession.ConnectionLost));
    /// <summary>
    /// In local mode the session checks see null, so `!= true` and `is null` pass and only
    /// visibility, busy and spectator matter.
    /// </summary>
    private bool CanAct => _visible && !_busy && IsCurrentSession && Connected && !IsSpectator && _online?.PrivatePlaySuspended != true && _online?.PendingCommand is null && _online?.IsSending != true;
    /// <summary>
    /// -1 when there is no view or the viewer holds no seat.
    /// </summary>
    public int ViewerSeat => View?.Players.FirstOrDefault(IsViewer)?.SeatIndex ?? -1;
    /// <summary>
    /// True only while a reaction is open, the viewer's seat is among its responders, and that seat
    /// has not passed.
    /// </summary>
    public bool CanRespond => CanAct && View is { Status: MilleBornesMatch.StatusActive, Reaction: { } reaction } && reaction.Responders.Contains(ViewerSeat) && !reaction.Passed.Contains(ViewerSeat);
    public bool CanPlay => CanAct && View is { Status: MilleBornesMatch.StatusActive, Phase: MilleBornesMatch.PhasePlay, TurnPlayerId: { } turn } && turn == _viewer;
    public bool CanDraw => CanAct && View is { Status: MilleBornesMatch.StatusActive, Phase: MilleBornesMatch.PhaseDraw, TurnPlayerId: { } turn } && turn == _viewer;
    public bool CanDiscard(int id) => CanPlay && Hand.Any(card => card.Id == id);

    /// <summary>
    /// Gets whether the table should expose an explicit retry of the latest command or synchronization.
    /// </summary>
    public bool ShowRetry => _online?.IsRecoveringFromInterruption is not true && !IsLocal && IsCurrentSession && !_busy && (_online?.PendingCommand is not null || !Connected);
    public IReadOnlyList<MilleBornesCardView> Hand => View?.Hand ?? Array.Empty<MilleBornesCardView>();
    public string ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    /// <summary>
    /// Precedence: changed session, then local, then an unconfirmed command, then connected or
    /// disconnected.
    /// </summary>
    public string ConnectionStatus => !IsCurrentSession
        ? L.Mille_Connection_Changed
        : IsLocal
            ? L.Mille_Connection_Local
            : _online?.PendingCommand is not null ? L.Mille_Connection_Confirming : Connected ? L.Mille_Connection_Connected : L.Mille_Connection_Disconnected;

    /// <summary>
    /// A completed match reports a draw, the viewer's win, or the winner's name with seat 0 as
    /// fallback. An active match reports an open reaction first, then the viewer's draw or play
    /// step, then whose turn it is.
    /// </summary>
    public string Status => View is null ? L.Mille_Status_Unavailable : View.Status switch
    {
        MilleBornesMatch.StatusWaiting => L.Mille_Status_Waiting,
        MilleBornesMatch.StatusCancelled => L.Search_MatchCancelled,
        MilleBornesMatch.StatusCompleted => MilleBornesSoundPlan.IsDraw(View) ? L.Mille_Status_Draw : View.WinnerIds.Contains(_viewer) ? L.Mille_Status_Won : L.Mille_Winner(PlayerName(View.Winner ?? 0)),
        _ => View.Reaction is { } reaction
            ? L.Mille_Reaction(MilleBornesText.Card(reaction.Hazard), PlayerName(reaction.TargetPlayer))
            : View.TurnPlayerId == _viewer
                ? View.Phase == MilleBornesMatch.PhaseDraw ? L.Mille_Status_Drawing : L.Mille_Status_YourTurn
                : L.Mille_Turn(PlayerName(View.CurrentPlayer))
    };

    /// <summary>
    /// Empty while the match is active, so prompts appear only for waiting, cancelled or finished
    /// tables.
    /// </summary>
    public string Prompt => View?.Status == MilleBornesMatch.StatusActive ? string.Empty : Status;

    /// <summary>
    /// Null until the match ends. A loss goes to TableResult.For with whether the viewer was a
    /// seated player rather than a spectator.
    /// </summary>
    public TableResult? Result
        => View?.Status == MilleBornesMatch.StatusCancelled
            ? new TableResult(TableOutcome.Ended, Status)
            : View?.Status == MilleBornesMatch.StatusCompleted
                ? MilleBornesSoundPlan.IsDraw(View) ? new TableResult(TableOutcome.Draw, Status) : View.WinnerIds.Contains(_viewer) ? new TableResult(TableOutcome.Won, string.Empty) : TableResult.For(ViewerSeat >= 0 && !IsSpectator, viewerWon: false, Status)
                : null;

    /// <summary>
    /// Player states joined with ". " and closed with a final period.
    /// </summary>
    public string SummaryDescription => View is null
        ? L.Mille_Status_Unavailable
        : string.Join(". ", View.Players.Select(PlayerState)) + ".";

    public string StateDescription => Status + ". " + SummaryDescription;
    public IEnumerable<TablePlayerIdentity> TablePlayers => View?.Players.Select(TablePlayer) ?? Array.Empty<TablePlayerIdentity>();

    public TablePlayerIdentity SeatIdentity(int seat)
    {
        // A missing seat falls back to the numbered player label; the viewer's seat is labelled as
        // "you".
        var player = View?.Players.FirstOrDefault(item => item.SeatIndex == seat);
        return TablePlayerIdentity.Create(player?.DisplayName, player?.CountryCode,
            player?.ParticipantId == _viewer ? L.Common_You : L.Mille_Player(seat + 1), player?.ParticipantId == _viewer, PlayerName(seat), player?.Champion);
    }

    /// <summary>
    /// Seats are zero-based, so seat 2 without a name reads as player 3.
    /// </summary>
    public string PlayerName(int seat) => View?.Players.FirstOrDefault(item => item.SeatIndex == seat)?.DisplayName ?? L.Mille_Player(seat + 1);

    public string TargetLabel(int seat)
    {
        string name = PlayerName(seat);
        // Adds the seat number only when another player shows the same name, so two players named
        // alike remain distinguishable as targets.
        return View?.Players.Count(item => PlayerName(item.SeatIndex) == name) > 1 ? L.Mille_TargetSeat(name, seat + 1) : name;
    }

    public static string DescribeCard(MilleBornesCardView card) => MilleBornesText.Card(card.Kind);

    public event Action<string>? AnnouncementRequested;
    public event Action<string>? AlertRequested;
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    public event Action<MilleBornesPresentation>? PresentationRequested;
    public event Action<MilleBornesSavedState>? LocalSaved;
    public event Action? LeaveRequested;

    /// <summary>
    /// Always traces; raises the event only for non-blank text, passed through
    /// TableSpeech.SpeechText.
    /// </summary>
    private void SpeakOnly(string text)
    {
        GameActionTrace.Mark("mille.table.announcement", ("spoken", !string.IsNullOrWhiteSpace(text)));
        if (!string.IsNullOrWhiteSpace(text)) AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, text));
    }
    /// <summary>
    /// Alerts get the raw text on AlertRequested and are also spoken.
    /// </summary>
    private void SpeakAlert(string text)
    {
        GameActionTrace.Mark("mille.table.announcement");
        AlertRequested?.Invoke(text);
        SpeakOnly(text);
    }

    /// <summary>
    /// Pause before an automatic draw or reaction answer.
    /// </summary>
    public TimeSpan AutoDrawDelay { get; init; } = TimeSpan.FromMilliseconds(900);
    /// <summary>
    /// Version last handled by each automatic action; -1 means none, so the same version is not
    /// acted on twice.
    /// </summary>
    private long _autoDrawn = -1, _autoAnswered = -1;

    /// <summary>Creates the online table state.</summary>
    public MilleBornesGameViewModel(PlatformSession online, IUserDialogs dialogs, Func<bool> current, Action<Action> dispatch)
    {
        _online = online;
        _dialogs = dialogs;
        _current = current;
        _dispatch = dispatch;
        IsSpectator = online.IsSpectating;
        // A session without a Mille Bornes snapshot cannot build this table.
        MilleBornesSnapshot snapshot = online.MilleBornesSnapshot ?? throw new ArgumentException(L.Errors_NoMatch, nameof(online));
        View = snapshot.View;
        Version = snapshot.Version;
        // Match and viewer are fixed from the first snapshot for the object's lifetime.
        _match = View.MatchId;
        _viewer = View.ViewerId;
    }

    /// <summary>Creates or restores a private automatic-bot table.</summary>
    public MilleBornesGameViewModel(int count, IUserDialogs dialogs, Action<Action> dispatch, MilleBornesSavedState? saved = null, string rulesVersion = OnlineMilleBornesRules.Current)
    {
        _dialogs = dialogs;
        _dispatch = dispatch;
        _current = static () => true;
        _match = Guid.NewGuid();
        _viewer = Guid.NewGuid();
        // Restores the saved game, or starts a new one with count seats.
        _local = saved is null ? new MilleBornesGame(count, rulesVersion: rulesVersion) : MilleBornesGame.Restore(saved);
        // Seat 0 is always the human viewer; the first view has no last action.
        View = LocalView(0, null);
    }

    /// <summary>Gets or sets whether another table-owned cue is still being spoken.</summary>
    public Func<bool>? SpeechPending { get; set; }

    /// <summary>Draws automatically once the viewer's turn reaches the draw phase.</summary>
    private async void AutomaticDrawAsync()
    {
        // Skips when the table is not entered, drawing is not allowed, or this version already has
        // a timer.
        if (_lifetime is null || !CanDraw || _autoDrawn == Version) return;
        // Marks the version before waiting, so repeated refreshes of the same version do not start
        // parallel timers.
        long version = _autoDrawn = Version;
        long visit = _visit;
        CancellationToken token = _lifetime.Token;
        try
        {
            await Task.Delay(AutoDrawDelay, token);
            for (int elapsed = 0; elapsed < SpeechWaitMilliseconds && SpeechPending?.Invoke() == true; elapsed += 200)
                await Task.Delay(200, token);
        }
        catch (OperationCanceledException)
        {
            // Leave cancelled the wait; nothing is submitted.
            return;
        }
        _dispatch(() =>
        {
            // Drops the draw if the table was left or a new version arrived. If drawing is no
            // longer allowed, the marker is reset so a later refresh can try again.
            if (visit != _visit || Version != version) return;
            if (CanDraw) _ = SubmitAsync(new MilleBornesAction(MilleBornesActionKind.Draw));
            else _autoDrawn = -1;
        });
    }

    /// <summary>
    /// First legal play during the respond phase, or null when there is none, which leads to a
    /// pass.
    /// </summary>
    private MilleBornesPlay? Answer => View is { Status: MilleBornesMatch.StatusActive, Phase: MilleBornesMatch.PhaseRespond } ? View.LegalPlays.FirstOrDefault() : null;

    private async void AutomaticAnswerAsync()
    {
        if (_lifetime is null || !CanRespond || _autoAnswered == Version) return;
        long version = _autoAnswered = Version;
        long visit = _visit;
        CancellationToken token = _lifetime.Token;
        try
        {
            // With no counter play available the pass is dispatched at once, without the delay or
            // speech wait.
            if (Answer is not null)
            {
                await Task.Delay(AutoDrawDelay, token);
                for (int elapsed = 0; elapsed < SpeechWaitMilliseconds && SpeechPending?.Invoke() == true; elapsed += 200)
                    await Task.Delay(200, token);
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        _dispatch(() =>
        {
            // Same staleness checks as the automatic draw; the answer is read again because the
            // view may have changed.
            if (visit != _visit || Version != version) return;
            if (CanRespond)
            {
                MilleBornesPlay? auto = Answer;
                _ = SubmitAsync(auto is null ? new MilleBornesAction(MilleBornesActionKind.PassReaction) : new MilleBornesAction(MilleBornesActionKind.CoupFourre, auto));
            }
            else _autoAnswered = -1;
        });
    }

    public void Enter()
    {
        // Leave first, so a repeated Enter does not subscribe twice or keep an old lifetime.
        Leave();
        _visible = true;
        _lifetime = new CancellationTokenSource();
        if (_online is not null) _online.Changed += OnOnlineChanged;
        // This refresh runs while _audioReady is still false from Leave, so catching up to the
        // latest snapshot on entry is not announced.
        RefreshSnapshot();
        _audioReady = Connected;
        // Returns at once for online tables or when a loop is already running.
        RunLocalAsync();
    }

    public void Leave()
    {
        _visible = false;
        _audioReady = false;
        _visit++;
        // Cancelling ends automatic delays and the bot loop; Dispose follows because the source is
        // replaced on the next Enter.
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        if (_online is not null) _online.Changed -= OnOnlineChanged;
        _busy = false;
    }

    public void AccountChanged() => OnOnlineChanged();
    /// <summary>
    /// Session events are marshalled through _dispatch, and Refresh ignores them while hidden.
    /// </summary>
    private void OnOnlineChanged() => _dispatch(Refresh);

    private void RefreshSnapshot()
    {
        // A stale table clears its view and selection and stays silent until it is current again.
        if (!IsCurrentSession)
        {
            View = null;
            SelectedCardId = null;
            _audioReady = false;
            Raise();
            return;
        }
        MilleBornesSnapshot? snapshot = _online?.MilleBornesSnapshot;
        if (snapshot is not null)
        {
            // A newer version is adopted in full with announcements. The same version only takes
            // updated players and clock. An older one is ignored.
            if (snapshot.Version > Version)
            {
                AdoptView(snapshot.View);
                Version = snapshot.Version;
            }
            else if (View is not null && snapshot.Version == Version)
                View = View with { Players = snapshot.View.Players, Clock = snapshot.View.Clock };
        }
        // Set after AdoptView, so snapshots caught up after a disconnect are not announced; only
        // later changes are.
        _audioReady = Connected;
        Raise();
        // Both return early unless an automatic draw or answer applies to this version.
        AutomaticDrawAsync();
        AutomaticAnswerAsync();
    }

    private void AdoptView(MilleBornesView next)
    {
        MilleBornesView? previous = View;
        View = next;
        // A selection whose card has left the hand is cleared.
        if (SelectedCardId is { } id && !Hand.Any(card => card.Id == id)) SelectedCardId = null;
        // Announces only when visible, audio-ready, connected, with a previous view, and when the
        // last action's sequence moved forward.
        if (!_visible || !_audioReady || !Connected || previous is null || next.LastAction is not { } action || action.Sequence <= (previous.LastAction?.Sequence ?? 0)) return;
        IReadOnlyList<MilleBornesLastActionView> actions = MilleBornesActionHistory.Since(previous, next);
        if (actions.Count == 0) return;
        List<string> announcements = new();
        foreach (MilleBornesLastActionView item in actions)
        {
            // The viewer's single draw names the new cards. The viewer's single counter names the
            // countered card and its replacements. Discards, plays, other counters and
            // resignations name the player. Other kinds stay silent.
            string? announcement = item.Kind switch
            {
                MilleBornesMatch.PhaseDraw when item.Player == ViewerSeat && actions.Count == 1 =>
                    Draw(string.Join(L.Mille_ListSeparator, Hand.Where(candidate => previous.Hand.All(old => old.Id != candidate.Id)).Select(DescribeCard)), next),
                "Discard" => L.Mille_Discarded(PlayerName(item.Player), item.CardKind is { } kind ? MilleBornesText.Card(kind) : L.Mille_Card_Unknown),
                nameof(MilleBornesActionKind.CoupFourre) when item.Player == ViewerSeat && actions.Count == 1 =>
                    Replacement(item, previous),
                nameof(MilleBornesActionKind.CoupFourre) or MilleBornesMatch.PhasePlay => Replacement(item),
                "Resign" => L.Mille_Resigned(PlayerName(item.Player)),
                _ => string.Empty
            };
            if (!string.IsNullOrWhiteSpace(announcement)) announcements.Add(announcement!);
        }
        // When several actions arrive together and the viewer drew or countered among them, the
        // new hand cards are named once at the end instead of per action.
        if (actions.Count > 1 && actions.Any(item => item.Player == ViewerSeat && item.Kind is MilleBornesMatch.PhaseDraw or nameof(MilleBornesActionKind.CoupFourre)))
        {
            string hand = string.Join(L.Mille_ListSeparator, Hand.Where(card => previous.Hand.All(old => old.Id != card.Id)).Select(DescribeCard));
            if (hand.Length > 0) announcements.Add(Draw(hand, next));
        }
        // The final status is added only on the transition into completion.
        if (next.Status == MilleBornesMatch.StatusCompleted && previous.Status != MilleBornesMatch.StatusCompleted) announcements.Add(Status);
        SpeakOnly(string.Join(". ", announcements));
        SoundRequested?.Invoke(MilleBornesSoundPlan.For(previous, next));
        // Only the latest action is presented, with that seat's distance before and after, or 0
        // when the seat is missing.
        PresentationRequested?.Invoke(new MilleBornesPresentation(action.Sequence, action.Player, action.Play?.TargetPlayer,
            action.CardKind?.ToString() ?? action.Kind,
            previous.Players.FirstOrDefault(candidate => candidate.SeatIndex == action.Player)?.Distance ?? 0,
            next.Players.FirstOrDefault(candidate => candidate.SeatIndex == action.Player)?.Distance ?? 0));
    }

    /// <summary>
    /// After a draw that leaves the viewer in the play phase with zero legal plays, the wording
    /// says no card can be played.
    /// </summary>
    private string Draw(string card, MilleBornesView? next)
        => next is { Status: MilleBornesMatch.StatusActive, Phase: MilleBornesMatch.PhasePlay, LegalPlays.Count: 0, TurnPlayerId: { } turn } && turn == _viewer
            ? L.Mille_DrewNoPlay(card) : L.Mille_Drew(card);

    /// <summary>
    /// New cards are those whose ids were not in the previous hand.
    /// </summary>
    private string Replacement(MilleBornesLastActionView action, MilleBornesView previous)
    {
        string countered = L.Mille_CounteredOwn(action.CardKind is { } kind ? MilleBornesText.Card(kind) : L.Mille_Card_Unknown);
        string hand = string.Join(L.Mille_ListSeparator, Hand.Where(card => previous.Hand.All(candidate => candidate.Id != card.Id)).Select(DescribeCard));
        return hand.Length == 0 ? countered : countered + ". " + L.Mille_DrewReplacement(hand);
    }

    /// <summary>
    /// Uses play wording with an optional target for ordinary plays, and counter wording with an
    /// optional owner for coups fourrés.
    /// </summary>
    private string Replacement(MilleBornesLastActionView action)
    {
        string player = PlayerName(action.Player), card = action.CardKind is { } kind ? MilleBornesText.Card(kind) : L.Mille_Card_Unknown;
        return action.Kind != nameof(MilleBornesActionKind.CoupFourre)
            ? action.Play?.TargetPlayer is { } target ? L.Mille_PlayedAgainst(player, card, PlayerName(target)) : L.Mille_Played(player, card)
            : action.Play?.TargetPlayer is { } owner ? L.Mille_CounteredFor(player, card, PlayerName(owner)) : L.Mille_Countered(player, card);
    }

    public void ClearSelection() { SelectedCardId = null; Raise(); }

    /// <summary>Gets every legal local use of the selected card.</summary>
    public IReadOnlyList<MilleBornesPlay> PlaysFor(int cardId)
        => !CanPlay && !CanRespond ? Array.Empty<MilleBornesPlay>() : (View?.LegalPlays ?? Array.Empty<MilleBornesPlay>()).Where(play => play.CardId == cardId).ToArray();

    /// <summary>
    /// Returns the first blocking reason in this order, or null. Turn and phase are left to the
    /// callers and Rejection.
    /// </summary>
    private string? ActionBlock()
    {
        if (!IsCurrentSession) return ConnectionStatus;
        if (!_visible) return L.Mille_Error_Inactive;
        if (IsSpectator) return L.Mille_Error_Spectating;
        if (View?.Status != MilleBornesMatch.StatusActive) return Status;
        if (_busy || _online?.PendingCommand is not null || _online?.IsSending == true) return L.Mille_Error_Pending;
        if (!Connected) return ConnectionStatus;
        if (_online?.PrivatePlaySuspended == true) return L.Mille_Error_Paused;
        return null;
    }

    private string Rejection(MilleBornesAction action)
    {
        string? blocked = ActionBlock();
        if (blocked is not null) return blocked;
        // A hazard sent without a target cannot be matched to one exact play.
        bool ambiguousTarget = action.Play?.TargetPlayer is null
            && Hand.FirstOrDefault(card => card.Id == action.Play?.CardId) is { } exactCard
            && MilleBornesGame.IsHazard(exactCard.Kind);
        // In local mode, without that ambiguity, the engine's own reason for seat 0 is used.
        if (_local is not null && !ambiguousTarget) return LocalizedMilleBornesRejections.Reason(_local.Rejection(0, action) ?? MilleBornesRejectionCodes.IllegalPlay);
        // Otherwise looks for the view's rejection of the exact play, or of the card for ambiguous
        // hazards. Either way it falls back to any rejection of that card.
        MilleBornesRejectedPlay? rejected =
            (ambiguousTarget ? View?.Rejections?.FirstOrDefault(rejection => rejection.Play.CardId == action.Play?.CardId)
                : View?.Rejections?.FirstOrDefault(rejection => rejection.Play == action.Play))
            ?? View?.Rejections?.FirstOrDefault(rejection => rejection.Play.CardId == action.Play?.CardId);
        if (rejected is not null) return LocalizedMilleBornesRejections.Reason(rejected.Reason);
        // Generic fallbacks: a reaction is pending, it is not the viewer's turn, or a draw is due
        // before playing.
        if (View?.Phase == MilleBornesMatch.PhaseRespond) return LocalizedMilleBornesRejections.Reason(MilleBornesRejectionCodes.ReactionPending);
        if (View?.TurnPlayerId != _viewer) return L.Mille_Error_NotYourTurn;
        return LocalizedMilleBornesRejections.Reason(View?.Phase == MilleBornesMatch.PhaseDraw ? MilleBornesRejectionCodes.DrawFirst : MilleBornesRejectionCodes.IllegalPlay);
    }

    /// <summary>
    /// Returns the plays only when the caller must choose among several; otherwise it acts itself
    /// and returns empty.
    /// </summary>
    public async Task<IReadOnlyList<MilleBornesPlay>> ActivateCardAsync(int cardId)
    {
        GameActionTrace.Mark("mille.table.activate_card");
        if (!Hand.Any(card => card.Id == cardId)) { GameActionTrace.Reject("card_not_in_hand"); SpeakAlert(L.Mille_Error_CardNotInHand); return Array.Empty<MilleBornesPlay>(); }
        // During the viewer's draw step, activating any card in hand draws instead.
        if (CanDraw) { await DrawAsync(); return Array.Empty<MilleBornesPlay>(); }
        var kind = View?.Phase == MilleBornesMatch.PhaseRespond ? MilleBornesActionKind.CoupFourre : MilleBornesActionKind.Play;
        IReadOnlyList<MilleBornesPlay> plays = PlaysFor(cardId);
        if (plays.Count == 0) { GameActionTrace.Reject("no_legal_plays"); SpeakAlert(Rejection(new MilleBornesAction(kind, new MilleBornesPlay(cardId)))); return Array.Empty<MilleBornesPlay>(); }
        GameActionTrace.Mark("mille.table.play_choice", ("plays", plays.Count));
        // The selection is set before a single play is submitted, and AdoptView clears it once the
        // card leaves the hand.
        SelectedCardId = cardId; Raise();
        if (plays.Count == 1)
        {
            await PlayAsync(plays[0]);
            return Array.Empty<MilleBornesPlay>();
        }
        return plays;
    }

    public async Task PlayAsync(MilleBornesPlay play)
    {
        var action = new MilleBornesAction(View?.Phase == MilleBornesMatch.PhaseRespond ? MilleBornesActionKind.CoupFourre : MilleBornesActionKind.Play, play);
        // The play is checked again against the current legal plays, since the view may have
        // changed since it was offered.
        if (!PlaysFor(play.CardId).Contains(play)) { GameActionTrace.Reject("illegal_play"); SpeakAlert(Rejection(action)); return; }
        await SubmitAsync(action);
    }

    public async Task DiscardAsync(int cardId)
    {
        var action = new MilleBornesAction(MilleBornesActionKind.Discard, new MilleBornesPlay(cardId));
        // As with card activation, a discard during the draw step becomes a draw.
        if (CanDraw) { await DrawAsync(); return; }
        if (!CanDiscard(cardId)) { GameActionTrace.Reject("illegal_discard"); SpeakAlert(Rejection(action)); return; }
        await SubmitAsync(action);
    }

    public async Task DrawAsync()
    {
        if (!CanDraw)
        {
            // Falls back from general blocks to not-your-turn, then waiting for a reaction, then
            // already drawn.
            string detail = ActionBlock() ?? (View?.TurnPlayerId != _viewer ? L.Mille_Error_NotYourTurn
                : View?.Phase == MilleBornesMatch.PhaseRespond ? L.Mille_Error_WaitResponse : L.Mille_Error_Drawn);
            SpeakAlert(detail);
            return;
        }
        // Marks this version so AutomaticDrawAsync does not submit a second draw for it.
        _autoDrawn = Version;
        await SubmitAsync(new MilleBornesAction(MilleBornesActionKind.Draw));
    }

    private async Task SubmitAsync(MilleBornesAction action)
    {
        string? guard = ActionBlock();
        // Ready and Resign pass the guard, though online sending below still requires CanAct.
        if (guard is not null && action.Kind is not MilleBornesActionKind.Ready and not MilleBornesActionKind.Resign)
        {
            SpeakAlert(guard);
            return;
        }
        if (_local is not null)
        {
            // Local actions are applied synchronously for seat 0, then the bot loop resumes.
            AdoptResult(_local.Apply(0, action));
            RunLocalAsync();
            return;
        }
        if (!CanAct || _online is null) return;
        long visit = _visit;
        // _busy stays set across the await, so CanAct blocks further commands until the result is
        // handled.
        _busy = true;
        Raise();
        try
        {
            CommandResult result = await _online.SendMilleBornesActionAsync(action);
            // The refusal is spoken only if the table and session are still the same.
            if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess) SpeakAlert(LocalizedMilleBornesRejections.Reason(result.ErrorCode ?? MilleBornesRejectionCodes.IllegalPlay));
        }
        catch (Exception ex) { if (_visible && visit == _visit) SpeakAlert(OnlineText.Error(ex)); }
        finally { if (_visible && visit == _visit) { _busy = false; RefreshSnapshot(); } }
    }

    /// <summary>Resends the unconfirmed command, or refreshes the table when nothing is pending.</summary>
    public async Task RetryAsync()
    {
        // Online only, and not while another command or dialog is open.
        if (!_visible || _busy || !IsCurrentSession || _online is null) return;
        long visit = _visit;
        _busy = true;
        Raise();
        try
        {
            // Resends an unconfirmed command; otherwise asks the session to refresh.
            if (_online.PendingCommand is not null)
            {
                CommandResult result = await _online.SendPendingCommandAsync();
                if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess) SpeakAlert(LocalizedMilleBornesRejections.Reason(result.ErrorCode));
            }
            else
                await _online.RefreshAsync();
        }
        catch (Exception ex)
        {
            if (_visible && visit == _visit) SpeakAlert(OnlineText.Error(ex));
        }
        finally
        {
            // Same visit check as SubmitAsync before clearing _busy and refreshing.
            if (_visible && visit == _visit)
            {
                _busy = false;
                RefreshSnapshot();
            }
        }
    }

    /// <summary>
    /// Leaves Mille bornes according to the only action permitted by the current match state.
    /// </summary>
    public async Task LeaveAsync()
    {
        // _exiting keeps a second leave request from running while the first one waits.
        if (!_visible || _exiting) return;
        _exiting = true;
        try
        {
            // Waits up to 50 × 100 ms = 5 s for an in-flight command to finish before leaving.
            for (int attempt = 0; attempt < 50 && _busy && _visible; attempt++) await Task.Delay(100);
            await LeaveCoreAsync();
        }
        finally { _exiting = false; }
    }

    /// <summary>
    /// True when the match has ended or the viewer's seat is marked withdrawn.
    /// </summary>
    private bool LeftTable => View is { Status: MilleBornesMatch.StatusCompleted or MilleBornesMatch.StatusCancelled } || View?.Players.Any(player => player.ParticipantId == _viewer && player.Withdrawn) == true;

    private async Task LeaveCoreAsync()
    {
        if (!_visible || _busy) return;
        long visit = _visit;
        // Nothing is left to withdraw from as a spectator, on a stale session, or after the match
        // has ended or the viewer has withdrawn.
        bool departed = IsSpectator || !IsCurrentSession || LeftTable;
        // Withdrawal is sent only online, from a seat still in play, while connected.
        bool withdraw = !IsLocal && !departed && Connected;
        // A confirmation is asked when still seated or in local mode, with text for local,
        // withdrawal or disconnected leaving.
        if (!departed || IsLocal)
        {
            _busy = true;
            Raise();
            bool confirmed;
            try
            {
                confirmed = await _dialogs.ConfirmAsync(L.Mille_Leave_Title,
                    IsLocal ? L.Mille_Leave_Local : withdraw ? L.Mille_Leave_Withdraw : L.Mille_Leave_Disconnected,
                    L.Common_Yes, L.Common_No);
            }
            finally
            {
                // Clears _busy and restarts automatic actions that the dialog held back.
                if (visit == _visit)
                {
                    _busy = false;
                    Raise();
                    AutomaticDrawAsync();
                    AutomaticAnswerAsync();
                }
            }
            if (!confirmed || !_visible || visit != _visit) return;
        }
        // Withdraws, then refreshes so LeftTable can see the withdrawn flag.
        if (withdraw && _online is not null)
        {
            try { await _online.WithdrawAsync(); }
            catch (Exception ex) { if (_visible && visit == _visit) SpeakAlert(OnlineText.Error(ex)); }
            if (_visible && visit == _visit) RefreshSnapshot();
        }
        // Spectating and eliminated-observation states are also left at the session.
        if (IsSpectator && IsCurrentSession && _online is not null) await _online.LeaveSpectatingAsync();
        if (_online?.ObservingEliminatedMatchId == _match) await _online.LeaveEliminatedObservationAsync();
        // The caller is told to leave unless a withdrawal was sent and not yet reflected in the
        // view, which is reported as unconfirmed.
        if (!withdraw || LeftTable) LeaveRequested?.Invoke();
        else if (_visible && visit == _visit) SpeakAlert(L.Mille_Leave_Unconfirmed);
    }

    /// <summary>
    /// Builds player views for the local game: seat 0 carries _viewer, bots carry ids made from
    /// their seat index, so the ids match across calls.
    /// </summary>
    private MilleBornesView LocalView(int viewer, MilleBornesLastActionView? action)
    {
        MilleBornesPlayerView[] players = Enumerable.Range(0, _local!.PlayerCount)
            .Select(index => new MilleBornesPlayerView(index == 0 ? _viewer : new Guid(index, 0, 0, new byte[8]), index, index > 0, true, _local.Withdrawn(index), 0, 0, false, null, false, 0, null, 0, 0, index == 0 ? L.Common_You : L.Mille_Bot(index), null)).ToArray();
        // The given action becomes the only recent action; null gives an empty history.
        return _local.Observe(_match, players[viewer].ParticipantId, players, viewer) with { LastAction = action, RecentActions = action is null ? [] : [action] };
    }

    private void AdoptResult(MilleBornesResult result)
    {
        // A refused action is spoken and changes nothing, not even Version.
        if (!result.Accepted) { SpeakAlert(LocalizedMilleBornesRejections.Reason(result.Error ?? MilleBornesRejectionCodes.IllegalPlay)); return; }
        // Each accepted action gets the next Version as its sequence, which lets AdoptView see it
        // as new.
        MilleBornesLastActionView action = new(++Version, result.Action.Kind.ToString(), result.Player, result.Action.Play, result.CardKind, result.Distance);
        AdoptView(LocalView(0, action));
        // The game is saved after every accepted action.
        LocalSaved?.Invoke(_local!.Save());
        Raise();
        AutomaticDrawAsync();
        AutomaticAnswerAsync();
    }

    private async void RunLocalAsync()
    {
        // Runs only for a visible local game with a lifetime and no loop already running.
        if (_local is null || _botRunning || !_visible || _lifetime is null) return;
        _botRunning = true;
        CancellationToken token = _lifetime.Token;
        try
        {
            while (!token.IsCancellationRequested && !_local.Completed)
            {
                // In the respond phase the driver is the first responding bot that has not passed,
                // or -1. Otherwise it is the current player.
                int driver = _local.Phase == MilleBornesMatch.PhaseRespond ? _local.Responders().FirstOrDefault(Opponent, -1) : _local.CurrentPlayer;
                if (driver < 0)
                {
                    // No bot can respond: give the player time to answer, then expire the reaction.
                    long expiredRevision = Version;
                    // Gives the viewer up to 150 × 100 ms = 15 s; any version change means they
                    // answered.
                    for (int attempt = 0; attempt < 150 && Version == expiredRevision; attempt++) await Task.Delay(100, token);
                    if (Version != expiredRevision) continue;
                    _local.ExpireReaction();
                    long expiredVersion = ++Version;
                    MilleBornesLastActionView expired = new(expiredVersion, MilleBornesMatch.ActionTimeout, 0, null, null, 0);
                    AdoptView(LocalView(0, expired));
                    LocalSaved?.Invoke(_local.Save());
                    Raise();
                    AutomaticDrawAsync();
                    continue;
                }
                // The viewer's turn ends the loop; SubmitAsync starts it again after their action.
                if (driver == 0) break;
                long visible = Version;
                // Pauses 850 ms per bot move. If the viewer changed the version meanwhile, the
                // move is skipped and the driver is chosen again.
                await Task.Delay(850, token);
                if (!_visible || token.IsCancellationRequested) break;
                // The bot chooses from its own seat's view.
                if (Version == visible) AdoptResult(_local.Apply(driver, MilleBornesBot.Choose(LocalView(driver, null))));
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        finally
        {
            _botRunning = false;
            // Enter calls Leave and then RunLocalAsync while this loop may still be winding down;
            // this restart under the new lifetime covers that case.
            if (_visible && token.IsCancellationRequested && _lifetime is not null) RunLocalAsync();
        }
    }

    private bool IsViewer(MilleBornesPlayerView player) => player.ParticipantId == _viewer;
    private string PlayerState(MilleBornesPlayerView player) => L.Mille_PlayerState(PlayerName(player.SeatIndex), MilleBornesText.PlayerState(player, true));
    private TablePlayerIdentity TablePlayer(MilleBornesPlayerView player) => SeatIdentity(player.SeatIndex);
    private void Refresh() { if (_visible) RefreshSnapshot(); }
    /// <summary>
    /// A bot seat, meaning any seat other than 0, that has not passed the current reaction.
    /// </summary>
    private bool Opponent(int seat) => seat != 0 && !_local!.Reaction.Passed.Contains(seat);
}
