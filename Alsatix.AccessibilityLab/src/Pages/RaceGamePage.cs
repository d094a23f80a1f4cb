/*
 * Runs a Ludo or snakes table for an offline game or an online session. A GraphicsView draws the
 * board, and transparent pawn buttons sit over it alongside seat cards with dice trays, a roll
 * button and an options sheet. The view model drives the page: its PropertyChanged and
 * BoardChanged events queue one dispatched render, which rebuilds accessibility actions, seat
 * cards, pawn bounds and the board drawing. Size changes pick either a wide layout with side seat
 * columns or a stacked layout with seat rows above and below, then fit the board to the visible
 * height. Appearing, window stop and resume, and navigation events start and stop the model, voice
 * communication and sounds, and leaving a live game is routed through a confirmation or the
 * model's leave command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;
using RaceTokenView = Alsatix.Presentation.ViewModels.RaceTokenView;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>A local or online Ludo or snakes table rendered from the shared race engine.</summary>
public sealed partial class RaceGamePage : ClubPage
{
    private readonly RaceGameViewModel _model;
    private readonly GraphicsView _board;
    private readonly GraphicsView _die;
    private readonly Grid _play;
    private readonly Grid _bottomSeats;
    private readonly AbsoluteLayout _boardArea;
    private readonly ScrollView _playScroll;
    private readonly TableTopBar _top;
    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit _finish;
    private readonly Button _roll;
    private readonly Label _rollCaption;
    private readonly TableStatusLine _status;
    private readonly TableResultCard _result;
    private readonly GameNavigationGroup _navigation;
    /// <summary>
    /// Pawn buttons keyed by player and token number. Only Ludo tables fill this, so on snakes
    /// tables every loop over it does nothing.
    /// </summary>
    private readonly Dictionary<(int Player, int Number), Button> _tokens = new();
    /// <summary>
    /// Accessibility action menu for each pawn, stored with the key it was built from.
    /// UpdateTokenAccessibility disposes and rebuilds a menu only when that key changes.
    /// </summary>
    private readonly Dictionary<(int Player, int Number), (string Stamp, PieceAccessibilityActions Actions)> _pieceActions = new();
    private PieceAccessibilityActions _dieActions;
    /// <summary>
    /// Text built from the move choices that _dieActions was made for; an unchanged value means the
    /// die actions are still current.
    /// </summary>
    private string _dieSignature;
    /// <summary>
    /// Snakes square buttons numbered 1 to 100, created by BuildBoard; empty for Ludo.
    /// </summary>
    private readonly Dictionary<int, Button> _squares = new();
    private readonly Dictionary<int, PlayerSeatView> _seats = new();
    private readonly Dictionary<int, Grid> _seatBoxes = new();
    private readonly Dictionary<int, DecorativeGraphicsView> _seatDice = new();
    private readonly Dictionary<int, Grid> _seatDieSlots = new();
    private readonly Grid _topSeats;
    /// <summary>
    /// Describes the current seat arrangement (layout mode, each seat's board position and the
    /// viewer's seat). LayoutGameSurfaces moves seats only when it changes, and SetWide clears it
    /// to force a move.
    /// </summary>
    private string _seatSignature;
    /// <summary>
    /// Width of each side seat column in the wide layout; LayoutSeatDice also uses it as the seat
    /// row width there.
    /// </summary>
    private const double SideColumn = 180;
    private readonly Grid _leftSeats;
    private readonly Grid _rightSeats;
    private readonly VerticalStackLayout _dieStack;
    private readonly Grid _dieArea;
    private readonly VerticalStackLayout _notices;
    private bool _wide;
    private readonly Border _colourChoice;
    private readonly Dictionary<int, Button> _colourButtons = new();
    /// <summary>
    /// Set while a render is dispatched but has not run yet, so a burst of model events produces a
    /// single RenderState.
    /// </summary>
    private bool _renderQueued;
    private readonly Button _resign;
    private readonly TableCommunicationViewModel _communication;
    private readonly TableVoiceService _voiceService;
    private Window _voiceWindow;
    /// <summary>
    /// Chain of pending communication shutdowns. Activation awaits it so a new session never starts
    /// before the previous stop has finished.
    /// </summary>
    private Task _communicationStop;
    /// <summary>
    /// Memoised voice disposal, so window destruction and leaving the navigation stack dispose the
    /// voice service only once between them.
    /// </summary>
    private Task _voiceDisposal;
    private readonly LabAnnouncements _announcements;
    private readonly GameSoundEffects _sounds;
    private readonly LudoMotionPlayer _motion;
    /// <summary>
    /// True while a leave is in progress; blocks a second confirmation or pop from starting.
    /// </summary>
    private bool _leaving;
    /// <summary>
    /// Lets the page's own PopAsync pass OnShellNavigating and OnBackButtonPressed without being
    /// intercepted.
    /// </summary>
    private bool _allowLeave;
    private bool _visible;
    private bool _windowStopped;
    /// <summary>
    /// Board square side from the last LayoutBoard; pawn bounds and the colour panel are placed
    /// against it.
    /// </summary>
    private float _boardSide;
    /// <summary>
    /// Last scroll height seen while the options sheet was closed, so opening the sheet does not
    /// shrink the board.
    /// </summary>
    private double _visibleHeight;
    private bool _navigationReady;
    /// <summary>
    /// RollCount captured when a throw animation begins; RenderState ends the pending throw once
    /// the model's count differs from it.
    /// </summary>
    private int? _throwRollCount;
    private const double SeatTrayWidest = 84;
    private const double SeatTrayNarrowest = 62;
    private const double SeatTrayHeight = 46;
    private const double RollerChipRoom = 72;
    private const double SeatChipRoom = 82;
    private const double SeatGap = 6;
    /// <summary>
    /// Last tray sizing result; LayoutSeatDice resizes the trays only when this tuple changes, and
    /// null forces the first sizing.
    /// </summary>
    private (double TrayWidth, double TrayHeight, double Gap, double Room, bool Fits)? _fittedDice;
    private bool _narrowSeats;
    /// <summary>
    /// Row width below which the stacked layout switches to narrow seats.
    /// </summary>
    private const double NarrowRow = 368;
    /// <summary>
    /// Whether the colour panel was shown by the previous render, so focus moves to it only when it
    /// first appears.
    /// </summary>
    private bool _colourChoiceShown;
    /// <summary>
    /// Grid wrapping the page's original content so that the piece list can be layered over it.
    /// </summary>
    private readonly Grid _overlayHost;
    private View _gameContent;
    private GamePieceList _pieceBrowser;

    /// <summary>Offline table flow over two, three, or four seats.</summary>
    public RaceGamePage(RaceGameKind kind, int players, bool againstBots, bool boardRockets = false)
        : this(kind, players, againstBots, null, boardRockets) { }

    /// <summary>Table flow from a live host snapshot.</summary>
    public RaceGamePage(PlatformSession online)
        : this(FromOnline(online), online.RaceSnapshot.View.PlayerCount, false, online, false) { }

    /// <summary>
    /// Shared constructor; online is null for offline play. The model is built first and its events
    /// wired, then the board, pawns, die, seats and play grid, and last the content is rewrapped
    /// and size hooks added. Model events only queue dispatched renders, and alerts are ignored
    /// until the page is visible, so nothing touches views that are not yet built.
    /// </summary>
    private RaceGamePage(RaceGameKind kind, int players, bool againstBots, PlatformSession online, bool boardRockets)
        : base(kind == RaceGameKind.Ludo ? L.Games_Ludo : L.Games_Snakes)
    {
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this, true);
        var viewer = online?.RaceSnapshot?.View.ViewerId;
        // Online, the session counts as current only while this exact session is still the
        // platform's session and the signed-in player is the viewer captured above; model
        // callbacks are marshalled to the main thread.
        _model = online == null
            ? new RaceGameViewModel(kind, players, againstBots, new PageDialogs(this), boardRockets: boardRockets)
            : new RaceGameViewModel(online, new PageDialogs(this),
                () => ReferenceEquals(online, OnlineServices.Current.Platform) && OnlineServices.Current.Player?.PlayerId == viewer,
                MainThread.BeginInvokeOnMainThread);
        _announcements = new LabAnnouncements();
        // Every sound the table can play, including the motion player's snakes set, is registered
        // up front so PrepareAsync can load them before play starts.
        _sounds = new GameSoundEffects([GameSound.Dice, GameSound.MagicDice, GameSound.Step, GameSound.Capture, GameSound.Home,
            GameSound.Win, GameSound.Lose, GameSound.ThirdSix, GameSound.ExtraRoll, GameSound.OwnTurn, GameSound.Turn,
            GameSound.RocketLaunch, GameSound.CueHomeLane, GameSound.CueSafe, .. LudoMotionPlayer.SnakesBank]);
        // The motion player is given the redraw callbacks for a reset and for each throw frame,
        // and replaces the model's Ludo playback routine.
        _motion = new LudoMotionPlayer(_sounds, ResetThrowMotion, RefreshThrowFrame);
        _model.PlayLudoAsync = _motion.PlayAsync;
        // Stores the roll count at the start of a throw, so RenderState can tell when the rolled
        // result has arrived and end the animation.
        _model.RollStarting += player =>
        {
            _throwRollCount = _model.RollCount;
            _motion.BeginThrow(player);
        };
        _model.PlaybackFailed += exception => AppFaultLog.Report("RaceGamePage.Playback", exception);
        _model.AnnouncementRequested += Announce;
        // Alerts are dropped while the page is hidden.
        _model.AlertRequested += message => { if (_visible) _status.Show(message); };
        // Any property change or board change only queues a render; see RenderBoard.
        _model.PropertyChanged += (_, _) => RenderBoard();
        _model.BoardChanged += RenderBoard;
        _model.LeaveRequested += ExitTable;
        _navigation = new GameNavigationGroup(() => Execute(_model.ReadStateCommand));
        _communicationStop = Task.CompletedTask;
        // Voice and chat exist only for online sessions. Offline, _communication and _voiceService
        // stay null, and every later use checks for null.
        if (online != null)
        {
            _voiceService = new TableVoiceService(OnlineServices.Current);
            _communication = new TableCommunicationViewModel(online, _voiceService, () => _model.IsCurrentSession,
                MainThread.BeginInvokeOnMainThread);
            _communication.AnnouncementRequested += Announce;
            _communication.ReactionReceived += ShowReaction;
            _communication.Voice.PropertyChanged += (_, _) => RefreshSeatVoices();
        }

        var name = kind == RaceGameKind.Ludo ? L.Games_Ludo : L.Games_Snakes;
        _sheet = new TableOptionsSheet(kind == RaceGameKind.Ludo ? GameIds.Ludo : GameIds.Snakes, _communication);
        // The top bar's leave action goes through LeaveActiveGame; its options button opens the
        // sheet anchored to itself.
        _top = new TableTopBar(online == null ? L.RaceTable_Practice(name) : name, "Race", LeaveActiveGame,
            () => _sheet.Toggle(_top.OptionsButton));
        // Keeps the bar's open state in step with the sheet and refreshes keyboard navigation,
        // since the sheet covers the table while open.
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _navigation.Refresh();
        };
        _top.AddReadState(() => _model.StateDescription, Announce, (L.RaceTable_Pieces, () => ShowPieceList()));

        // Dice art follows the player's selected dice set, falling back to the photo style.
        Func<DiceStyle> diceStyle = () => GameCosmetics.Dice(GameCosmetics.Selected(this, GameCosmetics.DiceSet), DiceStyle.Photo);
        _boardArea = new AbsoluteLayout { FlowDirection = FlowDirection.LeftToRight, HorizontalOptions = LayoutOptions.Center };
        // The board drawing takes no input and is hidden from accessibility; the pawn buttons
        // above it carry all interaction. The drawable asks whether a pawn's button has focus in
        // order to highlight it, and takes animated positions from the motion player and the
        // current seat rotation.
        _board = new GraphicsView
        {
            InputTransparent = true,
            Drawable = new RaceBoardDrawable(_model,
                (player, number) => _tokens.TryGetValue((player, number), out var focused) && _navigation.IsFocused(focused),
                side => _motion.Positions(side), () => GameCosmetics.Selected(this, GameCosmetics.TokenSet), SeatRotation)
        };
        AutomationProperties.SetIsInAccessibleTree(_board, false);
        _boardArea.Add(_board);
        // Only Ludo gets pawn buttons. Each focus change redraws the board so the focus highlight
        // follows the button.
        if (kind == RaceGameKind.Ludo)
            foreach (var token in _model.Tokens)
            {
                var button = PawnButton($"RaceToken{token.Player}.{token.Number}");
                button.Command = _model.TokenCommand(token.Player, token.Number);
                button.Focused += (_, _) => _board.Invalidate();
                button.Unfocused += (_, _) => _board.Invalidate();
                _tokens[(token.Player, token.Number)] = button;
                _boardArea.Add(button);
                // Registered at a placeholder position; PositionPawns sets the real navigation
                // coordinates.
                _navigation.Add(button, 0, 0);
            }
        _colourChoice = BuildColourChoice();
        _boardArea.Add(_colourChoice);

        // The main die shows the viewer's seat and is the only tray whose rollable state follows
        // the model. The roll button over it has no text and a transparent background, so the
        // drawn die shows through while the button takes taps and focus.
        _die = new GraphicsView
        {
            InputTransparent = true,
            Drawable = new PlayerDiceDrawable(() => TraySeatDice(ViewerSeat()), () => TrayThrowFor(ViewerSeat()),
                () => _model.CanRoll, () => IsActiveSeat(ViewerSeat()), diceStyle)
        };
        AutomationProperties.SetIsInAccessibleTree(_die, false);
        _roll = new Button { AutomationId = "RaceRoll", Text = "", BackgroundColor = Colors.Transparent, BorderWidth = 0 };
        _roll.Clicked += (_, _) => Execute(_model.RollCommand);
        _rollCaption = GameStyle.Label("", 13, GameStyle.OnFelt, true);
        _rollCaption.HorizontalTextAlignment = TextAlignment.Center;
        AutomationProperties.SetIsInAccessibleTree(_rollCaption, false);
        _dieArea = new Grid { Children = { _die, _roll } };
        _dieStack = new VerticalStackLayout { Spacing = 2, Children = { _dieArea, _rollCaption } };

        _topSeats = new Grid { ColumnSpacing = SeatGap, ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) } };
        _bottomSeats = new Grid
        {
            ColumnSpacing = SeatGap,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }
        };
        _leftSeats = new Grid { WidthRequest = SideColumn, RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) } };
        _rightSeats = new Grid { WidthRequest = SideColumn, RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) } };
        // For each seat: a card in the seat's colour, a decorative tray whose rollable check
        // always returns false, and a box grid holding both. The copied index keeps each closure
        // tied to its own seat.
        for (var seat = 0; seat < _model.PlayerCount; seat++)
        {
            var index = seat;
            var card = new PlayerSeatView(true, RaceBoardDrawable.PlayerColours[_model.ColourOf(seat)]);
            var dice = new DecorativeGraphicsView
            {
                Drawable = new PlayerDiceDrawable(() => TraySeatDice(index), () => TrayThrowFor(index), () => false,
                    () => IsActiveSeat(index), diceStyle)
            };
            var slot = new Grid { VerticalOptions = LayoutOptions.Center, Children = { dice } };
            _seats[seat] = card;
            _seatDice[seat] = dice;
            _seatDieSlots[seat] = slot;
            _seatBoxes[seat] = new Grid { ColumnSpacing = SeatGap, RowSpacing = SeatGap, Children = { card, slot } };
        }

        _status = new TableStatusLine(44);
        _notices = new VerticalStackLayout { Spacing = 8 };
        // Snakes tables add the square grid below the board; online tables add the growth panel.
        if (kind == RaceGameKind.Snakes) _notices.Add(BuildBoard());
        if (online != null) _notices.Add(new TableGrowthPanel(this, online, _boardArea));
        // Rows are top seats, board, bottom seats, status line and notices. SetWide adds side
        // columns for the wide layout.
        _play = new Grid
        {
            RowSpacing = 6, ColumnSpacing = 8, HorizontalOptions = LayoutOptions.Center,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto)
            }
        };
        _play.Add(_topSeats, 0, 0);
        _play.Add(_boardArea, 0, 1);
        _play.Add(_bottomSeats, 0, 2);
        _play.Add(_status, 0, 3);
        _play.Add(_notices, 0, 4);

        _sheet.AddGameItem(new GameSoundToggle(_sounds, "RaceSounds", L.RaceTable_Sounds));
        // A new game can be started only offline; the store and withdraw entries exist only for
        // seated online players, so _resign is null otherwise.
        if (online == null)
            _sheet.AddGameItem(GameStyle.Button(L.RaceTable_NewGame, "RaceNewGame", () =>
            {
                _sheet.Close(false);
                Execute(_model.NewGameCommand);
            }, true));
        _sheet.AddGameItem(GameStyle.Button(L.RaceTable_History, "RaceHistory", () => Announce(_model.SpokenHistory), true));
        if (online != null && !online.IsSpectating)
            _sheet.AddGameItem(GameStyle.Button(L.RaceTable_Store, "RaceStore", OpenStore, true));
        // The rules text reflects the model's home bonus, colour-six and seated-colour settings;
        // the other options keep Rules' defaults.
        _sheet.AddRules(L.RaceTable_Rules, Rules(kind, homeBonus: _model.RewardsHome, colourSixPlays: _model.ColourSixPlays,
            seatedColours: _model.SeatedColours));
        if (online != null && !online.IsSpectating)
        {
            _resign = GameStyle.Button(L.RaceTable_Withdraw, "RaceWithdraw", () =>
            {
                _sheet.Close(false);
                Execute(_model.ResignCommand);
            }, true);
            _sheet.AddEndItem(_resign);
        }
        _result = new TableResultCard("Race", online == null ? null : LeaveActiveGame);

        Body.Add(_play);
        if (_voiceService != null) Body.Add(_voiceService.Host);
        // The scroll view is the page's own, taken from the base page before its content is
        // rewrapped.
        _playScroll = PageScroll;
        AddFrame(_top, _sheet);
        AddOverlay(_result);
        // Content is cleared before the old view is added to the new grid, so the view is detached
        // from the page before it gets a new parent.
        _overlayHost = new Grid();
        _gameContent = Content;
        Content = null;
        _overlayHost.Add(_gameContent);
        Content = _overlayHost;
        // Both page and scroll size changes run layout again, because the board width depends on
        // the scroll width and the wide choice on the page size.
        SizeChanged += (_, _) => LayoutBoard();
        _playScroll.SizeChanged += (_, _) => LayoutBoard();
        // The finish exit applies to completed online games and is held back while playback runs,
        // the sheet or piece list is open, or a leave is in progress.
        _finish = new TableFinishExit(this, () => _model.IsOnline && _model.Completed,
            () => _model.IsPresenting || _sheet.IsOpen || PieceListOpen || _leaving, ExitTable, _top);
        GameInteractionSession.Attach(this, _model, () => _model.TurnAnnouncement, () => _model.IsActive && !_model.Completed,
            () => _model.SummaryDescription, () => !PieceListOpen && _model.IsCurrentSession);
        // The first call finds no columns and so builds the stacked layout and the first seat
        // placement.
        SetWide(false);
    }

    // The seat trays take the width the seats leave them, between the narrowest and widest tray.
    private void LayoutSeatDice()
    {
        // Example: stacked layout on a 500-wide page gives row = min(488, 640) / 2 = 244; with
        // full seats the room is 82, so 244 - 82 - 6 = 156, clamped to 84. On a 300-wide page with
        // narrow seats, row = 144 and 144 - 72 - 6 = 66 is kept. Fits is false whenever the
        // unclamped width is below 62.
        var row = _wide ? SideColumn : Math.Min(Width > 0 ? Width - 12 : 640, 640) / 2;
        var room = _narrowSeats ? RollerChipRoom : SeatChipRoom;
        var width = Math.Clamp(row - room - SeatGap, SeatTrayNarrowest, SeatTrayWidest);
        var fitted = (width, SeatTrayHeight, SeatGap, room, row - room - SeatGap >= SeatTrayNarrowest);
        // Tuple equality skips resizing when nothing changed; the first call always proceeds
        // because the field starts null.
        if (_fittedDice == fitted) return;
        _fittedDice = fitted;
        foreach (var dice in _seatDice.Values) DiceTrayArt.Size(dice, width, SeatTrayHeight);
        DiceTrayArt.Size(_die, width, SeatTrayHeight);
        // The roll button copies the die's size so its transparent hit area covers exactly the
        // drawn die.
        _roll.WidthRequest = _die.WidthRequest;
        _roll.HeightRequest = _die.HeightRequest;
    }

    /// <summary>
    /// Keeps each Ludo pawn's description and action menu current. The description is set on every
    /// call, while the menu is rebuilt only when the piece action stamp, the spoken label or the
    /// pawn's legality has changed.
    /// </summary>
    private void UpdateTokenAccessibility()
    {
        if (_model.Kind != RaceGameKind.Ludo) return;
        var stamp = _model.PieceActionStamp;
        foreach (var entry in _tokens)
        {
            var owner = entry.Key.Player;
            var number = entry.Key.Number;
            var label = _model.PieceInformation(owner, number);
            var visibleLabel = _model.VisiblePieceInformation(owner, number);
            SemanticProperties.SetDescription(entry.Value, label);
            var legal = _model.Tokens.Any(token => token.Player == owner && token.Number == number && token.Legal);
            var key = stamp + label + legal;
            // When no entry exists, existing is the default tuple, so its Actions is null and the
            // dispose below does nothing.
            if (_pieceActions.TryGetValue(entry.Key, out var existing) && existing.Stamp == key) continue;
            existing.Actions?.Dispose();
            // Five fixed actions plus one for the move when the pawn is legal.
            var alternatives = new List<(string Name, Func<bool> Run)>(5 + (legal ? 1 : 0));
            // The move action passes the stamp captured when this menu was built, not the current
            // one.
            if (legal) alternatives.Add((visibleLabel, () =>
            {
                _model.ChoosePieceAsync(owner, number, stamp);
                return true;
            }));
            alternatives.Add((L.RaceTable_Surroundings, () =>
            {
                BroadcastState(_model.Surroundings(owner, number));
                return true;
            }));
            alternatives.Add((L.RaceTable_Pieces, () => ShowPieceList()));
            // Next and previous wrap over numbers 0 to 3: from 3, next gives (3 + 1) % 4 = 0; from
            // 0, previous gives (0 + 3) % 4 = 3.
            alternatives.Add((L.RaceTable_NextPiece, () => FocusPiece(owner, (number + 1) % 4)));
            alternatives.Add((L.RaceTable_PreviousPiece, () => FocusPiece(owner, (number + 3) % 4)));
            alternatives.Add((L.RaceTable_ReturnDice, () => FocusButton(_roll)));
            // The name mapper swaps the short visible label for the full description when the move
            // action's name is read; other names pass through.
            _pieceActions[entry.Key] = (key, new PieceAccessibilityActions(
                entry.Value, name => name == visibleLabel ? label : name, alternatives.ToArray()) { MenuTitle = visibleLabel });
        }
    }

    /// <summary>
    /// Offline against bots the human is always seat 0; offline hot-seat follows whoever's turn it
    /// is; an online spectator gets -1, meaning no seat.
    /// </summary>
    private int ViewerSeat()
    {
        if (!_model.IsOnline) return _model.AgainstBots ? 0 : _model.CurrentPlayer;
        return _model.IsSpectator ? -1 : _model.ViewerPlayer;
    }

    /// <summary>
    /// Quarter turns that bring the viewer's colour to board position 0. Example: viewer colour 2
    /// gives (4 - 2) % 4 = 2, and SeatPosition(2) = (2 + 2) % 4 = 0. Zero when colours are not
    /// fixed from the start or there is no viewer.
    /// </summary>
    private int SeatRotation()
    {
        if (!_model.ColoursFixedFromStart) return 0;
        var viewer = _model.IsOnline ? _model.ViewerPlayer : 0;
        return viewer < 0 ? 0 : (4 - _model.ColourOf(viewer)) % 4;
    }

    private int SeatPosition(int colour) => (colour + SeatRotation()) % 4;

    private SeatDice TraySeatDice(int seat)
    {
        if (seat < 0) return SeatDice.None;
        // While the viewer may roll and no playback is running, the viewer's tray shows one blank
        // die (value 0) as a ready state.
        if (seat == ViewerSeat() && _model.CanRoll && !_model.IsPresenting) return new SeatDice([0], [false], 0);
        // Prefers the motion player's last roll for the seat; otherwise uses the model's die only
        // for the current player after at least one roll and only for values 1 to 6.
        var value = _motion?.LastRolls.TryGetValue(seat, out var rolled) == true ? rolled
            : seat == _model.CurrentPlayer && _model.RollCount > 0
              && _model.DieValue is >= 1 and <= 6 ? _model.DieValue : 0;
        // With no value, other seats show no dice and the viewer keeps the blank die.
        if (value == 0) return seat != ViewerSeat() ? SeatDice.None : new SeatDice([0], [false], 0);
        // The flag is set for every seat except the current player's.
        return new SeatDice([value], [seat != _model.CurrentPlayer], 0);
    }

    private TrayThrow TrayThrowFor(int seat)
    {
        // A throw frame is returned only for the seat that is throwing, and only while both
        // progress and value are present; null means the tray draws still dice.
        if (_motion is { ThrowProgress: { } progress, DieValue: { } value, DieThrower: var thrower }
            && thrower == seat)
            return new TrayThrow([value], _motion.LastThrowSeed ?? 0, progress, null);
        return null;
    }

    private bool IsActiveSeat(int seat) => seat >= 0 && seat == _model.CurrentPlayer
                                           && !_model.Completed && !_model.Preparing;

    private bool FocusPiece(int owner, int number)
    {
        return _tokens.TryGetValue((owner, number), out var token) && FocusButton(token);
    }

    /// <summary>
    /// Checks the preconditions at once so callers learn whether focus will be attempted, then
    /// dispatches the actual move. True means only that the move was queued.
    /// </summary>
    private bool FocusButton(Button button)
    {
        if (!_visible || !_model.IsCurrentSession || !_playScroll.IsVisible || !button.IsVisible) return false;
        Dispatcher.Dispatch(async () => await FocusButtonAsync(button));
        return true;
    }

    private async Task FocusButtonAsync(Button button)
    {
        try
        {
            // Checked again because the page or session can change before the dispatched work
            // runs.
            if (!_visible || !_model.IsCurrentSession || !_playScroll.IsVisible || !button.IsVisible) return;
            var inBoard = false;
            var inPage = false;
            // Walks up the parents: passing the scroll view means the button needs scrolling into
            // view, and reaching the game content proves it is still attached to the page. A
            // button found nowhere under the game content is not focused.
            for (Element ancestor = button.Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                if (ancestor == _playScroll) inBoard = true;
                if (ancestor == _gameContent) { inPage = true; break; }
            }
            if (!inPage) return;
            if (inBoard) await _playScroll.ScrollToAsync(button, ScrollToPosition.MakeVisible, false);
            // Checked a third time because awaiting the scroll gives state another chance to
            // change.
            if (!_visible || !_model.IsCurrentSession || !_playScroll.IsVisible || !button.IsVisible) return;
            _navigation.Remember(button);
            ModalAccessibilityScope.Focus(button);
        }
        catch (Exception exception)
        {
            AppFaultLog.Report("RaceGamePage.FocusButton", exception);
            if (_visible) BroadcastState(L.RaceTable_FocusFailed);
        }
    }

    /// <summary>
    /// Transparent round button laid over a drawn pawn. The common visual states are declared with
    /// no setters, so pointer, press and focus states change none of the button's properties and
    /// the board drawing stays visible beneath it.
    /// </summary>
    private static Button PawnButton(string automationId)
    {
        var button = new Button
        {
            AutomationId = automationId,
            Text = "",
            Padding = 0,
            MinimumWidthRequest = 0,
            MinimumHeightRequest = 0,
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            BorderWidth = 0,
            CornerRadius = 100
        };
        var group = new VisualStateGroup { Name = "CommonStates" };
        foreach (var state in new[] { "Normal", "PointerOver", "Pressed", "Focused", "Disabled" })
            group.States.Add(new VisualState { Name = state });
        VisualStateManager.SetVisualStateGroups(button, new VisualStateGroupList { group });
        return button;
    }

    private void LayoutBoard()
    {
        // Tracks the layout as a named operation for as long as the method runs.
        using var arrangeOperation = UiOperationTracker.Current.Begin(L.RaceTable_ArrangeBoard);
        var available = _playScroll.Width > 0 ? _playScroll.Width : Width;
        // Skipped while the width is unknown, not finite or 24 or less.
        if (!double.IsFinite(available) || available <= 24) return;
        var touch = DeviceInfo.Idiom != DeviceIdiom.Desktop;
        // The wide layout is used only on touch devices at least 560 wide and more than 1.15 times
        // wider than tall; desktops always stack.
        SetWide(touch && Width >= 560 && Width > Height * 1.15);
        // Room for both side columns and their spacing: 2 * (180 + 8) = 376 with the default
        // column spacing.
        var side = _wide ? 2 * (SideColumn + _play.ColumnSpacing) : 0;
        // Example: a 900-wide touch page in the wide layout gives min(960, 900 - 12 - 376) = 512;
        // desktops cap the board at 640.
        var boardWidth = Math.Min(touch ? 960 : 640, available - 12 - side);
        // Snakes reserve a 34-unit strip below the board square.
        var track = _model.Kind == RaceGameKind.Snakes ? 34f : 0f;
        if (!_sheet.IsOpen && _playScroll.Height > 0) _visibleHeight = _playScroll.Height;
        // Height of the other visible rows, three row gaps, scroll padding and the snakes strip.
        // The board and side columns are left out because they share the board's rows.
        var controlRows = _play.Children.OfType<View>()
            .Where(child => !ReferenceEquals(child, _boardArea) && !ReferenceEquals(child, _leftSeats)
                         && !ReferenceEquals(child, _rightSeats) && child.IsVisible)
            .Sum(child => child.Height) + _play.RowSpacing * 3 + _playScroll.Padding.VerticalThickness + track;
        var boardSide = GameViewportLayout.FitToHeight(boardWidth, _visibleHeight, controlRows, 220);
        _boardSide = (float)boardSide;
        var boardHeight = boardSide + track;
        // In the wide layout the play grid spans the board plus both side columns; stacked, it
        // takes the full board width.
        _play.WidthRequest = _wide ? boardSide + side : boardWidth;
        _boardArea.WidthRequest = boardSide;
        _boardArea.HeightRequest = boardHeight;
        _bottomSeats.MaximumWidthRequest = Math.Max(640, boardSide);
        AbsoluteLayout.SetLayoutBounds(_board, new Rect(0, 0, boardSide, boardHeight));
        // Order matters: seats are placed first, trays are then sized for that placement, and
        // pawns are positioned against the new board side before the redraw.
        LayoutGameSurfaces();
        LayoutSeatDice();
        PositionPawns();
        _board.Invalidate();
    }

    private void PositionPawns()
    {
        // Skipped during playback, when the motion player supplies drawn positions and the buttons
        // keep their last bounds.
        if (_model.IsPresenting) return;
        var pawns = RaceBoardDrawable.PawnPositions(_model, _boardSide, SeatRotation());
        foreach (var pawn in pawns)
            if (_tokens.TryGetValue((pawn.Token.Player, pawn.Token.Number), out var button))
            {
                var others = pawns.Where(other => other.Token.Player != pawn.Token.Player
                                                  || other.Token.Number != pawn.Token.Number);
                // Distance to the nearest other pawn; a pawn with no others gets 48.
                var closest = others.Select(other => System.Math.Sqrt(
                        System.Math.Pow(other.X - pawn.X, 2) + System.Math.Pow(other.Y - pawn.Y, 2)))
                    .DefaultIfEmpty(48).Min();
                // At least the drawn diameter, otherwise up to 44 but under 94% of the nearest
                // distance. Example: diameter 20 and neighbour 30 away gives max(20, min(44,
                // 28.2)) = 28.2.
                var size = System.Math.Max(pawn.Diameter, System.Math.Min(44, closest * 0.94));
                AbsoluteLayout.SetLayoutBounds(button,
                    new Rect(pawn.X - size / 2, pawn.Y - size / 2, size, size));
                // Legal pawns sit above the others, so a tap on overlapping pawns reaches the one
                // that can move.
                button.ZIndex = pawn.Token.Legal ? 3 : 2;
                // Navigation coordinates come from Y and X in tenths, rounded, so pawns order top
                // to bottom and then left to right.
                _navigation.SetPosition(button, (int)System.Math.Round(pawn.Y * 10),
                    (int)System.Math.Round(pawn.X * 10));
            }
        _navigation.Refresh();
    }

    private async void OpenStore()
    {
        // The sheet is closed before the push so it is not left open behind the store page.
        _sheet.Close(false);
        try
        {
            await Navigation.PushAsync(new StorePage());
        }
        catch (Exception exception)
        {
            AppFaultLog.Report("RaceGamePage.OpenStore", exception);
        }
    }

    /// <summary>
    /// Returns true when back was used up by closing the piece list.
    /// </summary>
    internal bool ProcessBack()
    {
        if (!PieceListOpen) return false;
        ClosePieceList(true);
        return true;
    }

    private void LeaveActiveGame()
    {
        // Priority: close the piece list, otherwise use the model's leave command online,
        // otherwise ask for confirmation offline unless a leave is already running.
        if (PieceListOpen) ClosePieceList(true);
        else if (_model.IsOnline) Execute(_model.LeaveCommand);
        else if (!_leaving) _ = LeaveAsync();
    }

    private void BroadcastState(string text)
    {
        // Wraps the text with the model's table speech before announcing it.
        Announce(TableSpeech.SpeechText(_model, text, false, false));
    }

    private void Announce(string text)
    {
        // Speech is dropped while the page is hidden or its window stopped; the sounds are told to
        // yield to the speech before it is published.
        if (!_visible || _windowStopped) return;
        _sounds.GiveSpeechPriority(text);
        _announcements.Publish(LabEvent.New(LabEventKind.Instruction, text, null));
    }

    private void ResetThrowMotion()
    {
        // The motion player is built before the die and board views exist, so its callback must
        // tolerate them being null.
        if (_die == null || _board == null) return;
        // Full opacity during playback or when a roll is allowed, dimmed to 0.8 otherwise.
        _die.Opacity = _model.IsPresenting ? 1 : _model.CanRoll ? 1 : 0.8;
        _die.Invalidate();
        _board.Invalidate();
        foreach (var dice in _seatDice.Values) dice.Invalidate();
    }

    private void RefreshThrowFrame()
    {
        if (_die == null) return;
        _die.Invalidate();
        // Per frame, only the main die and the throwing seat's tray are redrawn.
        if (_motion != null && _seatDice.TryGetValue(_motion.DieThrower, out var trayDice)) trayDice.Invalidate();
    }

    /// <summary>
    /// Label in the star column and switch in the auto column; the switch takes the label text as
    /// its description so screen readers name it.
    /// </summary>
    private static View Toggle(string text, string id, bool value, Action<bool> changed)
    {
        var grid = new Grid { ColumnSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        var label = GameStyle.Label(text, 16, null, false);
        label.VerticalTextAlignment = TextAlignment.Center;
        grid.Add(label);
        var toggle = new Switch { AutomationId = id, IsToggled = value };
        SemanticProperties.SetDescription(toggle, text);
        toggle.Toggled += (_, state) => changed(state.Value);
        grid.Add(toggle, 1, 0);
        return grid;
    }

    private void OnAccountChanged()
    {
        _model.AccountChanged();
        _communication?.AccountChanged();
    }

    private void ShowReaction(TableReactionEntry entry)
    {
        if (!_visible || !_model.IsCurrentSession || _communication == null) return;
        // Matches the sender to a seat through the online binding; a sender not seated at the
        // table shows nothing.
        var participant = _communication.Binding.Players.FirstOrDefault(item => item.PlayerId == entry.SenderId);
        if (participant != null && _seats.TryGetValue(participant.SeatIndex, out var seat))
            seat.ShowReaction(entry.ImageName);
    }

    /// <summary>
    /// Voice state text is shown only while this session is current; passing null clears it.
    /// </summary>
    private void RefreshSeatVoices()
    {
        if (_communication == null) return;
        foreach (var participant in _communication.Binding.Players)
            if (_seats.TryGetValue(participant.SeatIndex, out var seat))
                seat.UpdateVoice(_model.IsCurrentSession
                    ? _communication.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == participant.PlayerId)?.StateText
                    : null);
    }

    /// <summary>
    /// Subscriptions here are undone in OnDisappearing. The window is stored so that exactly the
    /// same window is unsubscribed later. Visibility is checked again after each await because the
    /// page can be hidden meanwhile, and communication starts only after any pending shutdown has
    /// finished.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        TableArt.Loaded += ResetThrowMotion;
        TableArt.LoadDice();
        if (_model.IsOnline) OnlineServices.Current.Changed += OnAccountChanged;
        var shell = Shell.Current;
        if (shell != null) shell.Navigating += OnShellNavigating;
        var window = Window;
        if (window != null)
        {
            _voiceWindow = window;
            window.Stopped += OnWindowStopped;
            window.Resumed += OnWindowResumed;
            window.Destroying += OnWindowDestroying;
        }
        // Loads all registered sounds before the model is activated, so the first events have
        // audio ready.
        if (_motion != null) await _sounds.PrepareAsync();
        if (!_visible || _windowStopped) return;
        await _model.ActivateAsync();
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Until this runs, OnShellNavigating lets every navigation through.
        _navigationReady = true;
    }

    protected override void OnDisappearing()
    {
        // Cleared first so navigation during teardown is not intercepted.
        _navigationReady = false;
        ClosePieceList(false);
        _visible = false;
        TableArt.Loaded -= ResetThrowMotion;
        if (_model.IsOnline) OnlineServices.Current.Changed -= OnAccountChanged;
        var shell = Shell.Current;
        if (shell != null) shell.Navigating -= OnShellNavigating;
        var window = _voiceWindow;
        if (window != null)
        {
            window.Stopped -= OnWindowStopped;
            window.Resumed -= OnWindowResumed;
            window.Destroying -= OnWindowDestroying;
            _voiceWindow = null;
        }
        // Reactions are cleared so none reappear stale on return.
        foreach (var seat in _seats.Values) seat.ClearReaction();
        EndCommunicationSession();
        _model.Deactivate();
        base.OnDisappearing();
        _sounds.Stop();
    }

    private void EndCommunicationSession()
    {
        if (_communication == null) return;
        // Appends this shutdown to the existing chain instead of replacing it, so waiters see
        // every pending stop finish.
        _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }

    /// <summary>
    /// A stopped window is treated like leaving the page: piece list, communication, model and
    /// sounds all stop, while subscriptions stay for the resume.
    /// </summary>
    private void OnWindowStopped(object sender, EventArgs e)
    {
        _windowStopped = true;
        ClosePieceList(false);
        EndCommunicationSession();
        _model.Deactivate();
        _sounds.Stop();
    }

    private async void OnWindowResumed(object sender, EventArgs e)
    {
        _windowStopped = false;
        // The model is reactivated only if the page is still visible; communication waits for the
        // pending stop and rechecks state after it.
        if (_visible) await _model.ActivateAsync();
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    /// <summary>
    /// Sounds and voice are disposed here, since a destroyed window will not resume.
    /// </summary>
    private async void OnWindowDestroying(object sender, EventArgs e)
    {
        _visible = false;
        _windowStopped = true;
        _model.Deactivate();
        _sounds.Dispose();
        await DisposeVoiceAsync();
    }

    /// <summary>
    /// The first call starts disposal; later calls get the same task.
    /// </summary>
    private Task DisposeVoiceAsync() => _voiceDisposal ??= DisposeVoiceCoreAsync();

    private async Task DisposeVoiceCoreAsync()
    {
        EndCommunicationSession();
        await _communicationStop;
        if (_voiceService != null) await _voiceService.DisposeAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // The page is no longer in the stack, so it has been popped: accessibility menus and
        // sounds are released, and the cleared die signature makes the next render rebuild the die
        // actions.
        if (!Navigation.NavigationStack.Contains(this))
        {
            foreach (var entry in _pieceActions.Values) entry.Actions.Dispose();
            _pieceActions.Clear();
            _dieActions?.Dispose();
            _dieActions = null;
            _dieSignature = "";
            _sounds.Dispose();
        }
        if (_voiceService != null && !Navigation.NavigationStack.Contains(this)) await DisposeVoiceAsync();
    }

    private void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
    {
        // Passes pushes such as the store, navigation before the page is ready, leaves the page
        // itself started, a hidden page, an inactive game and anything that cannot be cancelled.
        if (e.Source == ShellNavigationSource.Push || !_navigationReady || _allowLeave || !_visible
            || !_model.IsActive || !e.CanCancel) return;
        var popping = e.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot;
        // A pop first collapses the communication panel when it is expanded, and goes no further.
        if (popping && TableCommunicationPanel.TryCollapse(this))
        {
            e.Cancel();
            return;
        }
        // Online, any navigation away is cancelled and turned into the model's leave command.
        if (_model.IsOnline)
        {
            e.Cancel();
            Execute(_model.LeaveCommand);
            return;
        }
        // Offline, only pops are intercepted, and they wait for the leave confirmation.
        if (!popping) return;
        e.Cancel();
        if (!_leaving) _ = LeaveAsync();
    }

    /// <summary>
    /// Uses the same order as shell navigation: collapse the panel, close the piece list, allow a
    /// leave in progress, leave online, otherwise confirm offline. Returning true keeps the page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (TableCommunicationPanel.TryCollapse(this)) return true;
        if (PieceListOpen)
        {
            ClosePieceList(true);
            return true;
        }
        if (_allowLeave) return base.OnBackButtonPressed();
        if (_model.IsOnline)
        {
            Execute(_model.LeaveCommand);
            return true;
        }
        if (!_leaving) _ = LeaveAsync();
        return true;
    }

    private async void ExitTable()
    {
        if (!_visible || _leaving) return;
        // Both flags are set so the pop below passes the page's own navigation checks; finally
        // resets them even if the pop throws.
        _allowLeave = true;
        _leaving = true;
        try
        {
            await Navigation.PopAsync();
        }
        finally
        {
            _allowLeave = false;
            _leaving = false;
        }
    }

    private async Task LeaveAsync()
    {
        _leaving = true;
        try
        {
            // Declining returns through finally, which clears both flags, so the table stays open
            // and a later back can ask again.
            if (!await DisplayAlertAsync(L.RaceTable_LeaveTitle, L.RaceTable_LeaveQuestion,
                    L.RaceTable_Yes, L.RaceTable_No)) return;
            _allowLeave = true;
            await Navigation.PopAsync();
        }
        finally
        {
            _leaving = false;
            _allowLeave = false;
        }
    }

    private View BuildBoard()
    {
        // Left-to-right flow keeps the square layout unmirrored in right-to-left languages.
        var grid = new Grid { RowSpacing = 2, ColumnSpacing = 2, FlowDirection = FlowDirection.LeftToRight };
        // The squares get their own navigation group, separate from the pawns.
        var navigation = new GameNavigationGroup(() => Execute(_model.ReadStateCommand));
        // Ten 52-unit rows and columns, 538 units wide with spacing, so the horizontal scroll view
        // lets it fit narrow screens.
        for (var i = 0; i < 10; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(52)));
            grid.RowDefinitions.Add(new RowDefinition(new GridLength(52)));
        }
        for (var v = 1; v <= 100; v++)
        {
            var value = v;
            // Row and column for each square come from the snakes engine's cell mapping; each
            // button reads its square when pressed.
            var (row, col) = SnakesGame.Cell(v);
            var button = GameStyle.Button(v.ToString(), L.RaceTable_ReadSquare(v), () => _model.ReadSquare(value),
                true, false, false);
            button.Padding = 0;
            button.FontSize = 15;
            button.MinimumWidthRequest = 48;
            _squares.Add(v, button);
            navigation.Add(button, row, col);
            grid.Add(button, column: col, row: row);
        }
        // Square 1 is remembered as the group's starting focus.
        navigation.Remember(_squares[1]);
        return new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            FlowDirection = FlowDirection.LeftToRight,
            Content = grid
        };
    }

    private void RenderBoard()
    {
        // Coalesces renders: while one is queued, further calls return at once.
        if (_renderQueued) return;
        _renderQueued = true;
        Dispatcher.Dispatch(ProcessQueuedRender);
    }

    /// <summary>
    /// Rebuilds the roll button's actions, one per move choice plus the piece list. The signature
    /// joins the piece action stamp with each choice's player, number and description. Non-Ludo
    /// tables dispose the old actions and keep none.
    /// </summary>
    private void UpdateDieAccessibility()
    {
        var choices = _model.MoveChoices;
        var choiceStamp = _model.PieceActionStamp;
        var signature = choiceStamp + string.Join('|',
            choices.Select(choice => $"{choice.Player},{choice.Number},{choice.Description}"));
        if (signature == _dieSignature) return;
        _dieSignature = signature;
        _dieActions?.Dispose();
        _dieActions = null;
        if (_model.Kind != RaceGameKind.Ludo) return;
        // Maps each choice's short label to its description, so reading an action name speaks the
        // full move.
        var descriptions = choices.ToDictionary(
            choice => _model.VisiblePieceInformation(choice.Player, choice.Number),
            choice => choice.Description);
        // Legal pawns are captured when the actions are built: choosing a legal pawn plays it with
        // the captured stamp, and any other choice only moves focus to that pawn.
        var legal = _model.Tokens.Where(token => token.Legal)
            .Select(token => (token.Player, token.Number)).ToHashSet();
        _dieActions = new PieceAccessibilityActions(
            _roll,
            name => descriptions.GetValueOrDefault(name, name),
            choices.Select(choice =>
            {
                var visibleLabel = _model.VisiblePieceInformation(choice.Player, choice.Number);
                return (visibleLabel, (Func<bool>)(() =>
                {
                    if (legal.Contains((choice.Player, choice.Number)))
                    {
                        _model.ChoosePieceAsync(choice.Player, choice.Number, choiceStamp);
                        return true;
                    }
                    return FocusPiece(choice.Player, choice.Number);
                }));
            }).Append((L.RaceTable_Pieces, () => ShowPieceList()))
            .ToArray());
    }

    private void RenderState()
    {
        // Ends a pending throw once playback has stopped, the model is not busy and the roll count
        // differs from the one captured at throw start.
        if (_throwRollCount is int sixThrowCount && !_model.IsPresenting && _model.RollCount != sixThrowCount
            && !_model.IsBusy)
        {
            _motion?.EndPendingThrow();
            _throwRollCount = null;
        }
        // Both scopes stay open until the method returns, wrapping every view change below.
        using var focus = WindowsGameFocus.Capture(this);
        using var liveRegionOperation = UiOperationTracker.Current.Begin(L.RaceTable_UpdateLiveRegion);
        RefreshPieceList();
        UpdateDieAccessibility();
        UpdateTokenAccessibility();
        _finish?.Check();
        // An online table whose session is no longer current hides play; offline tables always
        // show it.
        var visible = !_model.IsOnline || _model.IsCurrentSession;
        _play.IsVisible = visible;
        _bottomSeats.IsVisible = visible && !_wide;
        var social = _sheet.Social;
        if (social != null) social.IsVisible = visible;
        UpdateConnectionProblem();
        LayoutGameSurfaces();
        UpdateColourChoice(visible);
        _status.Prompt = _model.Prompt;
        _result.Show(_model.Result);
        // During playback the rest waits for a later render, so die, seat cards and pawns are not
        // changed in the middle of an animation.
        if (visible && _model.IsPresenting) return;
        // Withdraw is offered only to a seated player in a running, visible game that has not
        // already withdrawn.
        if (_resign != null)
            _resign.IsVisible = !_model.IsSpectator && visible && !_model.Completed && !_model.Preparing
                                && !_model.Withdrawn;
        _die.Opacity = _model.CanRoll ? 1 : 0.8;
        _die.Invalidate();
        if (_motion != null) _motion.Turns = SeatRotation();
        foreach (var dice in _seatDice.Values) dice.Invalidate();
        _rollCaption.Text = _model.RollPrompt;
        SemanticProperties.SetDescription(_roll, TableSpeech.SpeechText(_model, _model.DieSpeech));
        foreach (var (player, area) in _seats)
        {
            // While colours are being chosen every seat reads as pending rather than a colour
            // name.
            var colour = _model.ChoosingColours ? L.RaceTable_ColorPending
                                               : RaceGameViewModel.ShortColourName(_model.ColourOf(player));
            // Snakes seat cards show the seat's first token: before the start at progress 0,
            // otherwise its square.
            var progressToken = _model.Kind == RaceGameKind.Snakes
                ? _model.Tokens.FirstOrDefault(item => item.Player == player) : null;
            var at = progressToken == null ? ""
                : progressToken.Progress == 0 ? L.RaceTable_BeforeStart : L.RaceTable_At(progressToken.Progress);
            // Spaces and bullet characters at the ends of the model's detail text are trimmed.
            var detail = _model.PlayerDetail(player).Trim(' ', '•');
            var withdrawn = _communication?.Binding.Players
                .FirstOrDefault(item => item.SeatIndex == player)?.HasWithdrawn == true;
            area.Update(_model.SeatIdentity(player), at, detail,
                visible && !_model.Completed && !_model.Preparing && _model.CurrentPlayer == player, withdrawn,
                colour);
        }
        var visibleTokens = _model.Tokens;
        // A pawn button is shown only when the model still lists its token and the table is
        // visible.
        var stacked = new HashSet<(int Player, int Number)>(visibleTokens.Select(item => (item.Player, item.Number)));
        foreach (var item in _tokens)
            item.Value.IsVisible = visible && stacked.Contains(item.Key);
        foreach (var item in visibleTokens)
            if (_tokens.TryGetValue((item.Player, item.Number), out var button))
                SemanticProperties.SetDescription(button, _model.PieceInformation(item.Player, item.Number));
        if (!visible)
            foreach (var seat in _seats.Values) seat.ClearReaction();
        PositionPawns();
        RefreshSeatVoices();
        _board.Invalidate();
        // Each square reads its number, then any jump (a ladder when the destination is higher, a
        // snake otherwise), then the short colours of tokens standing on it, each after the list
        // separator.
        foreach (var square in _squares)
        {
            var title = _model.Jumps.TryGetValue(square.Key, out var destination)
                ? L.RaceTable_Jump(destination > square.Key ? L.RaceTable_LadderTo : L.RaceTable_SnakeTo, destination) : "";
            var players = _model.Tokens.Where(item => item.Progress == square.Key).Select(ShortColour);
            SemanticProperties.SetDescription(square.Value, square.Key + title + string.Concat(players.Select(name => L.Common_ListSeparator + name)));
        }
    }

    /// <summary>
    /// Places each seat box around the board for the current layout. Positions run 0 bottom-left, 1
    /// top-left, 2 top-right, 3 bottom-right. The viewer's seat takes the main die and roll button
    /// in place of its own tray. Work is skipped while the layout signature is unchanged.
    /// </summary>
    private void LayoutGameSurfaces()
    {
        var playing = ViewerSeat();
        // Example: a 380-wide page gives min(368, 640) - 24 = 344, below 368, so seats are narrow;
        // at 420 wide, 408 - 24 = 384 is not.
        _narrowSeats = !_wide && Width > 0 && Math.Min(Width - 12, 640) - 24 < NarrowRow;
        // Board corner of the viewer's seat, or -1 when the viewer has no seat.
        var rollerCorner = playing >= 0 && _seatBoxes.ContainsKey(playing) ? SeatPosition(_model.ColourOf(playing)) : -1;
        var topology = (_wide ? "wide" : _narrowSeats ? "narrow" : "full")
                       + string.Join(',', _seatBoxes.Keys.Select(seat => SeatPosition(_model.ColourOf(seat))))
                       + "," + playing;
        if (topology == _seatSignature) return;
        _seatSignature = topology;
        (_dieStack.Parent as Grid)?.Remove(_dieStack);
        foreach (var entry in _seatBoxes)
        {
            (entry.Value.Parent as Grid)?.Remove(entry.Value);
            var colour = _model.ColourOf(entry.Key);
            var position = SeatPosition(colour);
            var horizontal = position is 0 or 1;
            entry.Value.ColumnDefinitions.Clear();
            // In narrow seats, another seat in the same row (top or bottom) as the viewer stacks
            // its card and tray in one column to leave room for the main die.
            if (!_wide && _narrowSeats && entry.Key != playing && rollerCorner >= 0
                && (position is 0 or 3) == (rollerCorner is 0 or 3))
            {
                entry.Value.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                entry.Value.RowDefinitions.Clear();
                entry.Value.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                entry.Value.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            }
            else
            {
                entry.Value.RowDefinitions.Clear();
                // Left-side seats put the card first and the tray second; right-side seats reverse
                // this, so the tray always faces the middle.
                entry.Value.ColumnDefinitions.Add(new ColumnDefinition(horizontal ? GridLength.Star : GridLength.Auto));
                entry.Value.ColumnDefinitions.Add(new ColumnDefinition(horizontal ? GridLength.Auto : GridLength.Star));
            }
            var card = _seats[entry.Key];
            var diceSlot = _seatDieSlots[entry.Key];
            if (entry.Value.ColumnDefinitions.Count == 1)
            {
                Grid.SetColumn(card, 0);
                // Stacked top seats put the card above the tray; bottom seats put the tray above
                // the card, so the tray faces the board.
                Grid.SetRow(card, position is 1 or 2 ? 0 : 1);
                Grid.SetColumn(diceSlot, 0);
                Grid.SetRow(diceSlot, position is 1 or 2 ? 1 : 0);
            } else
            {
                Grid.SetRow(card, 0);
                Grid.SetRow(diceSlot, 0);
                Grid.SetColumn(card, horizontal ? 0 : 1);
                Grid.SetColumn(diceSlot, horizontal ? 1 : 0);
            }
            diceSlot.HorizontalOptions = entry.Value.ColumnDefinitions.Count == 1 && !_wide
                ? horizontal ? LayoutOptions.Start : LayoutOptions.End : LayoutOptions.Fill;
            // The viewer's own tray is hidden because the main die stands in its slot.
            _seatDice[entry.Key].IsVisible = entry.Key != playing;
            if (entry.Key == playing) diceSlot.Add(_dieStack);
            if (_wide)
            {
                entry.Value.HorizontalOptions = LayoutOptions.Fill;
                entry.Value.VerticalOptions = position is 1 or 2 ? LayoutOptions.Start : LayoutOptions.End;
                (position is 0 or 1 ? _leftSeats : _rightSeats).Add(entry.Value, 0, position is 1 or 2 ? 0 : 2);
            } else
            {
                entry.Value.HorizontalOptions = horizontal ? LayoutOptions.Start : LayoutOptions.End;
                entry.Value.VerticalOptions = LayoutOptions.Center;
                // Stacked: top seats fill the two top columns; bottom seats use the outer columns
                // of the bottom row, leaving the middle auto column empty.
                if (position is 1 or 2) _topSeats.Add(entry.Value, position == 1 ? 0 : 1, 0);
                else _bottomSeats.Add(entry.Value, position == 0 ? 0 : 2, 0);
            }
            // The accent is refreshed because a seat's colour can change once colours are chosen.
            _seats[entry.Key].SetAccent(RaceBoardDrawable.PlayerColours[colour]);
        }
        // Trays are sized again because narrow seats change the room each tray gets.
        LayoutSeatDice();
    }

    private double BoardSide() => _model.Kind == RaceGameKind.Ludo ? 70 : 56;
    private double FlankSeatWidth() => _model.Kind == RaceGameKind.Ludo ? 132 : 112;

    private void SetWide(bool wide)
    {
        // The column count check makes the first call build columns even when the flag already
        // matches.
        if (wide == _wide && _play.ColumnDefinitions.Count == (wide ? 3 : 1)) return;
        _wide = wide;
        _play.ColumnDefinitions.Clear();
        if (wide)
        {
            _play.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            _play.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            _play.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        }
        else _play.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        foreach (var item in new View[] { _topSeats, _boardArea, _status, _notices })
            Grid.SetColumn(item, wide ? 1 : 0);
        // The side seat grids are added only once, spanning the first four rows; later calls only
        // change their visibility.
        if (!_play.Contains(_leftSeats))
        {
            _play.Add(_leftSeats, column: 0, row: 0);
            Grid.SetRowSpan(_leftSeats, 4);
            _play.Add(_rightSeats, column: 2, row: 0);
            Grid.SetRowSpan(_rightSeats, 4);
        }
        _leftSeats.IsVisible = _rightSeats.IsVisible = wide;
        _topSeats.IsVisible = !wide;
        // Cleared so LayoutGameSurfaces moves every seat into the grids for the new mode.
        _seatSignature = "";
        // Bottom seats show only in the stacked layout and only while play is visible.
        _bottomSeats.IsVisible = !wide && (!_model.IsOnline || _model.IsCurrentSession);
        LayoutGameSurfaces();
    }

    private Border BuildColourChoice()
    {
        var grid = new Grid { ColumnSpacing = 8, RowSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        var title = GameStyle.Label(L.RaceTable_ChooseColorTitle, 17, GameStyle.Ink, true);
        title.HorizontalTextAlignment = TextAlignment.Center;
        SemanticProperties.SetHeadingLevel(title, SemanticHeadingLevel.Level2);
        grid.Add(title, 0, 0);
        Grid.SetColumnSpan(title, 2);
        (int Colour, int Column, int Row)[] places = [(1, 0, 1), (2, 1, 1), (0, 0, 2), (3, 1, 2)];
        foreach (var (colour, column, row) in places)
        {
            var name = RaceGameViewModel.ColourName(colour);
            var button = GameStyle.Button(name, $"RaceColour{colour}", () => _model.ChooseColourAsync(colour),
                false, false, false);
            button.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                RaceBoardDrawable.PlayerColours[colour], RaceBoardDrawable.PlayerColours[colour]);
            // Colour 2 uses ink text, the others white; light and dark themes use the same values.
            button.SetAppThemeColor(Button.TextColorProperty, colour == 2 ? GameStyle.Ink : Colors.White,
                colour == 2 ? GameStyle.Ink : Colors.White);
            button.SetAppThemeColor(Button.BorderColorProperty, Colors.White, Colors.White);
            button.BorderWidth = 2;
            button.MinimumHeightRequest = 52;
            SemanticProperties.SetDescription(button, L.RaceTable_ChooseColor(name, CornerName(colour)));
            _colourButtons[colour] = button;
            grid.Add(button, column, row);
        }
        // Hidden until UpdateColourChoice shows it; ZIndex 10 places it above the pawn buttons at
        // 2 and 3.
        return new Border
        {
            Content = grid,
            Padding = 14,
            IsVisible = false,
            ZIndex = 10,
            BackgroundColor = GameStyle.Panel.WithAlpha(0.97f),
            Stroke = GameStyle.Gold,
            StrokeThickness = 2,
            StrokeShape = new RoundRectangle { CornerRadius = 18 },
            Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), 0.35f, 12f, new Point(0, 4))
        };
    }

    private void UpdateColourChoice(bool visible)
    {
        // Shown only while colours are being chosen and this player may choose; only colours the
        // model still offers are shown.
        var show = visible && _model.ChoosingColours && _model.CanChooseColour;
        foreach (var (colour, button) in _colourButtons)
            button.IsVisible = _model.AvailableColours.Contains(colour);
        // Centred across the board, at most 320 wide with 12 units of margin each side, a third of
        // the way down.
        var width = Math.Min(_boardSide - 24f, 320f);
        AbsoluteLayout.SetLayoutBounds(_colourChoice,
            new Rect((_boardSide - width) / 2f, _boardSide * 0.3, width, AbsoluteLayout.AutoSize));
        _colourChoice.IsVisible = show;
        // Focus moves to the first available colour only when the panel first appears, and only if
        // it is still visible once the dispatched move runs.
        if (show && !_colourChoiceShown)
        {
            var first = _colourButtons.Values.FirstOrDefault(button => button.IsVisible);
            if (first != null)
                Dispatcher.Dispatch(() =>
                {
                    if (_colourChoice.IsVisible) ModalAccessibilityScope.Focus(first);
                });
        }
        _colourChoiceShown = show;
    }

    private void UpdateConnectionProblem()
    {
        _top.SetProblem(_model.ConnectionProblem);
    }

    private static RaceGameKind FromOnline(PlatformSession online)
    {
        // Unknown rules versions throw a user-facing error before the page is built.
        var rules = online.RaceSnapshot?.View.RulesVersion;
        if (OnlineRaceRules.IsLudo(rules)) return RaceGameKind.Ludo;
        if (OnlineRaceRules.IsSnakes(rules)) return RaceGameKind.Snakes;
        throw UserFacingError.Create(L.RaceTable_Unsupported);
    }

    private static void Execute(ICommand command)
    {
        // Commands that cannot run are ignored without an error.
        if (command.CanExecute(null)) command.Execute(null);
    }

    /// <summary>
    /// Builds the rules text in a fixed order. Snakes return their own text at once. For Ludo,
    /// seated colours take the place of the colour choice text, and the colour-six rule appears
    /// only with colour choice. Every other flag picks between two sentences or adds one.
    /// </summary>
    public static string Rules(RaceGameKind kind, bool rollFirst = true, bool captureBonus = true,
        bool homeBonus = true, bool colourChoice = true, bool protectedStacks = true, bool colourSixPlays = true,
        bool seatedColours = false)
    {
        if (kind != RaceGameKind.Ludo) return L.RaceRules_Snakes;
        return L.RaceRules_Ludo
               + (seatedColours ? L.RaceRules_SeatedStart
                   : colourChoice ? L.RaceRules_ColorChoice + (colourSixPlays ? L.RaceRules_ColorSix : "") : "")
               + L.RaceRules_Enter
               + (rollFirst ? L.RaceRules_RollFirst : L.RaceRules_Legacy)
               + L.RaceRules_Safe
               + (protectedStacks ? L.RaceRules_Stack + " " : L.RaceRules_LegacyStacks)
               + (captureBonus ? L.RaceRules_CaptureBonus : L.RaceRules_NoCaptureBonus)
               + (homeBonus ? L.RaceRules_HomeBonus : "")
               + L.RaceRules_Finish;
    }

    private bool PieceListOpen => _pieceBrowser?.IsOpen ?? false;

    /// <summary>
    /// Opens only for a visible, current Ludo table. The list is created once and reused; it closes
    /// by focusing the roll button, and the result tells whether it opened.
    /// </summary>
    private bool ShowPieceList()
    {
        if (!_visible || _windowStopped || !_model.IsCurrentSession || _model.Kind != RaceGameKind.Ludo) return false;
        _pieceBrowser ??= new GamePieceList(_overlayHost, _gameContent,
            () => _visible && !_windowStopped && _model.IsCurrentSession,
            PieceListItems,
            () => FocusButton(_roll),
            () => Height,
            "RacePieceList",
            null);
        return _pieceBrowser.Open();
    }

    private void RefreshPieceList()
    {
        _pieceBrowser?.Refresh();
    }

    private void ClosePieceList(bool restoreFocus = true)
    {
        _pieceBrowser?.Close(restoreFocus);
    }

    private void ProcessQueuedRender()
    {
        // Cleared before rendering, so changes made during the render queue a fresh one; hidden
        // pages skip the render.
        _renderQueued = false;
        if (_visible) RenderState();
    }

    private string ShortColour(RaceTokenView token) =>
        RaceGameViewModel.ShortColourName(_model.ColourOf(token.Player));

    /// <summary>
    /// Board corner names for positions 0 to 3; any other value reads as bottom-right.
    /// </summary>
    internal static string CornerName(int corner) => corner switch
    {
        0 => L.RaceTable_BottomLeft,
        1 => L.RaceTable_TopLeft,
        2 => L.RaceTable_TopRight,
        _ => L.RaceTable_BottomRight
    };

    /// <summary>
    /// One list item per token, with the current piece action stamp captured for its move action; a
    /// token that cannot move offers only its surroundings.
    /// </summary>
    private IReadOnlyList<GamePieceListItem> PieceListItems()
    {
        var stamp = _model.PieceActionStamp;
        return _model.Tokens.Select(token =>
        {
            var label = _model.VisiblePieceInformation(token.Player, token.Number);
            var description = _model.PieceInformation(token.Player, token.Number);
            var actions = new List<(string Name, Func<bool> Run)>();
            if (token.Legal) actions.Add((label, () =>
            {
                _model.ChoosePieceAsync(token.Player, token.Number, stamp);
                return true;
            }));
            actions.Add((L.RaceTable_Surroundings, () =>
            {
                BroadcastState(_model.Surroundings(token.Player, token.Number));
                return true;
            }));
            return new GamePieceListItem($"{token.Player}-{token.Number}",
                RaceGameViewModel.ColourName(token.Colour), label, stamp, actions.ToArray(), description,
                name => name == label ? description : name);
        }).ToArray();
    }
}
