/*
 * Hosts a game of Ninety-Nine, either an online session or a local practice game restored from
 * saved state, and keeps the table on screen in step with a NinetyNineGameViewModel. The
 * constructor builds the layout and wires model events. Property changes queue one render on the
 * main thread, and that render syncs the seats, the header texts and the hand's card views and
 * their accessibility actions. Lifecycle and window handlers attach and detach events, enter and
 * leave the model, and start and stop table communication. Back navigation is cancelled and routed
 * through the model's LeaveAsync, and the real pop happens later in CompleteLeave.
 */
using System.ComponentModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.NinetyNine;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;
using AuthoritativeStatuses = Alsatix.Presentation.AuthoritativeStatuses;
namespace Alsatix.AccessibilityLab.Pages;

public sealed class NinetyNineGamePage : ContentPage
{
    readonly NinetyNineGameViewModel _model;
    readonly TableSoundPlayer _audio = new(AdditionalGameSoundPlan.Bank);
    readonly GameNavigationGroup _handNavigation;
    readonly Dictionary<int, PlayingCardView> _cards = [];
    /// <summary>
    /// Holds, per card id, the '|'-joined descriptions of its plays together with the accessibility
    /// action handlers built from them. The key lets Render skip rebuilding unchanged actions, and
    /// the handlers are disposed whenever an entry is replaced or removed.
    /// </summary>
    readonly Dictionary<int, (string Actions, PieceAccessibilityActions Handlers)> _cardActions = [];
    readonly TableSeatStrip _seats;
    readonly TableTopBar _top;
    readonly TableOptionsSheet _sheet;
    readonly TableFinishExit _finish;
    readonly Label _info = GameStyle.Label("", 15, GameStyle.Muted);
    readonly Button? _withdraw;
    readonly HorizontalStackLayout _hand = new() { Spacing = 10, Padding = 6, FlowDirection = FlowDirection.RightToLeft };
    readonly VerticalStackLayout _play = new() { Spacing = 12, Padding = 14 };
    readonly Label _total = GameStyle.Label("", 40, GameStyle.OnFelt, true);
    readonly Label _direction = GameStyle.Label("", 14, GameStyle.OnFelt);
    readonly TableStatusLine _status = new(24);
    readonly TableResultCard _result;
    readonly Button _retry;
    /// <summary>
    /// True while the action sheet for choosing a card's value is open. It blocks a second
    /// activation and makes the finish exit treat the page as busy.
    /// </summary>
    bool _choosingPlay;
    readonly ScrollView _playScroll;
    readonly TableVoiceService? _voice;
    readonly TableCommunicationViewModel? _communication;
    /// <summary>
    /// Accumulates every pending deactivation through Task.WhenAll, so activation awaits all
    /// earlier deactivations before it runs.
    /// </summary>
    Task _communicationStop = Task.CompletedTask;
    /// <summary>
    /// Caches the disposal task so DestroyVoiceAsync runs DisposeVoiceAsync at most once, whichever
    /// handler calls it first.
    /// </summary>
    Task? _voiceDisposal;
    /// <summary>
    /// Remembers which window's events were subscribed, so OnDisappearing unsubscribes that same
    /// window.
    /// </summary>
    Window? _voiceWindow;
    bool _visible;
    bool _renderQueued;
    bool _allowLeave;
    bool _leaving;
    bool _windowStopped;
    /// <summary>
    /// Set in OnNavigatedTo and cleared in OnDisappearing; OnShellNavigating ignores any navigation
    /// outside that span.
    /// </summary>
    bool _navigationReady;
    public NinetyNineGamePage(PlatformSession? online) : this(online, null) { }
    public NinetyNineGamePage(NinetyNineSavedState? saved) : this(null, saved) { }
    /// <summary>
    /// The public constructors pass exactly one argument. In local mode saved must be non-null,
    /// because its Lives length gives the player count.
    /// </summary>
    NinetyNineGamePage(PlatformSession? online, NinetyNineSavedState? saved)
    {
        Title = L.Games_NinetyNine;
        LiveLanguage.BindFlowDirection(this);
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this, true);
        // The viewer id is captured once. The current-session delegates compare the live platform
        // and player against it, so a change of account makes the session stale.
        var viewer = online?.NinetyNineSnapshot?.View.ViewerId;
        _model = online is null
            ? new NinetyNineGameViewModel(saved!.Lives.Length, new PageDialogs(this),
                MainThread.BeginInvokeOnMainThread, saved)
            : new NinetyNineGameViewModel(online,
                new PageDialogs(this), () => OnlineServices.Current.Platform == online && OnlineServices.Current.Player?.PlayerId == viewer,
                MainThread.BeginInvokeOnMainThread);
        // A failed save is announced rather than allowed to escape the event handler.
        _model.LocalSaved += state => {
            try { Preferences.Default.Set(NinetyNineEntryPage.SaveKey, JsonSerializer.Serialize(state)); }
            catch { Announce(L.NinetyNineTable_SaveFailed); }
        };
        _model.AnnouncementRequested += Announce;
        _model.LeaveRequested += CompleteLeave;
        _model.AlertRequested += message => {
            if (_visible) _status.Show(message, 4500);
        };
        _result = new("NinetyNine", online is null ? null : () => _model.LeaveAsync());
        // Sounds play only while the page is visible, its window is running and the session is
        // still current.
        _model.SoundRequested += steps => {
            if (_visible && !_windowStopped && _model.IsCurrentSession) _audio.Play(steps);
        };
        // Every property change only queues a render, so a burst of changes costs one render.
        _model.PropertyChanged += (_, _) => QueueRender();
        _handNavigation = new(_model.ClearSelection) { HasSelection = () => _model.IsCurrentSession };
        WindowsKeyboardRegions.RegisterCommands(_hand, AccessibilityRoles.RoundShot);
        var screen = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        // Voice and communication exist only online. The voice host goes into row 0 with the top
        // bar.
        if (online is not null) {
            _voice = new(OnlineServices.Current);
            screen.Add(_voice.Host);
            _communication = new(online, _voice, () => OnlineServices.Current.Platform == online
                && OnlineServices.Current.Player?.PlayerId == viewer, MainThread.BeginInvokeOnMainThread, null);
            _communication.AnnouncementRequested += Announce;
            _communication.ReactionReceived += OnReactionReceived;
            _communication.Voice.PropertyChanged += OnVoicePropertyChanged;
        }
        _sheet = new("NinetyNine", _communication);
        _top = new(online is null ? L.NinetyNineTable_Practice : L.Games_NinetyNine, "NinetyNine",
            async () => await _model.LeaveAsync(), () => _sheet.Toggle(_top.OptionsButton));
        _sheet.OpenChanged += OnOptionsSheetChanged;
        _top.AddReadState(() => _model.StateDescription, Announce);
        screen.Add(_top);
        // One seat chip per player, coloured by seat index from the shared palette.
        _seats = new(_model.View.PlayerCount, index => JackarooBoardDrawable.Colours[index]);
        screen.Add(_seats, 0, 1);
        foreach (var (seat, chip) in _seats.Seats) chip.Tapped += () => _sheet.OpenProfile(seat);
        _total.HorizontalTextAlignment = _direction.HorizontalTextAlignment = TextAlignment.Center;
        _play.Add(_status);
        _retry = GameStyle.Button(L.NinetyNineTable_Retry, "NinetyNine.Retry", async () => await _model.RetryAsync(), true, false, false);
        _play.Add(_retry);
        // The progress stack exists only online; the growth panel fills it and the options sheet
        // shows it as an end item.
        var progress = online is null ? null : new VerticalStackLayout { Spacing = 4 };
        TableGrowthPanel? growth = null;
        if (online is not null) _play.Add(growth = new(this, online, null, true, progress));
        _play.Add(_total);
        _play.Add(_direction);
        _play.Add(_hand);
        _hand.HorizontalOptions = LayoutOptions.Center;
        BoardFirstLayout.MoveBelowBoard(_play, _status, _retry, growth);
        // Card widths depend on the play area's width, so the hand is re-laid out on every resize.
        _play.SizeChanged += (_, _) => LayoutHand();
        _playScroll = new ScrollView { Content = _play };
        screen.Add(_playScroll, 0, 2);
        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, "NinetyNine.Sounds"));
        // Store and withdraw appear only for an online player, never for a spectator.
        if (online is not null && !_model.IsSpectator) _sheet.AddGameItem(GameStyle.Button(L.NinetyNineTable_Store, "NinetyNine.Store", () => _ = OpenStoreAsync(), true, false, false));
        _sheet.AddGameItem(_info);
        if (progress is not null) _sheet.AddEndItem(progress);
        _sheet.AddRules(L.NinetyNineTable_Rules, L.NinetyNine_Rules + L.NinetyNineTable_PressRule);
        if (online is not null && !_model.IsSpectator) _withdraw = GameStyle.Button(L.NinetyNineTable_Withdraw, "NinetyNine.Withdraw", async () => {
            _sheet.Close();
            await _model.LeaveAsync();
        }, true, false, false);
        if (_withdraw is not null) _sheet.AddEndItem(_withdraw);
        // The result card shares row 2 with the play scroll and sits over it.
        screen.Add(_result, 0, 2);
        screen.Add(_sheet, 0, 4);
        Content = screen;
        // Offers the finish exit only for a completed or cancelled online game. It holds off while
        // the sheet is open, a leave is running or a value is being chosen.
        _finish = new(this, () => !_model.IsLocal && _model.View?.Status is AuthoritativeStatuses.Completed or AuthoritativeStatuses.Cancelled,
            () => _sheet.IsOpen || _leaving || _choosingPlay,
            () => _ = _model.LeaveAsync(), _top);
        // Called directly here, because QueueRender does nothing until the page is visible.
        Render();
        GameInteractionSession.Attach(this, _model, () => _model.Status,
            () => _model.IsCurrentSession && _model.View?.Status == AuthoritativeStatuses.Active,
            () => _model.SummaryDescription);
    }
    void QueueRender()
    {
        // Changes while hidden are dropped because OnAppearing renders afresh. The flag is cleared
        // before rendering, so a change made during Render queues another pass.
        if (!_visible || _renderQueued) return;
        _renderQueued = true;
        MainThread.BeginInvokeOnMainThread(() => {
            _renderQueued = false;
            if (_visible) Render();
        });
    }
    void Render()
    {
        using var focus = WindowsGameFocus.Capture(this);
        _finish?.Check();
        var v = _model.View;
        _top.SetProblem(_model.ConnectionProblem);
        _status.Prompt = _model.Prompt;
        _result.Show(_model.Result);
        _retry.IsVisible = _model.ShowRetry;
        _retry.IsEnabled = !_model.IsBusy;
        if (_sheet.Social is not null) _sheet.Social.IsVisible = _model.IsCurrentSession;
        // Withdraw stays available only while the game is active and the viewer's own player is
        // neither eliminated nor withdrawn.
        if (_withdraw is not null)
            _withdraw.IsVisible = v?.Status is AuthoritativeStatuses.Active
                && !v.Players.Any(player => player.ParticipantId == v.ViewerId && (player.Eliminated || player.Withdrawn));
        _hand.IsVisible = v is not null && !_model.IsSpectator;
        // With no view, texts are blanked, every chip is hidden and all card views and their
        // actions are discarded.
        if (v is null)
        {
            _total.Text = _direction.Text = _info.Text = "";
            foreach (var chip in _seats.Seats.Values) chip.IsVisible = false;
            ClearHand();
            return;
        }
        _total.Text = $"{v.Total}";
        SemanticProperties.SetDescription(_total, L.NinetyNineTable_Total(v.Total));
        // A direction of 1 reads as clockwise, and any other value reads as counterclockwise.
        _direction.Text = v.Direction == 1
            ? L.NinetyNineTable_Clockwise : L.NinetyNineTable_Counterclockwise;
        _info.Text = L.NinetyNineTable_Round(v.Round);
        foreach (var player in v.Players) {
            // Players whose seat index has no chip are skipped.
            if (!_seats.Seats.TryGetValue(player.SeatIndex, out var chip)) continue;
            chip.IsVisible = true;
            chip.Update(_model.SeatIdentity(player.SeatIndex),
                L.NinetyNineTable_Seat(player.Lives, player.HandCount), player.SeatIndex == v.CurrentPlayer && v.Status == AuthoritativeStatuses.Active,
                player.Eliminated || player.Withdrawn,
                player.Withdrawn ? L.NinetyNineTable_Withdrawn : L.NinetyNineTable_Eliminated);
        }
        // Reconciles views with the model's hand by card id. Views for ids that left the hand are
        // removed first, then new ids are inserted at their hand index. Example: shown [5, 9] and
        // hand [9, 12] removes 5, keeps 9 at index 0 and inserts 12 at index 1.
        var handIds = _model.Hand.Select(card => card.Id).ToHashSet();
        var removed = _cards.Keys.Where(id => !handIds.Contains(id)).ToArray();
        foreach (var id in removed) {
            var removedCard = _cards[id];
            _handNavigation.Remove(removedCard.Button);
            _hand.Remove(removedCard);
            _cards.Remove(id);
            if (_cardActions.Remove(id, out var stale)) stale.Handlers.Dispose();
        }
        for (var cardIndex = 0; cardIndex < _model.Hand.Count; cardIndex++) {
            var card = _model.Hand[cardIndex];
            if (!_cards.TryGetValue(card.Id, out var cardView)) {
                cardView = new(card, () => _ = ActivateCardAsync(card.Id));
                _cards.Add(card.Id, cardView);
                _hand.Insert(cardIndex, cardView);
                _handNavigation.Add(cardView.Button, 0, cardIndex);
            }
            var button = cardView.Button;
            _handNavigation.SetPosition(button, 0, cardIndex);
            // Selection is drawn as cleared on every render.
            cardView.SetSelected(false);
            var plays = _model.PlaysFor(card.Id);
            SemanticProperties.SetDescription(button, NinetyNineGameViewModel.DescribeCard(card));
            // Only cards with two or more possible plays receive per-play accessibility actions.
            SetPlayActions(card.Id, button, plays);
        }
        _handNavigation.Refresh();
        LayoutHand();
        UpdateVoiceReadyStates();
    }
    void LayoutHand()
    {
        // Does nothing before the play area is measured or when the hand is empty.
        if (_play.Width <= 0 || _cards.Count == 0)
            return;
        // Example: width 400 minus play padding 28, hand padding 12 and two gaps of 10 leaves 340,
        // so each of three cards is given about 113.3 together with the 72 and 108 arguments.
        var available = _play.Width - _play.Padding.HorizontalThickness
            - _hand.Padding.HorizontalThickness - _hand.Spacing * (_cards.Count - 1);
        foreach (var card in _cards.Values)
            card.SetCardWidth(available / _cards.Count, 72, 108);
    }
    void SetPlayActions(int cardId, Button button, IReadOnlyList<NinetyNinePlay> plays)
    {
        // An empty key means fewer than two plays, and no actions are kept for that card.
        var key = plays.Count < 2 ? ""
            : string.Join('|', plays.Select(_model.DescribePlay));
        if (_cardActions.TryGetValue(cardId, out var current) && current.Actions == key)
            return;
        if (_cardActions.Remove(cardId, out current)) current.Handlers.Dispose();
        if (key.Length == 0)
            return;
        _cardActions[cardId] = (key, new(button, plays.Select(play => (L.NinetyNineTable_PlayAction(_model.DescribePlay(play)), new Func<bool>(() => {
            // Each action rechecks visibility and that the play is still legal at the moment it is
            // invoked; if either check fails it returns false and nothing is dispatched.
            if (!_visible || !_model.PlaysFor(cardId).Contains(play)) return false;
            Dispatcher.Dispatch(() => _ = _model.PlayAsync(play));
            return true;
        }))).ToArray()));
    }
    async Task ActivateCardAsync(int cardId)
    {
        if (_choosingPlay) return;
        var plays = await _model.ActivateCardAsync(cardId);
        // With fewer than two plays the model's activation is the whole response, so no sheet is
        // shown.
        if (plays.Count < 2 || !_visible) return;
        _choosingPlay = true;
        try {
            var labels = plays.Select(_model.DescribePlay).ToArray();
            var label = await DisplayActionSheetAsync(L.NinetyNineTable_ValueTitle, L.NinetyNineTable_Cancel, null, labels);
            // Cancel or dismissal yields index -1 and clears the selection. The play is also
            // rechecked because the game may have moved on while the sheet was open.
            var index = Array.IndexOf(labels, label);
            if (index >= 0 && _visible && _model.PlaysFor(cardId).Contains(plays[index]))
                await _model.PlayAsync(plays[index]);
            else _model.ClearSelection();
        } finally { _choosingPlay = false; }
    }
    void ClearHand()
    {
        // Navigation entries are removed before the views are dropped, and every stored action
        // handler is disposed.
        foreach (var card in _cards.Values) _handNavigation.Remove(card.Button);
        _cards.Clear();
        _hand.Clear();
        foreach (var stored in _cardActions.Values) stored.Handlers.Dispose();
        _cardActions.Clear();
    }
    void BindVoiceAccounts()
    {
        _model.AccountChanged();
        _communication?.AccountChanged();
        // Runs when online services change; audio stops once the session is no longer current.
        if (!_model.IsCurrentSession) _audio.Stop();
    }
    void UpdateVoiceReadyStates()
    {
        if (_communication is null) return;
        foreach (var participant in _communication.Binding.Players) {
            if (_seats.Seats.TryGetValue(participant.SeatIndex, out var chip))
                chip.UpdateVoice(_model.IsCurrentSession
                    ? _communication.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == participant.PlayerId)?.StateText
                    : null);
        }
    }
    void Announce(string message)
    {
        // The message is rewritten for speech first, and it is spoken only while the page is
        // visible and its window is running.
        message = TableSpeech.SpeechText(_model, message);
        if (_visible && !_windowStopped) {
            // Speech gets priority over table sounds, then goes both to the interaction session
            // and to the platform screen reader.
            _audio.Sounds.GiveSpeechPriority(message);
            GameInteractionSession.Speak(message);
            SemanticScreenReader.Default.Announce(message);
        }
    }
    void OnOptionsSheetChanged(bool open) {
        _top.SetOptionsOpen(open);
        _handNavigation.Refresh();
    }
    void OnVoicePropertyChanged(object? sender, PropertyChangedEventArgs e) => UpdateVoiceReadyStates();
    void OnReactionReceived(TableReactionEntry reaction)
    {
        // A reaction is shown on the sender's seat chip, found by matching the sender id to a
        // bound player.
        if (!_visible || !_model.IsCurrentSession) return;
        var player = _communication!.Binding.Players.FirstOrDefault(player
            => player.PlayerId == reaction.SenderId);
        if (player is not null && _seats.Seats.TryGetValue(player.SeatIndex, out var chip))
            chip.ShowReaction(reaction.ImageName);
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += BindVoiceAccounts;
        if (Shell.Current is { } shell) shell.Navigating += OnShellNavigating;
        if (Window is { } window) {
            _voiceWindow = window;
            window.Stopped += OnVoiceWindowStopped;
            window.Resumed += OnVoiceWindowResumed;
            window.Destroying += OnVoiceWindowDestroying;
        }
        // The page can be hidden or its window stopped while sounds prepare, so both conditions
        // are checked again afterwards.
        await _audio.Sounds.PrepareAsync();
        if (!_visible || _windowStopped) return;
        _model.Enter();
        // Renders in full, because renders queued while the page was hidden were dropped.
        Render();
        // Waits for any pending deactivation so activation never overlaps it.
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        _navigationReady = true;
    }
    protected override void OnDisappearing()
    {
        _navigationReady = false;
        _visible = false;
        _audio.Stop();
        OnlineServices.Current.Changed -= BindVoiceAccounts;
        if (Shell.Current is { } shell) shell.Navigating -= OnShellNavigating;
        if (_voiceWindow is { } window) {
            window.Stopped -= OnVoiceWindowStopped;
            window.Resumed -= OnVoiceWindowResumed;
            window.Destroying -= OnVoiceWindowDestroying;
            _voiceWindow = null;
        }
        foreach (var chip in _seats.Seats.Values) chip.ClearReaction();
        // Deactivation is started here and not awaited; the next activation waits for it.
        BeginCommunicationDeactivation();
        _model.Leave();
        // Card views stay, but their actions are disposed and removed, so the next Render rebuilds
        // them because no stored key matches.
        foreach (var stored in _cardActions.Values) stored.Handlers.Dispose();
        _cardActions.Clear();
        base.OnDisappearing();
    }
    void BeginCommunicationDeactivation()
    {
        if (_communication is not null) _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }
    void OnVoiceWindowStopped(object? sender, EventArgs e)
    {
        // A stopped window silences audio, leaves the model and starts deactivation, while the
        // page itself stays visible.
        _windowStopped = true;
        _audio.Stop();
        _model.Leave();
        BeginCommunicationDeactivation();
    }
    async void OnVoiceWindowResumed(object? sender, EventArgs e)
    {
        _windowStopped = false;
        // The model is re-entered only if the page is still visible.
        if (_visible) _model.Enter();
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }
    async void OnVoiceWindowDestroying(object? sender, EventArgs e)
    {
        _visible = false;
        _windowStopped = true;
        _model.Leave();
        await DestroyVoiceAsync();
    }
    Task DestroyVoiceAsync() => _voiceDisposal ??= DisposeVoiceAsync();
    async Task DisposeVoiceAsync()
    {
        // Audio is disposed first, then communication is deactivated and awaited before the voice
        // service is disposed.
        _audio.Dispose();
        BeginCommunicationDeactivation();
        await _communicationStop;
        if (_voice is not null) await _voice.DisposeAsync();
    }
    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // Voice is disposed only once the page has left the stack; a page pushed over it, such as
        // the store, keeps it.
        if (!Navigation.NavigationStack.Contains(this)) await DestroyVoiceAsync();
    }
    void OnShellNavigating(object? sender, ShellNavigatingEventArgs args)
    {
        // Pushes pass, like opening the store. So do events before navigation is ready, a leave in
        // progress, a hidden page and navigation that cannot be cancelled.
        if (args.Source == ShellNavigationSource.Push || !_navigationReady || _allowLeave || !_visible || !args.CanCancel) return;
        // A pop first just collapses an open communication panel if there is one.
        if ((args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot)
            && TableCommunicationPanel.TryCollapse(this))
        {
            args.Cancel();
            return;
        }
        // Any other navigation is cancelled and turned into a model leave, which later raises
        // LeaveRequested and reaches CompleteLeave.
        args.Cancel();
        _ = _model.LeaveAsync();
    }
    protected override bool OnBackButtonPressed()
    {
        // Hardware back follows the same order: collapse the panel, allow a leave already under
        // way, otherwise ask the model to leave.
        if (TableCommunicationPanel.TryCollapse(this))
            return true;
        if (_allowLeave)
            return base.OnBackButtonPressed();
        _ = _model.LeaveAsync();
        return true;
    }
    async void CompleteLeave()
    {
        // Duplicate leave requests, or requests while hidden, are ignored.
        if (!_visible || _leaving) return;
        // Lets this pop pass OnShellNavigating and OnBackButtonPressed, and the flags reset even
        // if the pop throws.
        _allowLeave = true;
        _leaving = true;
        try { await Navigation.PopAsync(); }
        finally {
            _allowLeave = false;
            _leaving = false;
        }
    }
    async Task OpenStoreAsync()
    {
        _sheet.Close();
        // Push failures are logged, not thrown, because the call is fire-and-forget.
        try { await Navigation.PushAsync(new StorePage()); }
        catch (Exception ex) { AppFaultLog.Record("ninety-nine store", ex); }
    }
}
