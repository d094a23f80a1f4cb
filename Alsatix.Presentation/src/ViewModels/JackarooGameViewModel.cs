/*
 * Keeps a local copy of the platform session's Jackaroo snapshot and turns it into text, sounds
 * and command availability for one match page. Enter subscribes to the session's Changed event and
 * Leave removes that subscription; each change is passed through the dispatcher and applied only
 * while the page is visible. Apply compares snapshot versions to decide whether to replace the
 * board, play sounds and narrate the newest action. Commands, retries and leaving set a busy flag
 * and capture a visit counter, so replies that arrive after Leave or another Enter are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>An online Jackaroo match, played or watched.</summary>
public sealed class JackarooGameViewModel : ObservableViewModel, ITableSpeech
{
    private readonly PlatformSession _online;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Extra condition for IsCurrentSession; when none is given it is always true.
    /// </summary>
    private readonly Func<bool> _current;
    /// <summary>
    /// OnChanged passes ApplyIfVisible through this; when none is given the action runs at once on
    /// the calling thread.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Match and viewer are fixed from the first snapshot; IsCurrentSession compares every later
    /// snapshot against both of them.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    /// <summary>
    /// Set by Enter and cleared by Leave; async continuations check it before touching state.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// True while a command, a retry or the leave dialog is in flight; it blocks CanAct and
    /// therefore every command.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Stops LeaveAsync from running twice at once.
    /// </summary>
    private bool _exiting;
    /// <summary>
    /// Incremented by every Leave. Async methods capture it and ignore their results once it has
    /// changed, so replies from an earlier visit do nothing.
    /// </summary>
    private long _visit;
    /// <summary>
    /// Sounds play only when the previous Apply also saw a connected session, so the first update
    /// after entering or reconnecting is silent.
    /// </summary>
    private bool _audioReady;

    /// <summary>The people at the table.</summary>
    public IEnumerable<TablePlayerIdentity> TablePlayers => (View?.Players ?? Array.Empty<JackarooPlayerView>()).Select(Identity);

    /// <summary>The person at a board seat; a seat without a player still gets a name.</summary>
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        // With no player in the seat, Create gets null name, country and champion and falls back
        // to a one-based number, e.g. seat 0 becomes player 1.
        var player = View?.Players.FirstOrDefault(candidate => candidate.SeatIndex == seat);
        return TablePlayerIdentity.Create(player?.DisplayName, player?.CountryCode,
            player?.ParticipantId == _viewer ? L.Common_You : L.Jackaroo_Player(seat + 1), self: player?.ParticipantId == _viewer,
            legacyName: PlayerName(seat), champion: player?.Champion) with
        {
            PlayColour = View is { } view ? JackarooText.Colour(seat, view.PlayerCount) : null,
        };
    }

    private TablePlayerIdentity Identity(JackarooPlayerView player) => SeatIdentity(player.SeatIndex);

    /// <summary>
    /// Wraps the message through TableSpeech with this model as the ITableSpeech source before
    /// raising AnnouncementRequested.
    /// </summary>
    private void Announce(string message) =>
        AnnouncementRequested?.Invoke(global::Alsatix.Presentation.Services.TableSpeech.SpeechText(this, message));

    /// <summary>Errors are announced so they reach a reader that is not reading the page.</summary>
    public event Action<string>? AlertRequested;

    /// <summary>
    /// Raises the alert and also announces it, so both listeners receive the message.
    /// </summary>
    private void Alert(string message)
    {
        AlertRequested?.Invoke(message);
        Announce(message);
    }

    /// <summary>Sounds for what changed since the last view.</summary>
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;

    /// <summary>
    /// The last snapshot view that Apply accepted; it is null while another account is current.
    /// </summary>
    public JackarooView? View { get; private set; }
    public long Version { get; private set; }

    /// <summary>The card the legal plays are limited to.</summary>
    public int? SelectedCardId { get; private set; }

    /// <summary>False after account switching: commands and local results from the old account are ignored.</summary>
    public bool IsCurrentSession => _current() && _online.JackarooSnapshot?.View is { } current && current.MatchId == _match && current.ViewerId == _viewer;

    public bool IsBusy => _busy;
    /// <summary>
    /// Offered when the session is not already recovering and either the connection is down or a
    /// command still awaits confirmation.
    /// </summary>
    public bool ShowRetry => !_online.IsRecoveringFromInterruption && IsCurrentSession && !_busy && (!Connected || _online.PendingCommand is not null);
    /// <summary>
    /// The listed LastError codes count as disconnected even when ConnectionState reports
    /// Connected.
    /// </summary>
    private bool Connected => _online.ConnectionState == SessionConnectionState.Connected && !_online.IsRecoveringFromInterruption && _online.LastError is not ("ServerClosed" or "SessionExpired" or "ConnectionLost");
    public bool IsSpectator { get; }
    /// <summary>
    /// Shared gate for every command: a seated, visible, current, connected viewer with nothing
    /// pending, sending or busy.
    /// </summary>
    private bool CanAct => !_online.PrivatePlaySuspended && !IsSpectator && _visible && !_busy && IsCurrentSession && Connected &&
        _online.PendingCommand is null && !_online.IsSending;
    /// <summary>
    /// The value is -1 when the viewer has no seat.
    /// </summary>
    public int ViewerSeat => View?.Players.FirstOrDefault(player => player.ParticipantId == _viewer)?.SeatIndex ?? -1;
    public bool IsDuel => View?.RulesVersion == OnlineJackarooRules.DuelVersion;
    public bool CanPlay => CanAct && View?.Status == JackarooView.StatusPlaying && View.TurnPlayerId == _viewer;
    public bool CanReady => CanAct && View?.Status == JackarooView.StatusWaiting && View.Players.Any(player => player.ParticipantId == _viewer && !player.Ready);
    public bool CanResign => CanAct && View?.Status == JackarooView.StatusPlaying && View.Players.Any(player => player.ParticipantId == _viewer && !player.Withdrawn);
    public IReadOnlyList<JackarooCardView> Hand => View?.Hand ?? Array.Empty<JackarooCardView>();
    /// <summary>
    /// Empty unless it is the viewer's turn; once a card is selected, only that card's plays
    /// remain.
    /// </summary>
    public IReadOnlyList<JackarooPlay> LegalPlays => CanPlay
        ? (View?.LegalPlays ?? Array.Empty<JackarooPlay>()).Where(play => SelectedCardId is not {} card || play.CardId == card).ToArray()
        : Array.Empty<JackarooPlay>();
    public IReadOnlyList<JackarooTokenView> Tokens => View?.Tokens ?? Array.Empty<JackarooTokenView>();
    public IReadOnlyList<JackarooPlayerView> Players => View?.Players ?? Array.Empty<JackarooPlayerView>();
    /// <summary>
    /// Checked in this order: another account, then a command awaiting confirmation, then plain
    /// connected or disconnected.
    /// </summary>
    public string ConnectionStatus => IsCurrentSession ? _online.PendingCommand is null ? Connected ? L.Jackaroo_Connection_Connected : L.Jackaroo_Connection_Disconnected : L.Jackaroo_Connection_Confirming : L.Jackaroo_Connection_Changed;
    public string? ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);

    /// <summary>
    /// Arm order matters: the last two arms catch every other status and split on whose turn it is.
    /// </summary>
    public string Status => View switch
    {
        null => L.Jackaroo_Status_Unavailable,
        { Status: JackarooView.StatusWaiting } => L.Jackaroo_Status_Waiting,
        { Status: JackarooView.StatusCancelled } => L.Search_MatchCancelled,
        { Status: JackarooView.StatusFinished } view => view.WinnerIds.Contains(_viewer) ? IsDuel ? L.Jackaroo_Status_Won : L.Jackaroo_Status_TeamWon : L.Jackaroo_Status_Over,
        var view when view.TurnPlayerId == _viewer => L.Jackaroo_Status_YourTurn,
        var view => L.Jackaroo_Status_Turn(PlayerName(view.CurrentPlayer)),
    };

    /// <summary>
    /// During play only the viewer's own turn gets a prompt; other turns give an empty prompt, and
    /// any other status repeats Status.
    /// </summary>
    public string Prompt => View is { Status: JackarooView.StatusPlaying } view
        ? view.TurnPlayerId == _viewer
            ? L.Jackaroo_Prompt_YourTurn
            : UiText.Empty
        : Status;
    /// <summary>The viewer's outcome once the match is over.</summary>
    public TableResult? Result => View switch
    {
        { Status: JackarooView.StatusCancelled } => new TableResult(TableOutcome.Ended, Status),
        { Status: JackarooView.StatusFinished } view when view.WinnerIds.Contains(_viewer) => new TableResult(TableOutcome.Won, IsDuel ? UiText.Empty : L.Jackaroo_Result_TeamWon),
        { Status: JackarooView.StatusFinished } => TableResult.For(ViewerSeat >= 0 && !IsSpectator, false, UiText.Empty),
        _ => null,
    };

    /// <summary>
    /// Null is never returned; the status is given with a disconnected wrapper, or replaced when
    /// another account is current.
    /// </summary>
    public string? TurnAnnouncement => IsCurrentSession ? Connected ? Status : L.Jackaroo_Turn_Disconnected(Status) : L.Jackaroo_Turn_OtherAccount;

    public event Action<string>? AnnouncementRequested;
    public event Action? LeaveRequested;

    public JackarooGameViewModel(PlatformSession online, IUserDialogs dialogs, Func<bool>? isCurrentSession = null, Action<Action>? dispatch = null)
    {
        _online = online;
        // Fixed when the model is built; a later change of spectating on the session is not picked
        // up.
        IsSpectator = online.IsSpectating;
        _dialogs = dialogs;
        _current = isCurrentSession ?? (() => true);
        _dispatch = dispatch ?? (action => action());
        // Throws when the session holds no Jackaroo snapshot, so View is never null right after
        // construction.
        var snapshot = online.JackarooSnapshot ?? throw new ArgumentException(L.Errors_NoMatch, nameof(online));
        View = snapshot.View;
        Version = snapshot.Version;
        _match = View.MatchId;
        _viewer = View.ViewerId;
    }

    public void Enter()
    {
        // Entering again must not leave a second subscription behind.
        Leave();
        _visible = true;
        _online.Changed += OnChanged;
        Apply();
        // Set after Apply so the catch-up on entering never plays sounds.
        _audioReady = Connected;
    }

    public void Leave()
    {
        _visible = false;
        _audioReady = false;
        // Invalidates every async operation started during the visit that is ending.
        _visit++;
        _online.Changed -= OnChanged;
        // Clears busy so a command still in flight from the old visit cannot block the next one.
        _busy = false;
    }

    /// <summary>
    /// Takes the same path as a session change, so IsCurrentSession is re-checked and the view may
    /// be cleared.
    /// </summary>
    public void AccountChanged() => OnChanged();

    private void OnChanged() => _dispatch(ApplyIfVisible);

    private void ApplyIfVisible()
    {
        // Changes that arrive after Leave are dropped; Enter applies the latest snapshot anyway.
        if (_visible) Apply();
    }

    private void Apply()
    {
        // Another account or match is current: the view and selection are cleared and audio stays
        // off until a current snapshot returns.
        if (!IsCurrentSession) { _audioReady = false; View = null; SelectedCardId = null; Raise(); return; }
        // Non-null here, because IsCurrentSession has just read the snapshot's view.
        var snapshot = _online.JackarooSnapshot!;
        // At the same version only the players are refreshed; the board stays as it is.
        if (snapshot.Version == Version && View is not null)
            View = View with { Players = snapshot.View.Players };
        // A newer version or an empty view replaces the board; an older version leaves everything
        // as it is.
        if (snapshot.Version > Version || View is null)
        {
            var previous = View;
            // Sounds are planned from the old view to the new one, and only when there was an old
            // view to compare against.
            var steps = _visible && _audioReady && Connected && previous is not null ? JackarooSoundPlan.Create(previous, snapshot.View) : Array.Empty<GameSoundStep>();
            View = snapshot.View;
            Version = snapshot.Version;
            if (steps.Count > 0) SoundRequested?.Invoke(steps);
            // A selected card that left the hand is deselected, so LegalPlays does not filter on a
            // card that no longer exists.
            if (SelectedCardId is { } id && !Hand.Any(card => card.Id == id)) SelectedCardId = null;
            // Narration runs only when the last action's sequence grew; narration, hand speech and
            // status are joined, and empty parts are skipped.
            if (previous is not null && View.LastAction is { } actionNow && actionNow.Sequence > (previous.LastAction?.Sequence ?? 0))
                Announce(string.Join(UiText.ListSeparator, new[] { JackarooText.Narrate(previous, View, PlayerName), SeatSpeech(previous, View), Status }.Where(part => part.Length > 0)));
        }
        _audioReady = Connected;
        Raise();
    }

    /// <summary>What the play did to your own hand, said once when it happens: cards burnt from it, a new deal, cards drawn.
    /// Other players' hands are not said.</summary>
    private string SeatSpeech(JackarooView before, JackarooView after)
    {
        var seat = ViewerSeat;
        // Spectators, unseated viewers and views from different matches get no hand speech.
        if (IsSpectator || seat < 0 || before.MatchId != after.MatchId) return UiText.Empty;
        var parts = new List<string>();
        var last = before.LastAction?.Sequence ?? 0;
        var recent = after.RecentActions.Where(action => action.Sequence > last).ToArray();
        // Counts burns made by the seat just before the viewer, e.g. with 4 players a burn by seat
        // 3 matches seat 0; Math.Max avoids a modulo by zero.
        var burns = recent.Count(action => action.Play?.Kind == JackarooPlayKind.Burn && (action.Player + 1) % Math.Max(1, after.PlayerCount) == seat);
        var own = recent.Where(action => action.Player == seat).ToArray();
        // Cards that left the hand without being played by the viewer in one of the new actions.
        var burnt = before.Hand.Where(card => after.Hand.All(kept => kept.Id != card.Id)
            && own.All(action => (action.CardId ?? action.Play?.CardId) != card.Id)).ToArray();
        // Spoken only when the missing cards match the burn count and the viewer made no exchange,
        // since an exchange also removes cards.
        if (burns > 0 && burnt.Length == burns && own.All(action => action.Kind != JackarooLastActionView.KindExchange))
            parts.Add(L.Jackaroo_Said_Burnt(string.Join(L.Common_ListSeparator, burnt.Select(JackarooText.Card))));
        // Cards in the new hand that were not in the old one.
        var kept = after.Hand.Where(card => before.Hand.All(previous => previous.Id != card.Id)).ToArray();
        // A higher deal number reads out the whole new hand; otherwise only the new cards are said
        // as drawn.
        if (after.DealNumber > before.DealNumber && after.Hand.Count > 0)
            parts.Add(L.Jackaroo_Said_NewHand(string.Join(L.Common_ListSeparator, after.Hand.Select(JackarooText.Card))));
        else if (kept.Length > 0)
            parts.Add(L.Jackaroo_Said_Drew(string.Join(L.Common_ListSeparator, kept.Select(JackarooText.Card))));
        return string.Join(UiText.ListSeparator, parts);
    }

    public string SummaryDescription => View is { } view
        ? string.Concat(string.Join(L.Common_ListSeparator, Players.Select(p =>
        {
            var tokens = view.Tokens.Where(token => token.Player == p.SeatIndex).ToArray();
            // For each player, counts tokens in three ranges: progress from 0 up to TrackLength,
            // progress below 0, and progress of TrackLength or more.
            return L.Jackaroo_Summary_Player(PlayerName(p.SeatIndex), tokens.Count(token => token.Progress >= 0 && token.Progress < view.TrackLength),
                tokens.Count(token => token.Progress < 0), tokens.Count(token => token.Progress >= view.TrackLength));
        })), UiText.ListSuffix)
        : L.Jackaroo_Status_Unavailable;

    public string PlayerName(int seat)
    {
        var player = Players.FirstOrDefault(p => p.SeatIndex == seat);
        // An empty seat gets a one-based number, the viewer gets the self form, and anyone else
        // gets a display name or the number.
        return player is null
            ? L.Jackaroo_Player(seat + 1)
            : player.ParticipantId == _viewer
                ? L.Table_Identity_Self(player.DisplayName ?? L.Common_You)
                : player.DisplayName ?? L.Jackaroo_Player(seat + 1);
    }

    /// <summary>The seat whose hand the token labels describe: a player's own; spectators don't have one.</summary>
    private int SpeechSeat => IsSpectator ? -1 : ViewerSeat;
    /// <summary>
    /// Null when no token has the id; the text methods below then return empty text.
    /// </summary>
    private JackarooTokenView? TokenFor(int token) => View?.Tokens.FirstOrDefault(t => t.Id == token);

    /// <summary>Where the token stands, told in full from the viewer's seat.</summary>
    public string PieceInformation(int token) => View is { } view && TokenFor(token) is { } where ? JackarooText.PieceInformation(view, where, SpeechSeat) : UiText.Empty;

    /// <summary>Where the token is, short.</summary>
    public string PieceLabel(int token) => View is { } view && TokenFor(token) is { } where ? JackarooText.PieceAt(view, where) : UiText.Empty;

    /// <summary>What stands around the token.</summary>
    public string Surroundings(int token) => View is { } view && TokenFor(token) is { } where ? JackarooText.Surroundings(view, where, SpeechSeat) : UiText.Empty;

    /// <summary>Every legal play of the selected card that moves a given token.</summary>
    public IReadOnlyList<JackarooPlay> PlaysFor(int token) => LegalPlays.Where(play => play.Token == token).ToArray();

    /// <summary>Describes a play, optionally naming its card.</summary>
    public string DescribePlay(JackarooPlay play, bool withCard = false)
    {
        if (View is not { } view) return UiText.Empty;
        // The play is described as made by the current player, whoever holds the turn.
        var text = JackarooText.Play(view, view.Tokens, play, view.CurrentPlayer, PlayerName);
        return withCard ? L.Jackaroo_Play_WithCard(JackarooText.Card(play.CardId), text) : text;
    }

    public string MoveBlocked()
    {
        // Reasons are checked from the broadest to the narrowest, so the first failing condition
        // is the one reported.
        if (IsSpectator) return L.Jackaroo_Blocked_Watching;
        if (View is not { } view || view.Status != JackarooView.StatusPlaying) return Status;
        if (view.TurnPlayerId != _viewer) return L.Jackaroo_Blocked_NotYourTurn;
        // Waiting on a command reads as confirming; otherwise the connection status explains why
        // the viewer cannot act.
        if (!CanAct) return _busy || _online.PendingCommand is not null || _online.IsSending ? L.Jackaroo_Connection_Confirming : ConnectionStatus;
        return SelectedCardId.HasValue ? L.Jackaroo_Blocked_NotWithCard : L.Jackaroo_Blocked_NoCard;
    }

    /// <summary>The card's name, with whether it is selected and whether it can be played.</summary>
    public string CardInformation(JackarooCardView card)
    {
        var name = JackarooText.Card(card);
        var selected = SelectedCardId == card.Id;
        // Reads View.LegalPlays directly, so neither the selection nor CanPlay filters it, and it
        // still gives an answer off-turn.
        var legal = View?.LegalPlays.Where(play => play.CardId == card.Id).ToArray() ?? Array.Empty<JackarooPlay>();
        // A card whose every legal play is a discard gets discard wording instead of the playable
        // wording.
        if (legal.Length > 0 && legal.All(play => play.Kind == JackarooPlayKind.Discard))
            return selected ? L.Jackaroo_Card_SelectedDiscardState(name) : L.Jackaroo_Card_DiscardState(name);
        var playable = legal.Length > 0;
        return (selected, playable) switch
        {
            (false, false) => name,
            (false, true) => L.Jackaroo_Card_Playable(name),
            (true, false) => L.Jackaroo_Card_Selected(name),
            _ => L.Jackaroo_Card_SelectedPlayable(name),
        };
    }

    /// <summary>What the card does under this match's rules.</summary>
    public string CardFunction(JackarooCardView card) => JackarooText.Function(card, View?.RulesVersion);

    private string ActionDescription(JackarooCardView card)
    {
        var name = JackarooText.Card(card);
        // Without a playable turn, the only extra note is that another player's turn is running.
        if (!CanPlay || View is not { } view)
            return View is { Status: JackarooView.StatusPlaying } current && current.TurnPlayerId != _viewer ? L.Jackaroo_Card_NotYourTurn(name) : name;
        var legal = view.LegalPlays.Where(play => play.CardId == card.Id).ToArray();
        if (legal.Length > 0 && legal.All(play => play.Kind == JackarooPlayKind.Discard))
            return L.Jackaroo_Card_DiscardOnly(name);
        // Counts distinct tokens the card can move; plays with a negative token are left out.
        var moves = legal.Where(play => play.Token >= 0).Select(play => play.Token).Distinct().Count();
        if (!legal.Any(play => play.Kind == JackarooPlayKind.Burn))
            return L.Jackaroo_Card_Moves(name, moves);
        // The burn target is the seat after the current player, e.g. with 4 players, current seat
        // 3 gives seat 0.
        var neighbour = PlayerName((view.CurrentPlayer + 1) % Math.Max(1, view.PlayerCount));
        return moves > 0
            ? L.Jackaroo_Card_CanBurn(L.Jackaroo_Card_Moves(name, moves), neighbour)
            : L.Jackaroo_Card_BurnOnly(name, neighbour);
    }

    public void SelectCard(int id)
    {
        // Ids not in the hand are ignored, with no announcement.
        var card = Hand.FirstOrDefault(candidate => candidate.Id == id);
        if (card is null) return;
        SelectedCardId = id;
        Raise();
        // Announces what the card can do, so choosing a card also reads its options.
        Announce(ActionDescription(card));
    }

    public void ClearSelection()
    {
        SelectedCardId = null;
        Raise();
    }

    /// <summary>
    /// Plays that are illegal or blocked are dropped silently; ChoosePlayAsync is the variant that
    /// explains why.
    /// </summary>
    public Task PlayAsync(JackarooPlay play) => CanPlay && View!.LegalPlays.Contains(play)
        ? SubmitAsync(new JackarooAction(JackarooActionKind.Play, play))
        : Task.CompletedTask;

    /// <summary>Plays a move chosen against a given version; a stale or blocked choice is announced instead.</summary>
    public Task ChoosePlayAsync(JackarooPlay play, long version)
    {
        if (!_visible || !IsCurrentSession) return Task.CompletedTask;
        // A version other than the current one means the board changed after the choice was made,
        // so that message comes before the blocked reason.
        if (version != Version || !CanPlay || !View!.LegalPlays.Contains(play))
        {
            Alert(version != Version ? L.Jackaroo_Blocked_Changed : MoveBlocked());
            return Task.CompletedTask;
        }
        return SubmitAsync(new JackarooAction(JackarooActionKind.Play, play));
    }

    public Task ReadyAsync() => CanReady ? SubmitAsync(new JackarooAction(JackarooActionKind.Ready)) : Task.CompletedTask;
    private async Task SubmitAsync(JackarooAction value)
    {
        // Does nothing when the viewer cannot act, so callers need no check of their own.
        if (CanAct)
        {
            var visit = _visit;
            _busy = true;
            Raise();
            try
            {
                var result = await _online.JackarooActionAsync(value);
                // Failures are reported only to the same visit and the same account; a transport
                // error without a known code reads as unconfirmed, not as rejected.
                if (_visible && visit == _visit && IsCurrentSession && !result.IsSuccess)
                    Alert(OnlineText.CommandError(result.ErrorCode) ?? (result.Outcome == CommandOutcome.TransportError ? L.Jackaroo_Error_Unconfirmed : L.Jackaroo_Error_Rejected));
            }
            catch (Exception exception) { if (_visible && visit == _visit) Alert(OnlineText.Error(exception)); }
            finally { if (_visible && visit == _visit) { _busy = false; Apply(); } }
        }
    }

    public async Task RetryAsync()
    {
        if (!_visible || _busy || !IsCurrentSession) return;
        var visit = _visit;
        _busy = true;
        Raise();
        try
        {
            // Resends the command awaiting confirmation if there is one; otherwise it fetches a
            // fresh snapshot.
            if (_online.PendingCommand is not null) await _online.SendPendingCommandAsync();
            else await _online.RefreshAsync();
        }
        catch (Exception exception) { if (_visible && visit == _visit) Alert(OnlineText.Error(exception)); }
        finally { if (_visible && visit == _visit) { _busy = false; Apply(); } }
    }

    public async Task LeaveAsync()
    {
        if (!_visible || _exiting) return;
        _exiting = true;
        try
        {
            // Waits at most 50 × 100 ms, five seconds, for a running command; if busy is still
            // set, LeaveCoreAsync returns without doing anything.
            for (var attempt = 0; attempt < 50 && _busy && _visible; attempt++) await Task.Delay(100);
            await LeaveCoreAsync();
        }
        finally { _exiting = false; }
    }

    /// <summary>
    /// True once the match is finished or cancelled, or once the viewer has withdrawn.
    /// </summary>
    private bool Left => View?.Status is JackarooView.StatusFinished or JackarooView.StatusCancelled
        || (View?.Players.Any(player => player.ParticipantId == _viewer && player.Withdrawn) ?? false);

    private async Task LeaveCoreAsync()
    {
        if (!_visible || _busy) return;
        if (IsSpectator || !IsCurrentSession || Left)
        {
            // Watching, another account or a match already over: there is nothing to withdraw from.
            var visit = _visit;
            // A spectator on the current account stops spectating before the page is left.
            if (IsSpectator && IsCurrentSession) await _online.LeaveSpectatingAsync();
            if (_visible && visit == _visit) LeaveRequested?.Invoke();
            return;
        }
        var visit2 = _visit;
        _busy = true;
        Raise();
        // Connection and readiness are captured before the dialog, so the wording shown and the
        // steps taken afterwards rest on the same state.
        var connected = Connected;
        var ready = connected && _online.PendingCommand is null && !_online.IsSending;
        var decline = View?.Status == JackarooView.StatusWaiting;
        bool confirmed;
        try
        {
            // The title and message depend on the connection and on whether the match is still
            // waiting, where leaving declines instead of withdrawing.
            confirmed = await _dialogs.ConfirmAsync(connected ? (decline ? L.Jackaroo_Leave_DeclineTitle : L.Jackaroo_Leave_WithdrawTitle) : L.Jackaroo_Leave_PageTitle, connected ? (decline ? L.Jackaroo_Leave_Decline : IsDuel ? L.Jackaroo_Leave_WithdrawDuel : L.Jackaroo_Leave_Withdraw) : L.Jackaroo_Leave_Disconnected, L.Common_Yes, L.Common_No);
        }
        finally { if (visit2 == _visit) { _busy = false; Raise(); } }
        if (!confirmed || !_visible || visit2 != _visit) return;
        // Declines a waiting match or resigns a running one; SubmitAsync still checks CanAct.
        if (ready) await SubmitAsync(new JackarooAction(View?.Status == JackarooView.StatusWaiting ? JackarooActionKind.Decline : JackarooActionKind.Resign));
        // Withdraws when the match has not yet registered the viewer as gone, then reapplies the
        // snapshot.
        if (connected && !Left)
        {
            try { await _online.WithdrawAsync(); }
            catch (Exception exception) { if (_visible && visit2 == _visit) Alert(OnlineText.Error(exception)); }
            if (_visible && visit2 == _visit) Apply();
        }
        // The page is left when offline or once the match shows the viewer as gone; otherwise the
        // viewer is told the leave is not confirmed.
        if (!connected || Left) LeaveRequested?.Invoke();
        else if (_visible && visit2 == _visit) Alert(L.Jackaroo_Leave_Unconfirmed);
    }
}
