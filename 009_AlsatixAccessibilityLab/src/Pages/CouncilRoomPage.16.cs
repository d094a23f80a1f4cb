using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Chess;
using Alsatix.Contracts;
using Alsatix.Farkle;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;
public sealed partial class CouncilRoomPage : ContentPage
{
    Task UpdateActivityGameAsync()
    {
        if (_model.Snapshot?.Activities?.SupportedKinds is not { } supported ||
            !supported.Contains(CouncilActivityKinds.TicTacToe))
        {
            return Task.CompletedTask;
        }

        VerticalStackLayout content = new() { Spacing = 12 };
        List<Action<CouncilActivitiesSnapshot>> refreshers = [];
        VerticalStackLayout information = new()
        {
            Spacing = 8,
            FlowDirection = UiText.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
        };
        Label status = GameStyle.Label(L.LoungeTicTacToePanel_Status, 21, bold: true);
        information.Add(status);
        Label timer = GameStyle.Label(L.LoungeTicTacToePanel_Timer, 17, GameStyle.Teal, true);
        information.Add(timer);
        Label organizer = GameStyle.Label(L.LoungeTicTacToePanel_Organizer, 14, GameStyle.Muted);
        information.Add(organizer);
        Grid slots = new()
        {
            FlowDirection = FlowDirection.LeftToRight,
            ColumnSpacing = 10,
            ColumnDefinitions = { new(GridLength.Star), new(GridLength.Star) }
        };
        Button[] playerButtons = new Button[2];
        for (int slot = 0; slot < 2; slot++)
        {
            int seat = slot;
            Button button = CouncilVisual.Action(L.LoungeTicTacToePanel_PlayerRole, "card" + slot, async () =>
                await AssignSeatAsync(seat));
            button.FlowDirection = UiText.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            playerButtons[slot] = button;
            slots.Add(button, slot, 0);
        }
        Grid board = new()
        {
            FlowDirection = FlowDirection.LeftToRight,
            RowSpacing = 8,
            ColumnSpacing = 8,
            VerticalOptions = LayoutOptions.Start,
            ColumnDefinitions = { new(GridLength.Star), new(GridLength.Star), new(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        Button[] cells = new Button[9];
        Label[] marks = new Label[9];
        Image[] symbols = new Image[9];
        int[] shown = new int[9];
        (Guid GameId, int? NextNumber)? shownMove = null;
        for (int index = 0; index < 9; index++)
        {
            int cell = index;
            Button button = CouncilVisual.Action(L.LoungeTicTacToePanel_Cell, "cell_" + index, async () =>
                await ActivateAsync(cell));
            button.FontSize = 28;
            button.FontFamily = GameVocal.Symbols;
            button.Padding = 8;
            button.MinimumHeightRequest = 64;
            button.CornerRadius = 16;
            button.HandlerChanged += (_, _) => AnimateAsync(button);
            Label symbol = GameStyle.Label(L.LoungeTicTacToePanel_EmptyCell, 28, bold: true);
            symbol.HorizontalTextAlignment = TextAlignment.Center;
            symbol.VerticalTextAlignment = TextAlignment.Center;
            symbol.InputTransparent = true;
            AutomationProperties.SetIsInAccessibleTree(symbol, false);
            Image symbolImage = CouncilVisual.Image(GameStyle.TicTacToeX, 42);
            symbolImage.HorizontalOptions = LayoutOptions.Center;
            symbolImage.VerticalOptions = LayoutOptions.Center;
            symbolImage.IsVisible = false;
            Grid layer = new();
            layer.Add(button);
            layer.Add(symbol);
            layer.Add(symbolImage);
            cells[index] = button;
            marks[index] = symbol;
            symbols[index] = symbolImage;
            board.Add(layer, cell % 3, cell / 3);
        }
        Grid stage = new()
        {
            FlowDirection = FlowDirection.LeftToRight,
            ColumnSpacing = 16,
            RowSpacing = 12,
            ColumnDefinitions = { new(GridLength.Star), new(new GridLength(0)) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        stage.Add(information, 0, 0);
        stage.Add(board, 0, 1);
        content.Add(stage);
        content.Add(slots);
        Label resultText;
        Grid result = Panel(GameStyle.Green, out resultText);
        content.Insert(0, result);
        Button join = CouncilVisual.Action(L.LoungeGame_Join, "tick", async () =>
            await BeginActionAsync(L.LoungeGame_Join, L.LoungeGame_JoinConfirm, L.LoungeGame_Join, async () => await _model.InvokeActivityAsync(new(CouncilActivityKinds.TicTacToe, CouncilActivityActions.Join)), false), highlighted: true);
        content.Add(join);
        Button leave = CouncilVisual.Action(L.LoungeTicTacToePanel_CancelRegistration, "back", WithdrawActivityAsync);
        content.Add(leave);
        Button begin = CouncilVisual.Action(L.LoungeGame_Begin, "play", BeginAsync, highlighted: true);
        content.Add(begin);
        Button start = CouncilVisual.Action(L.LoungeGame_Open, "menu", async () => await ActiveGameAsync(), highlighted: true);
        content.Add(start);
        Button stop = CouncilVisual.Action(L.LoungeTicTacToePanel_StopAll, "stop", StopAsync);
        content.Add(stop);
        content.Add(Panel(CouncilVisual.Action(L.LoungeGame_Rules, "help", RulesAsync)));
        refreshers.Add(Snapshot => Update(slots, status, timer, organizer, result, resultText, begin, join, leave, start, stop, playerButtons, Snapshot, cells, marks, symbols, shown, ref shownMove));
        Show(L.LoungeTicTacToePanel_Title, content, refreshers);
        _activityGameSheet = true;
        _arrangeActivityGame = ApplyActivityLayout;
        ApplyActivityLayout();
        _activityCells = cells;
        _activityNavigation = new(UpdateActivityFocus);
        for (int index = 0; index < cells.Length; index++)
        {
            _activityNavigation.Add(cells[index], index / 3, index % 3);
        }
        return Task.CompletedTask;
    }
    static async Task AnimateAsync(VisualElement mark)
    {
        mark.Scale = .35;
        await mark.ScaleToAsync(1, 220, Easing.SpringOut);
    }
    async Task ActivateAsync(int cell)
    {
        if (_model.Snapshot?.Activities?.TicTacToe is not { } game)
        {
            await OpenActivitiesAsync();
            return;
        }
        if (!await BeginRoundAsync(game))
        {
            return;
        }
        switch (game.Phase)
        {
            case CouncilTicTacToePhase.Registration:
                await JoinActivityAsync();
                break;
            case CouncilTicTacToePhase.Playing when game.CurrentPlayerId is { } owner &&
                                                  game.Players.FirstOrDefault(player =>
                                                      player.OwnerId == owner) is { } player:
                await _model.InvokeActivityAsync(new(CouncilActivityKinds.TicTacToe, CouncilActivityActions.Move, game.Id, Slot: cell, Value: $"{player.Number:00}"));
                break;
        }
    }
    Task AssignSeatAsync(int slot)
    {
        if (_model.Snapshot?.Activities?.TicTacToe is null)
        {
            return Task.CompletedTask;
        }
        return _model.InvokeActivityAsync(new(CouncilActivityKinds.TicTacToe, CouncilActivityActions.Seat, Slot: slot));
    }
    Task BeginActionAsync(string action, string title, string text, string accept)
    {
        return BeginActionAsync(title, text, accept, () => _model.InvokeActivityAsync(new(CouncilActivityKinds.TicTacToe, action)), true);
    }
    Task BeginAsync()
    {
        return BeginActionAsync(CouncilActivityActions.Begin, L.LoungeTicTacToePanel_BeginTitle, L.LoungeTicTacToePanel_BeginConfirm, L.LoungeTicTacToePanel_Begin);
    }
    Task StopAsync()
    {
        return BeginActionAsync(CouncilActivityActions.Stop, L.LoungeTicTacToePanel_CancelTitle, L.LoungeTicTacToePanel_CancelConfirm, L.LoungeTicTacToePanel_CancelGame);
    }
    Task WithdrawActivityAsync()
    {
        if (_model.Snapshot?.Activities?.TicTacToe is not { } game)
        {
            return Task.CompletedTask;
        }
        if (game.Phase == CouncilTicTacToePhase.Playing)
        {
            return BeginActionAsync(CouncilActivityActions.Withdraw, L.LoungeTicTacToePanel_WithdrawTitle, L.LoungeTicTacToePanel_WithdrawConfirm, L.LoungeTicTacToePanel_Withdraw);
        }
        return SendActivityAsync(new(CouncilActivityKinds.TicTacToe, CouncilActivityActions.Withdraw, game.Id), null);
    }
    bool IsShown()
    {
        return _visible;
    }
    void ShowStatus(string text)
    {
        _status.Text = text;
        _status.IsVisible = true;
        SemanticScreenReader.Default.Announce(text);
    }
    void OnRefreshRequested(object? sender, EventArgs e)
    {
        Refresh();
    }
    void ShowStatusLater(string text)
    {
        MainThread.BeginInvokeOnMainThread(() => ShowStatus(text));
    }
    Task ReturnToCouncilAsync()
    {
        return LabShell.ReturnToCouncilAsync(this);
    }
    void RenderLater()
    {
        MainThread.BeginInvokeOnMainThread(Render);
    }
    Task MuteAsync()
    {
        return _voice?.SetMicrophoneAsync(false) ?? Task.CompletedTask;
    }
    void OnArrangeRequested()
    {
        Arrange();
    }
    void OnStyleChanged(object? sender, EventArgs e)
    {
        ApplyStyle();
    }
    Task ConfirmLeaveAsync()
    {
        return LeaveAsync(true);
    }
    void OnChatScrolled(object? sender, ScrolledEventArgs e)
    {
        _nearBottom = _chat.ContentSize.Height - _chat.ScrollY - _chat.Height < 90;
        if (_nearBottom)
        {
            _latest.IsVisible = false;
        }
    }
    void OnChatSizeChanged(object? sender, EventArgs e)
    {
        _chatAnchor.MinimumHeightRequest = Math.Max(0, _chat.Height);
        if (_visible && _nearBottom)
        {
            ScrollToLatest();
        }
    }
    void OnChatContentSizeChanged(object? sender, EventArgs e)
    {
        if (_visible && _nearBottom)
        {
            ScrollToLatest();
        }
    }
    void OnComposeFocused(object? sender, FocusEventArgs e)
    {
        UpdateComposeLayout();
    }
    void OnComposeUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateComposeLayout();
    }
    void OnComposeTextChanged(object? sender, TextChangedEventArgs e)
    {
        int length = e.NewTextValue?.Length ?? 0;
        _composeCount.IsVisible = length >= 800;
        _composeCount.Text = string.Create(UiText.Culture, $"{length}/{1000}");
    }
    void OnComposeHandlerChanged(object? sender, EventArgs e)
    {
#if WINDOWS
        if (_compose.Handler?.PlatformView is not Microsoft.UI.Xaml.Controls.TextBox box)
        {
            return;
        }
        box.PreviewKeyDown += OnComposeKeyDown;
#endif
    }
    void OnSoundRequested(GameSound sound)
    {
        NoteSound(sound);
        if (sound == GameSound.ChatMessage && IsChatMuted())
        {
            return;
        }
        if (_visible && _rewardForeground)
        {
            SocialSoundSession.Play(sound, () => CanPlaySound(sound));
        }
    }
    void PlayChatSoundLater()
    {
        MainThread.BeginInvokeOnMainThread(PlayChatSound);
    }
    void PlayChatSound()
    {
        if (_visible && _rewardForeground)
        {
            _chatSound.Play();
        }
    }
    void OnCommand(CouncilCommand command)
    {
        MainThread.BeginInvokeOnMainThread(() => ApplyCommand(command));
    }
    void OnNotice(string text)
    {
        MainThread.BeginInvokeOnMainThread(() => ShowNotice(text));
    }
    void OnWarning(string text)
    {
        MainThread.BeginInvokeOnMainThread(() => ShowWarning(text));
    }
    void OnClosed(string text)
    {
        MainThread.BeginInvokeOnMainThread(() => CloseWithMessage(text));
    }
    void OnSeatInvite(CouncilSeatInvite invite, bool ended)
    {
        MainThread.BeginInvokeOnMainThread(() => ShowSeatInvite(invite, ended));
    }
    bool IsViewer(CouncilMember member)
    {
        return member.PlayerId == _model.Snapshot!.ViewerId;
    }
}
