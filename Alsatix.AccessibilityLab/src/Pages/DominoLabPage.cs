/*
 * Builds and drives the Domino table page: the constructor assembles the table surface, opponent
 * docks, hand rack, end-choice card and options sheet around a DominoViewModel, then listens to
 * its events. View-model property changes are coalesced into one Render per dispatch, and Render
 * rebuilds seats, hand buttons, chain buttons and standings only when the view object itself
 * changes. Layout runs in two passes: LayoutSeats sizes the seat grid and arena row, LayoutBoard
 * places chain and hand buttons and repaints the tile artwork, and FitArena recomputes the arena
 * height from measured siblings after size changes. OnAppearing and OnDisappearing pair
 * subscriptions, timers and activation, while window stop/resume and shell navigation events gate
 * sound, speech and leaving. Focus is tracked across re-renders so a played or hidden focused
 * control hands focus to a sensible neighbour.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;
using DominoGameStatus = Alsatix.Presentation.DominoStatus;

namespace Alsatix.AccessibilityLab.Pages;

// Native seating, table speech, ending choices, and game navigation keep Domino in its own surface.
#pragma warning disable ALSATIX004
public sealed partial class DominoLabPage : ClubPage
{
    /// <summary>
    /// Set only for the duration of LeaveTable's pop, so OnShellNavigating and OnBackButtonPressed
    /// let that one navigation through instead of asking to confirm.
    /// </summary>
    bool _allowLeave;
    readonly DominoViewModel _vm;
    readonly DominoSoundPlayer _soundPlayer;
    /// <summary>
    /// True between the window's Stopped and Resumed events; speech, sounds and activation after
    /// the sound-preparation await are suppressed while set.
    /// </summary>
    bool _stopped;
    /// <summary>
    /// True only for a practice table until its first completed OnAppearing, so the deal sound
    /// plays once.
    /// </summary>
    bool _initialDeal;
    readonly TableVoiceViewModel? _voice;
    readonly TableCommunicationViewModel? _communication;
    readonly TableVoiceService? _voiceService;
    readonly TableTopBar _top;
    readonly TableOptionsSheet _sheet;
    readonly TableFinishExit? _finish;
    readonly ScrollView _pageScroll;
    /// <summary>
    /// Remembers the window whose Stopped, Resumed and Destroying events were subscribed, so
    /// OnDisappearing unsubscribes from that same window.
    /// </summary>
    Window? _voiceWindow;
    /// <summary>
    /// Last DominoView instance fully rendered; Render compares by reference and skips the
    /// expensive seat, hand, board and standings sync when unchanged.
    /// </summary>
    DominoView? _renderedView;
    readonly Button _retryOnline;
    readonly GameNavigationGroup _navigation;
    readonly LabAnnouncements _announcements;
    readonly DominoChainReading _chainReading;
    readonly Grid _playLayout;
    readonly AbsoluteLayout _chain;
    readonly Grid _hand;
    readonly Grid _handFrame;
    readonly DominoTileArtwork _chainPainter;
    readonly DominoTileArtwork _handPainter;
    readonly GraphicsView _chainArtwork;
    readonly GraphicsView _handArtwork;
    readonly ScrollView _chainViewport;
    readonly ContentView _trainingNewGameSlot;
    readonly ContentView _resultNewGameSlot;
    readonly VerticalStackLayout _turnActions;
    readonly PlayerSeatView _selfSeat;
    readonly Grid _chainFrame;
    readonly Grid _ends;
    /// <summary>
    /// Hand tile buttons keyed by tile id, kept in step with View.Hand by SyncHand.
    /// </summary>
    readonly Dictionary<int, Button> _handButtons = [];
    readonly Dictionary<int, (string TileText, PieceAccessibilityActions Actions)> _handPlayActions = [];
    readonly Dictionary<DominoEnd, Button> _branchEnds = [];
    /// <summary>
    /// Chain tile buttons keyed by tile id, kept in step with View.Board by SyncBoard.
    /// </summary>
    readonly Dictionary<int, Button> _boardButtons = [];
    readonly Dictionary<Guid, PlayerSeatView> _seats = [];
    readonly Dictionary<Guid, Grid> _opponentDocks = [];
    readonly Dictionary<Guid, DominoOpponentHandView> _opponentHands = [];
    /// <summary>
    /// Spoken seat position (opposite, right or left) per opponent, fixed at construction from
    /// seating order.
    /// </summary>
    readonly Dictionary<Guid, string> _opponentPositions = [];
    readonly GamePieceDrag _pieceDrag;
    readonly Grid _seatLayout;
    readonly TableStatusLine _status;
    readonly Label _roundBadge, _roundInfo, _emptyBoard, _handInfo, _resultTitle, _resultNote, _nextRound;
    IDispatcherTimer? _countdown;
    readonly Grid _standings;
    readonly Border _resultCard, _tableSurface, _dock, _handRack, _choiceCard;
    readonly Grid _tableHeading, _table, _dockBar;
    readonly VerticalStackLayout _play;
    MatchClockPanel? _clock;
    readonly Button _left, _right, _draw, _pass, _ready, _newGame, _zoom, _options, _suggest, _cancelSelection;
    /// <summary>
    /// _dockLit caches whether the dock border is currently gold, so the stroke is reassigned only
    /// when the own-turn state flips.
    /// </summary>
    bool _largeTiles, _visible, _dockLit;
    /// <summary>
    /// _contentWidth is the page width minus horizontal page padding; _seatWidth and _arenaHeight
    /// are the values LayoutSeats last applied, used to skip identical re-layouts.
    /// </summary>
    double _contentWidth, _seatWidth, _arenaHeight;
    /// <summary>
    /// Arena height computed by FitArena from measured space; null until the first successful fit,
    /// in which case LayoutSeats falls back to GameViewportLayout.DominoArenaHeight.
    /// </summary>
    double? _fitArena;
    /// <summary>
    /// Tallest side-seat and top-seat dock heights seen so far; they only ever grow, so the arena
    /// does not oscillate when docks shrink between turns.
    /// </summary>
    double _sideSeats, _topSeats;
    /// <summary>
    /// Height reserved under the chain for the second row of Up/Down end buttons on all-fives
    /// tables with normal-size tiles.
    /// </summary>
    const double ChoiceSecondRow = 62;
    /// <summary>
    /// Position of a focused hand button that disappeared; RestoreFocus consumes it to move focus
    /// to a neighbour, ready or new-game button.
    /// </summary>
    int? _removedFocusedHandIndex;
    /// <summary>
    /// _fitQueued and _renderQueued coalesce repeated requests into one dispatched call each;
    /// _navigationReady blocks back-navigation interception until OnNavigatedTo has run.
    /// </summary>
    bool _fitQueued, _navigationReady, _renderQueued;

    DominoView View => _vm.View;

    public DominoLabPage(int playerCount, PlatformSession? online, string id)
        : base(online is null ? L.DominoTable_PracticeTitle : L.DominoTable_OnlineTitle)
    {
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this);
        var viewer = online?.Snapshot?.View.ViewerId;
        // The session counts as current only while the platform passed in is still the active one
        // and the viewer id still matches the signed-in player.
        bool Current() => online == OnlineServices.Current.Platform && viewer == OnlineServices.Current.Player?.PlayerId;
        _vm = new DominoViewModel(new PageDialogs(this), playerCount, online, Current, MainThread.BeginInvokeOnMainThread,
            controlHelp: GameControlHelp.Domino, manualDraw: DominoInputPreferences.ManualDraw);
        BindingContext = _vm;
        // Only practice tables play the deal sound on first appearance; online tables arrive
        // mid-game from a snapshot.
        _initialDeal = online is null;
        _soundPlayer = new DominoSoundPlayer();
        // The view model plays domino sounds through this page's player, so stopping or disposing
        // the player here silences game audio too.
        _vm.PlayDominoAsync = _soundPlayer.PlayAsync;
        _announcements = new LabAnnouncements();
        _chainReading = new DominoChainReading();
        _pieceDrag = new GamePieceDrag();
        _status = new TableStatusLine();
        _vm.Announcement += OnAnnouncement;
        // Alerts are shown in the status line only while the page is visible; alerts raised while
        // hidden are dropped.
        _vm.AlertRequested += text =>
        {
            if (_visible) _status.Show(text);
        };
        _vm.ClearChainRequested += () => _chainReading.Clear();
        _vm.FocusRequested += FocusTarget;
        _vm.LeaveRequested += LeaveTable;
        _vm.PlaybackFailed += error => AppFaultLog.Record(id + ".playback", error);
        _vm.PropertyChanged += OnViewModelPropertyChanged;
        if (online is not null)
        {
            _voiceService = new TableVoiceService(OnlineServices.Current);
            _communication = new TableCommunicationViewModel(online, _voiceService, Current, MainThread.BeginInvokeOnMainThread);
            _voice = _communication.Voice;
            _communication.AnnouncementRequested += Announce;
            // Reactions from opponents go to their seat; one from the perspective player goes to
            // the own seat; any other sender, or a hidden page, is ignored.
            _communication.ReactionReceived += reaction =>
            {
                if (_visible && _seats.TryGetValue(reaction.SenderId, out var seat)) seat.ShowReaction(reaction.ImageName);
                else if (_visible && reaction.SenderId == _vm.PerspectivePlayerId) _selfSeat!.ShowReaction(reaction.ImageName);
            };
            // Any voice state change refreshes every opponent seat's voice row.
            _voice.PropertyChanged += (_, _) => UpdateVoice();
        }

        // The navigation group treats either a selected hand tile or an open chain reading as a
        // selection, so cancel closes whichever applies, and number keys are routed to
        // StepChainReading.
        _navigation = new GameNavigationGroup(CancelSelection)
        {
            HasSelection = () => _vm.SelectedTileId is not null || _chainReading.TileId is not null,
            NumberPressed = StepChainReading
        };
        _sheet = new TableOptionsSheet(id, _communication);
        // The options button toggles the sheet anchored to the top bar's own button, which is why
        // _top is referenced inside its own constructor lambda.
        _top = new TableTopBar(Title, id, () => _ = _vm.RequestLeaveAsync(), () => _sheet.Toggle(_top!.OptionsButton));
        // Opening or closing the sheet changes the dock bar visibility, navigation order and
        // available height, so all three are refreshed; FitArena itself returns early while the
        // sheet is open.
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            UpdateDockBar();
            _navigation.Refresh();
            QueueFit();
        };
        _top.AddReadState(() => _vm.TableDescription, Announce);
        // Only online tables get the finish-and-exit handling; Render calls its Check on every
        // pass.
        _finish = online is null ? null : new TableFinishExit(this, () => _vm.Completed, () => _sheet.IsOpen, LeaveTable, _top);
        _pageScroll = PageScroll;

        // Command buttons get their enabled state from the bound command rather than a click
        // handler.
        _draw = CommandButton(L.DominoTable_DrawTile, id + ".Draw", _vm.DrawCommand, true);
        _pass = CommandButton(L.DominoTable_Pass, id + ".Pass", _vm.PassCommand, true);
        _turnActions = new VerticalStackLayout { Spacing = 6, Children = { _draw, _pass } };
        _ready = CommandButton(L.DominoTable_NextNow, id + ".Ready", _vm.ReadyCommand, true);
        _newGame = CommandButton(L.DominoTable_NewMatch, id + ".NewGame", _vm.NewGameCommand);
        _retryOnline = CommandButton(L.DominoTable_Reconnect, id + ".Retry", _vm.RetryCommand);
        _suggest = CommandButton(L.DominoTable_Suggest, id + ".Suggest", _vm.SuggestCommand);
        _options = CommandButton(L.Table_Options, id + ".Options", _vm.OptionsCommand);
        // Left and Right start with empty text because BindTexts later binds their localized
        // labels.
        _left = CommandButton(string.Empty, id + ".Left", _vm.PlayLeftCommand);
        _right = CommandButton(string.Empty, id + ".Right", _vm.PlayRightCommand);
        _cancelSelection = GameStyle.Button(L.DominoTable_ClearSelection, id + ".CancelSelection", CancelSelection, true);
        _zoom = GameStyle.Button(L.DominoTable_LargeSize, id + ".Zoom", ToggleZoom, true);
        _ends = new Grid { ColumnSpacing = 8, RowSpacing = 6 };
        _ends.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _ends.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _ends.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        _ends.Add(_left, 0, 0);
        _ends.Add(_right, 1, 0);
        // All-fives tables add a second row to the end grid with Up and Down branch buttons, Up in
        // column 0 and Down in column 1.
        if (_vm.AllFives)
        {
            _ends.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            foreach (var end in new[] { DominoEnd.Up, DominoEnd.Down })
            {
                var button = GameStyle.Button(L.DominoTable_End(DominoText.EndName(end)), id + "." + end, () => _ = _vm.PlayAsync(end), true);
                _branchEnds.Add(end, button);
                _ends.Add(button, end == DominoEnd.Up ? 0 : 1, 1);
            }
        }
        // Each end button is also a drop target for dragged hand tiles, so a drag onto it plays on
        // that end.
        AddDropTarget(_left, DominoEnd.Left);
        AddDropTarget(_right, DominoEnd.Right);
        foreach (var (end, button) in _branchEnds) AddDropTarget(button, end);

        _chainPainter = new DominoTileArtwork();
        _handPainter = new DominoTileArtwork();
        _chainArtwork = Artwork(_chainPainter);
        _handArtwork = Artwork(_handPainter);
        _chain = new AbsoluteLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
        _emptyBoard = GameStyle.Label(string.Empty, 15, GameStyle.OnFelt);
        _emptyBoard.HorizontalOptions = LayoutOptions.Center;
        _emptyBoard.VerticalOptions = LayoutOptions.Center;
        // The grid layers the painted chain artwork under the transparent tile buttons, with the
        // empty-board label on top.
        _chainFrame = new Grid { Children = { _chainArtwork, _chain, _emptyBoard } };
        // Scrolling starts disabled; LayoutBoard enables both directions when tiles are enlarged
        // or the chain outgrows the viewport.
        _chainViewport = new ScrollView { Content = _chainFrame, Orientation = ScrollOrientation.Neither };
        _hand = new Grid { ColumnSpacing = 4, RowSpacing = 4, Margin = new Thickness(4) };
        _handFrame = new Grid { Children = { _handArtwork, _hand } };
        _selfSeat = new PlayerSeatView(compact: true);
        _trainingNewGameSlot = new ContentView();
        _resultNewGameSlot = new ContentView();
        (_dock, _handRack, _dockBar, _choiceCard) = BuildDock();

        _seatLayout = new Grid { ColumnSpacing = 4, RowSpacing = 6 };
        _seatLayout.Add(_chainViewport);
        var sequence = 0;
        // Opponents are placed by seating order: with one opponent it sits across; with three, the
        // second sits across; otherwise the first is on the right and the rest on the left. For
        // three opponents that gives right, opposite, left.
        foreach (var seat in _vm.Seats)
        {
            var seatView = new PlayerSeatView(compact: true);
            var across = _vm.Seats.Count < 2 || (_vm.Seats.Count == 3 && sequence == 1);
            // The first argument is true exactly for side seats.
            var hand = new DominoOpponentHandView(!across, Announce);
            var dock = new Grid { RowSpacing = 2, Children = { seatView } };
            dock.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            dock.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            dock.Add(hand, 0, 1);
            _seats.Add(seat.Id, seatView);
            _opponentHands.Add(seat.Id, hand);
            _opponentDocks.Add(seat.Id, dock);
            _opponentPositions.Add(seat.Id, across ? L.DominoTable_Opposite : sequence == 0 ? L.DominoTable_RightSeat : L.DominoTable_LeftSeat);
            _seatLayout.Add(dock);
            sequence++;
        }

        _roundBadge = GameStyle.Label(string.Empty, 14, GameStyle.Gold, true);
        _roundInfo = GameStyle.Label(string.Empty, 14, GameStyle.OnFelt);
        _handInfo = GameStyle.Label(string.Empty, 14, GameStyle.OnFelt);
        _tableHeading = new Grid { ColumnSpacing = 8 };
        _tableHeading.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        _tableHeading.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _tableHeading.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        _tableHeading.Add(_roundBadge, 0, 0);
        _tableHeading.Add(_roundInfo, 1, 0);
        _tableHeading.Add(_trainingNewGameSlot, 2, 0);
        _table = new Grid { RowSpacing = 6 };
        _table.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        _table.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        _table.Add(_tableHeading, 0, 0);
        _table.Add(_seatLayout, 0, 1);
        _tableSurface = new Border { Content = _table, Padding = 8, StrokeThickness = 1,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(18) } };
        _play = new VerticalStackLayout { Spacing = 8 };
        // The match clock exists only for online tables and sits above the table surface.
        if (online is not null) _play.Add(_clock = new MatchClockPanel(this, online));
        _play.Add(_tableSurface);
        _play.Add(_handInfo);
        _playLayout = new Grid { Children = { _play } };

        _resultTitle = GameStyle.Title(string.Empty, 22);
        _resultNote = GameStyle.Label(string.Empty, 15);
        _nextRound = GameStyle.Label(string.Empty, 14, GameStyle.Teal, true);
        _standings = new Grid { ColumnSpacing = 12, RowSpacing = 4 };
        _standings.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _standings.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        _standings.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        _resultCard = GameStyle.Surface(new VerticalStackLayout { Spacing = 8,
            Children = { _resultTitle, _resultNote, _standings, _nextRound, _ready } }, padding: 14);

        Body.Spacing = 8;
        Body.Add(_status);
        Body.Add(_playLayout);
        Body.Add(_resultCard);
        Body.Add(_retryOnline);
        BindTexts();
        // Ready and New game report visibility and enabled changes so focus can follow them when
        // one hides or becomes usable.
        foreach (var button in new[] { _ready, _newGame })
        {
            button.PropertyChanged += OnButtonPropertyChanged;
            button.PropertyChanging += OnButtonPropertyChanging;
        }

        _sheet.AddGameItem(_zoom);
        // Hints are offered only at practice tables.
        if (!_vm.IsOnline) _sheet.AddGameItem(_suggest);
        _sheet.AddGameItem(_options);
        _sheet.AddGameItem(new GameSoundToggle(_soundPlayer.Sounds, id + ".Sounds", L.DominoTable_Sounds));
        // Store and Withdraw appear only for seated online players, not spectators or practice.
        if (online is not null && !_vm.IsSpectator)
            _sheet.AddGameItem(GameStyle.Button(L.DominoTable_Store, id + ".Store", OpenStore, true));
        _sheet.AddRules(L.DominoTable_Rules, L.Domino_Rules);
        if (online is not null && !_vm.IsSpectator)
        {
            var withdraw = CommandButton(L.DominoTable_Withdraw, id + ".Withdraw", _vm.WithdrawCommand);
            withdraw.SetBinding(VisualElement.IsVisibleProperty, nameof(DominoViewModel.ShowWithdraw));
            _sheet.AddEndItem(withdraw);
        }
        AddFrame(_top, _sheet);
        AddDock(_dock, _choiceCard);
        // On wide pages (960 or more) 40 units of horizontal padding are subtracted, otherwise 12;
        // a width of 1000 gives 960 and 400 gives 388.
        SizeChanged += (_, _) =>
        {
            _contentWidth = Math.Max(0, Width - (Width >= 960 ? 40 : 12));
            ApplyPagePadding();
        };
        // Changes to the scroll viewport or heading height invalidate the measured fit, so a refit
        // is queued.
        _pageScroll.SizeChanged += (_, _) => QueueFit();
        _tableHeading.SizeChanged += (_, _) => QueueFit();
        // The interaction session reads the turn announcement and table description on demand, and
        // treats the game as interactive only while the session is current and the game active.
        GameInteractionSession.Attach(this, _vm, () => _vm.TurnAnnouncement,
            () => _vm.IsCurrentSession && View.Status == DominoGameStatus.Active, () => _vm.TableDescription);
    }

    /// <summary>Shows the end choices while a playable tile is selected.</summary>
    void ShowEndChoices()
    {
        // Only ends offered by PlayChoices for the current selection get visible buttons; the card
        // shows only when a tile is selected and at least one end is playable.
        var ends = _vm.PlayChoices.Select(choice => choice.End).ToHashSet();
        _left.IsVisible = ends.Contains(DominoEnd.Left);
        _right.IsVisible = ends.Contains(DominoEnd.Right);
        foreach (var (end, button) in _branchEnds) button.IsVisible = ends.Contains(end);
        ShowChoiceCard(_vm.SelectedTileId is not null && ends.Count > 0);
        // Every hand button's spoken description is rebuilt so exactly the selected tile carries
        // the selected marker.
        foreach (var tile in View.Hand)
            if (_handButtons.TryGetValue(tile.Id, out var button))
                SemanticProperties.SetDescription(button, L.DominoTable_Tile(GameNumberSpeech.DominoPair(tile.A, tile.B),
                    tile.Id == _vm.SelectedTileId ? L.DominoTable_Selected : string.Empty));
    }

    /// <summary>
    /// Builds the player's dock: the hand rack above a control row with the
    /// turn actions and the own seat, plus the floating end-choice card.
    /// </summary>
    (Border Hand, Border End, Grid Ends, Border CancelCard) BuildDock()
    {
        // Hand rack: a centered translucent-black rounded border around the artwork-and-buttons
        // frame.
        var hand = new Border
        {
            Content = _handFrame,
            Padding = 4,
            StrokeThickness = 0d,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = Colors.Black.WithAlpha(0.22f),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(12) }
        };
        // An invisible placeholder shares the grid cell with the turn actions and the new-game
        // slot, so the cell keeps at least one button's height when both are hidden; it is
        // transparent, disabled, input-transparent and excluded from accessibility, so it is never
        // seen, tapped or read.
        var pass = GameStyle.Button(L.DominoTable_Draw, LabResources.DominoTable_Position, () => { }, false, false, false);
        pass.WidthRequest = 1d;
        pass.Padding = new Thickness(0, 12);
        pass.LineBreakMode = LineBreakMode.NoWrap;
        pass.HorizontalOptions = LayoutOptions.Start;
        pass.Opacity = 0d;
        pass.IsEnabled = false;
        pass.InputTransparent = true;
        AutomationProperties.SetIsInAccessibleTree(pass, false);
        AutomationProperties.SetExcludedWithChildren(pass, true);

        var opponents = new Grid();
        opponents.Add(pass);
        opponents.Add(_turnActions);
        opponents.Add(_resultNewGameSlot);
        _turnActions.VerticalOptions = LayoutOptions.Center;
        _resultNewGameSlot.VerticalOptions = LayoutOptions.Center;

        _selfSeat.HorizontalOptions = LayoutOptions.End;
        _selfSeat.VerticalOptions = LayoutOptions.Center;
        var controlRow = new Grid { ColumnSpacing = 8, Behaviors = { new LanguageDirectionBehavior() } };
        controlRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        controlRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        controlRow.Add(opponents, 0, 0);
        controlRow.Add(_selfSeat, 1, 0);

        // The arena stacks the hand rack over the control row and is capped at 560 wide.
        var arena = new Grid { RowSpacing = 6, MaximumWidthRequest = 560 };
        arena.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        arena.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        arena.Add(hand, 0, 0);
        arena.Add(controlRow, 0, 1);

        // Table edge: rounded only at the top, with a shadow cast upward so the dock reads as the
        // near edge of the table.
        var tableEdge = new Border
        {
            Content = arena,
            Padding = new Thickness(8, 8, 8, 6),
            StrokeThickness = 1.5,
            Stroke = GameStyle.Gold.WithAlpha(0.30f),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(18, 18, 0, 0) },
            Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), 0.30f, 10, new Point(0, -3))
        };
        // Bind rather than assigning the resolved color: cross-fading between
        // two distinct element instances changed nothing (both already equal
        // the felt), so the two tables swapped with no transition at all.
        tableEdge.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
            Color.FromArgb(LabResources.TableFeltLight),
            Color.FromArgb(LabResources.TableFeltDark));

        // End buttons get slightly larger padding than the default button style.
        foreach (var button in new[] { _left, _right }.Concat(_branchEnds.Values))
        {
            button.Padding = new Thickness(8, 10);
        }

        _cancelSelection.VerticalOptions = LayoutOptions.Start;
        // Fixed left-to-right so the clear button and the Left/Right end buttons keep their
        // physical order under right-to-left languages.
        var chainControls = new Grid { ColumnSpacing = 8, FlowDirection = FlowDirection.LeftToRight };
        chainControls.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        chainControls.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        chainControls.Add(_cancelSelection, 0, 0);
        chainControls.Add(_ends, 1, 0);
        // The end-choice card overlaps the dock by 10 units and draws above it; it starts hidden
        // and only ShowChoiceCard shows it.
        var leftHorn = GameStyle.Surface(chainControls, GameStyle.Mint, 6d);
        leftHorn.Margin = new Thickness(8, 0, 8, -10);
        leftHorn.ZIndex = 1;
        leftHorn.MaximumWidthRequest = 560;
        leftHorn.IsVisible = false;
        leftHorn.Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), 0.32f, 14, new Point(0, 4));

        return (tableEdge, hand, controlRow, leftHorn);
    }

    void UpdateDockBar()
    {
        // The control row hides only when the options sheet is open and neither turn actions nor
        // the result new-game slot have anything to show.
        _dockBar.IsVisible = !_sheet.IsOpen || _turnActions.IsVisible || _resultNewGameSlot.IsVisible;
    }

    /// <summary>Shows the floating label-choice card with a short dissolve-in instead of a hard pop.</summary>
    void ShowChoiceCard(bool visible)
    {
        // Repeated calls with the same state do nothing, so an in-progress fade is not restarted.
        if (_choiceCard.IsVisible == visible)
        {
            return;
        }

        // Cancelling first stops a running fade from finishing after a hide.
        _choiceCard.CancelAnimations();
        _choiceCard.IsVisible = visible;
        // Hiding, or any show under reduced motion, resets opacity and offset at once so the next
        // show starts from a clean state.
        if (!visible || GameMotionPreferences.Reduced)
        {
            _choiceCard.Opacity = 1;
            _choiceCard.TranslationY = 0;
            return;
        }

        // Otherwise the card starts transparent 12 units low, then fades in over 140 ms and slides
        // up over 160 ms; the animation is not awaited.
        _choiceCard.Opacity = 0;
        _choiceCard.TranslationY = 12;
        _ = Task.WhenAll(_choiceCard.FadeToAsync(1, 140, Easing.CubicOut),
            _choiceCard.TranslateToAsync(0, 0, 160, Easing.CubicOut));
    }

    void QueueFit()
    {
        // Several size changes in one pass produce a single dispatched FitArena; RunQueuedFit
        // clears the flag before fitting.
        if (_fitQueued) return;
        _fitQueued = true;
        Dispatcher.Dispatch(RunQueuedFit);
    }

    void FitArena()
    {
        // No fit while the sheet is open, since its height would distort the measurement, nor
        // before the scroll view, surface and heading have been measured.
        if (_sheet.IsOpen) return;
        var available = _pageScroll.Height - _pageScroll.Padding.VerticalThickness;
        if (available <= 0 || _tableSurface.Height <= 0 || _tableHeading.Height <= 0) return;

        // Fixed height is everything in the page that is not the arena: surface padding, twice the
        // stroke, row spacings, heading, the tallest top seat, the visible clock and each other
        // visible Body child with its spacing.
        var fixedHeight = _tableSurface.Padding.VerticalThickness + 2 * _tableSurface.StrokeThickness + _table.RowSpacing + _tableHeading.Height + _seatLayout.RowSpacing;
        _topSeats = Math.Max(_topSeats, _opponentDocks.Values.Where(d => Grid.GetRow(d) == 0).Select(d => d.Height).DefaultIfEmpty(0).Max());
        fixedHeight += _topSeats;
        // Start's page order owns the clock between banners and table. Keep
        // every measured sibling in one vertical sum; adding absolute top
        // readings on top of that layout counted the same clock ancestry many
        // times at 200% text and let the safety margin disappear.
        if (_clock is { IsVisible: true })
        {
            fixedHeight += Math.Max(0, _clock.Height) + _play.Spacing;
        }
        foreach (var child in Body.Children.OfType<View>())
        {
            if (!ReferenceEquals(child, _playLayout) && child.IsVisible)
            {
                fixedHeight += Math.Max(0, child.Height) + Body.Spacing;
            }
        }
        _sideSeats = Math.Max(_sideSeats, _opponentDocks.Values.Where(d => Grid.GetRow(d) == 1).Select(d => d.Height).DefaultIfEmpty(0).Max());
        var arenaHeight = GameViewportLayout.DominoArenaFit(available, fixedHeight, _sideSeats);
        // A change under half a unit is ignored, which stops size-changed feedback from looping.
        if (_fitArena is double fit && Math.Abs(fit - arenaHeight) < 0.5)
        {
            return;
        }
        _fitArena = arenaHeight;

        // Seats are laid out before the board because LayoutBoard reads the _seatWidth and
        // _arenaHeight that LayoutSeats stores.
        LayoutSeats();
        LayoutBoard();
    }

    static Button CommandButton(string text, string id, AsyncCommand command, bool prominent = false)
    {
        // The click action is empty; assigning Command makes the button run the command and follow
        // its can-execute state for IsEnabled.
        var b = GameStyle.Button(text, id, () => { }, prominent, false, false);
        b.Command = command;
        return b;
    }

    static GraphicsView Artwork(IDrawable drawable)
    {
        // Artwork never takes input or appears to screen readers, so taps and speech go to the
        // transparent tile buttons above it.
        var view = new GraphicsView { Drawable = drawable, InputTransparent = true };
        AutomationProperties.SetIsInAccessibleTree(view, false);
        AutomationProperties.SetExcludedWithChildren(view, true);
        return view;
    }

    static Button TileButton(string id, Action action)
    {
        // Tile buttons are transparent hit areas over the painted artwork, with text auto-scaling
        // off so large text settings cannot change the tile size.
        var button = new Button
        {
            Text = LabResources.DominoTable_Position,
            AutomationId = id,
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            BorderWidth = 0,
            CornerRadius = 6,
            Padding = 0,
            MinimumHeightRequest = 0,
            MinimumWidthRequest = 0,
            FontAutoScalingEnabled = false
        };
        button.Clicked += (_, _) => action();
        return button;
    }

    void BindTexts()
    {
        LiveLanguage.SetLocalizedBinding(_roundInfo, Label.TextProperty, LabResources.DominoTable_PositionInfo);
        LiveLanguage.SetLocalizedBinding(_handInfo, Label.TextProperty, LabResources.DominoTable_PositionHand);
        LiveLanguage.SetLocalizedBinding(_retryOnline, Button.TextProperty, LabResources.DominoTable_Retry);
        _retryOnline.SetBinding(VisualElement.IsVisibleProperty, LabResources.Button_IsEnabled);
        LiveLanguage.SetLocalizedBinding(_left, Button.TextProperty, LabResources.DominoTable_Left);
        LiveLanguage.SetLocalizedBinding(_right, Button.TextProperty, LabResources.DominoTable_Right);
        LiveLanguage.SetLocalizedBinding(_emptyBoard, Label.TextProperty, LabResources.DominoTable_StartText);
        LiveLanguage.SetLocalizedBinding(_resultTitle, Label.TextProperty, LabResources.DominoTable_ResultTitle);
        LiveLanguage.SetLocalizedBinding(_resultNote, Label.TextProperty, LabResources.DominoTable_ResultNote);
        // Labels whose text names players get a spoken description passed through the table speech
        // converter, bound to the same source as the visible text.
        var converter = new TableSpeechConverter(_vm);
        foreach (var (label, source) in new (Label Label, string Source)[] { (_roundInfo, LabResources.DominoTable_PositionInfo), (_handInfo, LabResources.DominoTable_PositionHand), (_resultTitle, LabResources.DominoTable_ResultTitle), (_resultNote, LabResources.DominoTable_ResultNote) })
        {
            LiveLanguage.SetLocalizedBinding(label, SemanticProperties.DescriptionProperty, new Binding(source, converter: converter));
        }
        _nextRound.SetBinding(VisualElement.IsVisibleProperty, LabResources.DominoTable_Start_NextRound);
        _resultCard.SetBinding(VisualElement.IsVisibleProperty, LabResources.DominoTable_Result_View);
        LiveLanguage.SetLocalizedBinding(_ready, Button.TextProperty, LabResources.DominoTable_Ready);
        _ready.SetBinding(VisualElement.IsVisibleProperty, LabResources.DominoTable_Start_NextRound);
        LiveLanguage.SetLocalizedBinding(_newGame, Button.TextProperty, LabResources.App_NewGame);
        // Play area and dock visibility follow a view-model binding; Render also sets both
        // directly from IsCurrentSession.
        _playLayout.SetBinding(VisualElement.IsVisibleProperty, LabResources.DominoTable_Layout);
        _dock.SetBinding(VisualElement.IsVisibleProperty, LabResources.DominoTable_Layout);
    }

    protected override async void OnAppearing()
    {
        // Order matters: flags are set and the page rendered before events are subscribed, so
        // handlers see a visible, non-stopped page.
        base.OnAppearing();
        _visible = true;
        _stopped = false;
        Render();
        if (Shell.Current is { } shell) shell.Navigating += OnShellNavigating;
        if (_communication is not null) OnlineServices.Current.Changed += OnOnlineChanged;
        if (_vm.IsCurrentSession && !_vm.Completed) _communication?.Activate();
        if (Window is { } window)
        {
            _voiceWindow = window;
            window.Stopped += OnWindowStopped;
            window.Resumed += OnWindowResumed;
            window.Destroying += OnWindowDestroying;
        }
        // The handler is removed before being added so repeated appearances never attach the tick
        // handler twice.
        _countdown ??= Dispatcher.CreateTimer();
        _countdown.Interval = TimeSpan.FromMilliseconds(500);
        _countdown.Tick -= OnCountdownTick;
        _countdown.Tick += OnCountdownTick;
        _countdown.Start();
        // The page may be hidden or the window stopped while sounds load, so activation and the
        // deal sound are skipped in that case.
        await _soundPlayer.Sounds.PrepareAsync();
        if (!_visible || _stopped) return;
        _vm.Activate();
        if (_initialDeal && !_vm.IsOnline) _soundPlayer.Sounds.Play(GameSound.DominoDeal);
        _initialDeal = false;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Back-navigation interception starts only once navigation to this page has finished.
        _navigationReady = true;
    }

    protected override void OnDisappearing()
    {
        _navigationReady = false;
        // Disposes any accessibility action sets held for hand tiles and forgets them.
        foreach (var item in _handPlayActions.Values)
        {
            item.Actions.Dispose();
        }
        _handPlayActions.Clear();
        if (Shell.Current is { } shell) shell.Navigating -= OnShellNavigating;
        _countdown?.Stop();
        _vm.Deactivate();
        _soundPlayer.Sounds.Stop();
        _chainReading.Clear();
        _removedFocusedHandIndex = null;
        _visible = false;
        base.OnDisappearing();
        // Window events are unsubscribed from the same window captured in OnAppearing.
        if (_voiceWindow is { } window)
        {
            window.Stopped -= OnWindowStopped;
            window.Resumed -= OnWindowResumed;
            _voiceWindow = null;
            window.Destroying -= OnWindowDestroying;
        }
        OnlineServices.Current.Changed -= OnOnlineChanged;
        _selfSeat.ClearReaction();
        foreach (var seat in _seats.Values) seat.ClearReaction();
        // Communication is deactivated without waiting.
        _ = _communication?.DeactivateAsync();
    }

    void OnWindowStopped(object? sender, EventArgs e)
    {
        // Window backgrounded: the view model and communication stop and sound is silenced, but
        // subscriptions stay so OnWindowResumed can restart them.
        _stopped = true;
        _vm.Deactivate();
        _soundPlayer.Sounds.Stop();
        _ = _communication?.DeactivateAsync();
    }

    void OnWindowDestroying(object? sender, EventArgs e)
    {
        _vm.Deactivate();
        // The window is going away, so the sound player is released even though the page may not
        // have been popped.
        _soundPlayer.Dispose();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // Resources are released only when the page has left the navigation stack, not when
        // another page is pushed over it.
        if (!Navigation.NavigationStack.Contains(this)) _soundPlayer.Dispose();
        if (_voiceService is not null && !Navigation.NavigationStack.Contains(this))
            await _voiceService.DisposeAsync();
    }

    void OnWindowResumed(object? sender, EventArgs e)
    {
        _stopped = false;
        // Resuming reactivates only a visible page, and communication only for a current,
        // unfinished session.
        if (_visible) _vm.Activate();
        if (_visible && _vm.IsCurrentSession && !_vm.Completed) _communication?.Activate();
    }

    void OnOnlineChanged()
    {
        // An account change can affect the perspective player and connection state, so the table
        // re-renders.
        _communication?.AccountChanged();
        Render();
    }

    void UpdateVoice()
    {
        // A participant identity fact owns its voice row; the ViewModel only
        // supplies the current live/local state for that exact player.
        foreach (var (id, seat) in _seats)
        {
            // A seat shows a voice state only while the local player has joined voice and that
            // seat's player is among the peers; otherwise its row is cleared.
            seat.UpdateVoice(_voice?.Joined == true ? _voice.Peers.FirstOrDefault(p => p.PlayerId == id)?.StateText : null);
        }
    }

    void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // On every property change, communication stops once the session is no longer current or
        // the game has completed.
        if (_communication is not null && (!_vm.IsCurrentSession || _vm.Completed)) _ = _communication.DeactivateAsync();
        // An empty property name means the whole state changed, so a full render is queued.
        if (string.IsNullOrEmpty(e.PropertyName)) { QueueRender(); return; }
        if (e.PropertyName == nameof(DominoViewModel.SelectedTileId))
        {
            GameActionTrace.Mark("Selection changed");
            if (_visible && !_stopped && !_vm.IsBusy)
            {
                // The select sound plays only for a new selection, not when selection is cleared,
                // and not during busy view-model work.
                if (_vm.SelectedTileId is not null) _soundPlayer.Sounds.Play(GameSound.DominoSelect);
            }
            ShowEndChoices();
            RestoreFocus();
        }
    }

    void OnAnnouncement(string text, bool repeat)
    {
        GameActionTrace.Mark("Table announcement", ("visible", _visible), ("stopped", _stopped));
        // Text is converted for speech before both the sound-priority call and publishing; nothing
        // is spoken while hidden or stopped.
        text = TableSpeech.SpeechText(_vm, text);
        if (_visible && !_stopped)
        {
            _soundPlayer.Sounds.GiveSpeechPriority(text);
            _announcements.Publish(LabEvent.New(LabEventKind.Instruction, text));
        }
    }

    // Coalesce the burst of per-property broadcasts into one seating/hand/board refresh per dispatch.
    void QueueRender()
    {
        GameActionTrace.Mark("Render table update", ("queued", _renderQueued));
        // Only the first request in a dispatch cycle posts a render; the captured trace links the
        // posted render back to the first request.
        if (_renderQueued) return;
        var trace = GameActionTrace.Capture();
        _renderQueued = true;
        Dispatcher.Dispatch(() =>
        {
            GameActionTrace.Record(trace, "Render table posted");
            FlushRender();
        });
    }

    void FlushRender()
    {
        // Returns at once when no render is pending, so FocusTarget can flush unconditionally.
        if (!_renderQueued) return;
        _renderQueued = false;
        Render();
    }

    void FocusTarget(DominoFocusTarget target, int? handIndex)
    {
        if (!_visible) return;
        // Pending render runs now so the buttons to be focused exist before focusing.
        FlushRender();
        if (target == DominoFocusTarget.Hand && handIndex is { } index)
        {
            // The hand button is looked up by the handIndex value in the tile-keyed dictionary;
            // when nothing matches, the later targets are tried.
            if (_handButtons.TryGetValue(index, out var button))
            {
                _navigation.Focus(button);
                return;
            }
        }
        if (target == DominoFocusTarget.PlayChoices && _vm.PlayChoices.FirstOrDefault() is { } choice)
        {
            // The first offered play choice decides which end button gets focus: Left, Right or a
            // branch end.
            var button = choice.End == DominoEnd.Left ? _left : choice.End == DominoEnd.Right ? _right : _branchEnds.GetValueOrDefault(choice.End);
            if (button is not null)
            {
                _navigation.Focus(button);
                return;
            }
        }
        if (target == DominoFocusTarget.Ready)
        {
            _ready.Focus();
        }
        else if (target == DominoFocusTarget.NewGame)
        {
            _newGame.Focus();
        }
        else if (target == DominoFocusTarget.Options)
        {
            _options.Focus();
        }
    }

    async void OpenStore()
    {
        // The options sheet closes before the store page is pushed; a failed push is logged rather
        // than thrown.
        _sheet.Close(false);
        try { await Navigation.PushAsync(new StorePage()); }
        catch (Exception error) { AppFaultLog.Record(LabResources.App_Store_OpenFailed, error); }
    }

    async void LeaveTable()
    {
        if (!_visible) return;
        // The flag stays set only while the pop runs and is cleared in finally, even if the pop
        // fails.
        _allowLeave = true;
        try { await Navigation.PopAsync(); }
        finally { _allowLeave = false; }
    }

    void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Pushes, navigation before the page is ready, sanctioned leaves, hidden pages and
        // uncancellable navigation pass through unchanged.
        if (e.Source == ShellNavigationSource.Push || !_navigationReady || _allowLeave || !_visible || !e.CanCancel) return;
        var popping = e.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot;
        // A back pop first collapses an open communication panel and stays on the page.
        if (popping && TableCommunicationPanel.TryCollapse(this))
        {
            e.Cancel();
            return;
        }
        // Any other leave is cancelled and turned into the view model's leave request, which
        // decides whether to leave.
        e.Cancel();
        _ = _vm.RequestLeaveAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        // Hardware back follows the same order: collapse the panel first, then ask to leave, and
        // only defer to the base behaviour during LeaveTable's own pop.
        if (TableCommunicationPanel.TryCollapse(this)) return true;
        if (!_allowLeave)
        {
            _ = _vm.RequestLeaveAsync();
            return true;
        }
        return base.OnBackButtonPressed();
    }

    void ApplyPagePadding()
    {
        var wide = Width >= 960;
        // Wide pages (960 or more) get 20 units of side padding, others 6, matching the width
        // subtracted in SizeChanged.
        _pageScroll.Padding = new Thickness(wide ? 20 : 6, 4, wide ? 20 : 6, 6);
        LayoutSeats();
        LayoutBoard();
    }

    void AddDropTarget(View view, DominoEnd preferredEnd)
    {
        // The drag detail is the tile id as text; a drop is accepted only if it parses and the
        // view model allows that tile on this end.
        _pieceDrag.MakeDropTarget(view,
            detail => int.TryParse(detail, out var id) && _vm.CanDrop(id, preferredEnd),
            detail => _vm.DropAsync(int.Parse(detail), preferredEnd));
    }

    DominoEnd[] MatchingEnds(int boardTile, int handTile)
    {
        // Board tiles without an arm form the main line; its first tile can take a Left play and
        // its last a Right play, and a single tile matches both.
        var spinner = View.Board.Where(placed => !placed.Arm.HasValue).ToArray();
        if (spinner.Length == 0) return [];
        var matches = new List<DominoEnd>();
        if (spinner[0].TileId == boardTile) matches.Add(DominoEnd.Left);
        if (spinner[^1].TileId == boardTile) matches.Add(DominoEnd.Right);
        foreach (var arm in new[] { DominoEnd.Up, DominoEnd.Down })
        {
            // For each branch, the tile to match is the arm's last tile, or the spinner when that
            // arm is still empty, so an empty-armed spinner can match Up and Down.
            var armLast = View.Board.LastOrDefault(placed => placed.Arm == arm) ?? View.Board.FirstOrDefault(placed => placed.IsSpinner);
            if (armLast?.TileId == boardTile) matches.Add(arm);
        }
        // Geometric matches are filtered to ends the view model actually allows for the dragged
        // tile.
        return matches.Where(end => _vm.CanDrop(handTile, end)).ToArray();
    }

    async Task DropOnChainTileAsync(int boardTile, int handTile)
    {
        var choices = MatchingEnds(boardTile, handTile);
        if (choices.Length == 0) return;
        var selected = choices[0];
        // With more than one legal end the player picks from an action sheet; cancelling or hiding
        // the page abandons the drop.
        if (choices.Length > 1)
        {
            var labels = choices.Select(end => L.DominoTable_End(DominoText.EndName(end))).ToArray();
            var choice = await DisplayActionSheetAsync(L.DominoTable_ChooseEnd, L.DominoTable_Cancel, null, labels);
            var index = Array.IndexOf(labels, choice);
            if (index < 0 || !_visible) return;
            selected = choices[index];
        }
        // The board may have changed while the sheet was open, so the chosen end is checked again
        // before dropping.
        if (!MatchingEnds(boardTile, handTile).Contains(selected)) return;
        await _vm.DropAsync(handTile, selected);
    }

    void LayoutSeats()
    {

        // Side gutters exist only with two or more opponents; with one, the seat grid is a single
        // column.
        var companions = _seats.Count >= 2;
        // Gutter width is 18% of content width held between 60 and 64: 300 gives 60 and 400 gives
        // 64.
        var seatWidth = companions ? Math.Clamp(_contentWidth * 0.18, 60, 64) : 0;
        var arenaHeight = _fitArena ?? GameViewportLayout.DominoArenaHeight(_contentWidth, Height, Width >= 960);
        // Unchanged width and height within half a unit, with rows already built, means nothing to
        // redo.
        if (Math.Abs(_seatWidth - seatWidth) < 0.5 && Math.Abs(_arenaHeight - arenaHeight) < 0.5 && _seatLayout.RowDefinitions.Count > 0)
        {
            return;
        }
        _seatWidth = seatWidth;
        _arenaHeight = arenaHeight;
        _seatLayout.ColumnDefinitions.Clear();
        _seatLayout.RowDefinitions.Clear();
        if (companions)
        {
            // Side seats stay in transparent gutters: the board owns every
            // pixel between them across turn changes and eliminations.
            _seatLayout.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(seatWidth)));
        }
        _seatLayout.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        if (companions)
        {
            _seatLayout.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(seatWidth)));
        }
        // Own arena below the table: the chain band owns the rest of the height.
        _seatLayout.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        // Row 0 holds seats placed across and row 1 holds the arena at the fitted height, with the
        // chain viewport in the middle column when gutters exist.
        _seatLayout.RowDefinitions.Add(new RowDefinition(new GridLength(arenaHeight)));
        Grid.SetColumn(_chainViewport, companions ? 1 : 0);
        Grid.SetRow(_chainViewport, 1);
        var sequence = 0;
        foreach (var dock in _opponentDocks.Values)
        {
            // Two companions may both sit across, but a third seat cannot occupy
            // the transparent corner under Self: it spans the arena instead.
            var across = !companions || (_seats.Count == 3 && sequence == 1);
            // Across seats span all three columns; with gutters the first side seat goes in column
            // 2 (right) and later ones in column 0 (left). Three opponents give column 2, a
            // spanning top row, then column 0.
            Grid.SetColumn(dock, !companions || across ? 0 : sequence == 0 ? 2 : 0);
            Grid.SetColumnSpan(dock, across && companions ? 3 : 1);
            Grid.SetRow(dock, across ? 0 : 1);
            dock.HorizontalOptions = LayoutOptions.Center;
            dock.VerticalOptions = LayoutOptions.Center;
            // Across docks are at most 330 wide; side docks take exactly the gutter width.
            dock.WidthRequest = across ? Math.Min(330, _contentWidth) : seatWidth;
            sequence++;
        }
    }

    async void ActivateTile(int id)
    {
        using var trace = GameActionTrace.Begin("Domino", "Tile activation", ScreenReaderAnnouncementDiagnostics.Enabled);
        GameActionTrace.Mark("Tile activated",
            new ("voiceOver", ScreenReaderAnnouncementDiagnostics.VoiceOverRunning),
            new ("mainThread", MainThread.IsMainThread),
            new ("visible", _visible),
            new ("stopped", _stopped),
            new ("dialogOpen", _vm.DialogOpen));
        // Tile taps are ignored while a dialog is open.
        if (_vm.DialogOpen) return;
        if (_handButtons.TryGetValue(id, out var button))
        {
            // The button is remembered so navigation can return focus to this position after the
            // tile is played.
            _navigation.Remember(button);
        }
        await _vm.ActivateTileAsync(id);
    }

    void CancelSelection()
    {
        // Cancel closes an open chain reading first and announces that; only with no reading open
        // does it clear the tile selection.
        if (_chainReading.Clear())
        {
            Announce(L.DominoTable_ChainQueryClosed);
            return;
        }
        _vm.CancelSelection();
    }

    void Render()
    {
        // Focus is captured for the whole render and restored when the using scope ends.
        using var _ = WindowsGameFocus.Capture(this);
        using var __ = UiOperationTracker.Current.Begin("DominoPresentation");
        _playLayout.IsVisible = _dock.IsVisible = _vm.IsCurrentSession;
        _status.Prompt = _vm.Prompt;
        _finish?.Check();
        _top.SetProblem(_vm.ConnectionProblem);
        if (_sheet.Social is { } social) social.IsVisible = _vm.IsCurrentSession && !_vm.Completed;
        var view = View;
        _roundBadge.Text = L.DominoTable_Round(view.RoundNumber);
        _draw.IsVisible = _vm.ShowDraw;
        _pass.IsVisible = _vm.CanPass;
        _turnActions.IsVisible = _vm.ShowDraw || _vm.CanPass;
        // Practice games in progress keep New game in the heading; online tables, result screens
        // and completed games show it in the dock.
        var newGameSlot = !_vm.IsOnline && !_vm.ShowResult && !_vm.Completed ? _trainingNewGameSlot : _resultNewGameSlot;
        if (newGameSlot.Content != _newGame)
        {
            // Both slots are emptied before reassigning because the button can have only one
            // parent.
            _trainingNewGameSlot.Content = null;
            _resultNewGameSlot.Content = null;
            newGameSlot.Content = _newGame;
        }
        _trainingNewGameSlot.IsVisible = ReferenceEquals(newGameSlot, _trainingNewGameSlot) && _vm.ShowNewGame;
        _resultNewGameSlot.IsVisible = ReferenceEquals(newGameSlot, _resultNewGameSlot) && _vm.ShowNewGame;
        UpdateDockBar();
        // Lookup of the perspective player in the view, used for the own seat and dock
        // highlighting.
        var player = view.Players.First(p => p.ParticipantId == _vm.PerspectivePlayerId);
        // The dock border turns gold only during an active game on the perspective player's turn
        // while they are not eliminated.
        var lit = view.Status == DominoGameStatus.Active && view.TurnPlayerId == player.ParticipantId && !player.Eliminated;
        if (lit != _dockLit)
        {
            _dockLit = lit;
            _dock.Stroke = lit ? GameStyle.Gold : GameStyle.Gold.WithAlpha(0.30f);
        }
        var selfIdentity = _vm.SeatIdentity(player.ParticipantId);
        var selfDetail = L.DominoTable_Points(player.Score);
        var selfState = player.Eliminated ? L.DominoTable_Spectator
            : view.TurnPlayerId == player.ParticipantId ? L.DominoTable_YourTurn : LabResources.DominoTable_Position;
        _selfSeat.Update(selfIdentity, selfDetail, selfState, view.TurnPlayerId == player.ParticipantId, player.Eliminated);
        // Seats, hand, board, layout and standings are rebuilt only for a new view object; end
        // choices and focus restoration run on every render.
        if (!ReferenceEquals(_renderedView, view))
        {
            _renderedView = view;
            foreach (var seat in _vm.Seats)
            {
                _seats[seat.Id].Update(_vm.SeatIdentity(seat.Id), seat.Detail, seat.State, seat.Active, seat.Eliminated);
                _opponentHands[seat.Id].Update(seat.Name, _opponentPositions[seat.Id],
                    view.Players.First(p => p.ParticipantId == seat.Id).HandCount);
            }
            SemanticProperties.SetDescription(_left, _vm.LeftDescription);
            SemanticProperties.SetDescription(_right, _vm.RightDescription);
            _emptyBoard.IsVisible = view.Board.Count == 0;
            SyncHand(view);
            SyncBoard(view);
            LayoutBoard();
            RenderStandings();
        }
        ShowEndChoices();
        RestoreFocus();
    }

    void SyncHand(DominoView view)
    {
        // Buttons whose tiles left the hand are removed from navigation and the grid; if one held
        // focus, its index is kept for RestoreFocus.
        foreach (var id in _handButtons.Keys.Except(view.Hand.Select(tile => tile.Id)).ToArray())
        {
            var button = _handButtons[id];
            if (_navigation.IsFocused(button))
            {
                _removedFocusedHandIndex = _hand.Children.IndexOf(button);
            }
            _navigation.Remove(button);
            _hand.Remove(button);
            _handButtons.Remove(id);
        }
        for (var index = 0; index < view.Hand.Count; index++)
        {
            var tile = view.Hand[index];
            // New tiles get a button wired to activation and dragging, with the tile id as drag
            // detail and the tile's image as the drag preview.
            if (!_handButtons.TryGetValue(tile.Id, out var button))
            {
                button = TileButton("TableDomino_" + tile.Id, () => ActivateTile(tile.Id));
                _pieceDrag.MakeDraggable(button, tile.Id.ToString(), () => _vm.BeginDrag(tile.Id), () => ImageSource.FromFile($"domino_tile_{tile.A}_{tile.B}.svg"));
                button.FlowDirection = FlowDirection.LeftToRight;
                _handButtons.Add(tile.Id, button);
                _hand.Insert(index, button);
                _navigation.Add(button, 2, index);
            }
            // Existing buttons are moved so grid child order matches hand order.
            if (_hand.Children.IndexOf(button) != index)
            {
                _hand.Remove(button);
                _hand.Insert(index, button);
            }
        }
    }

    void RestoreFocus()
    {
        // Nothing to do unless a focused control went away and the page is visible.
        if (_removedFocusedHandIndex is not { } index || !_visible) return;
        // If focus already rests on something visible, the pending index is dropped without moving
        // focus.
        if (HasVisibleFocus()) { _removedFocusedHandIndex = null; return; }

        // Preference order: Ready while the next round is pending, New game once completed,
        // otherwise the hand tile at the same index clamped to the last one.
        if (_vm.ShowReady && _ready.IsEnabled)
        {
            _removedFocusedHandIndex = null;
            _ready.Focus();
            return;
        }
        if (_vm.Completed && _newGame.IsEnabled)
        {
            _removedFocusedHandIndex = null;
            _newGame.Focus();
            return;
        }
        if (!_vm.ShowResult && View.Hand.Count > 0)
        {
            // Playing the last of seven tiles from index 6 leaves six, so focus goes to index
            // min(6, 5) = 5. When no case applies the index stays pending for a later call, such
            // as when Ready becomes enabled.
            var tile = View.Hand[Math.Min(index, View.Hand.Count - 1)];
            _removedFocusedHandIndex = null;
            _navigation.Focus(_handButtons[tile.Id]);
        }
    }

    bool HasVisibleFocus()
    {
        // When the platform view is a WinUI element with a XAML root, WinUI's focus manager is
        // consulted directly.
        if (Handler?.PlatformView is Microsoft.UI.Xaml.FrameworkElement element
            && element.XamlRoot is { } root)
        {
            // A focused object that is not a UI element counts as focus whenever anything is
            // focused at all.
            if (Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(root) is not Microsoft.UI.Xaml.UIElement focused)
                return Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(root) is not null;
            // The focused element counts as visible only if it reaches the root content without
            // passing a collapsed ancestor.
            for (Microsoft.UI.Xaml.DependencyObject? node = focused; node is not null; node = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(node))
            {
                if (node is Microsoft.UI.Xaml.UIElement { Visibility: Microsoft.UI.Xaml.Visibility.Collapsed }) return false;
                if (node == root.Content) return true;
            }
            return false;
        }
        // Other platforms search the MAUI visual tree instead.
        return HasFocusedChild(this);
    }

    static bool HasFocusedChild(Element element)
    {
        // Invisible subtrees are pruned, so a focused element inside a hidden parent does not
        // count.
        if (element is VisualElement { IsVisible: false }) return false;
        if (element is VisualElement { IsVisible: true, IsFocused: true }) return true;
        return element is IVisualTreeElement visual
            && visual.GetVisualChildren().OfType<Element>().Any(HasFocusedChild);
    }

    void OnButtonPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // When Ready or New game becomes enabled, a pending focus move is retried.
        if (e.PropertyName == nameof(VisualElement.IsEnabled) && sender is Button { IsEnabled: true })
            RestoreFocus();
    }

    void OnButtonPropertyChanging(object? sender, Microsoft.Maui.Controls.PropertyChangingEventArgs e)
    {
        // A focused Ready or New game button about to hide sets a pending index of 0 so focus can
        // land on the first hand tile or another target.
        if (e.PropertyName == nameof(VisualElement.IsVisible) && sender is Button { IsVisible: true } button && _navigation.IsFocused(button))
        {
            _removedFocusedHandIndex = 0;
        }
    }
    void SyncBoard(DominoView view)
    {

        // Buttons for tiles gone from the board are removed; an open reading on such a tile is
        // closed first.
        foreach (var id in _boardButtons.Keys.Except(view.Board.Select(placed => placed.TileId)).ToArray())
        {
            if (_chainReading.TileId == id)
            {
                _chainReading.Clear();
            }
            var button = _boardButtons[id];
            _navigation.Remove(button);
            _chain.Remove(button);
            _boardButtons.Remove(id);
        }
        // Buttons are inserted in spoken chain order, which gives both child order and navigation
        // index.
        var order = DominoChainSpeech.Order(view.Board);
        for (var index = 0; index < order.Count; index++)
        {
            var placement = order[index];
            if (!_boardButtons.TryGetValue(placement.TileId, out var button))
            {
                var id = placement.TileId;
                button = TileButton("TableChainTile_" + id, () => ReadChainTile(id));
                // Chain tiles are drop targets too: a hand tile dropped on one plays on whichever
                // legal end that tile forms.
                _pieceDrag.MakeDropTarget(button,
                    detail => int.TryParse(detail, out var handTile) && MatchingEnds(id, handTile).Length > 0,
                    detail => DropOnChainTileAsync(id, int.Parse(detail)));
                button.FlowDirection = FlowDirection.LeftToRight;
                _boardButtons.Add(id, button);
                _chain.Insert(index, button);
                _navigation.Add(button, 0, index);
                // Leaving a chain tile closes its reading so number keys stop stepping it.
                button.Unfocused += (_, _) =>
                {
                    if (_chainReading.TileId == id) _chainReading.Clear();
                };
            }
            if (_chain.Children.IndexOf(button) != index)
            {
                _chain.Remove(button);
                _chain.Insert(index, button);
            }
            // The description is refreshed on every sync because a tile's description can change
            // as the chain grows.
            SemanticProperties.SetDescription(button, DominoChainSpeech.Describe(placement));
        }
    }

    void ReadChainTile(int id)
    {
        if (_vm.DialogOpen || !_visible) return;
        // On Windows activation opens a step-by-step reading that number keys then walk; elsewhere
        // the tile's description is announced once.
        if (OperatingSystem.IsWindows())
        {
            var reading = _chainReading.Begin(View.Board, id);
            if (reading is not null)
                Announce(reading);
            return;
        }
        if (View.Board.FirstOrDefault(t => t.TileId == id) is { } placement)
            Announce(L.DominoTable_ChainTile(DominoChainSpeech.Describe(placement)));
    }

    bool StepChainReading(Button button, int keyboardStep)
    {
        // Handles a number key only when a reading is open and the key came from that reading's
        // own tile button; returning false leaves the key to default handling.
        if (!_visible || _vm.DialogOpen || _chainReading.TileId is not { } id
            || !_boardButtons.TryGetValue(id, out var focused) || focused != button) return false;
        var reading = _chainReading.Read(View.Board, id, keyboardStep);
        if (reading is null) return false;
        Announce(reading);
        return true;
    }

    void Announce(string text)
    {
        _announcements.Publish(LabEvent.New(LabEventKind.Instruction,
            TableSpeech.SpeechText(_vm, text)));
    }

    void LayoutBoard()
    {
        var view = View;
        // Board width is at least 160; before the viewport is measured its width is estimated
        // without the gutters, so 400 wide with 64-unit gutters gives 264.
        var boardWidth = Math.Max(160, _contentWidth);
        var viewportWidth = _chainViewport.Width > 0 ? _chainViewport.Width : Math.Max(120, boardWidth - _seatWidth * 2 - 8);
        var arenaHeight = Math.Max(160, _arenaHeight);
        // With all-fives and normal tiles, 62 units are kept for the second end row: an arena of
        // 300 gives a 238 viewport, while 200 gives the 160 minimum.
        var choiceReserve = _vm.AllFives && !_largeTiles ? ChoiceSecondRow : 0.0;
        var viewportHeight = Math.Max(160, arenaHeight - choiceReserve);
        // The reserved height becomes a bottom margin on chain and artwork so tiles stay clear of
        // the end-choice row.
        _chain.Margin = _chainArtwork.Margin = new Thickness(0, 0, 0, arenaHeight - viewportHeight);
        // All-fives tables lay out four arms within the reduced viewport height; classic tables
        // lay out from the opening tile using the full arena height.
        var placements = _vm.AllFives
            ? DominoBoardLayout.FourArms(view.Board, viewportWidth, viewportHeight, _largeTiles)
            : DominoBoardLayout.Classic(view.Board, view.OpeningTileId, viewportWidth, arenaHeight, _largeTiles);
        _chainViewport.Orientation = _largeTiles || placements.Width > viewportWidth + 1 || placements.Height > viewportHeight + 1
            ? ScrollOrientation.Both : ScrollOrientation.Neither;
        // The frame is at least the viewport size, so small chains still fill the scroll area and
        // larger ones scroll.
        _chainFrame.WidthRequest = Math.Max(viewportWidth, placements.Width);
        _chainFrame.HeightRequest = Math.Max(arenaHeight, placements.Height + (arenaHeight - viewportHeight));
        _chain.WidthRequest = placements.Width;
        _chain.HeightRequest = placements.Height;
        _chainArtwork.WidthRequest = placements.Width;
        _chainArtwork.HeightRequest = placements.Height;
        var artwork = new List<DominoTileFace>();
        // Each placement indexes back into view.Board; tiles without a button yet are skipped.
        foreach (var placed in placements.Tiles)
        {
            var placedTile = view.Board[placed.Index];
            if (!_boardButtons.TryGetValue(placedTile.TileId, out var button)) continue;
            AbsoluteLayout.SetLayoutBounds(button, new Rect(placed.X, placed.Y, placed.Width, placed.Height));
            button.WidthRequest = placed.Width;
            button.HeightRequest = placed.Height;
            // Reversed placements swap the two faces so the painted pips meet the neighbouring
            // tile correctly.
            var left = placed.ReverseFace ? placedTile.Right : placedTile.Left;
            var right = placed.ReverseFace ? placedTile.Left : placedTile.Right;
            artwork.Add(new(left, right, new RectF((float)placed.X, (float)placed.Y, (float)placed.Width, (float)placed.Height), placed.IsVertical, false));
            // Navigation positions centre the chain within the board so arrow-key movement follows
            // the tiles' on-screen layout.
            _navigation.SetPosition(button, (int)Math.Max(0, (viewportHeight - placements.Height) / 2) + placed.Position.Row, (int)((boardWidth - placements.Width) / 2 + placed.CenterX));
        }
        _chainPainter.Faces = artwork;
        _chainArtwork.Invalidate();

        // The hand grid uses the layout's Count as columns, Size as column width and Width as row
        // height, with 4-unit gaps.
        var handLayout = GameViewportLayout.DominoHand(boardWidth, view.Hand.Count);
        var columns = handLayout.Count;
        // Seven tiles with five columns give five visible columns and (7 + 4) / 5 = 2 rows; an
        // empty hand gives no rows and the rack is hidden.
        var visibleColumns = Math.Min(columns, Math.Max(1, view.Hand.Count));
        var handWidth = visibleColumns * handLayout.Size + (visibleColumns - 1) * 4;
        _hand.ColumnDefinitions.Clear();
        _hand.RowDefinitions.Clear();
        for (var column = 0; column < visibleColumns; column++) _hand.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(handLayout.Size)));
        var rows = (view.Hand.Count + columns - 1) / columns;
        for (var row = 0; row < rows; row++) _hand.RowDefinitions.Add(new RowDefinition(new GridLength(handLayout.Width)));
        _handFrame.WidthRequest = handWidth;
        _handFrame.HeightRequest = rows * handLayout.Width + Math.Max(0, rows - 1) * 4;

        _handRack.IsVisible = view.Hand.Count > 0;
        // End buttons sit in a navigation row 28 below the arena at a quarter and three quarters
        // of the width, branch ends 50 further, and hand tiles from 90 further.
        var row0 = (int)arenaHeight + 28;
        _navigation.SetPosition(_left, row0, (int)(boardWidth * .25));
        _navigation.SetPosition(_right, row0, (int)(boardWidth * .75));
        foreach (var (side, button) in _branchEnds)
        {
            _navigation.SetPosition(button, row0 + 50, (int)(boardWidth * (side == DominoEnd.Up ? .25 : .75)));
        }
        var handArtwork = new List<DominoTileFace>();
        for (var index = 0; index < view.Hand.Count; index++)
        {
            var tile = view.Hand[index];
            if (!_handButtons.TryGetValue(tile.Id, out var button)) continue;
            Grid.SetRow(button, index / columns);
            Grid.SetColumn(button, index % columns);
            button.WidthRequest = handLayout.Size;
            button.HeightRequest = handLayout.Width;
            var column = index % columns;
            var row = index / columns;
            var x = column * (handLayout.Size + 4.0);
            var y = row * (handLayout.Width + 4.0);
            // Hand faces are inset 4 units on every side of their cell and drawn highlighted when
            // the tile is selected.
            handArtwork.Add(new(tile.A, tile.B, new((float)x + 4, (float)y + 4,
                (float)handLayout.Size - 8, (float)handLayout.Width - 8), true, tile.Id == _vm.SelectedTileId));
            _navigation.SetPosition(button, row0 + 90 + (int)(y + handLayout.Width / 2), (int)((boardWidth - handWidth) / 2 + x + handLayout.Size / 2));
        }
        _handPainter.Faces = handArtwork;
        _handArtwork.Invalidate();
    }

    void OnCountdownTick(object? sender, EventArgs e)
    {
        // Every 500 ms, while the next-round countdown shows, the label is updated, and only when
        // its text actually changed.
        if (!_visible || !_vm.ShowReady) return;
        var text = _vm.NextRoundText;
        if (_nextRound.Text != text) _nextRound.Text = text;
    }

    void RenderStandings()
    {
        // Standings are rebuilt from scratch each render; with no standings the grid stays empty.
        _standings.Children.Clear();
        _standings.RowDefinitions.Clear();
        var standings = _vm.Standings;
        if (standings.Count == 0) return;
        _standings.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        _standings.Add(GameStyle.Label(L.DominoTable_Player, 14, bold: true), 0, 0);
        _standings.Add(GameStyle.Label(L.DominoTable_RoundColumn, 14, bold: true), 1, 0);
        _standings.Add(GameStyle.Label(L.DominoTable_Total, 14, bold: true), 2, 0);
        for (var i = 0; i < standings.Count; i++)
        {
            var standing = standings[i];
            _standings.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var name = GameStyle.Label(standing.Name, 15);
            // Names are spoken with the player's country included, unlike the visible label.
            SemanticProperties.SetDescription(name, TableSpeech.SpeechText(_vm, standing.Name, includeCountry: true));
            _standings.Add(name, 0, i + 1);
            var added = GameStyle.Label(standing.Added, 15, GameStyle.Teal, true);
            // Players eliminated in an earlier round get a spoken note instead of their added
            // score.
            if (standing.PreviouslyEliminated)
                SemanticProperties.SetDescription(added, L.DominoTable_PreviouslyEliminated);
            _standings.Add(added, 1, i + 1);
            _standings.Add(GameStyle.Label(standing.Total, 15, bold: true), 2, i + 1);
        }
    }

    void ToggleZoom()
    {
        // Toggling size relabels the button, re-lays out the board only, and announces the new
        // size through the view model's message.
        _largeTiles = !_largeTiles;
        _zoom.Text = _largeTiles ? L.DominoTable_NormalSize : L.DominoTable_LargeSize;
        LayoutBoard();
        ShowMessage(_largeTiles ? L.DominoTable_Enlarged : L.DominoTable_RestoredSize);
    }

    void ShowMessage(string text) => _vm.Message(text, false);

    void RunQueuedFit()
    {
        _fitQueued = false;
        FitArena();
    }
}
#pragma warning restore ALSATIX004
