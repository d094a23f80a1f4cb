/*
 * Drives the surprise-box activity sheet of the council room: SurprisePanel turns each activities
 * snapshot into status, countdown, a two-column grid of box buttons, the queue and the host
 * controls, while SurpriseSetup reads the host's prize rows, checks them against the viewer's bag
 * and starts a round. Both classes act through the shared page (its model, sheet generation and
 * dialogs). Each confirmation dialog is followed by a recheck of page visibility, sheet generation
 * and viewer before any edit is sent, since the sheet may have closed or changed while the dialog
 * was open.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Microsoft.Maui.Layouts;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    private sealed partial class SurprisePanel
    {
        internal void Render(CouncilActivitiesSnapshot activities)
        {
            CouncilSurprise surprise = activities.Surprise; var viewer = page._model.Snapshot.ViewerId;
            // Flags describe the viewer's role: host, waiting in the queue, or already the
            // recipient of a box; compact means a page shorter than 500 units.
            var running = surprise?.Phase == CouncilActivityPhases.Running; var hosting = surprise?.Host.PlayerId == viewer; var queued = surprise?.Queue.Any(p => p.PlayerId == viewer) == true; var received = surprise?.Boxes.Any(b => b.Recipient?.PlayerId == viewer) == true; var compact = page.Height < 500; var statusText = CouncilSurpriseText.Status(surprise, viewer);
            // Remaining time is rounded up and clamped at zero, so 90.2 seconds left gives 91,
            // shown as 1:31, and a missing surprise gives 0.
            status.Text = compact && surprise?.Phase == Wire.Finished? L.LoungeSurprisePanel_Finished: statusText; SemanticProperties.SetDescription(status, statusText); var seconds = Math.Max(0, (int)Math.Ceiling((surprise is null ? TimeSpan.Zero : surprise.EndsAt - page.EstimatedServerNow(activities)).TotalSeconds));
            // When finished, the ending block takes over the status text and the status label is
            // hidden.
            timer.IsVisible = running; timer.Text = L.LoungeSurprisePanel_Time(seconds / 60, seconds % 60); hint.Text = surprise is null || !running? L.LoungeSurprisePanel_Intro: hosting? L.LoungeSurprisePanel_HostingHint: L.LoungeSurprisePanel_HostHint(surprise.Host.Name); hint.IsVisible = !compact && running; ending.IsVisible = surprise?.Phase == Wire.Finished;if(ending.IsVisible)endingText.Text=statusText;status.IsVisible=!ending.IsVisible;
            proposal.IsVisible = running; proposal.Text = surprise?.Proposed is int proposed? L.LoungeSurprisePanel_Choice(proposed + 1): L.LoungeSurprisePanel_Waiting; var boxCount = surprise?.Boxes.Length ?? 0;
            // The grid is rebuilt only when the box count changes; boxes fill two columns with a
            // row per pair, so with 5 boxes index 4 lands in column 0, row 2.
            if (grid.Children.Count != boxCount) { grid.Clear(); grid.RowDefinitions.Clear(); for (var index = 0;index < boxCount;index++){ if (index % 2 == 0)grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); grid.Add(buttons[index], index % 2, index / 2); } }
            for (var index = 0;index < buttons.Length;index++)
            {
                // A non-null box implies a non-null surprise, which the lines below rely on.
                var box = surprise?.Boxes.ElementAtOrDefault(index); buttons[index].IsVisible = box is not null; if (box is null) continue;
                // Only an unopened box matching the proposed index gets the thick gold border;
                // every other box gets a thin teal one.
                buttons[index].BorderWidth = !box.Opened && surprise.Proposed == index ? 3 : 1;
                if (!box.Opened && surprise.Proposed == index) buttons[index].SetAppThemeColor(Button.BorderColorProperty, GameStyle.Gold, GameStyle.Gold); else buttons[index].SetAppThemeColor(Button.BorderColorProperty, GameStyle.Teal, GameStyle.DarkAction);
                buttons[index].Text = (box.Opened ? L.LoungeSurprisePanel_BoxOpened : L.LoungeSurprisePanel_BoxClosed) + L.LoungeSurprisePanel_BoxLabel(index + 1) + (box.Opened ? CouncilSurpriseText.Prize(box.Prize) + L.Common_ListSeparator + box.Recipient?.Name: surprise.Proposed == index ? L.LoungeSurprisePanel_ParticipantChoice : L.LoungeSurprisePanel_Closed);
                // The host-action hint appears only to the host, while running, on an unopened
                // box.
                SemanticProperties.SetDescription(buttons[index], CouncilSurpriseText.Box(box)); SemanticProperties.SetHint(buttons[index], hosting && running && !box.Opened? L.LoungeSurprisePanel_HostActionHint: L.LoungeSurprisePanel_InspectHint);
            }
            // If surprise is null, seconds is 0, so the join check stops before reading its queue;
            // joining also needs fewer queued players than unopened boxes and a viewer who is an
            // unmuted member.
            queue.Text = surprise?.Queue is { Length: > 0 } ? L.LoungeSurprisePanel_QueueHeading + string.Join(L.Common_ListSeparator, surprise.Queue.Select((person, position) => $"{position + 1}. {person.Name}")) : L.Common_None; join.IsVisible = running && !hosting && !queued && !received; join.IsEnabled = page._model.CanAct && seconds > 0 && surprise.Queue.Length < surprise.Boxes.Count(b => !b.Opened) && page._model.Snapshot.Members.FirstOrDefault(m => m.PlayerId == viewer) is { Muted: false }; leave.IsVisible = running && queued; leave.IsEnabled = page._model.CanAct; setup.IsVisible = !running && page.ActivityManager; setup.IsEnabled = page._model.CanAct; stop.IsVisible = running && page.ActivityManager; stop.IsEnabled = page._model.CanAct; page._activityNavigation?.Refresh();
            var layout = $"{surprise?.Id}:{surprise?.Revision}";
            // Resizing is dispatched once per new id and revision pair, reusing one cached
            // delegate.
            if (layout != lastLayout) { lastLayout = layout; page.Dispatcher.Dispatch(relayout ??= new Action(RefreshSheet)); }
        }
        /// <summary>
        /// Skips resizing if the page's sheet generation no longer matches this panel's.
        /// </summary>
        internal void RefreshSheet(){ if (page._sheetGeneration == sheetGeneration)page.SizeActivitySheet(); }
        /// <summary>
        /// In compact mode the timer moves beside the status in column 1 and the status spans one
        /// column; otherwise the status spans both and the timer sits below it.
        /// </summary>
        internal void ApplyLayout(){ var compact = page.Height < 500; Grid.SetColumnSpan(status, compact ? 1 : 2); Grid.SetColumn(timer, compact ? 1 : 0); Grid.SetRow(timer, compact ? 0 : 1); hint.IsVisible = !compact && page._model.Snapshot?.Activities?.Surprise?.Phase == CouncilActivityPhases.Running; }
        internal void GoBack(){ page.CloseSheet(true);}

        internal async Task ConfirmStopAsync()
        { var surprise = page._model.Snapshot?.Activities?.Surprise; if (surprise is null || !page._model.CanAct) return; var generation = page._sheetGeneration; var viewer = page._model.Snapshot.ViewerId;
            if (!await page.DisplayAlertAsync(L.LoungeSurprisePanel_StopTitle, L.LoungeSurprisePanel_StopConfirm, L.LoungeSurprisePanel_EndReturn, L.Common_Back) || !page._visible || generation != page._sheetGeneration || page._model.Snapshot?.ViewerId != viewer)return;
            // The clear edit carries the surprise's id and revision as read before the dialog.
            await page.ApplyActivityEditAsync(new CouncilActivityEdit(CouncilActivityCatalog.Surprise, CouncilActivityActions.Clear, surprise.Id, surprise.Revision, null, null, null, 180, false, 0, null, null, null, null, null, null), null); }
    }

    /// <summary>
    /// Binds one box index to its panel so a button can forward the choice to the page.
    /// </summary>
    private sealed class BoxChoice { public int choice; public SurprisePanel panel; internal Task ChooseAsync() => panel.page.ChooseSurpriseAsync(choice); }

    private sealed class SurpriseSetup
    {
        public CouncilRoomPage page;
        /// <summary>
        /// Each tuple holds the row view whose visibility follows the box count, its gift picker
        /// and its quantity entry.
        /// </summary>
        public List<(View, Picker, Entry)> rows;
        public Picker count;
        /// <summary>
        /// Picker index 0 means no gift, so picker index n maps to available[n - 1].
        /// </summary>
        public CouncilGiftStock[] available;
        public Label explanation;
        public Button start;
        internal void OnQuantityChanged(object sender, TextChangedEventArgs e) => page.RefreshActivities();
        /// <summary>
        /// Box count is the count picker's index plus 3, so index 1 reads 4 rows; an empty gift
        /// choice or unparsable quantity yields a zero-quantity prize.
        /// </summary>
        internal CouncilSurprisePrize[] ReadPrizes() => rows.Take(count.SelectedIndex + 3).Select(r => r.Item2.SelectedIndex <= 0 ? new CouncilSurprisePrize(null, 0) : new CouncilSurprisePrize(available[r.Item2.SelectedIndex - 1].Gift.Id, int.TryParse(r.Item3.Text, out var quantity) ? quantity : 0)).ToArray();
        /// <summary>
        /// A setup is valid with at least one prize, none above 3, and stock for each gift; for
        /// example 4 boxes with 2 prizes reports 2 prize boxes and 2 empty ones.
        /// </summary>
        internal void Render(CouncilActivitiesSnapshot activities) { var size = count.SelectedIndex + 3; for(var index = 0;index < rows.Count;index++)rows[index].Item1.IsVisible = index < size; var prizes = ReadPrizes().Where(p => p.GiftId is not null && p.Quantity > 0).ToArray(); var valid = prizes.Length != 0&&prizes.All(p=>p.Quantity<=3)&& prizes.GroupBy(p => p.GiftId).All(HasStock);explanation.Text = prizes.Length ==0? L.LoungeSurprisePanel_AddOne: valid? L.LoungeSurprisePanel_ValidSetup(prizes.Length,size-prizes.Length):L.LoungeSurprisePanel_InvalidQuantities; start.IsEnabled = page._model.CanAct && page.ActivityManager && activities.Surprise?.Phase != CouncilActivityPhases.Running && valid; }
        /// <summary>
        /// Quantities for one gift are summed across rows, so rows of 2 and 2 against a bag of 3
        /// fail; a gift missing from the bag counts as zero stock.
        /// </summary>
        internal bool HasStock(IGrouping<string, CouncilSurprisePrize> group) { var total = group.Sum(p => p.Quantity); var stock = page._model.Snapshot?.Progress?.Bag.FirstOrDefault(s => s.Gift.Id == group.Key)?.Quantity; return total <= (stock ?? 0); }
        /// <summary>
        /// Changing the count also resizes the sheet because rows appear or disappear.
        /// </summary>
        internal void OnCountChanged(object sender, EventArgs e) { page.RefreshActivities(); page.SizeActivitySheet(); }

        internal async Task ReserveAsync()
        { var prizes = ReadPrizes();var viewer = page._model.Snapshot?.ViewerId;var generation = page._sheetGeneration;var summary = string.Join(L.Common_ListSeparator, prizes.Where(p => p.GiftId is not null && p.Quantity > 0).GroupBy(p => p.GiftId).Select(g => g.Key + L.LoungeGifts_Count(g.Sum(p => p.Quantity))));
            if (!await page.DisplayAlertAsync(L.LoungeSurprisePanel_ReserveTitle, L.LoungeSurprisePanel_ReserveConfirm(prizes.Length, prizes.Count(p => p.Quantity > 0), summary), L.LoungeSurprisePanel_Reserve, L.Common_Back) || !page._visible || generation != page._sheetGeneration || page._model.Snapshot?.ViewerId != viewer||!page._model.CanAct)return;
            // Starts a 180-second round with every box, including empty ones, and passes
            // page.ShowActivities as the second argument.
            await page.ApplyActivityEditAsync(new CouncilActivityEdit(CouncilActivityCatalog.Surprise, CouncilActivityActions.Start, Seconds: 180, Boxes: prizes), page.ShowActivities); }
    }

    private sealed partial class SurprisePrizeRow { public Entry quantity; public Picker gift; public SurpriseSetup owner; }
}
