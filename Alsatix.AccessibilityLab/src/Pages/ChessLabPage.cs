/*
 * Runs one chess table, local practice or online, as a page built in code. The page holds an 8x8
 * grid of square buttons over piece images, two player seats with captured-piece strips, action
 * buttons bound to ChessViewModel, and an options sheet. The constructor subscribes to the model's
 * events and, for online sessions, wires reactions and voice. Every model property change repaints
 * through RefreshDisplayPerspective and then RefreshModel. OnAppearing activates the model only
 * after sounds are prepared, and disappearing or a stopped window deactivates it. The _visible and
 * _windowStopped flags gate speech and sound, and shell or back navigation is turned into
 * LeaveCommand unless _allowLeave is set.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Chess;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using L = Alsatix.Localization.L;
namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class ChessLabPage : ClubPage
{
	/// <summary>
	/// Grid whose public refresh only invalidates measure; it is called after squares are moved to
	/// new grid positions so the board is measured and laid out again.
	/// </summary>
	private sealed class ChessBoardGrid : Grid
	{
		public void RefreshAutomationTree()
		{
			InvalidateMeasure();
		}
	}

	/// <summary>
	/// One board square. Row and Column are the logical indices from BuildBoard (row 0 is rank 8,
	/// column 0 is file a) and never change when the board is mirrored; only Cell is moved.
	/// </summary>
	private sealed record Square(
		string Coordinate,
		int Row,
		int Column,
		Button Button,
		Image Image,
		Grid Cell);

	/// <summary>
	/// Returns true when at least one bound value is the boolean true, so the action row hides
	/// itself once every button in it is hidden; one-way only.
	/// </summary>
	private sealed class AnyVisible : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
			values.Any(value => value is true);

		public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture) =>
			throw new NotSupportedException();
	}

	private readonly ChessViewModel _model;
	/// <summary>
	/// Null for practice games; also read later for the online snapshot's players and turn.
	/// </summary>
	private readonly PlatformSession? _online;
	/// <summary>
	/// Created only for online sessions and disposed once the page leaves the navigation stack.
	/// </summary>
	private readonly TableVoiceService? _voiceService;
	private readonly TableCommunicationViewModel? _communication;
	private readonly TableTopBar _top;
	private readonly TableOptionsSheet _sheet;
	private readonly TableFinishExit _finish;
	private readonly ScrollView _pageScroll = new();
	private readonly PlayerSeatView _whiteSeat = new();
	private readonly PlayerSeatView _blackSeat = new();
	private readonly ChessCapturedStrip _whiteCaptured = new();
	private readonly ChessCapturedStrip _blackCaptured = new();
	private Window? _voiceWindow;
	private readonly ChessBoardGrid _board = new()
	{
		ColumnSpacing = 0,
		RowSpacing = 0,
		HorizontalOptions = LayoutOptions.Center,
		VerticalOptions = LayoutOptions.Center
	};
	private readonly Grid _playLayout = new();
	private readonly ScrollView _boardViewport = new();
	private readonly Button _zoom;
	private readonly Dictionary<string, Square> _squares = [];
	private readonly GamePieceDrag _pieceDrag = new();
	private readonly ContentView _topSeat = new();
	private readonly ContentView _bottomSeat = new();
	/// <summary>
	/// Null until the first layout pass, so the first RefreshDisplayPerspective call always places
	/// the cells and seats.
	/// </summary>
	private bool? _blackPerspective;
	private readonly GameNavigationGroup _navigation;
	private readonly LabAnnouncements _announcements;
	private readonly TableSoundPlayer _audio;
	/// <summary>
	/// Set while the window is stopped; it suppresses announcements and sounds even if the page is
	/// still marked visible.
	/// </summary>
	private bool _windowStopped;
	private readonly TableStatusLine _status = new();
	private readonly TableResultCard _result;
	private readonly Label _lastMove = GameStyle.Label(L.ChessTable_LastMove, 15, GameStyle.OnFelt);
	private readonly Picker _mode;
	private readonly Button _resign;
	private readonly Button _claim;
	private readonly Button _retry;
	private readonly Button _agreement;
	private bool _largeBoard;
	/// <summary>
	/// Set only while ReturnToReplacementAsync pops the page, so ShellNavigating and the back
	/// button let that pop through.
	/// </summary>
	private bool _allowLeave;
	private bool _visible;
	/// <summary>
	/// False until OnNavigatedTo, so shell navigation that happens before the page has arrived is
	/// not intercepted.
	/// </summary>
	private bool _navigationReady;

	public ChessLabPage() : this(mode: ChessTrainingMode.HumanWhite) { }
	public ChessLabPage(ChessTrainingMode mode) : this(onlineSession: null, mode) { }

	public ChessLabPage(PlatformSession? onlineSession, ChessTrainingMode mode)
		: base(onlineSession is null ? L.ChessTable_PracticeTitle : L.ChessTable_OnlineTitle)
	{
		_online = onlineSession;
		Shell.SetTabBarIsVisible(this, false);
		Shell.SetNavBarIsVisible(this, false);
		GameStyle.BindTableBackground(this);
		var viewer = onlineSession?.ChessSnapshot?.View.ViewerId;
		// True only while this page's session is still the platform's current session and the
		// viewer captured at construction is the signed-in player; an account switch makes it
		// false.
		bool Current() => onlineSession == OnlineServices.Current.Platform && viewer == OnlineServices.Current.Player?.PlayerId;
		ChessTrainingSession? session = null;
		if (onlineSession is null)
		{
			session = new ChessTrainingSession();
			session.Reset(mode);
		}
		// The initial picker index is the enum's numeric value, so the picker items below are
		// expected to follow the enum's order.
		_model = new ChessViewModel(new PageDialogs(this), session, onlineSession, Current, MainThread.BeginInvokeOnMainThread)
		{
			NewGameModeIndex = (int)mode
		};
		BindingContext = _model;
		_announcements = new LabAnnouncements();
		_audio = new TableSoundPlayer([GameSound.ChessMove, GameSound.ChessCapture, GameSound.ChessCastle, GameSound.ChessPromote,
			GameSound.ChessCheck, GameSound.ChessWin, GameSound.ChessDrawLose, GameSound.ChessDrawOffer, GameSound.CueFinish, GameSound.CueDraw]);
		void Announce(string text)
		{
			// Speech is dropped while the page is hidden or its window is stopped.
			if (_visible && !_windowStopped) _announcements.Publish(LabEvent.New(LabEventKind.Instruction, text));
		}
		_model.AnnouncementRequested += Announce;
		_model.NoticeRequested += text => _status.Show(text);
		_model.SoundRequested += steps =>
		{
			// Sounds also require the current session, so a stale game after an account change
			// stays silent.
			if (_visible && !_windowStopped && _model.IsCurrentSession) _audio.Play(steps);
		};
		_model.FocusRequested += coordinate =>
		{
			// A coordinate with no square is ignored.
			if (_squares.TryGetValue(coordinate, out var square)) _navigation.Focus(square.Button);
		};
		_model.ErrorReported += AppFaultLog.Record;
		_model.LeaveRequested += ReturnToReplacementAsync;
		// Perspective runs first so cells and seats are in place before seat texts and voice
		// states are refreshed.
		_model.PropertyChanged += (_, _) =>
		{
			RefreshDisplayPerspective();
			RefreshModel();
		};
		if (onlineSession is not null)
		{
			_voiceService = new TableVoiceService(OnlineServices.Current);
			_communication = new TableCommunicationViewModel(onlineSession, _voiceService, Current, MainThread.BeginInvokeOnMainThread);
			_communication.AnnouncementRequested += Announce;
			_communication.ReactionReceived += reaction =>
			{
				// The sender is matched to a seat by participant id; any side other than "White"
				// shows on the Black seat.
				var player = _online?.ChessSnapshot?.View.Players.FirstOrDefault(p => p.ParticipantId == reaction.SenderId);
				if (_visible && player is not null) (player.Side == "White" ? _whiteSeat : _blackSeat).ShowReaction(reaction.ImageName);
			};
			_communication.Voice.PropertyChanged += (_, _) => RefreshVoiceSeats();
		}

		// The callback runs CancelSelectionCommand only when it can execute, through Detached.
		_navigation = new GameNavigationGroup(() => Detached(_model.CancelSelectionCommand));
		_sheet = new TableOptionsSheet(ChessGame.Id, _communication);
		// The options lambda uses _top! because it captures the field before assignment; it only
		// runs after construction finishes.
		_top = new TableTopBar(Title, ChessGame.Id, () => Detached(_model.LeaveCommand), () => _sheet.Toggle(_top!.OptionsButton));
		_sheet.OpenChanged += open =>
		{
			_top.SetOptionsOpen(open);
			_navigation.Refresh();
		};
		_result = new TableResultCard(ChessGame.Id, onlineSession is null ? null : () => Detached(_model.LeaveCommand));
		// The finish exit applies only to completed online games and is given the sheet's open
		// state and the leave action.
		_finish = new TableFinishExit(this, () => _model.IsOnline && _model.Completed, () => _sheet.IsOpen,
			() => Detached(_model.LeaveCommand), _top);

		_whiteSeat.SetAccessory(_whiteCaptured);
		_blackSeat.SetAccessory(_blackCaptured);
		BuildBoard();
		_boardViewport.Content = _board;
		// Each click flips between normal and large board and resizes at once.
		_zoom = GameStyle.Button(L.ChessTable_ZoomBoard, "ChessZoom", () =>
		{
			_largeBoard = !_largeBoard;
			ApplyBoardSize();
		}, secondary: true);
		_resign = Command("ChessResign", L.Chess_Resign, _model.ResignCommand);
		_resign.SetBinding(IsVisibleProperty, nameof(ChessViewModel.ShowResign));
		_claim = Command("ChessClaimDraw", L.ChessTable_ClaimDraw, _model.ClaimDrawCommand);
		_claim.SetBinding(IsVisibleProperty, nameof(ChessViewModel.ShowClaimDraw));
		_agreement = Command("ChessAgreement", _model.AgreementText, _model.AgreeDrawCommand);
		_agreement.SetBinding(Button.TextProperty, nameof(ChessViewModel.AgreementText));
		_agreement.SetBinding(IsVisibleProperty, nameof(ChessViewModel.ShowAgreementOption));
		var declineDraw = Command("ChessDeclineDraw", L.ChessTable_DeclineDraw, _model.DeclineDrawCommand);
		declineDraw.SetBinding(IsVisibleProperty, nameof(ChessViewModel.ShowDeclineDraw));
		_retry = Command("ChessRetryBot", L.ChessTable_RetryBot, _model.RetryBotCommand);
		_retry.SetBinding(IsVisibleProperty, nameof(ChessViewModel.RetryVisible));
		var retryOnline = Command("ChessRetry", L.ChessTable_Retry, _model.RetryOnlineCommand);
		retryOnline.SetBinding(IsVisibleProperty, nameof(ChessViewModel.ShowOnlineRetry));
		// Ready and Cancel both follow Preparing, so they appear and disappear together.
		var ready = Command("ChessReady", _model.ReadyText, _model.ReadyCommand, true);
		ready.SetBinding(IsVisibleProperty, nameof(ChessViewModel.Preparing));
		var decline = Command("ChessDecline", L.Chess_Cancel, _model.DeclineCommand);
		decline.SetBinding(IsVisibleProperty, nameof(ChessViewModel.Preparing));
		var back = Command("ChessReturn", L.ChessTable_Return, _model.LeaveCommand);
		back.SetBinding(IsVisibleProperty, nameof(ChessViewModel.ShowReturn));
		var actions = new FlexLayout
		{
			Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap,
			JustifyContent = Microsoft.Maui.Layouts.FlexJustify.Center,
			Children = { ready, decline, _retry, retryOnline, _claim, _agreement, declineDraw, _resign, back }
		};
		// Must list every visibility property used by the buttons above; a new button whose
		// property is missing here could sit inside a hidden row.
		actions.SetBinding(IsVisibleProperty, new MultiBinding
		{
			Converter = new AnyVisible(),
			Bindings =
			{
				new Binding(nameof(ChessViewModel.Preparing)), new Binding(nameof(ChessViewModel.RetryVisible)),
				new Binding(nameof(ChessViewModel.ShowOnlineRetry)), new Binding(nameof(ChessViewModel.ShowClaimDraw)),
				new Binding(nameof(ChessViewModel.ShowAgreementOption)), new Binding(nameof(ChessViewModel.ShowDeclineDraw)),
				new Binding(nameof(ChessViewModel.ShowResign)), new Binding(nameof(ChessViewModel.ShowReturn))
			}
		});
		_lastMove.SetBinding(Label.TextProperty, nameof(ChessViewModel.LastMove));

		// Five auto rows in order: top seat, board viewport, bottom seat, last move, actions.
		_playLayout.RowDefinitions = [new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Auto)];
		_topSeat.HorizontalOptions = _bottomSeat.HorizontalOptions = LayoutOptions.Center;
		_playLayout.Add(_topSeat, 0, 0);
		_playLayout.Add(_boardViewport, 0, 1);
		_playLayout.Add(_bottomSeat, 0, 2);
		_playLayout.Add(_lastMove, 0, 3);
		_playLayout.Add(actions, 0, 4);
		// The status line sits outside _playLayout, so it stays visible when RefreshModel hides
		// play for a stale session.
		Body.Add(_status);
		Body.Add(_playLayout);

		_mode = new Picker
		{
			Title = L.ChessTable_Mode,
			ItemsSource = new[] { L.ChessTable_HumanWhite, L.ChessTable_HumanBlack, L.ChessTable_TwoPlayers }
		};
		_mode.SetBinding(Picker.SelectedIndexProperty, nameof(ChessViewModel.NewGameModeIndex));
		SemanticProperties.SetDescription(_mode, L.ChessTable_ModeSpeech);
		var newGame = Command("ChessNewGame", L.Chess_NewGame, _model.NewGameCommand, true);
		// The new-game controls appear only when the model offers local setup.
		if (_model.ShowLocalSetup)
			_sheet.AddGameItem(new GameOptionsSection(L.ChessTable_NewGameHeading, "ChessNewGameOptions",
				new VerticalStackLayout { Spacing = 8, Children = { _mode, newGame } }));
		_sheet.AddGameItem(_zoom);
		_sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, "ChessSounds"));
		_sheet.AddGameItem(GameStyle.Button(L.ChessTable_Help, "ChessHelp", ShowHelp, secondary: true));
		// The store entry is offered only to online players who are not spectators.
		if (onlineSession is not null && !_model.IsSpectator)
			_sheet.AddGameItem(GameStyle.Button(L.ChessTable_Store, "ChessStore", RequestLeaveAsync, secondary: true));
		AddFrame(_top, _sheet);
		AddOverlay(_result);
		// Both handlers are needed because ApplyBoardSize reads the viewport width and the page
		// width and height.
		SizeChanged += (_, _) => ApplyBoardSize();
		_boardViewport.SizeChanged += (_, _) => ApplyBoardSize();
		GameInteractionSession.Attach(this, _model, () => _model.TurnAnnouncement,
			() => _model.IsCurrentSession && !_model.Completed, () => _model.Status);
		// Initial paint, since no PropertyChanged has fired yet.
		RefreshDisplayPerspective();
		RefreshModel();
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		_visible = true;
		_windowStopped = false;
		OnlineServices.Current.Changed += OnlineChanged;
		// Subscriptions made here are undone in OnDisappearing.
		if (Shell.Current is { } shell) shell.Navigating += ShellNavigating;
		if (Window is { } window)
		{
			_voiceWindow = window;
			window.Stopped += WindowStopped;
			window.Resumed += WindowResumed;
		}
		await _audio.Sounds.PrepareAsync().ConfigureAwait(true);
		// The page may have disappeared or its window stopped during the await, so activation is
		// skipped in that case.
		if (!_visible || _windowStopped) return;
		await _model.ActivateAsync().ConfigureAwait(true);
		// Communication starts only for the current session's unfinished game.
		if (_visible && _model.IsCurrentSession && !_model.Completed) _communication?.Activate();
		RefreshModel();
	}

	protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);
		_navigationReady = true;
	}

	protected override void OnDisappearing()
	{
		// Clearing these flags first stops any pending activation in OnAppearing or WindowResumed
		// from continuing.
		_navigationReady = false;
		_visible = false;
		_audio.Stop();
		_model.Deactivate();
		OnlineServices.Current.Changed -= OnlineChanged;
		_whiteSeat.ClearReaction();
		_blackSeat.ClearReaction();
		if (Shell.Current is { } shell) shell.Navigating -= ShellNavigating;
		if (_voiceWindow is { } window)
		{
			window.Stopped -= WindowStopped;
			window.Resumed -= WindowResumed;
			_voiceWindow = null;
		}
		// Communication shutdown is not awaited.
		_ = _communication?.DeactivateAsync();
		base.OnDisappearing();
	}

	protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
	{
		base.OnNavigatedFrom(args);
		// Audio and voice are disposed only when the page has been popped; a push that covers it,
		// such as the store page, keeps them.
		if (!Navigation.NavigationStack.Contains(this)) _audio.Dispose();
		if (_voiceService is not null && !Navigation.NavigationStack.Contains(this)) await _voiceService.DisposeAsync().ConfigureAwait(true);
	}

	/// <summary>
	/// _visible is left unchanged, so WindowResumed can reactivate if the page is still showing.
	/// </summary>
	private void WindowStopped(object? sender, EventArgs e)
	{
		_windowStopped = true;
		_audio.Stop();
		_model.Deactivate();
		_ = _communication?.DeactivateAsync();
	}

	private async void WindowResumed(object? sender, EventArgs e)
	{
		_windowStopped = false;
		if (_visible) await _model.ActivateAsync().ConfigureAwait(true);
		if (_visible && _model.IsCurrentSession && !_model.Completed) _communication?.Activate();
	}

	private void OnlineChanged()
	{
		_model.AccountChanged();
		_communication?.AccountChanged();
		RefreshModel();
		// Audio stops once the account no longer owns this session.
		if (!_model.IsCurrentSession) _audio.Stop();
	}

	private async void ReturnToReplacementAsync()
	{
		if (!_visible) return;
		_allowLeave = true;
		// finally resets the flag even if the pop throws, so later navigation is intercepted
		// again.
		try { await Navigation.PopAsync().ConfigureAwait(true); }
		finally { _allowLeave = false; }
	}

	private void ShellNavigating(object? sender, ShellNavigatingEventArgs args)
	{
		// Pushes pass through, as do navigations before arrival, allowed leaves, navigations while
		// hidden, and navigations that cannot be cancelled.
		if (args.Source == ShellNavigationSource.Push || !_navigationReady ||
			_allowLeave || !_visible || !args.CanCancel) return;
		// A pop first tries to collapse the communication panel; if that works, the pop is only
		// cancelled.
		if (args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot &&
			TableCommunicationPanel.TryCollapse(this))
		{
			args.Cancel();
			return;
		}
		// Every other case is cancelled and handed to LeaveCommand, which decides what leaving
		// means.
		args.Cancel();
		Detached(_model.LeaveCommand);
	}

	protected override bool OnBackButtonPressed()
	{
		// Same order as ShellNavigating: collapse the panel, then route through LeaveCommand
		// unless a leave is in progress.
		if (TableCommunicationPanel.TryCollapse(this)) return true;
		if (!_allowLeave)
		{
			Detached(_model.LeaveCommand);
			return true;
		}
		return base.OnBackButtonPressed();
	}

	private void BuildBoard()
	{
		for (var r = 0; r < 8; r++)
		{
			_board.RowDefinitions.Add(new(GridLength.Auto));
			_board.ColumnDefinitions.Add(new(GridLength.Auto));
		}

		// Squares are created in White-bottom order: r=0,c=0 gives "a8" and r=7,c=4 gives "e1";
		// RefreshDisplayPerspective later moves cells for Black.
		for (var r = 0; r < 8; r++)
			for (var c = 0; c < 8; c++)
			{
				var coordinate = $"{(char)('a' + c)}{8 - r}";
				var button = new Button
				{
					Text = "",
					AutomationId = "ChessSquare_" + coordinate,
					Command = _model.SquareCommand(coordinate),
					BackgroundColor = Colors.Transparent,
					BorderColor = Colors.Transparent
				};
				button.Clicked += (_, _) => _navigation.Remember(button);
				// Keep mirrored Black files, ranks and drag/drop gestures congruent
				// without relying on the user's app/keyboard language.
				button.FlowDirection = FlowDirection.LeftToRight;
				button.CornerRadius = 0;
				button.Padding = 0;
				button.MinimumHeightRequest = 0;
				button.MinimumWidthRequest = 0;
				button.FontAutoScalingEnabled = false;
				var image = new Image
				{
					Aspect = Aspect.AspectFit,
					InputTransparent = true,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				AutomationProperties.SetIsInAccessibleTree(image, false);
				// The button owns the complete square, one behavior and one label.
				AutomationProperties.SetExcludedWithChildren(image, true);
				// The image is added before the button so the button lies on top and takes all
				// input.
				var cell = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
				cell.Add(image);
				cell.Add(button);
				// The drag preview reads the image's current source, so it matches whatever piece
				// is shown at drag time.
				_pieceDrag.MakeDraggable(button, coordinate, () => _model.BeginDrag(coordinate), () => image.Source);
				_pieceDrag.MakeDropTarget(button, source => _model.CanDrop(source, coordinate), async source => await _model.DropAsync(source, coordinate).ConfigureAwait(true));
				var square = new Square(coordinate, r, c, button, image, cell);
				_squares.Add(coordinate, square);
				_navigation.Add(button, r, c);
				_board.Add(cell, c, r);
			}

		// The remembered start square is the visual top-left: a8 from White's side, h1 from
		// Black's.
		_navigation.Remember(_squares[_model.BlackPerspective ? "h1" : "a8"].Button);
	}

	private async void RequestLeaveAsync()
	{
		// The sheet closes before the store page is pushed; failures are logged because this async
		// void method has no caller to observe them.
		_sheet.Close(false);
		try { await Navigation.PushAsync(new StorePage()).ConfigureAwait(true); }
		catch (Exception exception) { AppFaultLog.Record("accessibility-lab.exit-chess-store", exception); }
	}

	private async void ShowHelp()
	{
		await DisplayAlertAsync(L.ChessTable_HelpTitle, GameControlHelp.Chess, L.ChessTable_GotIt).ConfigureAwait(true);
	}

	internal async Task GoToSquareAsync()
	{
		// The focused square is saved so cancelling the prompt returns focus there.
		var previous = _squares.Values.FirstOrDefault(HasFocus)?.Button;
		var message = L.WindowsKeyboard_GoToPrompt;
		// Re-prompts with the invalid message until the answer parses as a square, is cancelled
		// (null), or the page or session is no longer current.
		while (_visible && _model.IsCurrentSession)
		{
			var answer = await DisplayPromptAsync(L.WindowsKeyboard_GoToTitle, message, L.WindowsKeyboard_GoToAccept, L.PieceActions_Close, "e2-e4", 8, Keyboard.Text, "").ConfigureAwait(true);
			// Checked again after the await because the page may have changed while the prompt was
			// open.
			if (!_visible || !_model.IsCurrentSession) return;
			if (answer is null) { if (previous is not null) _navigation.Focus(previous); return; }
			if (GameKeyboardPolicy.ChessCoordinate(answer) is { } coordinate) { _navigation.Focus(_squares[coordinate].Button); return; }
			message = L.WindowsKeyboard_GoToInvalid;
		}
	}

	/// <summary>
	/// Mirrors the Black seat and board so each player records moves from their
	/// own perspective. The retained row/column indices still reference the
	/// logical White-bottom board for coordinate calculations and game state.
	/// </summary>
	private void RefreshDisplayPerspective()
	{
		// With an unchanged perspective, only square appearance and navigation are refreshed.
		if (_blackPerspective == _model.BlackPerspective)
		{
			foreach (var square in _squares.Values) RefreshSquare(square);
			_navigation.Refresh();
			return;
		}

		_blackPerspective = _model.BlackPerspective;
		foreach (var square in _squares.Values)
		{
			// The display cell comes from the model; the logical Row and Column stay untouched.
			var display = _model.DisplayCell(square.Coordinate);
			var displayRow = display.Row;
			var displayColumn = display.Column;
			Grid.SetRow(square.Cell, displayRow);
			Grid.SetColumn(square.Cell, displayColumn);
			_navigation.SetPosition(square.Button, displayRow, displayColumn);
		}
		_board.RefreshAutomationTree();

		// Both slots are emptied before reassigning, so neither seat view sits in two containers
		// during the swap.
		_topSeat.Content = null;
		_bottomSeat.Content = null;
		_topSeat.Content = _model.BlackPerspective ? _whiteSeat : _blackSeat;
		_bottomSeat.Content = _model.BlackPerspective ? _blackSeat : _whiteSeat;
		_navigation.Remember(_squares[_model.BlackPerspective ? "h1" : "a8"].Button);

		foreach (var square in _squares.Values) RefreshSquare(square);
		_navigation.Refresh();
	}

	private void RefreshModel()
	{
		// A stale session hides the board; the result, prompt and problem indicators are still
		// updated before returning.
		_playLayout.IsVisible = _model.IsCurrentSession;
		_status.Prompt = _model.Prompt;
		_result.Show(_model.Result);
		_finish?.Check();
		_top.SetProblem(_model.ConnectionProblem);
		if (_sheet.Social is { } social) social.IsVisible = _model.IsCurrentSession && !_model.Completed;
		if (!_model.IsCurrentSession) return;

		var chess = _online?.ChessSnapshot?.View;
		// Online uses the snapshot's turn. Otherwise FEN field two decides: "... w KQkq - 0 1"
		// gives White, and anything else, including a missing field, gives Black.
		var sideToMove = chess?.Turn ?? (_model.Fen.Split(' ').ElementAtOrDefault(1) == "w" ? "White" : "Black");
		var seats = new[] {
			(Side: "White", Seat: _whiteSeat),
			(Side: "Black", Seat: _blackSeat)
		};
		foreach (var item in seats)
		{
			var side = item.Side;
			var player = chess?.Players.FirstOrDefault(player => player.Side == side);
			var color = side == "White" ? L.Chess_White : L.Chess_Black;
			var isTurn = !_model.Completed && !_model.Preparing && side == sideToMove;
			// While preparing, a seat shows ready or awaiting acceptance; during play only the
			// side to move gets a label.
			var state = _model.Preparing ? player?.Ready == true ? L.ChessTable_Ready : L.ChessTable_AwaitAccept :
				isTurn ? L.ChessTable_TheirTurn : "";
			var identity = _model.SeatIdentity(side);
			var assigned = player is not null;
			var material = _model.Material.For(side == "White" ? ChessSide.White : ChessSide.Black);
			// Without an assigned player (always the case in practice games), the seat shows the
			// no-clock text instead of the color.
			item.Seat.Update(identity, assigned ? color : L.ChessTable_NoClock, state, isTurn, false, material.Description);
		}
		_whiteCaptured.Show(_model.Material.White);
		_blackCaptured.Show(_model.Material.Black);
		RefreshVoiceSeats();
	}

	private void RefreshVoiceSeats()
	{
		// Voice states are shown only for the current session's online players.
		var chess = _model.IsCurrentSession ? _online?.ChessSnapshot?.View : null;
		var seats = new[] {
			(Side: "White", Seat: _whiteSeat),
			(Side: "Black", Seat: _blackSeat)
		};
		foreach (var item in seats)
		{
			var player = chess?.Players.FirstOrDefault(player => player.Side == item.Side);
			// A null state clears the seat's voice text when voice is not joined or no player
			// holds the side.
			item.Seat.UpdateVoice((_communication?.Voice.Joined ?? false) && player is not null
				? _communication!.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == player.ParticipantId)?.StateText
				: null);
		}
	}

	private void RefreshSquare(Square square)
	{
		var state = _model.Squares[square.Coordinate];
		var piece = state.Piece;
		var selected = state.Selected;
		var destination = state.LegalDestination;
		var checkedKing = state.CheckedKing;
		square.Button.Text = "";
		square.Image.Source = piece is null
			? null
			: $"Marcos/Chess/{(piece.Side == ChessSide.White ? "Blanco" : "Negro")}/{piece.Kind.ToString().ToLowerInvariant()}.png";
		// Uses logical indices, so square shading stays correct when mirrored: a8 is (0+0)%2=0, a
		// light square.
		var light = (square.Row + square.Column) % 2 == 0;
		// Priority is checked king (unless selected), then last move, then selected, then plain
		// light or dark.
		square.Cell.BackgroundColor = checkedKing && !selected
			? Color.FromArgb(light ? "#F8A8A8" : "#B94A4A")
			: state.LastMove
				? Color.FromArgb(light ? "#F7D56A" : "#B99221")
				: selected ? GameStyle.Gold : light ? GameStyle.ChessLight : GameStyle.ChessDark;
		// Any highlight gets a 3-unit border; the destination color wins over the check color.
		square.Button.BorderWidth = selected || destination || checkedKing ? 3 : 0;
		square.Button.BorderColor = destination ? GameStyle.ChessMove : checkedKing ? GameStyle.Danger : GameStyle.Ink;
		SemanticProperties.SetDescription(square.Button, state.Description);
	}

	/// <summary>
	/// Board zoom must grow squares in both axes while retaining complete
	/// square targets and their square scroll viewport.
	/// </summary>
	private void ApplyBoardSize()
	{
		// 64 units of height are reserved from the page height, and a width of 900 or more counts
		// as wide.
		var size = GameViewportLayout.ChessSquareSize(_boardViewport.Width, Height - 64, Width >= 900, _largeBoard);
		// Seats match the board width up to 280: a 30-unit square gives min(280, 240) = 240.
		var seatWidth = Math.Min(280, size * 8);
		_topSeat.WidthRequest = _bottomSeat.WidthRequest = seatWidth;
		_zoom.Text = _largeBoard ? L.ChessTable_NormalBoard : L.ChessTable_ZoomBoard;
		// The large board scrolls horizontally inside the viewport; the normal board does not
		// scroll.
		_boardViewport.Orientation = _largeBoard ? ScrollOrientation.Horizontal : ScrollOrientation.Neither;
		_board.WidthRequest = size * 8;
		_board.HeightRequest = size * 8;
		foreach (var square in _squares.Values)
		{
			square.Cell.WidthRequest = size;
			square.Cell.HeightRequest = size;
			square.Button.WidthRequest = size;
			square.Button.HeightRequest = size;
			// The piece image is kept at 96% of the square so it fits inside the cell.
			square.Image.WidthRequest = size * 0.96;
			square.Image.HeightRequest = size * 0.96;
		}
	}

	private static void Detached(System.Windows.Input.ICommand? command)
	{
		// A null or non-executable command is skipped silently.
		if (command?.CanExecute(null) == true) command.Execute(null);
	}

	private static Button Command(string automation, string label, System.Windows.Input.ICommand command, bool primary = false)
	{
		// The styled button gets an empty click action, and the ICommand is assigned afterwards so
		// clicks run the command.
		var button = GameStyle.Button(label, automation, () => { }, highlighted: primary);
		button.Command = command;
		return button;
	}

	/// <summary>
	/// Used by GoToSquareAsync to find the square focused before the prompt.
	/// </summary>
	private bool HasFocus(Square square) => _navigation.IsFocused(square.Button);
}
