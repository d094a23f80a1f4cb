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
	private sealed class ChessBoardGrid : Grid
	{
		public void RefreshAutomationTree()
		{
			InvalidateMeasure();
		}
	}

	private sealed record Square(
		string Coordinate,
		int Row,
		int Column,
		Button Button,
		Image Image,
		Grid Cell);

	private sealed class AnyVisible : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
			values.Any(value => value is true);

		public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture) =>
			throw new NotSupportedException();
	}

	private readonly ChessViewModel _model;
	private readonly PlatformSession? _online;
	private readonly TableVoiceService _voiceService;
	private readonly TableCommunicationViewModel? _communication;
	private readonly TableTopBar _top = new();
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
	private bool? _blackPerspective;
	private readonly GameNavigationGroup _navigation;
	private readonly LabAnnouncements _announcements;
	private readonly TableSoundPlayer _audio;
	private bool _windowStopped;
	private readonly TableStatusLine _status = new();
	private readonly TableResultCard _result = new();
	private readonly Label _lastMove = GameStyle.WrappedSupport(L.ChessTable_LastMove);
	private readonly Picker _mode;
	private readonly Button _resign;
	private readonly Button _claim;
	private readonly Button _retry;
	private readonly Button _agreement;
	private bool _largeBoard;
	private bool _allowLeave;
	private bool _visible;
	private bool _navigationReady;

	public ChessLabPage() : this(mode: ChessTrainingMode.Practice) { }
	public ChessLabPage(ChessTrainingMode mode) : this(onlineSession: null, mode) { }

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		_visible = true;
		_windowStopped = false;
		OnlineServices.Current.Changed += OnlineChanged;
		if (Shell.Current is { } shell) shell.Navigating += ShellNavigating;
		if (Window is { } window)
		{
			_voiceWindow = window;
			window.Stopped += WindowStopped;
			window.Resumed += WindowResumed;
		}
		await _audio.Sounds.PrepareAsync().ConfigureAwait(true);
		if (!_visible || _windowStopped) return;
		await _model.ActivateAsync().ConfigureAwait(true);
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
		_ = _communication?.DeactivateAsync();
		base.OnDisappearing();
	}

	protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
	{
		base.OnNavigatedFrom(args);
		if (!Navigation.NavigationStack.Contains(this)) _audio.Dispose();
		if (_voiceService is not null && !Navigation.NavigationStack.Contains(this)) await _voiceService.DisposeAsync().ConfigureAwait(true);
	}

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
		if (!_model.IsCurrentSession) _audio.Stop();
	}

	private async void ReturnToReplacementAsync()
	{
		if (!_visible) return;
		_allowLeave = true;
		try { await Navigation.PopAsync().ConfigureAwait(true); }
		finally { _allowLeave = false; }
	}

	private void ShellNavigating(object? sender, ShellNavigatingEventArgs args)
	{
		if (args.Source == ShellNavigationSource.Push || !_navigationReady ||
			_allowLeave || !_visible || !args.CanCancel) return;
		if (args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot &&
			TableCommunicationPanel.TryCollapse(this))
		{
			args.Cancel();
			return;
		}
		args.Cancel();
		Detached(_model.LeaveCommand);
	}

	protected override bool OnBackButtonPressed()
	{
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
				var cell = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
				cell.Add(image);
				cell.Add(button);
				_pieceDrag.Attach(button, coordinate, () => _model.BeginDrag(coordinate), () => image.Source);
				_pieceDrag.Attach(button, source => _model.CanDrop(source, coordinate), async source => await _model.DropAsync(source, coordinate).ConfigureAwait(true));
				var square = new Square(coordinate, r, c, button, image, cell);
				_squares.Add(coordinate, square);
				_navigation.Add(button, r, c);
				_board.Add(cell, c, r);
			}

		_navigation.Remember(_squares[_model.BlackPerspective ? "h1" : "a8"].Button);
	}

	private async void RequestLeaveAsync()
	{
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
		var previous = _squares.Values.FirstOrDefault(HasFocus)?.Button;
		var message = L.WindowsKeyboard_GoToPrompt;
		while (_visible && _model.IsCurrentSession)
		{
			var answer = await DisplayPromptAsync(L.WindowsKeyboard_GoToTitle, message, L.WindowsKeyboard_GoToAccept, L.PieceActions_Close, "e2-e4", 8, Keyboard.Text, "").ConfigureAwait(true);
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
		if (_blackPerspective == _model.BlackPerspective)
		{
			foreach (var square in _squares.Values) RefreshSquare(square);
			_navigation.Refresh();
			return;
		}

		_blackPerspective = _model.BlackPerspective;
		foreach (var square in _squares.Values)
		{
			var display = _model.DisplayCell(square.Coordinate);
			var displayRow = display.Row;
			var displayColumn = display.Column;
			Grid.SetRow(square.Cell, displayRow);
			Grid.SetColumn(square.Cell, displayColumn);
			_navigation.SetPosition(square.Button, displayRow, displayColumn);
		}
		_board.RefreshAutomationTree();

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
		_playLayout.IsVisible = _model.IsCurrentSession;
		_status.Prompt = _model.Prompt;
		_result.Completed(_model.Result);
		_finish?.Refresh();
		_top.SetProblem(_model.ConnectionProblem);
		if (_sheet.Social is { } social) social.IsVisible = _model.IsCurrentSession && !_model.Completed;
		if (!_model.IsCurrentSession) return;

		var chess = _online?.ChessSnapshot?.View;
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
			var state = _model.Preparing ? player?.Ready == true ? L.ChessTable_Ready : L.ChessTable_AwaitAccept :
				isTurn ? L.ChessTable_TheirTurn : "";
			var identity = _model.SeatIdentity(side);
			var assigned = player is not null;
			var material = _model.Material.For(side == "White" ? ChessSide.White : ChessSide.Black);
			item.Seat.Update(identity, assigned ? color : L.ChessTable_NoClock, state, isTurn, false, material.Description);
		}
		_whiteCaptured.Update(_model.Material.White);
		_blackCaptured.Update(_model.Material.Black);
		RefreshVoiceSeats();
	}

	private void RefreshVoiceSeats()
	{
		var chess = _model.IsCurrentSession ? _online?.ChessSnapshot?.View : null;
		var seats = new[] {
			(Side: "White", Seat: _whiteSeat),
			(Side: "Black", Seat: _blackSeat)
		};
		foreach (var item in seats)
		{
			var player = chess?.Players.FirstOrDefault(player => player.Side == item.Side);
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
		var light = (square.Row + square.Column) % 2 == 0;
		square.Cell.BackgroundColor = checkedKing && !selected
			? Color.FromArgb(light ? "#F8A8A8" : "#B94A4A")
			: state.LastMove
				? Color.FromArgb(light ? "#F7D56A" : "#B99221")
				: selected ? GameStyle.Gold : light ? GameStyle.ChessLight : GameStyle.ChessDark;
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
		var size = GameViewportLayout.ChessSquareSize(_boardViewport.Width, Height - 64, Width >= 900, _largeBoard);
		var seatWidth = Math.Min(280, size * 8);
		_topSeat.WidthRequest = _bottomSeat.WidthRequest = seatWidth;
		_zoom.Text = _largeBoard ? L.ChessTable_NormalBoard : L.ChessTable_ZoomBoard;
		_boardViewport.Orientation = _largeBoard ? ScrollOrientation.Horizontal : ScrollOrientation.Neither;
		_board.WidthRequest = size * 8;
		_board.HeightRequest = size * 8;
		foreach (var square in _squares.Values)
		{
			square.Cell.WidthRequest = size;
			square.Cell.HeightRequest = size;
			square.Button.WidthRequest = size;
			square.Button.HeightRequest = size;
			square.Image.WidthRequest = size * 0.96;
			square.Image.HeightRequest = size * 0.96;
		}
	}

	private static void Detached(System.Windows.Input.ICommand? command)
	{
		if (command?.CanExecute(null) == true) command.Execute(null);
	}

	private static Button Command(string automation, string label, System.Windows.Input.ICommand command, bool primary = false)
	{
		var button = GameStyle.Button(automation, label, () => { }, primary);
		button.Command = command;
		return button;
	}

	private bool HasFocus(Square square) => _navigation.IsFocused(square.Button);
}
