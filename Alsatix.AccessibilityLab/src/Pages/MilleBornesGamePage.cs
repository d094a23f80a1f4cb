/*
 * Hosts a Mille Bornes table. The constructor builds the layout and routes the view model's
 * announcement, sound, presentation and property-change events into speech, audio and rendering.
 * Render redraws the road, seat chips and hand cards from the model's current view. Property
 * changes are merged by QueueRender into one dispatched Render while the page is visible. Card
 * taps go through ActivateCardAsync, which discards, plays, or asks for a target. The lifecycle
 * and window handlers start and stop ambience, audio, the model session and voice communication,
 * and voice is disposed at most once.
 */
using Alsatix.AccessibilityLab.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.AccessibilityLab.Services;
using MilleBornesCardView = Alsatix.AccessibilityLab.Controls.MilleBornesCardView;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class MilleBornesGamePage : ContentPage {
    private readonly MilleBornesGameViewModel _model;
    private readonly TableSoundPlayer _audio;
    /// <summary>
    /// Ambience key for the street loop, passed to TableAmbience below.
    /// </summary>
    internal const string StreetKey = "mille-bornes.street";
    private readonly TableAmbience _street;
    private readonly GameNavigationGroup _handNavigation;
    /// <summary>
    /// Card views keyed by card id. Render reuses an existing view while its card stays in the
    /// hand, so the same Button stays registered in _handNavigation.
    /// </summary>
    private readonly Dictionary<int, MilleBornesCardView> _cards = new();
    /// <summary>
    /// Screen-reader actions per card, with the signature they were built from. UpdateCardActions
    /// compares the signature to avoid rebuilding. Entries are disposed when a card leaves the
    /// hand, when the hand is cleared, or when the page disappears.
    /// </summary>
    private readonly Dictionary<int, (string Signature, PieceAccessibilityActions Actions)> _cardActions = new();
    private readonly TableSeatStrip _seats;
    private readonly TableTopBar _top;
    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit _finish;
    private readonly Label _info = GameStyle.Label("", 15, GameStyle.Muted, false);
    /// <summary>
    /// Null for spectators, because the withdraw button is only created when the viewer is not a
    /// spectator.
    /// </summary>
    private readonly Button? _withdraw;
    private readonly Grid _hand = new() { ColumnSpacing = 8, RowSpacing = 8, FlowDirection = FlowDirection.LeftToRight };
    private readonly VerticalStackLayout _play = new() { Spacing = 12, Padding = 14 };
    private readonly MilleBornesRoadView _road = new();
    private readonly Button _discard;
    private readonly Grid _turn = new() {
        ColumnSpacing = 8, MinimumHeightRequest = 50,
        ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }
    };
    /// <summary>
    /// Discard mode, toggled by the discard button. While it is set, the next card activation
    /// discards that card instead of playing it. Render drops the mode whenever the model can no
    /// longer play.
    /// </summary>
    private bool _discarding;
    private readonly TableStatusLine _status;
    private readonly TableResultCard _result;
    private readonly Button _retry;
    /// <summary>
    /// True while the target action sheet is open. It blocks further card activations and is one of
    /// the conditions that holds back TableFinishExit.
    /// </summary>
    private bool _choosingPlay;
    private readonly ScrollView _playScroll;
    private readonly TableVoiceService _voice;
    private readonly TableCommunicationViewModel? _communication;
    /// <summary>
    /// Chain of pending communication deactivations. Activation awaits it so a new Activate never
    /// overlaps a Deactivate that is still running.
    /// </summary>
    private Task _communicationStop = Task.CompletedTask;
    /// <summary>
    /// Memoized disposal task, so destroying the window and navigating away share one disposal.
    /// </summary>
    private Task? _voiceDisposal;
    /// <summary>
    /// The window whose events were subscribed, kept so the same instance is unsubscribed later
    /// even if Window has changed.
    /// </summary>
    private Window? _voiceWindow;
    private bool _visible;
    private bool _renderQueued;
    /// <summary>
    /// Set only while ReturnToOptions pops the page, so ShellNavigating and OnBackButtonPressed let
    /// that pop through.
    /// </summary>
    private bool _allowLeave;
    private bool _leaving;
    private bool _windowStopped;
    /// <summary>
    /// Set in OnNavigatedTo; ShellNavigating ignores navigation events raised before the page has
    /// arrived.
    /// </summary>
    private bool _navigationReady;

    public MilleBornesGamePage(PlatformSession online) {
        using var startup = UiOperationTracker.Current.Begin("MilleBornes.Startup");
        _audio = new TableSoundPlayer(MilleBornesSoundPlan.Bank);
        // The street loop plays only when card sounds are enabled and the "SoundsEnabled"
        // preference, which defaults to true, is also on.
        _street = new TableAmbience(StreetKey, 0.6, () => _audio.Sounds.Enabled && Preferences.Default.Get("SoundsEnabled", true));
        Title = L.Games_MilleBornes;
        LiveLanguage.BindFlowDirection(this);
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this);
        // The viewer is captured once here. IsCurrentOwner then requires both the same platform
        // session and the same signed-in player, so the page stops acting as owner after an
        // account switch.
        Guid? viewer = online.MilleBornesSnapshot?.View.ViewerId;
        bool IsCurrentOwner() => online == OnlineServices.Current.Platform &&
            viewer == OnlineServices.Current.Player?.PlayerId;
        _model = new MilleBornesGameViewModel(online, new PageDialogs(this), IsCurrentOwner,
            MainThread.BeginInvokeOnMainThread);
        _model.AnnouncementRequested += Announce;
        _model.LeaveRequested += ReturnToOptions;
        _model.SpeechPending = () => GameInteractionSession.SpeechPending;
        // Alerts reach the status line only while the page is visible, and each one is shown for
        // 4500 ms.
        _model.AlertRequested += text => {
            GameActionTrace.Mark("MilleBornes.Alert", ("Visible", _visible), ("WindowStopped", _windowStopped));
            if (_visible) _status.Show(text, 4500);
        };
        _result = new TableResultCard(L.Navigation_Options, () => _ = _model.LeaveAsync());
        // Sounds are dropped while hidden, while the window is stopped, or once the session no
        // longer belongs to the signed-in player.
        _model.SoundRequested += steps => { if (_visible && !_windowStopped && _model.IsCurrentSession) _audio.Play(steps); };
        // The page renders first so the road holds the current state, then starts the animation
        // without awaiting it. The animation takes no cancellation token and is halted through
        // _road.Stop in the lifecycle handlers.
        _model.PresentationRequested += sequence => {
            if (!_visible || _windowStopped || _model.View is not { } view) return;
            Render();
            var step = MilleBornesRoadProjection.Presentation(view, sequence);
            _ = _road.PresentAsync(step.Sequence, step.ActorSeat, step.TargetSeat, step.Kind,
                step.Before, step.After, GameMotionPreferences.Reduced, CancellationToken.None);
        };
        // Every model property change goes through QueueRender, so a burst of changes costs one
        // Render.
        _model.PropertyChanged += (_, _) => QueueRender();
        // Clearing the keyboard selection also clears the model's selected card.
        _handNavigation = new GameNavigationGroup(_model.ClearSelection) {
            HasSelection = () => _model.SelectedCardId is not null
        };
        WindowsKeyboardRegions.RegisterCommands(_hand, L.AccessibilityLab_Board_Window_Description);
        // The button has three paths. In discard mode it cancels the mode. When the model cannot
        // play, it discards at once, sending the first hand card's id or -1 for an empty hand.
        // Otherwise it enters discard mode, announces the prompt, and waits for a card activation.
        _discard = GameStyle.Button(L.Mille_Action_Discard, "Mille.Discard",
            () => {
                if (_discarding) {
                    _discarding = false;
                    Render();
                    return;
                }
                if (!_model.CanPlay) {
                    _model.DiscardAsync(_model.Hand.Count <= 0 ? -1 : _model.Hand[0].Id);
                    return;
                }
                _discarding = true;
                Announce(L.Mille_Action_ChooseDiscard);
                Render();
            }, true);
        _status = new TableStatusLine(44);
        _retry = GameStyle.Button(L.Common_Retry, "Mille.Retry", () => _ = _model.RetryAsync(), true);

        // Row 0 holds the top bar and the voice host, row 1 the seat strip, row 2 the play scroll
        // with the result card layered on top, and row 4 the options sheet.
        var content = new Grid { RowDefinitions =
        { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) } };
        _voice = new TableVoiceService(OnlineServices.Current);
        content.Add(_voice.Host);
        // The communication model gets the same owner check as the game model, so both stop at the
        // same account change.
        _communication = new TableCommunicationViewModel(online, _voice,
            IsCurrentOwner, MainThread.BeginInvokeOnMainThread);
        _communication.AnnouncementRequested += Announce;
        // Reactions are ignored while hidden or for another account. The sender is matched to a
        // player, and that player's seat chip shows the image.
        _communication.ReactionReceived += reaction => {
            if (!_visible || !_model.IsCurrentSession) return;
            var participant = _communication.Binding.Players.FirstOrDefault(player => player.PlayerId == reaction.SenderId);
            if (participant is not null && _seats.Seats.TryGetValue(participant.SeatIndex, out var seat))
                seat.ShowReaction(reaction.ImageName);
        };
        _communication.Voice.PropertyChanged += (_, _) => UpdateVoiceStates();
        _sheet = new TableOptionsSheet(L.Navigation_Options, _communication);
        _top = new TableTopBar(L.Games_MilleBornes, L.Navigation_Options,
            async () => await _model.LeaveAsync(), () => _sheet.Toggle(_top.OptionsButton));
        _sheet.OpenChanged += open => { _top.SetOptionsOpen(open); _handNavigation.Refresh(); };
        _top.AddReadState(() => _model.StateDescription, Announce);
        content.Add(_top);

        // The car colour is indexed by the seat that MilleBornesRoadProjection.Seat returns, so
        // that projection must yield 0–3 for these four colours.
        var cars = new[] { Color.FromArgb("#2F80ED"), Color.FromArgb("#C43E4E"),
            Color.FromArgb("#239B56"), Color.FromArgb("#AF7AC5") };
        _seats = new TableSeatStrip(_model.View.PlayerCount,
            seat => cars[MilleBornesRoadProjection.Seat(_model.View, seat)]);
        content.Add(_seats, 0, 1);
        // Tapping a seat chip opens that seat's profile in the options sheet.
        foreach (var (seat, chip) in _seats.Seats)
            chip.Tapped += () => _sheet.OpenProfile(seat);

        _play.Add(_status);
        _play.Add(_retry);
        VerticalStackLayout sounds = new() { Spacing = 4 };
        var growth = new TableGrowthPanel(this, online, null, true, sounds);
        _play.Add(growth);

        _turn.Add(_discard);
        Grid.SetColumnSpan(_discard, 2);
        _play.Add(_road);
        _play.Add(_turn);
        _play.Add(_hand);
        _hand.HorizontalOptions = LayoutOptions.Center;
        BoardFirstLayout.MoveBelowBoard(_play, _status, _retry, growth);
        // The hand columns depend on the play area's width, so any resize lays the hand out again.
        _play.SizeChanged += (_, _) => LayoutHand();
        _playScroll = new ScrollView { Content = _play };
        content.Add(_playScroll, 0, 2);

        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, "Mille.Sounds", L.Common_CardSounds, _street.Refresh));
        _sheet.AddGameItem(new TableAmbienceToggle(_street, "SoundsEnabled",
            L.Table_StreetDescription, L.Mille_StreetSound));
        // Only players get the store button. A failure to push the store page is recorded in the
        // fault log rather than thrown.
        if (!_model.IsSpectator)
            _sheet.AddGameItem(GameStyle.Button(L.Navigation_Store, "Mille.Store", async () => {
                _sheet.Close();
                try { await Navigation.PushAsync(new StorePage()); }
                catch (Exception error) { AppFaultLog.Record("Unable to open the accessibility game store.", error); }
            }, true));
        _sheet.AddGameItem(_info);
        _sheet.AddEndItem(sounds);
        _sheet.AddRules(L.Mille_RulesTitle, L.Mille_Rules_Text);
        if (!_model.IsSpectator) {
            _withdraw = GameStyle.Button(L.Table_Withdraw, "Mille.Withdraw", async () => {
                _sheet.Close();
                await _model.LeaveAsync();
            }, true);
            _sheet.AddEndItem(_withdraw);
        }

        content.Add(_result, 0, 2);
        content.Add(_sheet, 0, 4);
        Content = content;
        // TableFinishExit is given when the match is over (completed or cancelled), when to hold
        // back (sheet open, leaving, or choosing a target), and how to leave. Render calls Check
        // on every pass.
        _finish = new TableFinishExit(this, () => _model.View?.Status is MilleBornesMatch.StatusCompleted or MilleBornesMatch.StatusCancelled,
                () => _sheet.IsOpen || _leaving || _choosingPlay,
                () => _model.LeaveAsync(),
                _top);
        Render();
        // The interaction session treats the table as active only for the current account while
        // the match status is Active.
        GameInteractionSession.Attach(this, _model, () => _model.Status,
            () => _model.IsCurrentSession && _model.View?.Status == MilleBornesMatch.StatusActive,
            () => _model.SummaryDescription);
    }

    /// <summary>
    /// Coalesces renders. The first call sets _renderQueued and dispatches one Render, and later
    /// calls return until that flush runs. The flag is cleared before rendering, so a change raised
    /// during Render queues another pass. Nothing is queued while the page is hidden; OnAppearing
    /// renders directly instead.
    /// </summary>
    private void QueueRender() {
        GameActionTrace.Mark("MilleBornes.AnnounceQueued", ("Visible", _visible), ("RenderQueued", _renderQueued));
        if (!_visible || _renderQueued) return;
        // The trace is captured now so the dispatched flush is recorded against the same trace.
        var trace = GameActionTrace.Capture();
        _renderQueued = true;
        Dispatcher.Dispatch(() => {
            GameActionTrace.Record(trace, "MilleBornes.AnnounceFlushed", ("Visible", _visible));
            _renderQueued = false;
            if (_visible) Render();
        });
    }

    private void Render() {
        using var operation = UiOperationTracker.Current.Begin("MilleBornes.Render");
        // The focus capture is held for the whole render and released when the method exits.
        using var focus = WindowsGameFocus.Capture(this);
        _finish?.Check();
        var view = _model.View;
        _top.SetProblem(_model.ConnectionProblem);
        _status.Prompt = _model.Prompt;
        _result.Show(_model.Result);
        // Discard mode cannot outlive the ability to play, so the prompt and button label revert
        // on the same pass.
        if (_discarding && !_model.CanPlay) _discarding = false;
        if (_discarding) _status.Prompt = L.Mille_Action_ChooseDiscard;
        _retry.IsVisible = _model.ShowRetry;
        _retry.IsEnabled = !_model.IsBusy;
        if (_sheet.Social is { } social) social.IsVisible = _model.IsCurrentSession;
        // Withdraw is offered while the match is active or waiting and the viewer has not already
        // withdrawn.
        if (_withdraw is not null)
            _withdraw.IsVisible = view?.Status is MilleBornesMatch.StatusActive or MilleBornesMatch.StatusWaiting &&
                !view.Players.Any(player => player.ParticipantId == view.ViewerId && player.Withdrawn);
        _hand.IsVisible = view is not null && !_model.IsSpectator;
        // With no view, the page hides the seats and discard button, empties the hand and draws an
        // empty road with no viewer seat (-1) and a 1000 target.
        if (view is null) {
            _discard.IsVisible = false;
            _info.Text = "";
            foreach (var chip in _seats.Seats.Values) chip.IsVisible = false;
            ClearHand();
            _road.Update(Array.Empty<MilleBornesRoadPlayer>(), -1, 1000, null, null);
            return;
        }
        _turn.IsVisible = !_model.IsSpectator;
        _discard.IsVisible = !_model.IsSpectator && view.Status == MilleBornesMatch.StatusActive;
        _discard.Text = _discarding ? L.Mille_Action_CancelDiscard : L.Mille_Action_Discard;
        _discard.Opacity = _model.CanPlay ? 1 : 0.55;
        _info.Text = L.Mille_DeckCount(view.DeckCount);
        // Road players use projected seats. The display name falls back to the model's seat name,
        // and the current-player flag is set only for the projected current seat while the match
        // is active.
        _road.Update(MilleBornesRoadProjection.Players(view).Select(player => new MilleBornesRoadPlayer(
                player.SeatIndex, player.DisplayName ?? _model.PlayerName(player.SeatIndex), player.Distance,
                player.Hazard?.ToString(), player.SpeedLimited,
                (player.Safeties ?? Array.Empty<MilleBornesCardKind>()).Select(kind => kind.ToString()).ToArray(),
                player.SeatIndex == MilleBornesRoadProjection.Seat(view, view.CurrentPlayer) && view.Status == MilleBornesMatch.StatusActive,
                player.Withdrawn)).ToArray(),
            MilleBornesRoadProjection.Seat(view, _model.ViewerSeat), view.TargetDistance,
            view.Reaction is { } reaction ? MilleBornesRoadProjection.Seat(view, reaction.TargetPlayer) : null,
            view.Reaction?.Hazard.ToString());
        // Seat chips use raw seat indexes, unlike the road. Chips are made visible here again
        // after a null view hid them.
        foreach (var player in view.Players)
            if (_seats.Seats.TryGetValue(player.SeatIndex, out var seat)) {
                seat.IsVisible = true;
                seat.Update(_model.SeatIdentity(player.SeatIndex), L.Mille_Distance(player.Distance),
                    player.SeatIndex == view.CurrentPlayer && view.Status == MilleBornesMatch.StatusActive, player.Withdrawn,
                    player.Withdrawn ? L.Mille_State_Withdrawn : "",
                    MilleBornesText.PlayerState(player, false));
            }

        // Cards no longer in the hand are removed from navigation, the grid and the dictionary,
        // and their accessibility actions are disposed.
        var ids = _model.Hand.Select(card => card.Id).ToHashSet();
        foreach (var id in _cards.Keys.Where(key => !ids.Contains(key)).ToArray()) {
            var stale = _cards[id];
            _handNavigation.Remove(stale.Button);
            _hand.Remove(stale);
            _cards.Remove(id);
            if (_cardActions.Remove(id, out var old)) old.Actions.Dispose();
        }
        // New cards get a view and are added to the grid and navigation. Every card is then
        // updated; a card is enabled when discard mode is on or it has at least one legal play.
        for (var index = 0; index < _model.Hand.Count; index++) {
            var card = _model.Hand[index];
            if (!_cards.TryGetValue(card.Id, out var cardView)) {
                var cardId = card.Id;
                cardView = new MilleBornesCardView(card.Id, card.Kind.ToString(), card.Distance,
                    MilleBornesGameViewModel.DescribeCard(card), () => _ = ActivateCardAsync(cardId));
                _cards.Add(card.Id, cardView);
                _hand.Add(cardView);
                _handNavigation.Add(cardView.Button, 0, index);
            }
            var button = cardView.Button;
            // The position (0, index) is provisional. LayoutHand below overwrites it with the real
            // row and column.
            _handNavigation.SetPosition(button, 0, index);
            cardView.Update(card.Kind.ToString(), card.Distance, MilleBornesGameViewModel.DescribeCard(card),
                _model.SelectedCardId == card.Id, _discarding || _model.PlaysFor(card.Id).Count > 0);
            var plays = _model.PlaysFor(card.Id);
            SemanticProperties.SetDescription(button, MilleBornesGameViewModel.DescribeCard(card));
            UpdateCardActions(card.Id, button, plays);
        }
        // Navigation is refreshed and the grid laid out only after the whole hand is in place.
        _handNavigation.Refresh();
        LayoutHand();
        UpdateVoiceStates();
    }

    /// <summary>
    /// The hand is laid out as a grid whose column count depends on width: 7 from 630, 3 below 290,
    /// otherwise 4. For example, a play width of 400 minus 28 of padding gives 372, so 4 columns.
    /// Six cards then need (6+3)/4 = 2 rows, and each card is (372 − 3×8)/4 = 87 wide. Layout is
    /// skipped before the first size pass or with no cards.
    /// </summary>
    private void LayoutHand() {
        if (_play.Width <= 0 || _cards.Count == 0) return;
        var width = _play.Width - _play.Padding.HorizontalThickness;
        _hand.WidthRequest = width;
        var columns = width >= 630 ? 7 : width < 290 ? 3 : 4;
        var rows = (_cards.Count + columns - 1) / columns;
        while (_hand.ColumnDefinitions.Count < columns) _hand.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        while (_hand.ColumnDefinitions.Count > columns) _hand.ColumnDefinitions.RemoveAt(_hand.ColumnDefinitions.Count - 1);
        while (_hand.RowDefinitions.Count < rows) _hand.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        while (_hand.RowDefinitions.Count > rows) _hand.RowDefinitions.RemoveAt(_hand.RowDefinitions.Count - 1);
        // Cards fill row-major, and the navigation positions use the same row and column so arrow
        // keys follow the visible grid.
        for (var index = 0; index < _model.Hand.Count; index++)
            if (_cards.TryGetValue(_model.Hand[index].Id, out var card)) {
                Grid.SetColumn(card, index % columns);
                Grid.SetRow(card, index / columns);
                card.SetCardWidth((width - 8 * (columns - 1)) / columns);
                _handNavigation.SetPosition(card.Button, index / columns, index % columns);
            }
    }

    /// <summary>
    /// Builds the screen-reader actions for one card. Each play is labelled Respond during the
    /// Reaction phase, "play against" when it has a target, and plain Play otherwise. A discard
    /// action is added when allowed, and a read-table action is always added. Each action returns
    /// false while the page is hidden and otherwise dispatches its work.
    /// </summary>
    private void UpdateCardActions(int cardId, Button button, IReadOnlyList<MilleBornesPlay> plays) {
        var actions = new List<(string Name, Func<bool> Run)>();
        foreach (var play in plays) {
            var name = _model.View?.Phase == "Reaction" ? L.Mille_Action_Respond
                : play.TargetPlayer is { } target ? L.Mille_PlayAgainst(_model.TargetLabel(target))
                : L.Mille_Action_Play;
            actions.Add((name, () => {
                if (!_visible) return false;
                Dispatcher.Dispatch(() => _ = _model.PlayAsync(play));
                return true;
            }));
        }
        if (_model.CanDiscard(cardId))
            actions.Add((L.Mille_Action_DiscardThis, () => {
                if (!_visible) return false;
                Dispatcher.Dispatch(() => _ = _model.DiscardAsync(cardId));
                return true;
            }));
        actions.Add((L.Mille_Action_ReadTable, () => {
            if (!_visible) return false;
            Announce(_model.SummaryDescription);
            return true;
        }));
        // The signature joins the action names and then the play targets. Targets are included so
        // that a change in targets under the same labels still rebuilds the actions, whose
        // closures capture the plays.
        var signature = string.Join('|', actions.Select(action => action.Name)) + "#" +
            string.Join(';', plays.Select(play => play.TargetPlayer));
        // An unchanged signature keeps the existing actions. Otherwise the old set is disposed
        // before the new one is attached to the button.
        if (_cardActions.TryGetValue(cardId, out var current) && current.Signature == signature) return;
        if (_cardActions.Remove(cardId, out current)) current.Actions.Dispose();
        if (actions.Count > 0)
            _cardActions[cardId] = (signature, new PieceAccessibilityActions(button, actions.ToArray()));
    }

    /// <summary>
    /// Handles a card tap. Taps are ignored while the target sheet is open. In discard mode the
    /// card is discarded and the mode ends. Otherwise the model activates the card and returns its
    /// plays; with fewer than two plays there is nothing to choose.
    /// </summary>
    private async Task ActivateCardAsync(int cardId) {
        using var trace = GameActionTrace.Begin("MilleBornesAnnounce", "MilleBornes.ActivateCard",
            ScreenReaderAnnouncementDiagnostics.Enabled);
        GameActionTrace.Mark("MilleBornes.ActivateCard",
            ("VoiceOverRunning", ScreenReaderAnnouncementDiagnostics.VoiceOverRunning),
            ("MainThread", MainThread.IsMainThread), ("Visible", _visible), ("WindowStopped", _windowStopped),
            ("ChoosingPlay", _choosingPlay), ("Discarding", _discarding));
        if (_choosingPlay) return;
        if (_discarding) {
            _discarding = false;
            await _model.DiscardAsync(cardId);
            if (_visible) Render();
            return;
        }
        var plays = await _model.ActivateCardAsync(cardId);
        // Visibility is checked again because the page may have disappeared while the model was
        // working.
        if (plays.Count < 2 || !_visible) return;
        _choosingPlay = true;
        try {
            var labels = plays.Select(PlayLabel).ToArray();
            // The sheet returns the chosen label, or the cancel text or null. Neither of those is
            // found in labels, so the index is −1 and the selection is cleared.
            var choice = await DisplayActionSheetAsync(L.Mille_Action_ChooseTarget, L.Common_Cancel, null, labels);
            var index = Array.IndexOf(labels, choice);
            if (index < 0 || !_visible) _model.ClearSelection();
            else await _model.PlayAsync(plays[index]);
        }
        finally { _choosingPlay = false; }
    }

    private string PlayLabel(MilleBornesPlay play) =>
        play.TargetPlayer is { } target ? _model.TargetLabel(target) : L.Mille_Action_Play;

    /// <summary>
    /// Removes every card from navigation and the grid and disposes all card actions, used when the
    /// view becomes null.
    /// </summary>
    private void ClearHand() {
        foreach (var card in _cards.Values) _handNavigation.Remove(card.Button);
        _cards.Clear();
        _hand.Clear();
        foreach (var item in _cardActions.Values) item.Actions.Dispose();
        _cardActions.Clear();
    }

    /// <summary>
    /// The text is always passed through TableSpeech, but it is spoken only while the page is
    /// visible and its window is running. Card sounds give way before the speech starts.
    /// </summary>
    private void Announce(string value) {
        GameActionTrace.Mark("MilleBornes.Announce", ("Visible", _visible), ("WindowStopped", _windowStopped));
        value = TableSpeech.SpeechText(_model, value);
        if (_visible && !_windowStopped) {
            _audio.Sounds.GiveSpeechPriority(value);
            GameInteractionSession.Speak(value);
            ScreenReaderAnnouncementDiagnostics.Announce(value, "MilleBornesAnnounce");
        }
    }

    /// <summary>Stops every queued window effect when the signed-in owner changes.</summary>
    private void OnAccountChanged() {
        // Both models are told about the change first, so IsCurrentSession below reflects the new
        // account.
        _model.AccountChanged();
        _communication?.AccountChanged();
        if (!_model.IsCurrentSession) {
            _audio.Stop();
            _road.Stop();
            _street.Stop();
        }
    }

    /// <summary>
    /// Shows each seated player's voice state on their chip. A null state is shown when the session
    /// belongs to another account.
    /// </summary>
    private void UpdateVoiceStates() {
        if (_communication is null) return;
        foreach (var player in _communication.Binding.Players)
            if (_seats.Seats.TryGetValue(player.SeatIndex, out var seat))
                seat.UpdateVoice(_model.IsCurrentSession
                    ? _communication.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == player.PlayerId)?.StateText
                    : null);
    }

    /// <summary>
    /// Subscribes to account, shell and window events, then prepares sounds. After that await, it
    /// checks again that the page is still visible and the window running before starting ambience,
    /// entering the model and rendering.
    /// </summary>
    protected override async void OnAppearing() {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += OnAccountChanged;
        if (Shell.Current is { } shell) shell.Navigating += ShellNavigating;
        if (Window is { } window) {
            _voiceWindow = window;
            window.Stopped += WindowStopped;
            window.Resumed += WindowResumed;
            window.Destroying += WindowDestroying;
        }
        await _audio.Sounds.PrepareAsync();
        if (!_visible || _windowStopped) return;
        _street.Start();
        _model.Enter();
        Render();
        // Any pending deactivation finishes before communication is activated again.
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args) {
        base.OnNavigatedTo(args);
        _navigationReady = true;
    }

    /// <summary>
    /// Undoes OnAppearing: stops sound and animation, unsubscribes the saved window, clears
    /// reactions, starts communication deactivation, leaves the model session and disposes all card
    /// actions.
    /// </summary>
    protected override void OnDisappearing() {
        _navigationReady = false;
        _visible = false;
        _audio.Stop();
        _road.Stop();
        _street.Stop();
        OnlineServices.Current.Changed -= OnAccountChanged;
        if (Shell.Current is { } shell) shell.Navigating -= ShellNavigating;
        if (_voiceWindow is { } window) {
            window.Stopped -= WindowStopped;
            window.Resumed -= WindowResumed;
            window.Destroying -= WindowDestroying;
            _voiceWindow = null;
        }
        foreach (var chip in _seats.Seats.Values) chip.ClearReaction();
        ClearCommunicationWork();
        _model.Leave();
        foreach (var item in _cardActions.Values) item.Actions.Dispose();
        _cardActions.Clear();
        base.OnDisappearing();
    }

    /// <summary>
    /// Chains a new deactivation onto any pending ones, so activation later waits for all of them.
    /// </summary>
    private void ClearCommunicationWork() {
        if (_communication is not null)
            _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }

    /// <summary>
    /// A stopped window is treated like a hidden page for sound, animation, model session and
    /// communication. _visible stays set so WindowResumed can restore the page.
    /// </summary>
    private void WindowStopped(object? sender, EventArgs _) {
        _windowStopped = true;
        _road.Stop();
        _audio.Stop();
        _street.Stop();
        _model.Leave();
        ClearCommunicationWork();
    }

    /// <summary>
    /// Resuming re-enters the model only if the page is still visible, and waits for pending
    /// deactivation before activating communication.
    /// </summary>
    private async void WindowResumed(object? sender, EventArgs _) {
        _windowStopped = false;
        if (_visible) {
            _street.Start();
            _model.Enter();
        }
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    /// <summary>
    /// The window is going away for good, so the page is marked hidden and voice resources are
    /// disposed through the shared disposal task.
    /// </summary>
    private async void WindowDestroying(object? sender, EventArgs _) {
        _visible = false;
        _windowStopped = true;
        _model.Leave();
        await VoiceDisposalAsync();
    }

    private Task VoiceDisposalAsync() => _voiceDisposal ??= DisposeVoiceAsync();

    /// <summary>
    /// The voice service is disposed only after communication deactivation has completed.
    /// </summary>
    private async Task DisposeVoiceAsync() {
        _road.Stop();
        _audio.Dispose();
        _street.Dispose();
        ClearCommunicationWork();
        await _communicationStop;
        if (_voice is not null) await _voice.DisposeAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args) {
        base.OnNavigatedFrom(args);
        // Disposal happens only when the page has left the navigation stack, not when another page
        // such as the store is pushed on top.
        if (!Navigation.NavigationStack.Contains(this)) await VoiceDisposalAsync();
    }

    /// <summary>Leave the running round before a Shell tab can switch away.</summary>
    private void ShellNavigating(object? sender, ShellNavigatingEventArgs args) {
        // Pushes (such as the store), events before arrival, the page's own pop, hidden pages and
        // non-cancellable navigation pass through.
        if (args.Source == ShellNavigationSource.Push || !_navigationReady ||
            _allowLeave || !_visible || !args.CanCancel) return;
        // Back navigation first collapses the communication panel, if one is open, and stays on
        // the page.
        if ((args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot) &&
            TableCommunicationPanel.TryCollapse(this)) {
            args.Cancel();
            return;
        }
        // Any other navigation away is cancelled and leaving is handed to the model. The page
        // itself pops only in ReturnToOptions, which sets _allowLeave so this handler lets that
        // pop through.
        args.Cancel();
        _ = _model.LeaveAsync();
    }

    /// <summary>The hardware return button: collapse the panel first, then leave the table.</summary>
    protected override bool OnBackButtonPressed() {
        if (TableCommunicationPanel.TryCollapse(this)) return true;
        // During ReturnToOptions's own pop the default back behaviour applies; otherwise the model
        // decides whether to leave.
        if (_allowLeave) return base.OnBackButtonPressed();
        _ = _model.LeaveAsync();
        return true;
    }

    /// <summary>
    /// Pops the page once. _leaving blocks a second pop from starting, and both flags are cleared
    /// in finally even if the pop fails.
    /// </summary>
    private async void ReturnToOptions() {
        if (!_visible || _leaving) return;
        _allowLeave = true;
        _leaving = true;
        try { await Navigation.PopAsync(); }
        finally { _allowLeave = false; _leaving = false; }
    }
}
