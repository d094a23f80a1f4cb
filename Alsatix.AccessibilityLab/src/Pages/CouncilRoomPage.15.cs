/*
 * Builds two council-room sheets for the sealed-coin surprise activity: a live board and an
 * owner-only setup form. The board builder lays out status labels, twelve choice buttons and
 * action buttons, then registers a snapshot hook that rewrites them on each update. It also
 * records the buttons in page fields and builds a navigation group over them. The setup form
 * collects a box count and a gift and quantity for each box, and hands the resulting boxes to the
 * model's start command. Its back button calls the board builder again.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Returns at once, building nothing, unless the current snapshot lists sealed-coin among its
    /// supported activity kinds. Controls are created once, and the hook added below changes only
    /// their text and visibility on later snapshots.
    /// </summary>
    Task Surprises()
    {
        if (_model.Snapshot is not { Activities.SupportedKinds: { } kinds } ||
            !kinds.Contains(CouncilActivities.SealedCoin))
            return Task.CompletedTask;
        var content = new VerticalStackLayout { Spacing = 12 };
        var hooks = new List<Action<CouncilActivitiesSnapshot>>();
        // The header follows the UI language's direction. Status spans both columns of row 0, and
        // the timer sits below it in column 0.
        var header = new Grid
        {
            ColumnSpacing = 12,
            RowSpacing = 4,
            FlowDirection = UiText.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };

        var status = GameStyle.Label("", 20, bold: true);
        var timer = GameStyle.Label("", 15, GameStyle.Teal);
        header.Add(status);
        Grid.SetColumnSpan(status, 2);
        header.Add(timer, 0, 1);
        var hint = GameStyle.Label("", 15, GameStyle.Muted);
        content.Add(hint);
        var proposal = GameStyle.Label("", 16, GameStyle.Teal, true);
        content.Add(proposal);

        // The board always flows right to left, whatever the UI language, so grid column 0 is
        // drawn on the right.
        var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10, FlowDirection = FlowDirection.RightToLeft };
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        var buttons = new Button[12];
        for (var index = 0; index < buttons.Length; index++)
        {
            // Each lambda captures its own copy of the index, so each button sends its own
            // position to ChooseCommand.
            var choice = index;
            buttons[index] = CouncilVisual.Button("", $"{GameIds.CouncilSurpriseBoxButton}{index}",
                () => _model.ChooseCommand.ExecuteAsync(choice));
            buttons[index].MinimumHeightRequest = 90;
            buttons[index].FontSize = 16;
            buttons[index].Padding = 12;
            // A row is added on every even index, which gives six rows of two buttons. For
            // example, index 5 goes to column 1, row 2.
            if (index % 2 == 0) grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            grid.Add(buttons[index], index % 2, index / 2);
        }
        content.Add(grid);
        var queue = GameStyle.Label("", 15);
        content.Add(queue);
        var ending = Frame("", out var endingText);
        // The ending frame is inserted at the top of the content, ahead of the hint that was added
        // first.
        content.Insert(0, ending);
        var join = CouncilVisual.Button(L.LoungeSurprisePanel_Join, GameIds.CouncilSurpriseJoinButton, () => _model.JoinSurpriseCommand.ExecuteAsync(null), primary: true);
        content.Add(join);
        var leave = CouncilVisual.Button(L.LoungeSurprisePanel_Leave, GameIds.CouncilSurpriseLeaveButton, () => _model.LeaveSurpriseCommand.ExecuteAsync(null));
        content.Add(leave);
        var setup = CouncilVisual.Button(L.LoungeSurprisePanel_New, GameIds.CouncilSurpriseSetupButton, ConfigureSurprise, true);
        content.Add(setup);
        var stop = CouncilVisual.Button(L.LoungeSurprisePanel_Stop, GameIds.CouncilSurpriseStopButton, () => _model.StopSurpriseCommand.ExecuteAsync(null));
        content.Add(stop);
        content.Add(Frame(CouncilVisual.Button(L.LoungeGame_Rules, GameIds.CouncilSurpriseRulesButton, () => _model.ToggleRulesCommand.ExecuteAsync(null))));

        // These two values remember what the button labels were last built from, so the twelve
        // buttons are relabelled only when the layout or the page's sheet generation changes.
        int? lastLayout = null;
        var sheetGeneration = 0;
        hooks.Add(snap =>
        {
            var stage = snap.Surprise;
            // A snapshot without a surprise stage leaves every control as it was.
            if (stage is null) return;
            status.Text = UiEnums.SurpriseStage(stage.Status);
            timer.Text = L.LoungeSurprisePanel_Timer($"{stage.TimerRemainingSeconds}/{stage.TimerLimitSeconds}");
            // A pending claim takes priority. Otherwise a seat from 1 to 3 shows the organizer
            // prompt, and any other seat shows the waiting text.
            hint.Text = stage.IsAwaitingClaim ? L.LoungeSurprisePanel_Claim(stage.ClaimedPlayerName) :
                stage is { Seat: >= 1 and <= 3 } ? L.LoungeSurprisePanel_Organizer(stage.AwaitingPlayerName) :
                L.LoungeSurprisePanel_Waiting;
            proposal.Text = UiEnums.SurpriseProposal(stage.PresentedGift);
            // A layout applies only while the sealed gift is presented and the seat is 1 to 3. A
            // missing proposed layout then counts as 0. In every other case the layout is null, so
            // the spoken labels carry no cell text.
            var layout = stage.PresentedGift?.Id == (int)GameCouncilGiftIdentity.Sealed && stage.Seat is 1 or 2 or 3
                ? stage.ProposedLayout ?? 0
                : (int?)null;
            if (layout != lastLayout || sheetGeneration != _sheetGeneration)
                for (var index = 0; index < buttons.Length; index++)
                {
                    var label = layout is null ? UiText.LoungeSurprisePanel_Choose(index + 1, "") : UiText.LoungeSurprisePanel_Choose(index + 1,
                        UiEnums.TicTacToeLabel((int)layout.Value, index));
                    // The visible text is only the candy number. The screen-reader speech set next
                    // adds the cell label from the layout when one applies.
                    buttons[index].Text = L.LoungeSurprisePanel_NumberedCandy(index + 1);
                    buttons[index].SetLocalizedSpeech(label);
                }
            lastLayout = layout;
            sheetGeneration = _sheetGeneration;
            queue.Text = L.LoungeSurprisePanel_Queue(stage.QueueLength);
            // The ending frame shows only once the stage reports a completed gift, and its text is
            // rewritten each time it does.
            ending.IsVisible = stage.Completed is not null;
            if (stage.Completed is { } completed)
                endingText.Text = L.LoungeSurprisePanel_Keeps(UiEnums.TicTacToeGift((int)completed));
            // Join and leave are mutually exclusive, depending on whether the viewer is waiting.
            // Setup and stop are shown only to the owner.
            var isWaiter = stage.IsWaiting;
            join.IsVisible = !isWaiter;
            leave.IsVisible = isWaiter;
            setup.IsVisible = stage.IsOwner;
            stop.IsVisible = stage.IsOwner;
        });
        Navigate(L.LoungeSurprisePanel_Title, content, hooks, header);
        _activityGameSheet = true;
        // This is set after Navigate so that later hook runs compare against the generation in
        // effect when this sheet was shown.
        sheetGeneration = _sheetGeneration;
        _arrangeActivityGame = arrangeActivityGame;
        _activityCells = buttons;
        _activityNavigation = new GameNavigationGroup(arrangeActivityGame);
        for (var index = 0; index < buttons.Length; index++)
            _activityNavigation.Add(buttons[index], index / 2, 1 - index % 2);
        RefreshActivityGame();
        return Task.CompletedTask;

        // The board grid is shown only when the window's root page and this page are visible, the
        // navigation collection is active, and the activity sheet flag is set. Navigation is
        // arranged whenever the tab is active and cleared otherwise.
        void arrangeActivityGame()
        {
            var loaded = Window is { Page: { } rootPage } && GamePage.ElementIsVisible(rootPage);
            var visible = loaded && GamePage.ElementIsVisible(this);
            var tabActive = visible && _activityNavigation?.Collection.IsActive == true;
            var active = _activityGameSheet && tabActive;
            grid.IsVisible = active;
            if (tabActive) GamePage.ArrangeNavigation(_activityNavigation!);
            else GamePage.ClearNavigation(_activityNavigation);
        }
    }

    Task ConfigureSurprise()
    {
        // Only an activity manager with progress data in the snapshot gets the setup form. In
        // every other case nothing is built.
        if (!ActivityManager) return Task.CompletedTask;
        if (_model.Snapshot?.Progress is not { } progress) return Task.CompletedTask;
        var content = new VerticalStackLayout { Spacing = 12 };
        var hooks = new List<Action<CouncilActivitiesSnapshot>>();
        content.Add(GameStyle.Label(L.LoungeSurprisePanel_SetupRules, 15, GameStyle.Muted));
        // Only gifts with a positive count are offered. When none are left, a notice is shown, but
        // boxes can still be left empty.
        var available = progress.Bag.Where(gift => gift.Count > 0).ToArray();
        if (available.Length == 0)
            content.Add(GameStyle.Label(L.LoungeSurprisePanel_NoGifts, 16));
        var count = new Picker
        {
            Title = L.LoungeSurprisePanel_BoxCount,
            ItemsSource = Enumerable.Range(3, 10).Select(value => $"{value}").ToArray(),
            SelectedIndex = 0,
            AutomationId = GameIds.CouncilSurpriseCountPicker
        };
        content.Add(count);
        var rows = new List<(View Frame, Picker Gift, Entry Quantity)>();
        // All twelve box rows are always built. Rows past the chosen count are only hidden, so
        // earlier choices survive changes to the count.
        for (var no = 0; no < 12; no++)
        {
            var boxNo = no + 1;
            var box = new VerticalStackLayout { Spacing = 6 };
            box.Add(GameStyle.SectionTitle(L.LoungeSurprisePanel_BoxTitle(boxNo), 22));
            var gift = new Picker
            {
                Title = L.LoungeSurprisePanel_Gift,
                ItemsSource = new[] { L.LoungeSurprisePanel_Empty }.Concat(available.Select(item =>
                    $"{UiEnums.CouncilGift(item.GiftId ?? Guid.Empty)}, {item.Count}")).ToArray(),
                SelectedIndex = 0,
                AutomationId = $"{GameIds.CouncilSurpriseGiftPicker}{no}"
            };
            SemanticProperties.SetDescription(gift, L.LoungeSurprisePanel_GiftSpeech(boxNo));
            box.Add(gift);
            var quantity = new Entry
            {
                Text = "1",
                Keyboard = Keyboard.Numeric,
                MaxLength = 2,
                Placeholder = L.LoungeSurprisePanel_Quantity,
                IsVisible = false,
                AutomationId = $"{GameIds.CouncilSurpriseQuantityEntry}{no}"
            };
            SemanticProperties.SetDescription(quantity, L.LoungeSurprisePanel_QuantitySpeech(boxNo));
            box.Add(quantity);
            // The quantity field shows only once a real gift is chosen.
            gift.SelectedIndexChanged += (_, _) => quantity.IsVisible = gift.SelectedIndex > 0;
            quantity.TextChanged += (_, _) =>
            {
                var original = quantity.Text;
                // Keeps at most two ASCII digits. Writing the filtered text raises TextChanged
                // again, but the result is unchanged, so the loop stops.
                quantity.Text = new string((original ?? "").Where(char.IsAsciiDigit).Take(2).ToArray());
            };
            var frame = GameStyle.Surface(box, null, 12);
            // With SelectedIndex 2, count is 5 and rows 0 to 4 are visible.
            frame.IsVisible = no < count.SelectedIndex + 3;
            content.Add(frame);
            rows.Add((frame, gift, quantity));
        }
        var explanation = GameStyle.Label("", 15, GameStyle.Teal);
        content.Add(explanation);
        var start = CouncilVisual.Button(L.LoungeSurprisePanel_ReserveStart, GameIds.CouncilSurpriseStartButton,
            () =>
            {
                // Nothing is sent while the picker has no selection.
                if (count.SelectedIndex < 0) return Task.CompletedTask;
                var boxes = rows.Take(count.SelectedIndex + 3).Select(row =>
                {
                    // An empty box is sent as one sealed gift.
                    if (row.Gift.SelectedIndex == 0)
                        return CouncilClient.SurpriseBox(CouncilGiftIdentity.Sealed, 1);
                    var selected = available[row.Gift.SelectedIndex - 1];
                    return CouncilClient.SurpriseBox(selected.GiftId ?? Guid.Empty,
                        int.TryParse(row.Quantity.Text, out var amount) ? amount : 1);
                }).ToArray();
                return _model.StartSurpriseCommand.ExecuteAsync(boxes);
            },
            primary: true);
        content.Add(start);
        content.Add(CouncilVisual.Button(L.LoungeSurprisePanel_BackBoxes, GameIds.CouncilSurpriseSetupBackButton,
            Surprises));
        hooks.Add(snap =>
        {
            // The explanation chains the proof text for the candy, cookie, cracker and zero bags,
            // then appends the barrier text.
            explanation.Text = UiText.SurpriseMathProof(snap.CandyBagId, UiText.SurpriseMathProof(snap.CookieBagId,
                UiText.SurpriseMathProof(snap.CrackerBagId, UiText.SurpriseMathProof(snap.ZeroBagId)))) +
                UiText.SurpriseMathBarrier();
        });
        count.SelectedIndexChanged += (_, _) =>
        {
            for (var no = 0; no < rows.Count; no++)
                rows[no].Frame.IsVisible = no < count.SelectedIndex + 3;
        };
        Navigate(L.LoungeSurprisePanel_SetupTitle, content, hooks, null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// True only for an activity manager who either owns the council or is the organizer named in
    /// the given tic-tac-toe state.
    /// </summary>
    bool ActivityOrganizer(CouncilTicTacToe state) => ActivityManager &&
        (_model.Snapshot?.IsOwner == true ||
         state.Organizer.PlayerId == _model.Snapshot?.ViewerId);
}
