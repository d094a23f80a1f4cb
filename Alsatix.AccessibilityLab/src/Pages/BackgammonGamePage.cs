/*
 * Presents a backgammon table for a practice game or an online session. The board is drawn in one
 * graphics view, with transparent buttons laid over each point (1–24), the bar (0) and the
 * bear-off tray (25) for screen readers and keyboards. A transparent touch layer above them turns
 * presses, drags and long presses into plays. The view model holds the game state: its property
 * changes queue a render, and each action it presents starts a dice-throw or checker-flight
 * animation. Layout switches between a stacked column and a side-by-side rail as the size changes.
 * Page and window lifecycle events start and stop sound, voice communication and animations, and
 * voice resources are released only once.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class BackgammonGamePage : ContentPage
{
    /// <summary>
    /// Built in the private constructor and never replaced. Every closure handed to the drawables
    /// and navigation reads it when it runs, so those closures see the current state.
    /// </summary>
    private readonly BackgammonViewModel _model;
    /// <summary>
    /// Null for practice games. When set, the page also builds voice, the growth panel, the
    /// withdraw button and the server checks made on exit.
    /// </summary>
    private readonly PlatformSession? _online;
    /// <summary>
    /// Forced left-to-right so the buttons placed from geometry coordinates stay over the drawn
    /// points when the page itself flows right to left.
    /// </summary>
    private readonly AbsoluteLayout _boardArea = new() { FlowDirection = FlowDirection.LeftToRight, HorizontalOptions = LayoutOptions.Center };
    private readonly DecorativeGraphicsView _board;
    private readonly GraphicsView _touch;
    private readonly GameNavigationGroup _navigation;
    /// <summary>
    /// Point buttons keyed 1 to 24. The bar and tray are kept in their own fields rather than in
    /// this map.
    /// </summary>
    private readonly Dictionary<int, Button> _points = new();
    /// <summary>
    /// Accessible action sets for points 0 to 25, each with the signature it was built from. A set
    /// is disposed whenever it is replaced, and all of them are disposed when the page disappears.
    /// </summary>
    private readonly Dictionary<int, (string Stamp, PieceAccessibilityActions Actions)> _nativeActions = new();
    /// <summary>
    /// The roll button's accessible actions and their signature. An empty signature means nothing
    /// has been built yet.
    /// </summary>
    private (string Stamp, PieceAccessibilityActions? Actions) _diceActions = ("", null);
    private readonly TableStatusLine _status = new(44);
    private readonly Label _feedback = GameStyle.Label("", 14, GameStyle.OnFelt);
    private readonly TableResultCard _result;
    private readonly Button _roll;
    private readonly Button _bar;
    private readonly Button _off;
    private readonly Button _retry;
    private readonly Button _clear;
    /// <summary>
    /// Only created for online tables.
    /// </summary>
    private readonly Button? _withdraw;
    private readonly HorizontalStackLayout _moves = new() { Spacing = 8 };
    private readonly ScrollView _movesScroll;
    private readonly Grid _infoRow = new() { HeightRequest = 56 };
    private readonly VerticalStackLayout _content = new() { Spacing = 8, Padding = new Thickness(10, 4, 10, 6) };
    private readonly ScrollView _playScroll;
    private readonly VerticalStackLayout _sideRows = new() { Spacing = 6, Padding = new Thickness(6, 2) };
    private readonly ScrollView _side;
    private readonly Grid _root;
    /// <summary>
    /// Only set online and null in practice, where the constructor assigns it through a
    /// null-forgiving operator. ArrangeColumns reaches it only through a null-conditional parent
    /// check.
    /// </summary>
    private readonly TableGrowthPanel _growth;
    // The placement and rail width the grid was last arranged for.
    private (bool Beside, double BesideWidth) _arranged;
    private readonly TableTopBar _top;
    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit _finish;
    private readonly SeatDiceBar _upper;
    private readonly SeatDiceBar _lower;
    /// <summary>
    /// Non-null only while a dice throw animation is running. FinishThrow and StopThrow clear both.
    /// </summary>
    private TrayThrow? _upperThrow;
    private TrayThrow? _lowerThrow;
    /// <summary>
    /// Set when a render sees an opening view. The next roll that is presented then plays as the
    /// opening throw, and that roll clears the flag.
    /// </summary>
    private bool _openingShown;
    /// <summary>
    /// True from a presented roll until its throw finishes or is stopped. While it is set, taps,
    /// drags and move actions are ignored or only announce.
    /// </summary>
    private bool _rolling;
    /// <summary>
    /// Prevents ConfirmExitAsync from running twice at once. It is reset in that method's finally
    /// block.
    /// </summary>
    private bool _exitPrompt;
    /// <summary>
    /// The board orientation chosen by BackgammonGeometry.Place. It changes the drawing, the hit
    /// testing and the navigation order.
    /// </summary>
    private bool _tall;
    private readonly TableSoundPlayer _audio = new(
        [GameSound.OwnTurn, GameSound.BackgammonStep, GameSound.BackgammonHit, GameSound.BackgammonLock, GameSound.Dice, GameSound.CueBearOff, GameSound.CueReenter,
        GameSound.MagicDice, GameSound.SocialSeated, GameSound.SocialSeatLeft, GameSound.SocialApplause], false);
    /// <summary>
    /// The flight, drag and landing values below are read by the board drawable through closures,
    /// so each change needs a board invalidate.
    /// </summary>
    private BackgammonFlight? _flight;
    private BackgammonDrag? _drag;
    private BackgammonLanding? _landing;
    /// <summary>
    /// Set by OnAppearing and cleared on disappearing or window destruction. Most handlers and
    /// deferred callbacks return early when it is false.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// Set once a pop has started, so later exit prompts and shell navigation checks stand aside.
    /// </summary>
    private bool _leaving;
    /// <summary>
    /// The signature the move buttons were last built from.
    /// </summary>
    private string _moveSignature = "";
    private readonly TableVoiceService? _voice;
    private readonly TableCommunicationViewModel? _communication;
    // A new appearance waits for any earlier deactivation before activating again.
    private Task _communicationStop = Task.CompletedTask;
    private Window? _voiceWindow;
    private bool _windowStopped;
    private Task? _voiceDisposal;
    private GameSoundEffects _sounds { get { return _audio.Sounds; } }
    /// <summary>
    /// Manhattan distance in touch coordinates that a press must travel before it counts as a drag.
    /// For example, moving 5 across and 3 down totals 8 and is still a press, while 5 and 4 totals
    /// 9 and starts a drag.
    /// </summary>
    private const double Slop = 9;
    private const double LongPressMilliseconds = 560;
    /// <summary>
    /// The current press: the point under the finger (null when off every point), the start
    /// coordinates, the start tick, whether it became a drag, and whether the long press has fired.
    /// </summary>
    private (int? Point, double X, double Y, long Started, bool Dragging, bool Settled)? _press;
    /// <summary>
    /// Collapses a burst of property changes into one dispatched render.
    /// </summary>
    private bool _renderQueued;
    // The viewport height the play column last showed while the sheet was closed.
    private double _visibleHeight;
    private readonly BoardRowsRoom _rowsRoom = new();
    /// <summary>
    /// Set in OnNavigatedTo and cleared when the page disappears. OnShellNavigating ignores
    /// navigation while it is false.
    /// </summary>
    private bool _navigationReady;
    /// <summary>
    /// Holds the root grid, and also the piece list overlay once it is opened.
    /// </summary>
    private readonly Grid _overlayHost = new();
    private View? _gameContent;
    private GamePieceList? _pieceBrowser;
    private bool PieceListOpen => _pieceBrowser?.IsOpen == true;

    /// <summary>
    /// Practice table. The bot flag and rules version go straight to the view model.
    /// </summary>
    public BackgammonGamePage(bool bot = true, string rulesVersion = "backgammon-standard-v1") : this(null, bot, rulesVersion)
    {
    }

    /// <summary>
    /// Online table. The rules version comes from the session's backgammon snapshot, falling back
    /// to BackgammonRules.Version when there is none.
    /// </summary>
    public BackgammonGamePage(PlatformSession online) : this(online, true, online.BackgammonSnapshot?.View.RulesVersion ?? BackgammonRules.Version)
    {
    }

    /// <summary>
    /// Builds the whole page in dependency order: the model first, then the grid, bars, board,
    /// buttons, touch layer and sheet, then the event wiring, and finally one render.
    /// </summary>
    private BackgammonGamePage(PlatformSession? online, bool bot, string rulesVersion)
    {
        _online = online;
        Title = L.Games_Backgammon;
        LiveLanguage.BindFlowDirection(this);
        GameStyle.BindTableBackground(this, true);
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetTabBarIsVisible(this, false);
        // For online play, the second argument decides whether this session is the current one:
        // the global platform must be this session and the signed-in player must match the
        // snapshot's viewer. Model callbacks are posted to the main thread.
        _model = online == null ? new BackgammonViewModel(bot, null, rulesVersion) : new BackgammonViewModel(online, () => OnlineServices.Current.Platform == online && OnlineServices.Current.Player?.PlayerId == online.BackgammonSnapshot?.View.ViewerId, MainThread.BeginInvokeOnMainThread);
        _openingShown = _model.View?.Opening == true;
        _navigation = new GameNavigationGroup(_model.ClearSelection) { HasSelection = () => _model.SelectedPoint.HasValue };

        // A negative viewer seat is clamped to seat 0, so that case shows seat 0 at the bottom and
        // seat 1 at the top.
        int OwnSeat() => Math.Max(0, _model.ViewerSeat);
        int OpponentSeat() => 1 - Math.Max(0, _model.ViewerSeat);

        // Two columns, the second at zero width until the side-by-side layout. Rows hold the top
        // bar, the upper dice, the star-sized play area, a spare row used only inside spans, the
        // lower dice and the options sheet.
        _root = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(0)) }, RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) } };
        if (online != null)
        {
            _voice = new TableVoiceService(OnlineServices.Current);
            _communication = new TableCommunicationViewModel(online, _voice, () => _model.IsCurrentSession, MainThread.BeginInvokeOnMainThread, null);
            _root.Add(_voice.Host);
        }
        _sheet = new TableOptionsSheet(Alsatix.Presentation.GameIds.Backgammon, _communication);
        // Title is replaced with the variant name, which supersedes the generic title set above.
        string variant = GameDisplayName.Backgammon(rulesVersion);
        Title = variant;
        // Practice tables get a practice caption around the variant. The back action always goes
        // through ConfirmExitAsync, and the options action toggles the sheet against its own
        // button.
        _top = new TableTopBar(online == null ? L.BackgammonTable_Practice(variant) : variant, "Backgammon",
            async () => await ConfirmExitAsync(),
            () => _sheet.Toggle(_top.OptionsButton));
        // Navigation is refreshed when the sheet opens or closes, because the sheet covers part of
        // the table.
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _navigation.Refresh();
        };
        // The read-state text joins the turn, the dice and the move guidance. An extra named
        // action focuses the first playable checker.
        _top.AddReadState(() => _model.TurnAnnouncement + ". " + _model.DiceDescription + ". " + _model.MoveGuidance,
            Announce, (L.BackgammonTable_FocusPlayable, () =>
            {
                FocusPlayable(); return true;
            }));
        _root.Add(_top);

        // The bottom row shows the player's own dice; the top row, the opponent's.
        _upper = new SeatDiceBar(GameStyle.Gold, new PlayerDiceDrawable(() => BackgammonSeatDice.For(_model.View, OpponentSeat()),
            () => _upperThrow, () => false, () => IsCurrentPlayerVisible(OpponentSeat()), () => GameCosmetics.Dice(GameCosmetics.Selected(this, GameCosmetics.DiceSet), DiceStyle.Photo)), 120, 48);
        // The third callback lets this tray treat the dice as rollable only while the model can
        // roll and no throw is running.
        _lower = new SeatDiceBar(GameStyle.Gold, new PlayerDiceDrawable(() => BackgammonSeatDice.For(_model.View, OwnSeat()),
            () => _lowerThrow, () => _model.CanRoll && !_rolling, () => IsCurrentPlayerVisible(OwnSeat()), () => GameCosmetics.Dice(GameCosmetics.Selected(this, GameCosmetics.DiceSet), DiceStyle.Photo)), 120, 48);
        // Reserves caption space for both texts Render can put on this bar.
        _lower.ReserveCaptionWidths(L.BackgammonTable_Roll, L.BackgammonTable_MoveCheckers);
        _upper.Chip.Tapped += () => _sheet.OpenProfile(OpponentSeat());
        _lower.Chip.Tapped += () => _sheet.OpenProfile(OwnSeat());
        // Only the upper bar is placed here. The lower bar is added to row 4 after the roll button
        // is attached to it.
        _root.Add(_upper, 0, 1);

        _feedback.HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center;
        _feedback.VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center;
        _feedback.MaxLines = 2;
        _infoRow.Add(_status);
        _content.Add(_infoRow);
        VerticalStackLayout? onlineControls = online == null ? null : new VerticalStackLayout { Spacing = 4 };
        TableGrowthPanel? growth = null;
        // The growth panel exists only online. It receives the vertical stack that later becomes
        // an end item in the sheet.
        if (online != null) _content.Add(growth = new TableGrowthPanel(this, online, null, true, onlineControls, false));
        _growth = growth!;
        _retry = GameStyle.Button(L.BackgammonTable_Retry, "Backgammon.Retry", async () => await _model.RetryAsync(), false);
        _retry.VerticalOptions = LayoutOptions.Center;
        // Every drawable input is a closure, so invalidating the view redraws from the live model,
        // selection, focus, flight, drag and landing.
        _board = new DecorativeGraphicsView
        {
            Drawable = new BackgammonBoardDrawable(() => _model.View, () => _model.SelectedPoint, point => _points.TryGetValue(point, out Button? focused) && _navigation.IsFocused(focused), () => _model.ViewerSeat == 1, () => _flight, () => _model.PlayTargets, () => _tall, () => _drag, () => _landing)
        };
        _boardArea.Add(_board);

        // The bar acts as point 0 and the tray as point 25 for every touch and play path.
        _bar = PointButton("Backgammon.Bar");
        _bar.Clicked += async (_, _) => await TouchPointAsync(0);
        _off = PointButton("Backgammon.Off");
        _off.Clicked += async (_, _) => await TouchPointAsync(25);
        for (int point = 1; point <= 24; point++)
        {
            // The loop variable is copied because a for loop shares one variable across
            // iterations. Without the copy, every handler would see the value after the loop ends.
            int value = point;
            var button = PointButton("Backgammon.Point." + point);
            button.Clicked += async (_, _) => await TouchPointAsync(value);
            // Focus changes redraw the board, because the drawable draws a focus mark by asking
            // whether a point's button is focused.
            button.Focused += (_, _) => _board.Invalidate(); button.Unfocused += (_, _) => _board.Invalidate();
            _points.Add(value, button);
            _boardArea.Add(button);
            // Every button starts at cell 0,0. ArrangeNavigation assigns the real cells right
            // after the buttons are added.
            _navigation.Add(button, 0, 0);
        }
        _boardArea.Add(_bar);
        _boardArea.Add(_off);
        _navigation.Add(_bar, 0, 0);
        _navigation.Add(_off, 0, 0);
        ArrangeNavigation();

        // A transparent layer stacked above the buttons that catches touch gestures. It is removed
        // from the accessibility tree so screen readers reach the point buttons underneath, and
        // Render hides it while a screen reader dispatches input.
        _touch = new GraphicsView { Drawable = new NothingDrawable(), BackgroundColor = Colors.Transparent, ZIndex = 20 };
        AutomationProperties.SetIsInAccessibleTree(_touch, false);
        AutomationProperties.SetExcludedWithChildren(_touch, true);
        _touch.StartInteraction += (_, e) => { if (e.Touches.Length > 0) OnBoardPress(e.Touches[0]); };
        _touch.DragInteraction += (_, e) => { if (e.Touches.Length > 0) OnBoardMove(e.Touches[0]); };
        // An end event with no touches is treated the same as a cancel.
        _touch.EndInteraction += (_, e) => { if (e.Touches.Length > 0) _ = OnBoardReleaseAsync(e.Touches[0]); else OnBoardCancel(); };
        _touch.CancelInteraction += (_, _) => OnBoardCancel();
        _boardArea.Add(_touch);
        // The board area goes first in the play column, ahead of the info row and growth panel.
        _content.Insert(0, _boardArea);

        BoardFirstLayout.MoveBelowBoard(_content, new View[] { _infoRow, growth! });
        _playScroll = new ScrollView { Content = _content };
        _root.Add(_playScroll, 0, 2);
        // Shares the play area cell with the play scroll. It stays hidden until ArrangeColumns
        // switches to side-by-side.
        _side = new ScrollView { Content = _sideRows, IsVisible = false };
        _root.Add(_side, 0, 2);

        _roll = new Button { AutomationId = "Backgammon.Roll" };
        // Taps during a throw are dropped.
        _roll.Clicked += async (_, _) => { if (!_rolling) await _model.RollAsync(); };
        WindowsKeyboardRegions.RegisterCommands(_roll, L.Game_AccessibilityDiceAction);
        _lower.AddRollButton(_roll);
        _clear = GameStyle.Button(L.BackgammonTable_Clear, "Backgammon.Clear", () => _model.ClearSelection(), true);
        _movesScroll = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = _moves, IsVisible = false, VerticalOptions = LayoutOptions.Center };
        Grid moveLine = new()
        {
            ColumnSpacing = 8,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            VerticalOptions = LayoutOptions.Center
        };
        moveLine.Add(_movesScroll, 0);
        moveLine.Add(_clear, 1);
        // The status line, the move line, the feedback label and the retry button overlap in one
        // cell. Render's visibility rules show the status, the move line or the feedback, and
        // retry can be shown with them.
        _infoRow.Add(moveLine);
        _infoRow.Add(_feedback);
        _infoRow.Add(_retry);
        _root.Add(_lower, 0, 4);

        _sheet.AddGameItem(new GameSoundToggle(_sounds, "Backgammon.Sounds"));
        // The store entry is offered only to a seated online player, not in practice or while
        // spectating.
        if (online != null && !online.IsSpectating)
        {
            _sheet.AddGameItem(GameStyle.Button(L.BackgammonTable_Store, "Backgammon.Store", OpenStore, true));
        }
        if (onlineControls != null) _sheet.AddEndItem(onlineControls);
        // Uses the variant's own guide when one exists, otherwise the generic instructions plus
        // board help. Move help and the turn gesture are always appended.
        _sheet.AddRules(L.BackgammonTable_Rules(variant), (Alsatix.Presentation.Services.BackgammonText.Guide(rulesVersion) ?? BackgammonEntryPage.Instructions + L.BackgammonTable_BoardHelp) + L.BackgammonTable_MoveHelp + Alsatix.AccessibilityLab.Services.GameControlHelp.TurnGesture);
        if (online != null)
        {
            _withdraw = GameStyle.Button(online.IsSpectating ? L.BackgammonTable_LeaveSpectating : L.BackgammonTable_Withdraw, "Backgammon.Withdraw", async () =>
            {
                _sheet.Close(false);
                await ConfirmExitAsync();
            }, true);
            _sheet.AddEndItem(_withdraw);
        }
        // Online tables get an exit callback on the result card. Practice passes null.
        _result = new TableResultCard("Backgammon", online == null ? null : () => _ = ConfirmExitAsync());
        // Spans rows 2 to 4 so the result covers the play area and both trays' middle space.
        _root.Add(_result, 0, 2); Grid.SetRowSpan(_result, 3);
        _root.Add(_sheet, 0, 5);
        if (_communication != null)
        {
            _communication.AnnouncementRequested += Announce;
            _communication.ReactionReceived += reaction =>
            {
                // Reactions are shown on the sender's seat chip and ignored while the page is
                // hidden.
                if (!_visible) return;
                Alsatix.Contracts.TableParticipantView? seat = _communication.Binding.Players.FirstOrDefault(player => player.PlayerId == reaction.SenderId);
                if (seat != null) SeatChip(seat.SeatIndex).ShowReaction(reaction.ImageName);
            };
            _communication.Voice.PropertyChanged += (_, _) =>
            {
                // Voice state text is shown per seat only while this is the current session.
                // Otherwise every chip is cleared to null.
                foreach (Alsatix.Contracts.TableParticipantView player in _communication.Binding.Players) SeatChip(player.SeatIndex).UpdateVoice(_model.IsCurrentSession ? _communication.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == player.PlayerId)?.StateText : null);
            };
        }

        // The pieces list opens over the game in the same screen.
        _gameContent = _root;
        _overlayHost.Add(_root);
        Content = _overlayHost;
        // Changes arriving while the page is hidden are dropped, and OnAppearing renders afresh.
        _model.PropertyChanged += (_, _) => { if (_visible) QueueRender(); };
        _model.AnnouncementRequested += Announce;
        // Sounds are suppressed while the page is hidden or its window is stopped.
        _model.SoundRequested += sounds => { if (_visible && !_windowStopped) _audio.Play(sounds); };
        _model.ActionPresented += Present;
        // Page, root and play-scroll sizes all drive the layout. So do the heights of the
        // non-board rows, which are subtracted from the board's room when stacked.
        SizeChanged += (_, _) => RearrangeForWidth();
        _root.SizeChanged += (_, _) => RearrangeForWidth();
        _playScroll.SizeChanged += (_, _) => RearrangeForWidth();
        foreach (View child in _content.Children.OfType<View>().Where(child => child != _boardArea)) child.SizeChanged += (_, _) => RearrangeForWidth();
        TableArt.Loaded += OnArtLoaded;
        // The finish exit is given three callbacks: the online game has completed, the page is
        // busy (throw, flight, drag, sheet, piece list, exit prompt or leaving), and a request to
        // confirm leaving.
        _finish = new TableFinishExit(this, () => _online != null && _model.View?.Status is BackgammonState.Completed, () => _rolling || _flight != null || _drag != null || _sheet.IsOpen || PieceListOpen || _exitPrompt || _leaving, () => _ = ConfirmExitAsync(), _top);
        GameInteractionSession.Attach(this, _model, () => _model.TurnAnnouncement, () => _model.View?.Status == BackgammonState.Active, () => _model.SummaryDescription, () => !PieceListOpen && _model.IsCurrentSession);
        // Renders once at construction, before the page has any size. RearrangeForWidth waits for
        // a real width.
        Render();
    }

    private void OnArtLoaded()
    {
        // Art loaded while the page is hidden is picked up by the render in OnAppearing.
        if (!_visible) return;
        _board.Invalidate(); _upper.Dice.Invalidate(); _lower.Dice.Invalidate();
    }

    private bool IsCurrentPlayerVisible(int seat)
    {
        BackgammonView? view = _model.View;
        // True only for an active, non-opening game whose current player is the given seat. Null
        // views, finished games and the opening roll all give false.
        return view != null && view.Status == BackgammonState.Active && !view.Opening && view.CurrentPlayer == seat;
    }

    /// <summary>
    /// Animates one action the model reports. Landing adoption and the opening flag are handled
    /// before the sequence check, so a stale action still updates them but is not animated.
    /// </summary>
    private void Present(BackgammonLastAction action)
    {
        if (!_visible || _windowStopped) return;
        bool landed = AdoptLanding(action);
        // Read before the flag is cleared, so a roll that follows an opening view plays as the
        // opening throw exactly once.
        bool opening = _openingShown && action.Kind == nameof(BackgammonActionKind.Roll);
        if (action.Kind == nameof(BackgammonActionKind.Roll)) _openingShown = false;
        // Only the model's latest action is animated; anything older stops here.
        if (action.Sequence != _model.View?.LastAction?.Sequence) return;
        // Any running flight or throw is cut off so a new action never overlaps an old animation.
        this.AbortAnimation("Flight");
        _flight = null;
        StopThrow();
        if (action.Kind == nameof(BackgammonActionKind.Roll) && action.Dice is { Length: 2 } rolled)
        {
            _rolling = true;
            // Seeding from the action sequence gives the same throw each time the same action is
            // shown.
            int seed = (int)action.Sequence;
            int[] dice = rolled.ToArray();
            int viewer = Math.Max(0, _model.ViewerSeat);
            // Dice are indexed by seat, so dice[1 - starter] is the other player's die.
            int starter = Math.Clamp(action.Player, 0, 1);
            if (opening)
            {
                // The starter's die settles first; the other die answers over the rest of the throw.
                const int restMilliseconds = 1020;
                // The starter's part settles at about 0.49 of the 1020 ms. Past that, answered
                // ramps from 0 to 1; at a value of 0.745, progress is 1 and answered is (0.745 −
                // 0.490) / 0.510 ≈ 0.5.
                double settle = 500d / restMilliseconds;
                bool starterLower = starter == viewer;
                new Animation(value =>
                {
                    double progress = Math.Min(1, value / settle);
                    float answered = value <= settle ? 0f : (float)((value - settle) / (1 - settle));
                    // The starter's throw carries both dice: the starter's die has weight 1 and
                    // the other die follows answered. The other tray holds only that second die,
                    // at 1 − answered, so its two weights always sum to 1.
                    TrayThrow starterThrow = new(dice, seed, progress, [starter == 0 ? 1f : answered, starter == 1 ? 1f : answered]);
                    TrayThrow otherThrow = new([dice[1 - starter]], seed + 1, progress, [1f - answered]);
                    // The starter's throw goes to the bottom tray when the starter is the viewer,
                    // and to the top tray otherwise.
                    _lowerThrow = starterLower ? starterThrow : otherThrow;
                    _upperThrow = starterLower ? otherThrow : starterThrow;
                    _lower.Dice.Invalidate(); _upper.Dice.Invalidate();
                }).Commit(this, "Throw", 16, restMilliseconds, Easing.Linear, (_, _) => FinishThrow());
            }
            else
            {
                // A normal roll is thrown in the roller's tray only. That is the bottom tray when
                // the roller is the viewer.
                bool lower = action.Player == viewer;
                new Animation(value =>
                {
                    TrayThrow between = new(dice, seed, value, null);
                    if (lower) _lowerThrow = between; else _upperThrow = between;
                    (lower ? _lower : _upper).Dice.Invalidate();
                }).Commit(this, "Throw", 16, 500, Easing.Linear, (_, _) => FinishThrow());
            }
        }
        // Roll actions and other actions without a move stop here.
        if (action.Move is not { } move) return;
        if (landed)
        {
            // A checker already drawn at its drop point is not flown again, but a hit it caused
            // still flies to the bar straight away.
            if (action.Hit) FlyHit();
            return;
        }
        // The mover flies over 340 ms with the actor's colour.
        new Animation(value =>
        {
            _flight = new BackgammonFlight(move, action.Player, value, false);
            _board.Invalidate();
        }).Commit(this, "Flight", 16, 340, Easing.SinInOut, (_, canceled) =>
        {
            _flight = null; _board.Invalidate();
            // A canceled or hidden flight skips the hit flight, so a newer action does not inherit
            // an old hit.
            if (action.Hit && !canceled && _visible) FlyHit();
        });

        // The hit checker travels to the bar after the mover lands.
        void FlyHit() => new Animation(value =>
        {
            // The hit checker belongs to the other seat, hence 1 − action.Player. The final flag
            // marks it as the hit checker.
            _flight = new BackgammonFlight(move, 1 - action.Player, value, true);
            _board.Invalidate();
        }).Commit(this, "Flight", 16, 420, Easing.CubicInOut, (_, _) => { _flight = null; _board.Invalidate(); });
    }

    // A move the player just dropped is already shown where it landed, so it is not flown again.
    private bool AdoptLanding(BackgammonLastAction action)
    {
        BackgammonLanding? landing = _landing;
        // A drop is matched only when the reported move starts at the point the checker was
        // dropped from.
        if (landing == null || action.Move is not { } move || move.From != landing.From) return false;
        // If the reported step stops short of the drop target, the landing is kept with its origin
        // moved to that step's end, so the next step is adopted too. For example, a drop from 13
        // to 8 reported as 13→10 leaves a landing from 10 to 8.
        _landing = move.To != landing.To ? landing with { From = move.To } : null;
        _board.Invalidate();
        return true;
    }

    /// <summary>
    /// Ends a throw normally. A render follows because Render hides move choices and the command
    /// caption while the throw runs.
    /// </summary>
    private void FinishThrow()
    {
        _upperThrow = _lowerThrow = null; _rolling = false;
        _upper.Dice.Invalidate(); _lower.Dice.Invalidate();
        Render();
    }

    /// <summary>
    /// Cuts a throw short without rendering. The callers either render afterwards or are leaving.
    /// </summary>
    private void StopThrow()
    {
        this.AbortAnimation("Throw");
        _rolling = false;
        _upperThrow = _lowerThrow = null;
        _upper.Dice.Invalidate(); _lower.Dice.Invalidate();
    }

    /// <summary>
    /// Handles a tap or activation on a point. With one legal play ending there it plays it; with
    /// several it asks which dice to use; with none, the tray announces a hint and any other point
    /// is selected.
    /// </summary>
    private async Task TouchPointAsync(int point)
    {
        if (_rolling) return;
        BackgammonPlay[] plays = _model.SelectedPlays.Where(play => play.To == point).ToArray();
        if (plays.Length == 1) await _model.PlayAsync(plays[0]);
        else if (plays.Length > 1)
        {
            // The stamp is taken before the sheet opens and passed with the choice, so the model
            // receives the state the choice was offered against.
            string stamp = _model.PieceActionStamp;
            string answer = await DisplayActionSheetAsync(L.BackgammonTable_ChooseDice, L.BackgammonTable_Cancel, null, plays.Select(_model.DestinationLabel).ToArray());
            // Cancel or dismissal returns text matching no destination label, so nothing is
            // chosen.
            BackgammonPlay? chosen = plays.FirstOrDefault(play => _model.DestinationLabel(play) == answer);
            // The choice is dropped if the page was hidden or its window stopped while the sheet
            // was open.
            if (chosen != null && _visible && !_windowStopped) await _model.ChoosePlayAsync(chosen, stamp);
        }
        else if (point == 25) Announce(L.BackgammonTable_ChooseOff);
        else _model.Select(point);
    }

    // A dropped checker is drawn where it was released until the model's move arrives.
    private async Task PlayAsync(int from, int to)
    {
        // The tick count identifies this drop, so a later drop or an adopted landing is not
        // cleared by this call.
        long stamp = Environment.TickCount64;
        // A landing is recorded only when exactly one play ends at the target. Several would open
        // the dice choice instead.
        if (_model.SelectedPlays.Count(play => play.To == to) == 1)
            _landing = new BackgammonLanding(from, to, stamp);
        await TouchPointAsync(to);
        // Stops if Present already adopted or replaced the landing during the play.
        if (_landing?.Stamp != stamp) return;
        // When the model has feedback text after the play, the landing is cleared now. Otherwise
        // it stays for up to three seconds waiting for the move.
        if (_model.Feedback.Length > 0) ClearLanding();
        else Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(3), ClearLanding);

        void ClearLanding()
        {
            if (_landing?.Stamp != stamp) return;
            _landing = null; _board.Invalidate();
        }
    }

    /// <summary>
    /// Built from the board view's current size, so hit tests match what was last drawn.
    /// </summary>
    private BackgammonGeometry Geometry => BackgammonGeometry.Create(_board.Width, _board.Height, _tall);

    private void OnBoardPress(PointF touch)
    {
        // Presses are ignored unless this is the current session.
        if (!_model.IsCurrentSession) return;
        int? point = BackgammonBoardDrawable.PointAt(Geometry, touch.X, touch.Y, _model.ViewerSeat == 1);
        long started = Environment.TickCount64;
        // Each new press replaces the previous one, and its start tick lets the delayed long-press
        // check recognise it.
        _press = (point, touch.X, touch.Y, started, false, false);
        if (point is { } from && !_rolling && _model.LegalMoves.Any(move => move.From == from)) PlayLift(true);
        Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(LongPressMilliseconds), () =>
        {
            // The long press fires only for the same press, still held over a point, neither
            // dragged nor already settled, while the page is visible.
            if (_press is not { } press || press.Dragging || press.Settled || press.Started != started || press.Point is not { } held || !_visible) return;
            var settled = press;
            // Marking it settled stops the release from also counting as a tap, and stops later
            // moves from dragging.
            settled.Settled = true;
            _press = settled;
            // Opens that point's accessible actions.
            OpenPointActions(held);
        });
    }

    private void OnBoardMove(PointF touch)
    {
        if (_press is not { } press || press.Settled) return;
        // Until a drag starts, movement below the slop is ignored.
        if (!press.Dragging && Math.Abs(touch.X - press.X) + Math.Abs(touch.Y - press.Y) < Slop) return;
        if (!press.Dragging)
        {
            // The press is marked as dragging even when no drag can follow, so releasing it is not
            // taken as a tap.
            var dragging = press;
            dragging.Dragging = true;
            _press = dragging;
            if (_rolling || press.Point is not { } origin || !_model.LegalMoves.Any(move => move.From == origin)) return;
            // Dragging a checker selects its point first. If the model refuses the selection, no
            // drag is drawn.
            if (_model.SelectedPoint != origin) _model.Select(origin);
            if (_model.SelectedPoint != origin) return;
        }
        // The checker follows the finger only while the selected point is the one pressed.
        if (_model.SelectedPoint is { } selected && press.Point == selected && !_rolling)
        {
            _drag = new BackgammonDrag(selected, touch.X, touch.Y);
            _board.Invalidate();
        }
    }

    private async Task OnBoardReleaseAsync(PointF touch)
    {
        // The press is cleared first, so a pending long-press check finds nothing.
        var press = _press;
        _press = null;
        PlayLift(false);
        BackgammonDrag? drag = _drag;
        _drag = null;
        if (drag != null)
        {
            _board.Invalidate();
            int? target = BackgammonBoardDrawable.PointAt(Geometry, touch.X, touch.Y, _model.ViewerSeat == 1);
            // A release away from any legal destination falls back to the nearest legal one within
            // reach.
            if (target == null || !_model.SelectedPlays.Any(play => play.To == target)) target = NearestDestination(touch, drag.From);
            if (target is { } to && _model.SelectedPlays.Any(play => play.To == to)) await PlayAsync(drag.From, to);
        }
        else if (press is { Dragging: false, Settled: false, Point: { } point }) await TouchPointAsync(point);
    }

    /// <summary>
    /// Drops the press and any drag without playing anything.
    /// </summary>
    private void OnBoardCancel()
    {
        _press = null;
        PlayLift(false);
        if (_drag != null) { _drag = null; _board.Invalidate(); }
    }

    private void PlayLift(bool lifted) { }

    // The legal destination nearest the release, within reach of a checker's width.
    private int? NearestDestination(PointF touch, int from)
    {
        var geometry = Geometry;
        bool inverted = _model.ViewerSeat == 1;
        // The reach is 1.3 checker widths; a 30-unit checker allows 39 units from the target.
        double nearest = geometry.Checker * 1.3;
        int? best = null;
        double bestDistance = double.MaxValue;
        // Only plays from the dragged checker's point are considered.
        foreach (var play in _model.SelectedPlays.Where(play => play.From == from))
        {
            double cx, cy;
            if (play.To != 25)
            {
                (cx, cy) = geometry.Stack(play.To, inverted, Math.Min(Math.Abs(_model.View!.Points[play.To - 1]), 5), Math.Abs(_model.View.Points[play.To - 1]) + 1, geometry.Checker);
            }
            else
            {
                // Bearing off aims at the tray centre.
                cx = geometry.Tray.CenterX;
                cy = geometry.Tray.CenterY;
            }
            double distance = Math.Sqrt(Math.Pow(cx - touch.X, 2) + Math.Pow(cy - touch.Y, 2));
            if (distance < bestDistance) { bestDistance = distance; best = play.To; }
        }
        // The nearest target is returned only when it lies within reach, otherwise null.
        return bestDistance <= nearest ? best : null;
    }

    private void QueueRender()
    {
        // One render is queued at a time. The flag is cleared inside the dispatch so changes made
        // during the render queue another.
        if (_renderQueued) return;
        _renderQueued = true;
        Dispatcher.Dispatch(() =>
        {
            _renderQueued = false;
            if (_visible) Render();
        });
    }

    // An invisible, transparent button over a point, bar or tray, with no visual state of its own.
    private static Button PointButton(string automationId)
    {
        // Empty text, transparent colours, no padding and zero minimum size let the button match
        // the geometry box exactly.
        Button button = new() { Text = "", AutomationId = automationId, BackgroundColor = Colors.Transparent, BorderColor = Colors.Transparent, Padding = 0d, MinimumWidthRequest = 0, MinimumHeightRequest = 0 };
        VisualStateGroup states = new() { Name = "CommonStates" };
        // Every common state is given an empty visual state, so no style setter paints a hover,
        // focus or press highlight. The board drawable draws focus itself.
        foreach (string name in new[] { VisualStateManager.CommonStates.Normal, VisualStateManager.CommonStates.PointerOver, VisualStateManager.CommonStates.Focused, "Pressed", VisualStateManager.CommonStates.Disabled })
            states.States.Add(new VisualState { Name = name });
        VisualStateManager.SetVisualStateGroups(button, new VisualStateGroupList { states });
        return button;
    }

    private void RearrangeForWidth()
    {
        // Waits for a real page width; anything at or below 20 is treated as not laid out yet.
        if (!double.IsFinite(Width) || Width <= 20) return;
        // Beside returns the rail width and board size for side-by-side, or null for the stacked
        // layout.
        var beside = BackgammonGeometry.Beside(_root.Width > 0 ? _root.Width : Width, _root.Height > 0 ? _root.Height : Height);
        ArrangeColumns(beside);
        double width, height;
        bool tall = false;
        if (beside is { } placed) (_, width, height) = placed;
        else
        {
            // The play column's height is remembered only while the sheet is closed, so opening
            // the sheet does not shrink the board.
            if (!_sheet.IsOpen && _playScroll.Height > 0) _visibleHeight = _playScroll.Height;
            View[] playingRows = _content.Children.OfType<View>().Where(child => child != _boardArea && child.IsVisible).ToArray();
            // Measures the visible non-board rows with their spacing and padding. Rows 56 and 40
            // high with spacing 8 and padding 4 + 6 give 56 + 40 + 16 + 10 = 122. Keep's result is
            // subtracted from the room left for the board.
            double keepHeight = _rowsRoom.Keep(Width, Height, playingRows.Sum(child => child.Height) + _content.Spacing * playingRows.Length + _content.Padding.VerticalThickness);
            (width, height, tall) = BackgammonGeometry.Place(Width, (_visibleHeight > 0 ? _visibleHeight : Height * 0.6) - keepHeight);
        }
        // A change of orientation also changes the navigation cells, so they are recomputed.
        if (tall != _tall) { _tall = tall; ArrangeNavigation(); }
        _boardArea.WidthRequest = width;
        _boardArea.HeightRequest = height;
        // The board and the touch layer share the full board rectangle, so touch coordinates match
        // the drawing.
        AbsoluteLayout.SetLayoutBounds(_board, new Rect(0, 0, width, height));
        AbsoluteLayout.SetLayoutBounds(_touch, new Rect(0, 0, width, height));
        BackgammonGeometry geometry = BackgammonGeometry.Create(width, height, tall);
        bool inverted = _model.ViewerSeat == 1;
        // Buttons are placed from the same geometry and inversion as the drawable, so each sits
        // over its drawn point.
        foreach (var (point, button) in _points)
        {
            var box = geometry.Point(point, inverted);
            AbsoluteLayout.SetLayoutBounds(button, new Rect(box.X, box.Y, box.Width, box.Height));
        }
        var bar = geometry.Bar; AbsoluteLayout.SetLayoutBounds(_bar, new Rect(bar.X, bar.Y, bar.Width, bar.Height));
        var tray = geometry.Tray; AbsoluteLayout.SetLayoutBounds(_off, new Rect(tray.X, tray.Y, tray.Width, tray.Height));
        _board.Invalidate();
    }

    // Moves the rows between the play column and the side rail only when the placement changes.
    private void ArrangeColumns((double, double, double)? beside)
    {
        bool sideBySide = beside.HasValue;
        double railWidth = beside.HasValue ? beside.GetValueOrDefault().Item1 : 0;
        // Nothing changes when both the placement and the rail width are as before.
        if (_arranged.Beside == sideBySide && _arranged.BesideWidth == railWidth) return;
        // The rows are moved only when switching between the stacked and side-by-side layouts; a
        // width change alone just resizes the columns.
        if (_arranged.Beside != sideBySide)
        {
            foreach (View? moving in new View?[] { _infoRow, _growth })
            {
                if (moving?.Parent is not Layout source) continue;
                source.Remove(moving);
                (sideBySide ? _sideRows : _content).Add(moving);
            }
        }
        _arranged = (sideBySide, railWidth);
        // In side-by-side, the column holding the top bar, dice bars and side rows is column 1 for
        // right-to-left flow. The play scroll takes the other column.
        int boardColumn = sideBySide && FlowDirection == FlowDirection.RightToLeft ? 1 : 0, playColumn = sideBySide ? 1 - boardColumn : 0;
        _root.ColumnDefinitions[boardColumn].Width = sideBySide ? new GridLength(railWidth) : GridLength.Star;
        _root.ColumnDefinitions[playColumn].Width = GridLength.Star;
        // Stacked: column 1 is collapsed to zero width.
        if (!sideBySide) _root.ColumnDefinitions[1].Width = new GridLength(0);
        SetGridCell(_top, 0, 1, boardColumn);
        SetGridCell(_upper, 1, 1, boardColumn);
        SetGridCell(_side, 2, 1, boardColumn);
        SetGridCell(_lower, 4, 1, boardColumn);
        // Side-by-side, the play scroll and result card span all rows except the sheet's.
        SetGridCell(_playScroll, sideBySide ? 0 : 2, sideBySide ? 5 : 1, playColumn);
        SetGridCell(_result, sideBySide ? 0 : 2, sideBySide ? 5 : 3, playColumn);
        // The sheet spans both columns. Side-by-side it also spans every row and is anchored to
        // the bottom.
        SetGridCell(_sheet, sideBySide ? 0 : 5, sideBySide ? 6 : 1, 0);
        Grid.SetColumnSpan(_sheet, 2);
        _sheet.VerticalOptions = sideBySide ? LayoutOptions.End : LayoutOptions.Fill;
        _side.IsVisible = sideBySide;
        _top.SetCompact(sideBySide);
        _content.Spacing = sideBySide ? 0 : 8;
        _content.Padding = sideBySide ? new Thickness(4) : new Thickness(10, 4, 10, 6);
        if (sideBySide)
        {
            _upper.ApplyBoardLayout(railWidth, false);
            _lower.ApplyBoardLayout(railWidth, true);
            return;
        }
        _upper.ResetLayout(); _lower.ResetLayout();
    }

    private void ArrangeNavigation()
    {
        // A fixed 100×100 geometry is used because only navigation cells are read from it, keyed
        // by the model's number for each point.
        BackgammonGeometry geometry = BackgammonGeometry.Create(100, 100, _tall);
        foreach (var (point, button) in _points)
        {
            var (column, row) = geometry.Navigation(_model.Number(point));
            _navigation.SetPosition(button, column, row);
        }
        _navigation.SetPosition(_bar, geometry.BarNavigation.Item1, geometry.BarNavigation.Item2);
        _navigation.SetPosition(_off, geometry.TrayNavigation.Item1, geometry.TrayNavigation.Item2);
        _navigation.Refresh();
    }

    private static void SetGridCell(View view, int row, int rowSpan, int column)
    {
        Grid.SetRow(view, row); Grid.SetRowSpan(view, rowSpan); Grid.SetColumn(view, column);
    }

    /// <summary>
    /// The viewer's seat, clamped at 0, uses the bottom chip; the other seat uses the top chip.
    /// </summary>
    private TableSeatChip SeatChip(int seat) => (seat == Math.Max(0, _model.ViewerSeat) ? _lower : _upper).Chip;

    private void Render()
    {
        using IDisposable? scope = WindowsGameFocus.Capture(this);
        _finish?.Check();
        _top.SetProblem(_model.ConnectionProblem);
        BackgammonView? current = _model.View;
        // An opening view arms the opening throw for the next roll presented.
        if (current != null && current.Opening) _openingShown = true;
        // Retry takes priority over feedback, and either one hides the move line and the status
        // line.
        bool retry = _model.ShowRetry, feedback = !retry && !string.IsNullOrEmpty(_model.Feedback);
        _status.Prompt = _model.Prompt;
        _result.Show(_model.Result);
        _feedback.Text = _model.Feedback; _feedback.IsVisible = feedback;
        // No move choices are offered while the dice are in the air.
        IReadOnlyList<(BackgammonPlay Play, string Label)> choices = _rolling ? Array.Empty<(BackgammonPlay Play, string Label)>() : _model.MoveChoices;
        _roll.IsEnabled = _model.IsCurrentSession;
        _roll.IsVisible = _model.View != null;
        ReconcilePlayActions(choices);
        // The caption shows Roll when a roll is possible, Move checkers during the viewer's turn
        // with legal moves, and nothing during a throw or otherwise.
        string command = _rolling ? "" : _model.CanRoll ? L.BackgammonTable_Roll : (_model.MyTurn && _model.LegalMoves.Count > 0 ? L.BackgammonTable_MoveCheckers : "");
        _lower.Caption.Text = command; _lower.Caption.IsVisible = command.Length > 0;
        _lower.Dice.Opacity = _model.IsOtherTurn ? 0.72 : 1;
        SemanticProperties.SetDescription(_roll, _model.OwnDiceDescription);
        _clear.IsVisible = _model.SelectedPoint.HasValue && !retry && !feedback;
        _retry.IsVisible = retry;
        if (_sheet.Social is { } social) social.IsVisible = _model.IsCurrentSession;
        // Withdraw shows for spectators and for games that are active or waiting for ready.
        if (_withdraw != null) _withdraw.IsVisible = _online?.IsSpectating == true || _model.View?.Status is BackgammonState.Active or BackgammonState.WaitingReady;
        if (current != null) foreach (int seat in new[] { 0, 1 })
        {
            bool acting = current.CurrentPlayer == seat && current.Status == BackgammonState.Active;
            // A two-entry score array shows match scores with checkers borne off; otherwise each
            // seat shows its colour with its borne-off count.
            SeatChip(seat).Update(_model.SeatIdentity(seat), current.Scores is { Length: 2 } scores ? L.BackgammonTable_SetSeat(scores[seat], current.Off[seat]) : L.BackgammonTable_Seat(_model.Colour(seat), current.Off[seat]), acting, false);
        }
        SemanticProperties.SetDescription(_off, _model.PointInformation(25));
        SemanticProperties.SetDescription(_bar, _model.PointInformation(0));
        foreach (var (point, button) in _points)
        {
            SemanticProperties.SetDescription(button, _model.PointInformation(point));
            SetNativeActions(point, button);
        }
        SetNativeActions(0, _bar);
        SetNativeActions(25, _off);
        RefreshNamedPieceList();
        IReadOnlyList<BackgammonPlay> selected = _model.SelectedPlays;
        // The signature joins the action stamp with each selected play's origin, target, dice key
        // and via point.
        string signature = _model.PieceActionStamp + string.Join('|', selected.Select(play => play.From + "/" + play.To + "/" + play.DiceKey + "/" + play.Via));
        // The move buttons are rebuilt only when the offered plays change.
        if (signature != _moveSignature)
        {
            _moveSignature = signature;
            _moves.Clear();
            string stamp = _model.PieceActionStamp;
            foreach (BackgammonPlay move in selected)
                _moves.Add(GameStyle.Button(_model.DestinationLabel(move), $"Backgammon.Move.{move.To}.{move.DiceKey}", async () =>
                {
                    if (_rolling) return;
                    await _model.ChoosePlayAsync(move, stamp);
                }, true));
        }
        _movesScroll.IsVisible = selected.Count > 0 && !retry && !feedback;
        _status.IsVisible = selected.Count == 0 && !retry && !feedback;
        // Raw touch handling is off when this is not the current session and while a screen reader
        // dispatches input; then the point buttons handle activation.
        _touch.IsVisible = _model.IsCurrentSession && !GameInteractionSession.CurrentScreenReaderDispatches();
        // The board and both trays are redrawn on every render.
        _board.Invalidate(); _upper.Dice.Invalidate(); _lower.Dice.Invalidate();
        _navigation.Refresh();
    }

    // The roll button's accessible actions are rebuilt only when their names change.
    private void ReconcilePlayActions(IReadOnlyList<(BackgammonPlay Play, string Label)> choices)
    {
        string stamp = _model.PieceActionStamp;
        IReadOnlyList<int> occupied = _model.OccupiedPoints;
        // The signature is the stamp, the choice labels and the description of every occupied
        // point.
        string signature = string.Concat(stamp, string.Join('|', choices.Select(choice => choice.Label)), string.Join('|', occupied.Select(_model.PointInformation)));
        if (signature == _diceActions.Stamp) return;
        // The previous action set is disposed before its replacement is attached to the same
        // button.
        _diceActions.Actions?.Dispose();
        // With no choices, such as during a throw, each occupied point becomes an action that
        // announces its description. Otherwise each action makes one play. The piece list entry
        // always comes last.
        IEnumerable<(string Name, Func<bool> Activate)> pieceActions = choices.Count <= 0
            ? occupied.Select(point => (_model.PointInformation(point), (Func<bool>)(() => { Announce(_model.PointInformation(point)); return true; })))
            : choices.Select(choice => (choice.Label, (Func<bool>)(() => ChoosePlayAction(choice.Play, stamp))));
        _diceActions = (signature, new PieceAccessibilityActions(_roll, pieceActions.Append((L.BackgammonTable_PieceList, ShowPieceListAction)).ToArray()));
    }

    private void SetNativeActions(int point, Button button)
    {
        // Rebuilt when the stamp, the throw state or the point's description changes.
        string signature = _model.PieceActionStamp + _rolling + _model.PointInformation(point);
        if (_nativeActions.TryGetValue(point, out var current) && current.Stamp == signature) return;
        if (_nativeActions.Remove(point, out current)) current.Actions.Dispose();
        _nativeActions[point] = (signature, new PieceAccessibilityActions(button, PieceActions(point)));
    }

    // Scrolls to the first checker that can move (the bar, a point, or else the dice) and focuses it.
    private async void FocusPlayable()
    {
        int? from = _model.LegalMoves.FirstOrDefault()?.From;
        // The bar is origin 0; a point origin uses its button; with no legal moves, the roll
        // button is used.
        Button target = from == 0 ? _bar : from is { } point && _points.TryGetValue(point, out Button? button) ? button : _roll;
        await _playScroll.ScrollToAsync(target, ScrollToPosition.MakeVisible, false);
        // Focus is marked only if the page is still visible after the scroll.
        if (_visible) ModalAccessibilityScope.Mark(target);
    }

    private async void OpenStore()
    {
        // The sheet is closed before pushing the store, and a failed push is recorded in the fault
        // log rather than thrown.
        _sheet.Close(false);
        try
        {
            await Navigation.PushAsync(new StorePage());
        }
        catch (Exception faultValue)
        {
            AppFaultLog.Record("BackgammonStore", faultValue);
        }
    }

    private void Announce(string message)
    {
        // The text is passed through TableSpeech first. Hidden pages or stopped windows stay
        // silent.
        message = TableSpeech.SpeechText(_model, message, false);
        if (!_visible || _windowStopped) return;
        // Game sounds yield to speech before the message is spoken through the game session and
        // the screen reader.
        _sounds.GiveSpeechPriority(message);
        GameInteractionSession.Speak(message);
        SemanticScreenReader.Default.Announce(message);
    }

    private async Task ConfirmExitAsync()
    {
        // A second request while a prompt is open, or after leaving began, is ignored.
        if (_leaving || _exitPrompt) return;
        _exitPrompt = true;
        try
        {
            // Waits briefly for a pending round trip so the question matches the game's real state.
            for (int waits = 0; waits < 50 && _model.IsBusy && _visible; waits++) await Task.Delay(100);
            if (!_visible) return;
            bool spectating = _online?.IsSpectating == true;
            bool active = _model.View?.Status is BackgammonState.Active or BackgammonState.WaitingReady;
            // Spectators, finished or inactive games and sessions that are no longer current leave
            // without asking. A spectator whose session is current leaves spectating first.
            if (spectating || !active || !_model.IsCurrentSession)
            {
                if (spectating && _model.IsCurrentSession) await _online!.LeaveSpectatingAsync();
                _leaving = true; await Navigation.PopAsync(); return;
            }
            // A session that is not connected is treated as offline: the question differs and
            // nothing is sent to the server.
            bool offline = _online != null && _online.ConnectionState != SessionConnectionState.Connected;
            string question = _online == null ? L.BackgammonTable_LeavePractice : offline ? L.BackgammonTable_LeaveOffline : _model.View?.Status == BackgammonState.WaitingReady ? L.BackgammonTable_LeaveWaiting : L.BackgammonTable_LeavePlaying;
            if (!await DisplayAlertAsync(L.BackgammonTable_LeaveTitle, question, L.BackgammonTable_Yes, L.BackgammonTable_No) || !_visible) return;
            // A connected online player resigns if able, then withdraws unless the server already
            // shows this match completed. If it still is not completed, the page stays and reports
            // the withdrawal as pending.
            if (_online != null && !offline)
            {
                if (_model.CanAct) await _model.ResignAsync();
                if (!LeftOnServer) await _online.WithdrawAsync();
                if (!LeftOnServer) { _feedback.Text = L.BackgammonTable_WithdrawalPending; Announce(_feedback.Text); return; }
            }
            _leaving = true; await Navigation.PopAsync();
        }
        catch (Exception faultValue)
        {
            AppFaultLog.Record("BackgammonLeave", faultValue);
            _leaving = false;
            _feedback.Text = L.BackgammonTable_LeaveFailed;
            Announce(_feedback.Text);
        }
        finally { _exitPrompt = false; }
    }

    // The server's copy of this same match has finished.
    private bool LeftOnServer
    {
        get
        {
            BackgammonView? server = _online?.BackgammonSnapshot?.View;
            // True only when the snapshot shows the same match ID as the model's view, in the
            // completed state.
            return server != null && server.MatchId == _model.View?.MatchId && server.Status is BackgammonState.Completed;
        }
    }

    /// <summary>
    /// Back is always consumed. An open piece list closes first, then a communication panel
    /// collapses, and otherwise the exit prompt runs.
    /// </summary>
    protected override bool OnBackButtonPressed() { if (PieceListOpen) { ClosePieceList(); return true; } if (TableCommunicationPanel.TryCollapse(this)) return true; _ = ConfirmExitAsync(); return true; }

    protected override async void OnAppearing()
    {
        // Marks the page visible before anything else, because the handlers below check that flag.
        base.OnAppearing(); _visible = true; _windowStopped = false;
        OnlineServices.Current.Changed += OnlineChanged;
        // The model enters before the first render, and the layout follows the render.
        _model.Enter();
        Render(); RearrangeForWidth(); TableOrientation.Enter();
        _sounds.PrepareAsync();
        TableArt.Load(); TableArt.LoadDice();
        if (Shell.Current is Shell shell) shell.Navigating += OnShellNavigating;
        // The window is remembered so its handlers can be removed from the same window later.
        if (Window is { } window) { _voiceWindow = window; window.Stopped += OnWindowStopped; window.Resumed += OnWindowResumed; window.Destroying += OnWindowDestroying; }
        // Waits for every earlier deactivation, then rechecks the page state, because the page may
        // have hidden or stopped while waiting.
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    private void OnlineChanged()
    {
        // Both the model and the communication layer are told that the account changed.
        _model.AccountChanged(); _communication?.AccountChanged();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args) { base.OnNavigatedTo(args); _navigationReady = true; }

    protected override void OnDisappearing()
    {
        // Teardown happens in order: overlays and touches, orientation, animations and sound, then
        // the model, then subscriptions and voice.
        _navigationReady = false;
        ClosePieceList(false);
        OnBoardCancel();
        TableOrientation.Leave();
        _visible = false; StopThrow();
        this.AbortAnimation("Flight"); _flight = null; _landing = null; _audio.Stop();
        _model.Leave();
        OnlineServices.Current.Changed -= OnlineChanged;
        if (Shell.Current is Shell shell) shell.Navigating -= OnShellNavigating;
        if (_voiceWindow is { } window) { window.Stopped -= OnWindowStopped; window.Resumed -= OnWindowResumed; window.Destroying -= OnWindowDestroying; _voiceWindow = null; }
        StopActivation();
        foreach (TableSeatChip chip in new[] { _upper.Chip, _lower.Chip }) chip.ClearReaction();
        // Action sets are disposed and forgotten, so the next render rebuilds them all.
        foreach ((string, PieceAccessibilityActions) item in _nativeActions.Values) item.Item2.Dispose();
        _nativeActions.Clear();
        // Resetting to an empty signature forces the roll actions to be rebuilt on return.
        _diceActions.Actions?.Dispose(); _diceActions = ("", null);
        base.OnDisappearing();
    }

    private void StopActivation()
    {
        // Deactivations are chained with WhenAll, so the next activation waits for all of them,
        // not just the latest.
        if (_communication != null) _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }

    private void OnWindowStopped(object? sender, EventArgs e)
    {
        // Stops activity much as disappearing does, but keeps the model entered and the page
        // marked visible.
        _windowStopped = true;
        ClosePieceList(false);
        OnBoardCancel();
        StopThrow(); this.AbortAnimation("Flight"); _flight = null; _landing = null; _audio.Stop();
        StopActivation();
    }

    private async void OnWindowResumed(object? sender, EventArgs e)
    {
        // The render happens before reactivation, which waits for deactivations and rechecks the
        // page state.
        _windowStopped = false;
        TableOrientation.Enter();
        Render();
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    /// <summary>
    /// The window is going away, so the page is marked hidden and its sound and voice are released.
    /// </summary>
    private async void OnWindowDestroying(object? sender, EventArgs e) { _visible = false; await ReleaseWindowResourcesAsync(); }

    // Shared so the sound and voice resources are released once.
    private Task ReleaseWindowResourcesAsync() => _voiceDisposal ?? (_voiceDisposal = DisposeVoiceAsync());

    private async Task DisposeVoiceAsync()
    {
        // Sound is disposed first, then communication is deactivated, then the voice service is
        // disposed after deactivation completes.
        _audio.Dispose();
        StopActivation();
        await _communicationStop;
        if (_voice != null) await _voice.DisposeAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // Resources are released only when the page has left the navigation stack; a page still
        // underneath a pushed page keeps them.
        if (!Navigation.NavigationStack.Contains(this))
        {
            TableArt.Loaded -= OnArtLoaded;
            await ReleaseWindowResourcesAsync();
        }
    }

    private void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Pushes pass through. So does navigation before the page is ready, while leaving, while
        // hidden or when it cannot be canceled.
        if (e.Source == ShellNavigationSource.Push || !_navigationReady || _leaving || !_visible || !e.CanCancel) return;
        // Any other navigation is canceled: it closes the piece list, or collapses the panel on a
        // pop, or opens the exit prompt.
        if (PieceListOpen) { e.Cancel(); ClosePieceList(); return; }
        if ((e.Source == ShellNavigationSource.Pop || e.Source == ShellNavigationSource.PopToRoot) && TableCommunicationPanel.TryCollapse(this)) { e.Cancel(); return; }
        e.Cancel(); _ = ConfirmExitAsync();
    }

    private bool ChoosePlayAction(BackgammonPlay choice, string stamp)
    {
        // Returns false while the page cannot act, so the caller knows the action did nothing.
        if (!_visible || _windowStopped || !_model.IsCurrentSession) return false;
        // During a throw the action only announces the origin point.
        if (_rolling) { Announce(_model.PointInformation(choice.From)); return true; }
        // The play is started without awaiting, so the accessible action returns at once.
        _ = _model.ChoosePlayAsync(choice, stamp);
        return true;
    }

    // The accessible actions for one point: its plays, or else its description.
    private (string Name, Func<bool> Activate)[] PieceActions(int point, bool withPieceList = true)
    {
        string stamp = _model.PieceActionStamp;
        (BackgammonPlay Play, string Label)[] choices = _rolling ? Array.Empty<(BackgammonPlay Play, string Label)>() : _model.MoveChoices.Where(choice => choice.Item1.From == point).ToArray();
        // A point with no plays offers one action that announces its description.
        IEnumerable<(string Name, Func<bool> Activate)> answers = choices.Length == 0
            ? new[] { (_model.PointInformation(point), (Func<bool>)(() => { Announce(_model.PointInformation(point)); return true; })) }
            : choices.Select(choice => (_model.DestinationLabel(choice.Play), (Func<bool>)(() => ChoosePlayAction(choice.Play, stamp))));
        // Piece list rows pass false, so a row's actions never include opening the list again.
        return (withPieceList ? answers.Append((L.BackgammonTable_PieceList, ShowPieceListAction)) : answers).ToArray();
    }

    private void OpenPointActions(int point)
    {
        // Only points that already have action sets, built by Render, can be opened.
        if (_visible && !_windowStopped && _model.IsCurrentSession && _nativeActions.TryGetValue(point, out var actions)) actions.Actions.Open();
    }

    private bool ShowPieceListAction()
    {
        if (!_visible || _windowStopped || !_model.IsCurrentSession) return false;
        // Created lazily on first use over the root content. Later calls reuse the same instance.
        _pieceBrowser ??= new GamePieceList(_overlayHost, _gameContent!, () => _visible && !_windowStopped && _model.IsCurrentSession, GamePieceLists, MarkReviewClose, () => Height, "BackgammonPieceList", null);
        return _pieceBrowser.Open();
    }

    private void RefreshNamedPieceList() => _pieceBrowser?.Refresh();

    private void ClosePieceList(bool restoreFocus = true) => _pieceBrowser?.Close(restoreFocus);

    internal bool TryClosePieceList()
    {
        if (!PieceListOpen) return false;
        ClosePieceList(true);
        return true;
    }

    // One row per occupied square; the bar and tray use their own descriptions.
    private IReadOnlyList<GamePieceListItem> GamePieceLists()
        => _model.OccupiedPoints.Select(point => new GamePieceListItem(point.ToString(), point == 0 || point == 25 ? _model.PointDescription(point) : _model.Colour(_model.View!.Points[point - 1] > 0 ? 0 : 1), _model.PointInformation(point), _model.PieceActionStamp + _rolling, PieceActions(point, false))).ToArray();

    /// <summary>
    /// Closing the piece list returns accessibility focus to the roll button.
    /// </summary>
    private void MarkReviewClose() => ModalAccessibilityScope.Mark(_roll);

    /// <summary>
    /// Draws nothing, leaving the touch layer invisible.
    /// </summary>
    private sealed class NothingDrawable : IDrawable { public void Draw(ICanvas canvas, RectF dirtyRect) { } }
}
