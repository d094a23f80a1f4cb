/*
 * Hosts one Jackaroo table for a single PlatformSession. It builds seat cards, a square board, a
 * scrolling hand of cards and a picker with a Play button, and lays one invisible button over each
 * drawn token so taps, keyboard navigation and screen readers reach the pieces. Every
 * PropertyChanged from JackarooGameViewModel goes through Render into RenderCore, which refreshes
 * seats, token descriptions, card controls, the per-piece accessibility menus, the selection and
 * the token geometry. A play can be chosen from the picker, by tapping a token, or from the action
 * menus on tokens, cards and the piece list. The menu paths pass the model version captured when
 * the menu was built. OnAppearing, OnDisappearing and the window Stopped, Resumed and Destroying
 * handlers enter and leave the model and start and stop table communication, and most callbacks
 * first check _visible, _windowStopped and IsCurrentSession.
 */
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class JackarooGamePage : ContentPage
{
    /// <summary>
    /// Source of everything this page shows. Its PropertyChanged events are the only trigger for
    /// Render.
    /// </summary>
    private readonly JackarooGameViewModel _model;
    /// <summary>
    /// Plays each GameSound whose name starts with "Jackaroo" (a case-sensitive ordinal match),
    /// plus seven shared table cues. The set is read from the enum once, when the page is built.
    /// </summary>
    private readonly TableSoundPlayer _audio = new(
        Enum.GetValues<GameSound>().Where(sound => sound.ToString().StartsWith(
            "Jackaroo", StringComparison.Ordinal))
            .Concat([GameSound.OwnTurn, GameSound.Turn, GameSound.Capture,
                GameSound.Home, GameSound.CueFinish, GameSound.Win,
                GameSound.Lose]), false);
    private readonly GameNavigationGroup _boardNavigation;
    private readonly GameNavigationGroup _handNavigation;
    /// <summary>
    /// Overlay buttons keyed by token id. Ids run from 0 to PlayerCount*4-1, four per seat, so id /
    /// 4 is the seat and id % 4 the slot within it.
    /// </summary>
    private readonly Dictionary<int, Button> _tokens = [];
    /// <summary>
    /// Card controls keyed by card id. UpdateCards keeps this in step with _model.Hand.
    /// </summary>
    private readonly Dictionary<int, CardControl> _cards = [];
    /// <summary>
    /// Accessibility menus per token, each with the stamp it was built from. A menu is rebuilt, and
    /// the old one disposed, only when the stamp changes.
    /// </summary>
    private readonly Dictionary<int, (string Stamp,
        PieceAccessibilityActions Actions)> _tokenActions = [];
    private readonly Dictionary<int, (string Stamp,
        PieceAccessibilityActions Actions)> _cardActions = [];
    /// <summary>
    /// Seat views keyed by seat index. Reactions, voice states and seat text look seats up here and
    /// skip indexes that are missing.
    /// </summary>
    private readonly Dictionary<int, PlayerSeatView> _seats = [];
    /// <summary>
    /// Kept left-to-right so the absolute token coordinates computed from the drawing are not
    /// mirrored under a right-to-left language.
    /// </summary>
    private readonly AbsoluteLayout _boardArea = new() { FlowDirection = FlowDirection.LeftToRight };
    private readonly GraphicsView _board;
    private readonly HorizontalStackLayout _hand = new()
    {
        Spacing = 7, FlowDirection = FlowDirection.LeftToRight,
        Padding = new Thickness(4, 5)
    };
    private readonly ScrollView _handScroll;
    private readonly Picker _choice = new()
    {
        Title = L.Jackaroo_Page_ChoosePlay,
        AutomationId = "Jackaroo.Choice", MinimumHeightRequest = 50
    };
    private readonly TableStatusLine _status = new(44);
    private readonly TableResultCard _result;
    private readonly Label _selection = GameStyle.Label(
        "", 14, GameStyle.OnFelt, false);
    private readonly Button _playButton;
    private readonly Button _retry;
    private readonly Button _clear;
    private readonly Button _withdraw;
    private readonly View _preparation;
    private readonly View _actions;
    private readonly VerticalStackLayout _play = new()
    {
        Spacing = 4, FlowDirection = FlowDirection.LeftToRight,
        HorizontalOptions = LayoutOptions.Center
    };
    private readonly ScrollView _playScroll;
    private readonly TableTopBar _top;
    /// <summary>
    /// Created on the first OpenPieceList call and null until then, which is why PieceListOpen uses
    /// a null-conditional check.
    /// </summary>
    GamePieceList _pieceBrowser;

    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit _finish;
    private readonly TableVoiceService _voice;
    private readonly TableCommunicationViewModel _communication;
    private readonly Grid _overlayHost = new();
    private readonly View _gameContent;
    /// <summary>
    /// Chain of pending communication deactivations. Activation awaits it so a new start never
    /// overlaps an unfinished stop.
    /// </summary>
    private Task _communicationStop = Task.CompletedTask;
    /// <summary>
    /// Memoised disposal task, so the window-destroying and navigated-from paths share a single
    /// disposal.
    /// </summary>
    private Task? _voiceDisposal;
    /// <summary>
    /// The window whose events were subscribed in OnAppearing. It is kept so OnDisappearing
    /// unsubscribes from that same window.
    /// </summary>
    private Window? _voiceWindow;
    /// <summary>
    /// Plays currently listed in _choice. The picker items are built from this array, so a picker
    /// index is also an index here.
    /// </summary>
    private JackarooPlay[] _plays = [];
    /// <summary>
    /// Optional token filter that narrows _plays to one piece. It is reset whenever the selected
    /// card changes.
    /// </summary>
    private int? _selectedToken;
    /// <summary>
    /// Last selected card id seen by RenderCore, used to detect a change of card between passes.
    /// </summary>
    private int? _previousCard;
    private bool _visible;
    private bool _renderQueued;
    /// <summary>
    /// True while UpdateSelection repopulates the picker, so SelectedIndexChanged does not react to
    /// its own reset.
    /// </summary>
    private bool _choosing;
    /// <summary>
    /// True while an action sheet is open. It blocks token taps, a second sheet and the finish-exit
    /// prompt.
    /// </summary>
    private bool _choosingPlay;
    /// <summary>
    /// While set, Leave's own pop passes through OnShellNavigating and OnBackButtonPressed without
    /// being cancelled.
    /// </summary>
    private bool _allowLeave;
    private bool _leaving;
    private bool _windowStopped;
    /// <summary>
    /// Board side in device units. It starts at 360 until LayoutBoard measures the page.
    /// </summary>
    private float _side = 360;
    /// <summary>
    /// Last play-area viewport height measured while the options sheet was closed, so an open sheet
    /// does not shrink the board.
    /// </summary>
    private double _visibleHeight;
    /// <summary>
    /// Set in OnNavigatedTo and cleared on disappearing. Shell navigation is only intercepted while
    /// it is set.
    /// </summary>
    private bool _navigationReady;
    private bool PieceListOpen => _pieceBrowser?.IsOpen == true;

    public JackarooGamePage(PlatformSession online)
    {
        // A session without a Jackaroo snapshot throws ArgumentException. The viewer id is
        // captured for the current-session predicates below.
        var snapshot = online.JackarooSnapshot
            ?? throw new ArgumentException("A Jackaroo snapshot is required.", nameof(online));
        var viewerId = snapshot.View.ViewerId;
        Title = L.Games_Jackaroo;
        LiveLanguage.BindFlowDirection(this);
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this, race: true);
        // The model counts as current only while this session is still the global platform session
        // and the signed-in player is the same viewer. The last argument posts model callbacks
        // onto the main thread.
        _model = new JackarooGameViewModel(online, new PageDialogs(this),
            () => ReferenceEquals(online,
                OnlineServices.Current.Platform)
                && OnlineServices.Current.Player?.PlayerId == viewerId,
            action => MainThread.BeginInvokeOnMainThread(action));
        _model.AnnouncementRequested += Speak;
        _model.LeaveRequested += Leave;
        _model.AlertRequested += message =>
        {
            // Alerts show for 4.5 seconds, and only while the page is on screen.
            if (_visible) _status.Show(message, 4500);
        };
        _result = new TableResultCard(
            Presentation.GameIds.Jackaroo, () => _ = _model.LeaveAsync());
        _model.SoundRequested += steps =>
        {
            // Sounds play only while the page is visible, its window is running and the session is
            // still current.
            if (_visible && !_windowStopped && _model.IsCurrentSession)
                _audio.Play(steps);
        };
        // Every property change asks for a redraw. Render folds bursts of changes into one
        // RenderCore pass.
        _model.PropertyChanged += (_, _) => Render();
        // Both navigation groups report a selection only while the page is visible, the session is
        // current and the game is in progress. Both use ClearSelection as their callback.
        _boardNavigation = new GameNavigationGroup(ClearSelection)
        {
            HasSelection = () => _visible && _model.IsCurrentSession
                && _model.View?.Status == JackarooView.StatusPlaying
        };
        _handNavigation = new GameNavigationGroup(ClearSelection)
        {
            HasSelection = () => _visible && _model.IsCurrentSession
                && _model.View?.Status == JackarooView.StatusPlaying
        };
        WindowsKeyboardRegions.RegisterCommands(
            _hand, Presentation.GameIds.Jackaroo);
        _voice = new TableVoiceService(OnlineServices.Current);
        // Uses the same current-session rule as the model, so voice and reactions stop together
        // with the game view.
        _communication = new TableCommunicationViewModel(online, _voice,
            () => ReferenceEquals(online, OnlineServices.Current.Platform)
                && OnlineServices.Current.Player?.PlayerId == viewerId,
            action => MainThread.BeginInvokeOnMainThread(action));
        _communication.AnnouncementRequested += Announce;
        _communication.ReactionReceived += reaction =>
        {
            // A reaction is dropped when the page is hidden, when the sender is not among the
            // bound players, or when that seat has no view.
            if (!_visible || !_model.IsCurrentSession) return;
            var participant = _communication.Binding.Players.FirstOrDefault(
                player => player.PlayerId == reaction.SenderId);
            if (participant != null && _seats.TryGetValue(
                participant.SeatIndex, out var seat))
                seat.ShowReaction(reaction.ImageName);
        };
        _communication.Voice.PropertyChanged += (_, _) => UpdatePlayerVoices();
        _sheet = new TableOptionsSheet(Presentation.GameIds.Jackaroo, _communication);

        // Row 0 holds the voice host and the top bar, row 2 the scrolling play area, row 3 the
        // action strip and row 4 the options sheet. The result card later spans rows 2 and 3.
        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        root.Add(_voice.Host);
        // The options callback reads _top when invoked, after the assignment has completed, so it
        // can anchor the sheet to the bar's own button.
        _top = new TableTopBar(
            L.Games_Jackaroo, Presentation.GameIds.Jackaroo, RequestBack,
            () => _sheet.Toggle(_top.OptionsButton));
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _boardNavigation.Refresh();
            _handNavigation.Refresh();
        };
        // The read-out state lists the status, the rules mode, then each player's name and card
        // count, all joined with " · ".
        _top.AddReadState(
            () => $"{_model.Status} · {Presentation.Services.JackarooText.Mode(_model.View?.RulesVersion)} · " +
                  string.Join(" · ", _model.Players.Select(player => L.Jackaroo_State_Player(
                      _model.PlayerName(player.SeatIndex),
                      L.Jackaroo_Seat_Cards(player.HandCount)))),
            Announce, [
                (L.Jackaroo_Menu_PieceList, OpenPieceList)
            ]);
        root.Add(_top);
        _play.Add(_status);
        _retry = GameStyle.Button(L.Common_Retry, "Jackaroo.Retry",
            () => _ = _model.RetryAsync());
        _play.Add(_retry);
        // This stack is handed to the growth panel here and also added to the options sheet's end
        // items further down.
        var preferences = new VerticalStackLayout { Spacing = 4 };
        _preparation = new VerticalStackLayout
        {
            Spacing = 6, Behaviors = { new LanguageDirectionBehavior() },
            Children =
            {
                new TableGrowthPanel(this, online, null, true,
                    preferences)
            }
        };
        _play.Add(_preparation);
        // Seats are placed by colour index, not by seat index. Colours 1 and 2 go on the top row,
        // 0 and 3 on the bottom row, with 0 and 1 aligned to the start. For example, colour 2 goes
        // to the top row in column 1, aligned to the end.
        var topSeats = new Grid { ColumnSpacing = 10,
            FlowDirection = FlowDirection.LeftToRight };
        topSeats.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        topSeats.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        var bottomSeats = new Grid { ColumnSpacing = 10,
            FlowDirection = FlowDirection.LeftToRight };
        bottomSeats.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        bottomSeats.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        for (var index = 0; index < snapshot.View.PlayerCount; index++)
        {
            var colour = JackarooBoardDrawable.ColourIndex(
                index, snapshot.View.PlayerCount);
            var seat = new PlayerSeatView(true, JackarooBoardDrawable.Colours[colour],
                false, false)
            {
                MaximumWidthRequest = 140,
                HorizontalOptions = colour is 0 or 1
                    ? LayoutOptions.Start : LayoutOptions.End
            };
            _seats.Add(index, seat);
            if (colour is 1 or 2)
                topSeats.Add(seat, colour == 2 ? 1 : 0, 0);
            else
                bottomSeats.Add(seat, colour == 3 ? 1 : 0, 0);
        }
        _play.Add(topSeats);

        // The drawing ignores input, and all interaction goes through the overlay buttons. It
        // reads the view, the focused token button, the selected token, which tokens have legal
        // plays, and the chosen cosmetics through callbacks, so an Invalidate is enough to redraw
        // it.
        _board = new GraphicsView
        {
            InputTransparent = true,
            Drawable = new JackarooBoardDrawable(() => _model.View,
                item => _tokens.TryGetValue(item, out var focused)
                    && _boardNavigation.IsFocused(focused),
                () => _selectedToken,
                id => _model.LegalPlays.Any(play => play.Token == id),
                () => GameCosmetics.Selected(this, Presentation.GameIds.Jackaroo))
        };
        // Hidden from the accessibility tree so screen readers meet only the token buttons.
        AutomationProperties.SetIsInAccessibleTree(_board, false);
        _boardArea.Add(_board);
        // One button is created per token. A for loop shares a single variable across all
        // iterations, so tokenId takes a per-iteration copy for the Clicked lambda.
        for (var id = 0; id < snapshot.View.PlayerCount * 4; id++)
        {
            var tokenId = id;
            var token = Control("Jackaroo.Token" + id);
            token.Clicked += (_, _) => Select(tokenId);
            token.Focused += (_, _) => _board.Invalidate();
            token.Unfocused += (_, _) => _board.Invalidate();
            _tokens.Add(id, token);
            _boardArea.Add(token);
            // The initial navigation grid is seat by slot. UpdateTokenPositions later replaces it
            // with on-screen coordinates.
            _boardNavigation.Add(token, id / 4, id % 4);
        }
        // The viewer's first token becomes the initial board focus target. When ViewerSeat * 4 is
        // not a token id, nothing is remembered.
        if (_tokens.TryGetValue(_model.ViewerSeat * 4, out var firstToken))
            _boardNavigation.Remember(firstToken);
        _play.Add(_boardArea);
        _play.Add(bottomSeats);
        _handScroll = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            Content = _hand, FlowDirection = FlowDirection.LeftToRight
        };
        _play.Add(_handScroll);
        _selection.HorizontalTextAlignment = TextAlignment.Center;
        BoardFirstLayout.MoveBelowBoard(_play, _status, _retry);
        // Picker changes made by the user refresh the Play button. Changes made during
        // repopulation are skipped.
        _choice.SelectedIndexChanged += (_, _) => { if (!_choosing) UpdatePlayButton(); };
        SemanticProperties.SetDescription(
            _choice, L.Jackaroo_Page_ChoosePlayDescription);
        // The picker takes the remaining width, and the Play button a fixed 98-unit column.
        var playRow = new Grid
        {
            ColumnSpacing = 7,
            Behaviors = { new LanguageDirectionBehavior() },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(98))
            }
        };
        GameStyle.BindColor(_choice, VisualElement.BackgroundColorProperty,
            GameStyle.Panel);
        GameStyle.BindColor(_choice, Picker.TextColorProperty, GameStyle.Ink);
        _playButton = GameStyle.Button(  L.Jackaroo_Page_Play,
            "Jackaroo.Play", () => _ = PlayAsync(), false, true);
        _playButton.Padding = new Thickness(8, 10);
        playRow.Add(_choice);
        playRow.Add(_playButton, 1, 0);
        _clear = GameStyle.Button(  L.Jackaroo_Page_Clear,
            "Jackaroo.Clear", ClearSelection);
        _actions = new VerticalStackLayout
        {
            Spacing = 4,
            Padding = new Thickness(6, 2),
            Children = { _selection, playRow, _clear }
        };
        root.Add(_actions, 0, 3);
        _playScroll = new ScrollView
        {
            Content = _play, Padding = new Thickness(6, 0, 6, 8),
            FlowDirection = FlowDirection.LeftToRight
        };
        root.Add(_playScroll, 0, 2);
        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds,
            "Jackaroo.Sounds"));
        // Spectators get neither the store button nor, below, the withdraw button.
        if (!_model.IsSpectator)
        {
            _sheet.AddGameItem(GameStyle.Button(
                L.Navigation_Store, "Jackaroo.Store",
                OpenStore, true));
        }
        _sheet.AddGameItem(GameStyle.Label(
            Presentation.Services.JackarooText.Mode(snapshot.View.RulesVersion),
            15, GameStyle.Muted, false));
        _sheet.AddEndItem(preferences);
        _sheet.AddRules(L.Jackaroo_Page_RulesTitle, L.Jackaroo_Page_Rules +
            GameControlHelp.TurnGesture);
        _withdraw = GameStyle.Button(L.Table_Withdraw,
            "Jackaroo.Withdraw", async () =>
            {
                // The sheet is closed before the leave starts.
                _sheet.Close(false);
                await _model.LeaveAsync();
            });
        if (!_model.IsSpectator) _sheet.AddEndItem(_withdraw);
        root.Add(_result, 0, 2);
        // The result card covers both the play area and the action strip while a result is shown.
        Grid.SetRowSpan(_result, 2);
        root.Add(_sheet, 0, 4);
        _gameContent = root;
        _overlayHost.Add(root);
        Content = _overlayHost;
        // Offers the finish exit only once the game is finished or cancelled, and not while the
        // sheet, a leave, a picker refresh, an action sheet or the piece list is in progress.
        _finish = new TableFinishExit(
            this, () => _model.View?.Status is JackarooView.StatusFinished
                or JackarooView.StatusCancelled,
            () => !_sheet.IsOpen && !_leaving && !_choosing
                && !_choosingPlay && !PieceListOpen, () => _ = _model.LeaveAsync(),
            _top);
        // The board side depends on the page width, on the scroll viewport and on the heights of
        // the other rows inside _play, so a resize of any of these re-runs the layout.
        SizeChanged += (_, _) => LayoutBoard();
        _playScroll.SizeChanged += (_, _) => LayoutBoard();
        _play.SizeChanged += (_, _) => LayoutBoard();
        // Called directly because Render does nothing until _visible is set in OnAppearing.
        RenderCore();
        LayoutBoard();
        GameInteractionSession.Attach(this, _model,
            () => _model.TurnAnnouncement,
            () => _model.IsCurrentSession
                && _model.View?.Status == JackarooView.StatusPlaying,
            () => _model.SummaryDescription,
            () => !PieceListOpen);
    }

    /// <summary>
    /// Coalesces redraws: the queued flag is claimed before the hop to the
    /// main thread, so only one redraw waits at a time and none runs once
    /// this page has gone.
    /// </summary>
    private void Render()
    {
        if (!_visible || _renderQueued) return;
        _renderQueued = true;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The flag is cleared before RenderCore runs, so changes raised during the pass can
            // queue a follow-up pass.
            _renderQueued = false;
            if (_visible) RenderCore();
        });
    }

    private void RenderCore()
    {
        // The focus capture stays open until the method returns, covering all the control
        // rebuilding below.
        using var scope = WindowsGameFocus.Capture(this);
        _finish?.Check();
        // The play area, action strip and social panel are shown only when the session is current
        // and a view exists.
        var ready = _model.IsCurrentSession && _model.View != null;
        _play.IsVisible = ready;
        _actions.IsVisible = ready;
        // A null-conditional assignment, skipped when the sheet has no social panel.
        _sheet.Social?.IsVisible = ready;
        // Withdraw is offered only while waiting or playing.
        _withdraw.IsVisible = _model.View?.Status is JackarooView.StatusPlaying
            or JackarooView.StatusWaiting;
        _top.SetProblem(_model.ConnectionProblem);
        _status.Prompt = _model.Prompt;
        _result.Show(ready ? _model.Result : null);
        _retry.IsVisible = _model.ShowRetry;
        _retry.IsEnabled = !_model.IsBusy;
        _preparation.IsVisible = true;

        var view = _model.View;
        // Without a view, the cards are dropped and the seat, token and selection updates are
        // skipped.
        if (view == null)
        {
            ClearCards();
            RefreshPieceList();
            return;
        }
        foreach (var player in view.Players)
        {
            if (!_seats.TryGetValue(player.SeatIndex, out var seat)) continue;
            var count = L.Jackaroo_Seat_Cards(player.HandCount);
            // Outside a four-player game the line is just the card count. With four players, seats
            // of equal parity form a team. A spectator sees team parity + 1, so seats 0 and 2 are
            // team 1. A player sees "your team" when the parity matches ViewerSeat: for viewer 1,
            // seat 3 gives 3 % 2 == 1 % 2, which is their team.
            var team = view.PlayerCount != 4 ? count
                : _model.IsSpectator
                    ? L.Jackaroo_Seat_Team(count, player.SeatIndex % 2 + 1)
                : player.SeatIndex % 2 == _model.ViewerSeat % 2
                    ? L.Jackaroo_Seat_YourTeam(count)
                : L.Jackaroo_Seat_OtherTeam(count);
            // Precedence: withdrawn first, then ready or preparing while waiting, then the turn
            // marker for the current player during play, otherwise empty.
            var state = player.Withdrawn ? L.Jackaroo_Seat_Withdrawn
                : view.Status == JackarooView.StatusWaiting
                    ? (player.Ready ? L.Jackaroo_Seat_Ready
                        : L.Jackaroo_Seat_Preparing)
                : player.SeatIndex == view.CurrentPlayer
                  && view.Status == JackarooView.StatusPlaying ? L.Jackaroo_Seat_Turn : "";
            seat.Update(_model.SeatIdentity(player.SeatIndex), team, state,
                player.SeatIndex == view.CurrentPlayer
                && view.Status == JackarooView.StatusPlaying, player.Withdrawn,
                Presentation.Services.JackarooText.ColourName(
                    player.SeatIndex, view.PlayerCount));
        }
        foreach (var token in view.Tokens)
            if (_tokens.TryGetValue(token.Id,
                    out var control))
                SemanticProperties.SetDescription(
                    control, _model.PieceInformation(token.Id));
        UpdateCards();
        // A new selected card drops the token filter, so a token chosen for the old card does not
        // narrow the new card's plays. This must run before UpdateSelection.
        if (_previousCard != _model.SelectedCardId)
        {
            _previousCard = _model.SelectedCardId;
            _selectedToken = null;
        }
        UpdateBoardAccessibilityActions();
        UpdateSelection();
        UpdateTokenPositions();
        _board.Invalidate();
        UpdatePlayerVoices();
        RefreshPieceList();
    }

    /// <summary>
    /// Drops controls whose card left the hand, disposing their menus, then walks the hand in
    /// order. Missing controls are created and inserted at their hand index, each card gets
    /// navigation column = hand index, and then its look and action menu are refreshed.
    /// </summary>
    private void UpdateCards()
    {
        var ids = _model.Hand.Select(card => card.Id).ToHashSet();
        // The stale keys are copied with ToArray first, because removing from a Dictionary while
        // enumerating its keys would throw.
        foreach (var id in _cards.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            var card = _cards[id];
            _handNavigation.Remove(card.Button);
            _hand.Remove(card);
            _cards.Remove(id);
            if (_cardActions.Remove(id, out var binding))
                binding.Actions.Dispose();
        }
        for (var index = 0; index < _model.Hand.Count; index++)
        {
            var value = _model.Hand[index];
            if (!_cards.TryGetValue(value.Id, out var control))
            {
                control = new CardControl(value, () => _model.SelectCard(value.Id));
                _cards.Add(value.Id, control);
                _hand.Insert(index, control);
                _handNavigation.Add(control.Button, 0, index);
            }
            _handNavigation.SetPosition(control.Button, 0, index);
            control.Update(value, _model.SelectedCardId == value.Id,
                _model.CardInformation(value));
            // AttachCardActions returns early when the card's stamp is unchanged, so this costs
            // little on most passes.
            AttachCardActions(value, control.Button);
        }
        _handNavigation.Refresh();
    }

    /// <summary>
    /// Used when the view disappears: removes every card from navigation and the hand row, then
    /// disposes all card menus.
    /// </summary>
    private void ClearCards()
    {
        foreach (var card in _cards.Values) _handNavigation.Remove(card.Button);
        _cards.Clear();
        _hand.Clear();
        foreach (var binding in _cardActions.Values) binding.Actions.Dispose();
        _cardActions.Clear();
    }

    /// <summary>
    /// Changes to any of version, selected card or CanPlay invalidate every token and card menu.
    /// For example, version 12, card 5 and CanPlay true give "12:5:True".
    /// </summary>
    private string MenuStamp => $"{_model.Version}:" +
        $"{_model.SelectedCardId}:{_model.CanPlay}";

    /// <summary>
    /// Rebuilds a token's menu only when the stamp plus its piece label differs from the one it was
    /// built with.
    /// </summary>
    private void UpdateBoardAccessibilityActions()
    {
        var view = _model.View;
        if (view == null) return;
        var stamp = MenuStamp;
        foreach (var token in view.Tokens)
        {
            if (!_tokens.TryGetValue(token.Id, out var control)) continue;
            var id = token.Id;
            var piece = _model.PieceLabel(id);
            var value = stamp + piece;
            if (_tokenActions.TryGetValue(id, out var binding)
                && binding.Stamp == value) continue;
            // When no entry exists, TryGetValue leaves the tuple at its default with a null
            // Actions, so the null-conditional skips disposal the first time.
            binding.Actions?.Dispose();
            _tokenActions[id] = (value,
                new PieceAccessibilityActions(control,
                [
                    .. Actions(id),
                    (L.Jackaroo_Menu_Around, () => Around(id)),
                    (L.Jackaroo_Menu_PieceList, OpenPieceList),
                    (L.Jackaroo_Menu_NextPiece, () => FocusToken(id / 4 * 4 + (id % 4 + 1) % 4)),
                    (L.Jackaroo_Menu_PreviousPiece, () => FocusToken(id / 4 * 4 + (id % 4 + 3) % 4)),
                    (L.Jackaroo_Menu_ToHand, FocusSelectedCard)
                ])
                { MenuTitle = piece });
        }
    }

    /// <summary>
    /// Builds a card's action menu from the legal plays of that card, and only when CanPlay. The
    /// version is captured now, so a choice made later is tagged with the state the menu was built
    /// for. Without a view, the player count falls back to 4.
    /// </summary>
    private void AttachCardActions(JackarooCardView card, Button button)
    {
        var value = MenuStamp + _model.CardInformation(card);
        if (_cardActions.TryGetValue(card.Id, out var binding)
            && binding.Stamp == value) return;
        binding.Actions?.Dispose();
        var version = _model.Version;
        var count = _model.View?.PlayerCount ?? 4;
        var plays = _model.CanPlay
            ? _model.View.LegalPlays.Where(play => play.CardId == card.Id).ToArray()
            : [];
        var items = new List<(string Label, Func<bool> Invoke)>();
        // Plays with a negative Token do not target a piece, so each gets its own entry.
        foreach (var play in plays.Where(play => play.Token < 0))
            items.Add((_model.DescribePlay(play, false),
                () => Play(play, version)));
        // Plays are grouped by target token. One play becomes a direct entry, while several
        // collapse into one entry that opens a chooser. For example, plays on tokens 2, 2 and 5
        // give a chooser for piece 2 and a direct play for 5.
        foreach (var group in plays.Where(play => play.Token >= 0).GroupBy(play => play.Token))
        {
            var group1 = group.ToArray();
            if (group1.Length == 1)
                items.Add((_model.DescribePlay(group1[0], false), () => Play(group1[0], version)));
            else
                items.Add((L.Jackaroo_Play_PieceMore(
                    Presentation.Services.JackarooText.Piece(group.Key, count),
                    group1.Length), ()
                    => { OpenChooser(_model.PieceLabel(group.Key), group1, version); return true; }));
        }
        items.Add((L.Jackaroo_Menu_Function, () => CardFunction(card)));
        // Math.Max keeps the jump on token 0 when ViewerSeat is negative.
        items.Add((L.Jackaroo_Menu_ToPieces, () => FocusToken(
            Math.Max(0, _model.ViewerSeat) * 4)));
        _cardActions[card.Id] = (value, new PieceAccessibilityActions(
            button, items.ToArray()) { MenuTitle = Presentation.Services.JackarooText.Card(card) });
    }

    /// <summary>
    /// Lists the plays for one token, grouped by card and then by kind. A Split or Swap kind with
    /// more than one play collapses into a single chooser entry; everything else is listed play by
    /// play. DescribePlay is passed true when no card is selected. For example, three splits and
    /// one move from card 7 give one chooser entry and one move entry.
    /// </summary>
    private (string Label, Func<bool> Invoke)[] Actions(int token)
    {
        var plays = _model.PlaysFor(token);
        var version = _model.Version;
        var noCard = !_model.SelectedCardId.HasValue;
        var result = new List<(string Label, Func<bool> Invoke)>();
        foreach (var cardGroup in plays.GroupBy(play => play.CardId))
        {
            foreach (var kindGroup in cardGroup.GroupBy(play => play.Kind))
            {
                var group = kindGroup.ToArray();
                if (group.Length > 1 && kindGroup.Key is
                    JackarooPlayKind.Split or JackarooPlayKind.Swap)
                    result.Add((kindGroup.Key == JackarooPlayKind.Split
                        ? L.Jackaroo_Play_SplitMore(
                            Presentation.Services.JackarooText.Card(cardGroup.Key))
                        : L.Jackaroo_Play_SwapMore(
                            Presentation.Services.JackarooText.Card(cardGroup.Key)),
                        () => { OpenChooser(_model.PieceLabel(token),
                            group, version); return true; }));
                else foreach (var play in group)
                        result.Add((_model.DescribePlay(play, noCard),
                            () => Play(play, version)));
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Returns false while hidden, so the calling menu sees the action as not performed.
    /// </summary>
    private bool Around(int id)
    {
        if (!_visible) return false;
        Announce(_model.Surroundings(id));
        return true;
    }

    private bool CardFunction(JackarooCardView card)
    {
        if (!_visible) return false;
        Announce(_model.CardFunction(card));
        return true;
    }

    /// <summary>
    /// Dispatched so the play runs after the menu callback has returned. It carries the version the
    /// menu was built with.
    /// </summary>
    private bool Play(JackarooPlay value, long version)
    {
        if (!_visible) return false;
        Dispatcher.Dispatch(()
            => _ = _model.ChoosePlayAsync(value, version));
        return true;
    }

    /// <summary>
    /// Shows one action sheet for a group of plays. The sheet returns the chosen label, or the
    /// cancel text or null, so IndexOf yields -1 on cancel. When two descriptions are identical,
    /// IndexOf picks the first matching play.
    /// </summary>
    private async Task OpenChooser(string title, JackarooPlay[] plays, long version)
    {
        if (_choosingPlay || !_visible || plays.Length == 0) return;
        _choosingPlay = true;
        Func<Task>? choose = null;
        try
        {
            var labels = plays.Select(value => _model.DescribePlay(value, false))
                .ToArray();
            var answer = await DisplayActionSheetAsync(title,
                L.Common_Cancel, null, labels);
            var index = Array.IndexOf(labels, answer);
            // The play runs after finally has cleared _choosingPlay. Failures are logged and
            // nothing is played.
            if (index >= 0) choose = () => _model.ChoosePlayAsync(plays[index], version);
        }
        catch (Exception error)
        {
            AppFaultLog.Record("Jackaroo choice closed", error);
            return;
        }
        finally { _choosingPlay = false; }
        if (choose != null && _visible) await choose();
    }

    /// <summary>
    /// Handles a tap on a token.
    /// </summary>
    private void Select(int id)
    {
        if (!_model.IsCurrentSession || _choosingPlay) return;
        var plays = _model.PlaysFor(id);
        // A token without plays shows the blocked reason for 4.5 seconds and speaks it.
        if (plays.Count == 0)
        {
            var blocked = _model.MoveBlocked();
            _status.Show(blocked, 4500);
            Announce(blocked);
            return;
        }
        // With a card selected and exactly one play for this token, the play is made at once.
        if (_model.SelectedCardId != null && plays.Count == 1)
        {
            _ = _model.ChoosePlayAsync(plays[0], _model.Version);
            return;
        }
        // With a card selected and several plays, the token narrows the picker, and the menu below
        // opens as well.
        if (_model.SelectedCardId != null)
        {
            _selectedToken = id;
            UpdateSelection();
            _board.Invalidate();
        }
        _ = OpenPieceMenuAsync(id);
    }

    /// <summary>
    /// Opens the piece's action list as a sheet and runs the chosen entry.
    /// </summary>
    private async Task OpenPieceMenuAsync(int id)
    {
        var items = Actions(id);
        if (_choosingPlay || items.Length == 0) return;
        _choosingPlay = true;
        Func<bool>? invoke = null;
        try
        {
            var labels = items.Select(item => item.Label).ToArray();
            var answer = await DisplayActionSheetAsync(_model.PieceLabel(id),
                L.Common_Cancel, null, labels);
            var index = Array.IndexOf(labels, answer);
            if (index >= 0) invoke = items[index].Invoke;
        }
        catch (Exception error)
        {
            AppFaultLog.Record("Jackaroo piece menu closed", error);
            return;
        }
        finally { _choosingPlay = false; }
        // Invoked only after finally has reset _choosingPlay. A chosen chooser entry calls
        // OpenChooser, which would return at once if the flag were still set.
        if (_visible) invoke?.Invoke();
    }

    /// <summary>
    /// Clears the token filter and the model's selection, then empties the picker and redraws the
    /// board highlight.
    /// </summary>
    private void ClearSelection()
    {
        _selectedToken = null;
        _model.ClearSelection();
        _plays = [];
        UpdateSelection();
        _board.Invalidate();
    }

    private void UpdateSelection()
    {
        // The selected card is looked up in the current hand, so a selection whose card has left
        // the hand counts as none.
        var card = _model.Hand.FirstOrDefault(item => item.Id == _model.SelectedCardId);
        _plays = card is null ? [] : _model.LegalPlays
            .Where(play => play.CardId == card.Id && (_selectedToken is null || play.Token == _selectedToken)).ToArray();
        _choosing = true;
        _choice.ItemsSource = _plays.Select(play => _model.DescribePlay(play, false)).ToArray();
        // A single remaining play is preselected, so the player can press Play directly.
        _choice.SelectedIndex = _plays.Length == 1 ? 0 : -1;
        _choosing = false;
        var name = card is null ? "" : Presentation.Services.JackarooText.Card(card);
        // The text is empty without a card, and otherwise reports no plays, discard only, or a
        // choice to make.
        _selection.Text = card is null ? "" : _plays.Length == 0 ? L.Jackaroo_Page_Selection_None(name)
            : _plays.All(play => play.Kind == JackarooPlayKind.Discard) ? L.Jackaroo_Page_Selection_Discard(name)
            : L.Jackaroo_Page_Selection_Choose(name);
        UpdatePlayButton();
    }

    private void UpdatePlayButton()
    {
        // SelectedIndex may be -1 or point past a shorter _plays, so it is bounds-checked before
        // indexing.
        var chosen = _choice.SelectedIndex >= 0
            && _choice.SelectedIndex < _plays.Length;
        _playButton.IsEnabled = _model.CanPlay && chosen;
        SemanticProperties.SetDescription(_playButton,
            chosen ? L.Jackaroo_Page_PlayDescription(
                _model.DescribePlay(_plays[_choice.SelectedIndex], false))
                : L.Jackaroo_Page_PlayChosen);
    }

    /// <summary>
    /// Rechecks the picker index, because the selection may have changed between tap and call.
    /// </summary>
    private async Task PlayAsync()
    {
        if (_choice.SelectedIndex < 0 || _choice.SelectedIndex >= _plays.Length)
            return;
        await _model.PlayAsync(_plays[_choice.SelectedIndex]);
    }

    /// <summary>
    /// Returns false unless the page is visible, its window running, the session current and a view
    /// present. The browser is built once and reuses the same callbacks on later opens.
    /// </summary>
    private bool OpenPieceList()
    {
        if (!_visible || _windowStopped || !_model.IsCurrentSession
            || _model.View == null) return false;
        _pieceBrowser ??= new GamePieceList(_overlayHost, _gameContent,
            () => _visible && !_windowStopped && _model.IsCurrentSession
                && _model.View != null,
            Items, () => FocusSelectedCard(), () => Height, Presentation.GameIds.Jackaroo,
            new GamePieceListLabels(L.Jackaroo_List_Title,
                L.Jackaroo_List_Close, L.Jackaroo_Menu_NextPiece,
                L.Jackaroo_Menu_PreviousPiece, L.Jackaroo_Menu_ToHand));
        return _pieceBrowser.Open();
    }

    /// <summary>
    /// Builds one list entry per model token. The stamp lets the list detect stale entries, and
    /// each entry carries the token's menu actions plus Around.
    /// </summary>
    private IReadOnlyList<GamePieceListItem> Items()
    {
        var stamp = MenuStamp;
        var count = _model.View.PlayerCount;
        return _model.Tokens.Select(token =>
        {
            var id = token.Id;
            return new GamePieceListItem(id.ToString(),
                Presentation.Services.JackarooText.ColourName(token.Player, count),
                _model.PieceLabel(id), stamp,
                [.. Actions(id), (L.Jackaroo_Menu_Around, () => Around(id))],
                _model.PieceInformation(id));
        }).ToArray();
    }

    /// <summary>
    /// Does nothing before the piece list has been created.
    /// </summary>
    private void RefreshPieceList()
        => _pieceBrowser?.Refresh();

    private void CloseList(bool focus = true)
        => _pieceBrowser?.Close(focus);

    /// <summary>
    /// Returns true when it closed the piece list, and false so the caller can handle back itself.
    /// </summary>
    internal bool GoBack()
    {
        if (!PieceListOpen) return false;
        CloseList();
        return true;
    }

    /// <summary>
    /// Returns false for an unknown token id.
    /// </summary>
    private bool FocusToken(int id)
        => _tokens.TryGetValue(id, out var button)
           && GrantFocus(button, _boardNavigation);

    /// <summary>
    /// Focuses the selected card, falling back to the first hand card that has a control.
    /// </summary>
    private bool FocusSelectedCard()
    {
        var control = _model.SelectedCardId is int id
                      && _cards.TryGetValue(id, out var selected)
            ? selected : _model.Hand.Select(CardControlFor)
                          .FirstOrDefault(control => control != null);
        return control != null && GrantFocus(control.Button, _handNavigation, _handScroll);
    }

    /// <summary>
    /// Returns true once a focus move is queued, not when focus lands. The page state is checked
    /// again after dispatch and after scrolling, because the page can hide while the scrolls are
    /// awaited.
    /// </summary>
    private bool GrantFocus(Button button,
        GameNavigationGroup group, ScrollView? row = null)
    {
        if (!_visible || !_model.IsCurrentSession || !_play.IsVisible
            || !button.IsVisible) return false;
        Dispatcher.Dispatch(async () =>
        {
            try
            {
                if (!_visible || !_model.IsCurrentSession
                    || !_play.IsVisible || !button.IsVisible) return;
                // The hand row is scrolled first so the card is inside its own viewport, then the
                // outer scroll brings the row on screen.
                if (row != null)
                    await row.ScrollToAsync(button, ScrollToPosition.MakeVisible, false);
                await _playScroll.ScrollToAsync(button,
                    ScrollToPosition.MakeVisible, false);
                if (!_visible || !_model.IsCurrentSession
                    || !button.IsVisible) return;
                group.Remember(button);
                ModalAccessibilityScope.Focus(button);
            }
            catch (Exception error)
            {
                // Failures are logged and, while the page is visible, spoken so the user knows
                // focus did not move.
                AppFaultLog.Record("Jackaroo focus move failed", error);
                if (_visible) Announce(L.Jackaroo_Focus_Failed);
            }
        });
        return true;
    }

    /// <summary>
    /// Sizes the board as a square that fits the width and the remaining height.
    /// </summary>
    private void LayoutBoard()
    {
        var width = _playScroll.Width > 0 ? _playScroll.Width : Width;
        // Returns early until a usable width exists, including infinite or NaN values during early
        // layout.
        if (!double.IsFinite(width) || width <= 32) return;
        // The width is capped at 600, less 12 for the 6-unit side padding. A 400-unit viewport
        // gives fit 388.
        var fit = Math.Min(600, width - 12);
        // The viewport height is only sampled while the sheet is closed, since an open sheet takes
        // height from row 2.
        if (!_sheet.IsOpen && _playScroll.Height > 0) _visibleHeight = _playScroll.Height;
        var measured = _play.Children.OfType<View>()
            .Where(view => view != _boardArea && view.IsVisible).ToArray();
        // Other rows count only when visible, each with one Spacing, plus the scroll's vertical
        // padding.
        var others = measured.Sum(view => view.Height)
                     + _play.Spacing * measured.Length + _playScroll.Padding.VerticalThickness;
        var side = (float)GameViewportLayout.FitToHeight(
            fit, _visibleHeight, others, 220);
        _play.WidthRequest = fit;
        _boardArea.HorizontalOptions = LayoutOptions.Center;
        // Changes under half a unit are ignored. Resizing the board raises SizeChanged on _play,
        // which calls back into this method, and this check ends that loop.
        if (Math.Abs(_side - side) < 0.5 && Math.Abs(_boardArea.HeightRequest - side) < 0.5) return;
        _side = side;
        _boardArea.WidthRequest = _side;
        _boardArea.HeightRequest = _side;
        AbsoluteLayout.SetLayoutBounds(
            _board, new Rect(0, 0, _side, _side));
        UpdateTokenPositions();
        _board.Invalidate();
    }

    /// <summary>
    /// Places each token button over its drawn token.
    /// </summary>
    private void UpdateTokenPositions()
    {
        var positions = JackarooBoardDrawable.Positions(
            _model.View, _side);
        foreach (var placement in positions)
        {
            if (!_tokens.TryGetValue(placement.Token.Id, out var control)) continue;
            // Distance from this token's centre to its nearest neighbour. A board with one token
            // falls back to 44.
            var spacing = positions.Where(other => other.Token.Id
                    != placement.Token.Id)
                .Select(other => Math.Sqrt(Math.Pow(other.Centre.X - placement.Centre.X, 2)
                                           + Math.Pow(other.Centre.Y - placement.Centre.Y, 2)))
                .DefaultIfEmpty(44).Min();
            // Hit areas grow towards 44 units but stay within 94% of the nearest neighbour's
            // distance, and never shrink below the drawn diameter. A nearest neighbour at 30 with
            // diameter 20 gives 28.2.
            var divisor = Math.Max(placement.Diameter, Math.Min(44, spacing * .94));
            AbsoluteLayout.SetLayoutBounds(control,
                new Rect(placement.Centre.X - divisor / 2, placement.Centre.Y - divisor / 2,
                    divisor, divisor));
            // Navigation order follows the screen: row from Y and column from X, both scaled by
            // 10, so 0.1-unit differences still order the tokens.
            _boardNavigation.SetPosition(control, (int)(placement.Centre.Y * 10),
                (int)(placement.Centre.X * 10));
        }
        _boardNavigation.Refresh();
    }

    private CardControl? CardControlFor(JackarooCardView view)
        => _cards.GetValueOrDefault(view.Id);

    /// <summary>
    /// The push is wrapped because an exception escaping an async void method would be raised on
    /// the UI context.
    /// </summary>
    private async void OpenStore()
    {
        _sheet.Close(false);
        try
        {
            await Navigation.PushAsync(new StorePage());
        }
        catch (Exception error)
        {
            AppFaultLog.Record("Jackaroo store failed to open", error);
        }
    }

    /// <summary>
    /// An open piece list takes the back request first. Otherwise the model handles the leave.
    /// </summary>
    private void RequestBack()
    {
        if (PieceListOpen)
        {
            CloseList();
            return;
        }
        _ = _model.LeaveAsync();
    }

    /// <summary>
    /// Passes the text through TableSpeech before speaking.
    /// </summary>
    private void Announce(string text)
        => Speak(TableSpeech.SpeechText(_model, text, false, false));

    private void Speak(string text)
    {
        // Speech is dropped while the page is hidden or its window stopped.
        if (!_visible || _windowStopped) return;
        // Sounds are told to yield to this text before it is spoken.
        _audio.Sounds.GiveSpeechPriority(text);
        GameInteractionSession.Speak(text);
        SemanticScreenReader.Default.Announce(text);
    }

    /// <summary>
    /// Both view models re-check the account. Audio stops when this page no longer belongs to the
    /// signed-in viewer.
    /// </summary>
    private void OnAccountChanged()
    {
        _model.AccountChanged();
        _communication.AccountChanged();
        if (!_model.IsCurrentSession) _audio.Stop();
    }

    private void UpdatePlayerVoices()
    {
        foreach (var participant in _communication.Binding.Players)
        {
            if (!_seats.TryGetValue(participant.SeatIndex, out var seat)) continue;
            // Voice state is cleared when the session is no longer current, and a player without a
            // matching peer gets null.
            seat.UpdateVoice(_model.IsCurrentSession
                ? _communication.Voice.Peers.FirstOrDefault(
                    peer => peer.PlayerId == participant.PlayerId)?.StateText
                : null);
        }
    }

    /// <summary>
    /// _visible is set before the awaits so events during preparation already count the page as
    /// shown.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += OnAccountChanged;
        if (Shell.Current is { } shell) shell.Navigating += OnShellNavigating;
        if (Window is { } window)
        {
            _voiceWindow = window;
            window.Stopped += OnWindowStopped;
            window.Resumed += OnWindowResumed;
            window.Destroying += OnWindowDestroying;
        }
        await _audio.Sounds.PrepareAsync();
        // Sound preparation can outlast the page, so state is checked again before entering the
        // model.
        if (!_visible || _windowStopped) return;
        _model.Enter();
        RenderCore();
        // Waits for any earlier deactivation so communication is not activated over a stop that is
        // still running.
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession)
            _communication.Activate();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        _navigationReady = true;
    }

    /// <summary>
    /// Steps run in order: interception and the list close first, then _visible is cleared so
    /// queued renders, speech and sounds stop. Events are unsubscribed from the same window
    /// captured on appearing, and communication stops before the model leaves.
    /// </summary>
    protected override void OnDisappearing()
    {
        _navigationReady = false;
        CloseList(false);
        _visible = false;
        _audio.Stop();
        OnlineServices.Current.Changed -= OnAccountChanged;
        if (Shell.Current is { } shell) shell.Navigating -= OnShellNavigating;
        if (_voiceWindow is { } window)
        {
            window.Stopped -= OnWindowStopped;
            window.Resumed -= OnWindowResumed;
            window.Destroying -= OnWindowDestroying;
            _voiceWindow = null;
        }
        foreach (var seat in _seats.Values) seat.ClearReaction();
        StopCommunication();
        _model.Leave();
        base.OnDisappearing();
    }

    /// <summary>
    /// Each stop is chained onto the previous ones, so an await on _communicationStop waits for all
    /// of them.
    /// </summary>
    private void StopCommunication()
        => _communicationStop = Task.WhenAll(_communicationStop,
            _communication.DeactivateAsync());

    /// <summary>
    /// Unlike disappearing, this keeps _visible and the event subscriptions so OnWindowResumed can
    /// restore play.
    /// </summary>
    private void OnWindowStopped(object? sender, EventArgs e)
    {
        _windowStopped = true;
        CloseList(false);
        _audio.Stop();
        _model.Leave();
        StopCommunication();
    }

    private async void OnWindowResumed(object? sender, EventArgs e)
    {
        _windowStopped = false;
        // The model is entered again only if the page is still shown. Communication waits for
        // pending stops, as in OnAppearing.
        if (_visible) _model.Enter();
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession)
            _communication.Activate();
    }

    /// <summary>
    /// Marks the page hidden and stopped before disposing, so no callback acts on a closing window.
    /// </summary>
    private async void OnWindowDestroying(object? sender, EventArgs e)
    {
        _visible = false;
        _windowStopped = true;
        await DisposeVoiceAsync();
    }

    private Task DisposeVoiceAsync()
        => _voiceDisposal ??= DisposeVoiceCoreAsync();

    /// <summary>
    /// Voice is disposed only after every queued communication stop has finished.
    /// </summary>
    private async Task DisposeVoiceCoreAsync()
    {
        _audio.Dispose();
        StopCommunication();
        await _communicationStop;
        await _voice.DisposeAsync();
    }

    /// <summary>
    /// While the page is still in the navigation stack, another page was pushed over it and nothing
    /// is torn down. Only once it is removed are the menus and voice disposed.
    /// </summary>
    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        if (Navigation.NavigationStack.Contains(this)) return;
        foreach (var binding in _tokenActions.Values) binding.Actions.Dispose();
        _tokenActions.Clear();
        foreach (var binding in _cardActions.Values) binding.Actions.Dispose();
        _cardActions.Clear();
        await DisposeVoiceAsync();
    }

    private void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Pushes such as the store pass through. Nothing is intercepted before NavigatedTo, during
        // Leave's own pop, while hidden, or when the navigation cannot be cancelled.
        if (e.Source == ShellNavigationSource.Push || !_navigationReady
            || _allowLeave || !_visible || !e.CanCancel) return;
        // A pop that collapses the communication panel is consumed by that collapse.
        if ((e.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot)
            && TableCommunicationPanel.TryCollapse(this))
        {
            e.Cancel();
            return;
        }
        // Any other navigation away is cancelled and sent through RequestBack, so the model
        // decides how to leave.
        e.Cancel();
        RequestBack();
    }

    /// <summary>
    /// Priority: collapse the communication panel, then close the piece list, then let Leave's pop
    /// through, and otherwise ask the model to leave. Returning true consumes the back press.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (TableCommunicationPanel.TryCollapse(this)) return true;
        if (PieceListOpen)
        {
            CloseList();
            return true;
        }
        if (_allowLeave) return base.OnBackButtonPressed();
        _ = _model.LeaveAsync();
        return true;
    }

    /// <summary>
    /// Ignored while hidden or already leaving. The flags let this pop past the navigation
    /// interceptors and are cleared in finally even if the pop throws.
    /// </summary>
    private async void Leave()
    {
        if (!_visible || _leaving) return;
        _allowLeave = true;
        _leaving = true;
        try { await Navigation.PopAsync(); }
        finally { _allowLeave = false; _leaving = false; }
    }

    /// <summary>
    /// Builds the transparent overlay button used for tokens and cards.
    /// </summary>
    private static Button Control(string id)
    {
        var button = new Button
        {
            AutomationId = id, Text = "", Padding = 0, MinimumWidthRequest = 0,
            MinimumHeightRequest = 0, BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent, BorderWidth = 0, CornerRadius = 8
        };
        // States with no setters replace any style-defined visual states, so pressing, hovering or
        // focusing does not restyle the button. The highlights are drawn by the GraphicsViews
        // instead.
        var group = new VisualStateGroup { Name = "CommonStates" };
        foreach (var value in new[]
                 {
                     "Normal", "Disabled", "Pressed", "PointerOver",
                     "Focused"
                 })
            group.States.Add(new VisualState { Name = value });
        VisualStateManager.SetVisualStateGroups(button,
            new VisualStateGroupList { group });
        return button;
    }

    /// <summary>
    /// A 61 by 88 card: drawn art with a transparent button on top. The drawable reads the card,
    /// the selection and the button focus through closures, so Update only stores values and
    /// invalidates.
    /// </summary>
    private sealed class CardControl : Grid
    {
        public Button Button { get; }
        private JackarooCardView _card;
        private bool _selected;
        private readonly GraphicsView _art;

        public CardControl(JackarooCardView card, Action select)
        {
            _card = card;
            WidthRequest = 61;
            HeightRequest = 88;
            Button = Control("Jackaroo.Card" + card.Id);
            Button.Clicked += (_, _) => select();
            _art = new GraphicsView
            {
                InputTransparent = true,
                Drawable = new JackarooCardDrawable(() => _card,
                    () => _selected, () => Button.IsFocused)
            };
            AutomationProperties.SetIsInAccessibleTree(_art, false);
            Add(_art);
            Add(Button);
            Button.Focused += (_, _) => _art.Invalidate();
            Button.Unfocused += (_, _) => _art.Invalidate();
        }

        public void Update(JackarooCardView card, bool selected, string name)
        {
            _card = card;
            _selected = selected;
            // A selected card is lifted by 3 units.
            TranslationY = selected ? -3 : 0;
            SemanticProperties.SetDescription(Button,
                name);
            _art.Invalidate();
        }
    }
}
