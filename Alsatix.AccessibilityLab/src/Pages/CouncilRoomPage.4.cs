/*
 * Builds the crocodile-teeth activity panel for the council room and posts player actions to the
 * server. The initialiser lays out ten tooth buttons around a U-shaped frame and registers a
 * snapshot handler. It then hands the cells, the arrange callback and a keyboard navigation group
 * to page fields before starting a render without awaiting it. Tapping a tooth runs ToothAsync,
 * which posts a move tied to the current activity instance and revision, then either refreshes
 * through Opening or announces an error. ChooseAsync asks for an optional reason while the main
 * sheet is suspended, then posts the chosen action and refreshes.
 */
using System.Net.Http.Json;
using Alsatix.AccessibilityLab.Services;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Client;
using Alsatix.Client.Apple;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Matchmaking.Presentation.ViewModels;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
using Colors = Microsoft.Maui.Graphics.Colors;
namespace Alsatix.AccessibilityLab.Pages;
public sealed partial class CouncilRoomPage : ContentPage
{
    #region Methods
    private Task InitialiseActivityGameControlsAsync()
    {
        CouncilSnapshot? snapshot = _model.Snapshot;
        // Builds nothing unless the snapshot lists Crocodile among its supported kinds. A null
        // snapshot, activities object or kind list makes the comparison not true, so the method
        // returns early.
        if (snapshot?.Activities?.SupportedKinds?.Contains(
                CouncilActivityKinds.Crocodile) != true)
            return Task.CompletedTask;
        VerticalStackLayout content = new() { Spacing = 12 };
        List<Action<CouncilActivitiesSnapshot>> snapshotHandlers = [];
        Grid board = new()
        {
            ColumnSpacing = 12,
            RowSpacing = 4,
            FlowDirection = UiText.IsRightToLeft
                ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
        };
        board.ColumnDefinitions.Add(new(GridLength.Star));
        board.ColumnDefinitions.Add(new(GridLength.Auto));
        board.RowDefinitions.Add(new(GridLength.Auto));
        board.RowDefinitions.Add(new(GridLength.Auto));
        // The status label spans both board columns in row 0, and the timer goes to row 1, column
        // 0.
        Label status = GameStyle.Label(L.LoungeCrocodile, 20, null, true);
        board.Add(status);
        Grid.SetColumnSpan(status, 2);
        Label timer = GameStyle.Label(L.LoungeCrocodile, 16, GameStyle.Teal, true);
        board.Add(timer, 0, 1);
        // The frame is fixed left-to-right so tooth positions are never mirrored. The surrounding
        // board follows the UI text direction.
        Grid frame = new()
        {
            FlowDirection = FlowDirection.LeftToRight,
            ColumnSpacing = 4,
            RowSpacing = 8,
        };
        // Six star columns and three auto rows hold the teeth. The reading table gives each
        // tooth's cell, running down column 0, along row 2 and up column 5. For example, index 3
        // (mark "4") sits at row 2, column 1.
        for (int column = 0; column < 6; column++)
            frame.ColumnDefinitions.Add(new(GridLength.Star));
        for (int row = 0; row < 3; row++)
            frame.RowDefinitions.Add(new(GridLength.Auto));
        (int Row, int Column)[] reading =
        [
            (0, 0), (1, 0), (2, 0), (2, 1), (2, 2),
            (2, 3), (2, 4), (2, 5), (1, 5), (0, 5)
        ]; Button[] cells = new Button[10]; Label[] marks = new Label[10];
        Image[] teeth = new Image[10]; string?[] toothArt = new string?[10];
        for (int i = 0; i < cells.Length; i++)
        {
            // The loop variable is copied so each click lambda captures its own index. Capturing i
            // directly would make every tooth post index 10.
            int index = i;
            Button cell = CouncilVisual.Button(L.LoungeCrocodile, "tooth" + i, () => ToothAsync(index));
            cell.Padding = 2; cell.MinimumHeightRequest = 62; cell.MinimumWidthRequest = 0; cell.CornerRadius = 14;
            cell.SetAppThemeColor(
                VisualElement.BackgroundColorProperty,
                Colors.Transparent, Colors.Transparent);
            cell.SetAppThemeColor(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
            cell.HandlerChanged += async (_, _) => await CouncilVisual.RaiseAsync(cell);
            Image tooth = CouncilVisual.Image(CouncilVisual.Assets.Repeated[1], 56);
            tooth.HorizontalOptions = LayoutOptions.Center; tooth.VerticalOptions = LayoutOptions.Center;
            Label mark = new()
            {
                Text = (i + 1).ToString(UiText.Culture), FontSize = 18,
                FontFamily = GameStyle.BodyFont, TextColor = GameStyle.Ink,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new(0, 0, 0, 8), InputTransparent = true
            };
            // The number mark is hidden from the accessibility tree and ignores input, so only the
            // button is read aloud and tapped.
            AutomationProperties.SetIsInAccessibleTree(mark, false);
            // The button is added last, so it is drawn on top of the tooth image and the mark and
            // receives the taps.
            Grid layers = new()
            {
                Children = { tooth, mark, cell }
            };
            cells[index] = cell;
            marks[index] = mark;
            teeth[index] = tooth;
            frame.Add(layers, reading[index].Column, reading[index].Row);
        }
        Image snake = new()
        {
            Source = CouncilVisual.Assets.SnakeSliding, HeightRequest = 62,
            Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Start,
            InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(snake, false);
        // The snake image and the remaining-count label fill columns 1 to 4 of rows 0 and 1. This
        // is the inside of the U, which the teeth leave empty.
        frame.Add(snake, 1, 0);
        Grid.SetColumnSpan(snake, 4);
        Label remaining = GameStyle.Label(L.LoungeCrocodile, 14, CouncilVisual.Cream, true);
        remaining.HorizontalTextAlignment = remaining.VerticalTextAlignment = TextAlignment.Center;
        frame.Add(remaining, 1, 1);
        Grid.SetColumnSpan(remaining, 4);
        Border jaw = new()
        {
            Content = frame,
            Padding = 8,
            StrokeThickness = 4,
            Stroke = Color.FromArgb("#8B6F47"),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 24 }
        }; jaw.Background = new LinearGradientBrush(new GradientStopCollection { new(Color.FromArgb("#3E2A1F"), 0), new(Color.FromArgb("#5A4230"), 1) }, new(0, 0), new(0, 1)); content.Add(jaw);
        // The result banner is inserted at index 0, so it appears above the jaw that was added
        // earlier.
        Border result = Info("#B87333", out Label resultText); content.Insert(0, result);
        Label last = GameStyle.Label(L.LoungeCrocodile); content.Add(last);
        Label total = GameStyle.Label(L.LoungeCrocodile, 14, GameStyle.Muted); content.Add(total);
        Label[] rows = new Label[4];
        for (int i = 0; i < rows.Length; i++)
        { rows[i] = GameStyle.Label(L.LoungeCrocodile); content.Add(rows[i]); }
        bool autoJoin = false;
        Button join = CouncilVisual.Button(L.LoungeGame_Join, "#B87333", JoinAsync, true); content.Add(join);
        Button leave = CouncilVisual.Button(L.LoungeCrocodilePanel_CancelRegistration, "#8B2F38", LeaveAsync);
        content.Add(leave);
        Button begin = CouncilVisual.Button(L.LoungeGame_Begin, "#2F7D57", BeginAsync, true); content.Add(begin);
        Button start = CouncilVisual.Button(L.LoungeGame_Open, "#A85C28", StartAsync, true); content.Add(start);
        Button stop = CouncilVisual.Button(L.LoungeCrocodilePanel_StopAll, "#6E3B1E", StopAllAsync); content.Add(stop);
        content.Add(Framed(CouncilVisual.Button(L.LoungeGame_Rules, "#3F7F9D", RulesAsync)));
        string? layoutKey = null; long generation = 0; (Guid Instance, int Tooth)? shownMove = null;
        snapshotHandlers.Add(Render);
        RenderRoom(L.LoungeCrocodilePanel_Title, content, snapshotHandlers, board);
        _activityGameSheet = true;
        // The generation is read after RenderRoom, so it holds the sheet generation that belongs
        // to this rendered sheet.
        generation = _sheetGeneration;
        _arrangeActivityGame = ArrangeTeeth;
        _activityCells = cells;
        _activityNavigation = new GameNavigationGroup(RestoreFocus);
        // Each cell is registered with its grid row and column from the reading table, so
        // directional navigation follows the on-screen layout.
        for (int index = 0; index < cells.Length; index++)
            _activityNavigation.Add(cells[index], reading[index].Row, reading[index].Column);
        _ = RenderAsync();
        return Task.CompletedTask;
    }
    private static async Task RaiseAsync(VisualElement element)
    {
        // Builds a temporary toolbar item named after the element's accessible name. Its enabled
        // state requires the element to be both enabled and visible. The item is activated through
        // IMenuItemController, and awaiting a completed task means the method finishes
        // synchronously.
        ToolbarItem item = new() { Text = AutomationProperties.GetName(element) };
        item.IsEnabled = element.IsEnabled && element.IsVisible;
        ((IMenuItemController)item).Activate();
        await Task.CompletedTask;
    }
    private async Task ToothAsync(int index)
    {
        VisualElement? tooth = null;
        if (_model.Snapshot?.Activities is { } activities)
        {
            // The move carries the instance id and revision, and the revision also appears in the
            // URL. For room "ABCD", revision 7 and index 2, the move posts to
            // activities/crocodile/ABCD/7/tooth.
            ToothMove move = new(activities.InstanceId, activities.Revision, index);
            string url = "activities/crocodile/" + _model.Snapshot.RoomCode +
                "/" + activities.Revision + "/tooth";
            string? error;
            // Any non-success status maps to the tooth-move message. Network failures and
            // cancellations map to the server-unavailable message instead.
            try { error = (await _model.Http.PostAsJsonAsync(url, move)).IsSuccessStatusCode ? null : L.LoungeCrocodileToothMoveRequired; }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException) { error = L.SystemLanguage_ServerUnavailable; }
            // A refresh happens only when the post succeeded and this page is still current.
            // Errors are announced through the screen reader whether or not the page is current.
            if (error == null && MainPage?.CurrentPage == this) Opening(sender: tooth);
            else if (error != null) SemanticScreenReader.Default.Announce(error);
        }
    }
    private async Task ChooseAsync(string action, string title, string text, string accept)
    {
        Frame sheet = SuspendMainSheet();
        string? reason;
        // The finally block resumes the main sheet even if the dialog throws.
        try { reason = await AccessibilityDialogs.PostCloseReasonAsync(CurrentPage!, title, text, accept); }
        finally { ResumeMainSheet(sheet); }
        // If the user has navigated away while the dialog was open, nothing is posted.
        if (MainPage?.CurrentPage != this)
            return;
        string url = null!;
        // When there is no activities snapshot, the url stays null, the post is skipped, and
        // Opening still runs. Example: action "stop", revision 3 and reason "too late" give
        // .../3/stop?reason=too%20late.
        if (_model.Snapshot?.Activities is { } activities)
            url = "activities/crocodile/" + _model.Snapshot.RoomCode + "/" +
                activities.Revision + "/" + action +
                (reason == null ? "" : "?reason=" + Uri.EscapeDataString(reason));
        // The response status is ignored, and network failures or cancellations are swallowed so
        // the refresh below always runs.
        try { if (url != null) _ = await _model.Http.PostAsync(url, content: null); }
        catch (Exception exception) when (exception is HttpRequestException
            or TaskCanceledException) { }
        Opening();
    }
    #endregion
}
