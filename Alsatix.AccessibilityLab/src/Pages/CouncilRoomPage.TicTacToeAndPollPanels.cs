/*
 * Nested helper classes of the council room page render the tic-tac-toe sheet, the activity status
 * and summary lines, and the poll sheet from a CouncilActivitiesSnapshot, and turn taps into
 * activity edits sent through the page's ApplyActivityEditAsync. Each helper keeps references to
 * its own controls and to the owning page, and reads the page's model snapshot, its CanAct flag
 * and its estimated server time. The Render methods are built to run again for every new snapshot.
 * TicTacToePanel keeps per-cell state between calls, so images are reassigned and the pop
 * animation plays only when something changed. Poll actions ask for confirmation first, then check
 * again that the same poll is still current before sending.
 */
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using System.Linq;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private sealed partial class SurprisePrizeRow
    {
        /// <summary>
        /// The quantity control shows only when a gift past the first entry is chosen, so index 0,
        /// or -1 with no selection, hides it. The page's activities are then refreshed.
        /// </summary>
        internal void OnGiftChanged(object sender, System.EventArgs e) { quantity.IsVisible = gift.SelectedIndex > 0; owner.page.RefreshActivities(); }
    }

    private sealed class PrizeGroupStock
    {
        public System.Linq.IGrouping<string, CouncilSurprisePrize> g;
        /// <summary>
        /// True only when the stock entry is for this group's gift id and is marked available; g
        /// must be assigned before this is used as a predicate.
        /// </summary>
        internal bool IsAvailable(global::Alsatix.Contracts.CouncilGiftStock stock) => stock.Gift.Id == g.Key && stock.Available;
    }

    private sealed class TicTacToePanel
    {
        public Alsatix.AccessibilityLab.Pages.CouncilRoomPage page;
        public Microsoft.Maui.Controls.Label status;
        public Microsoft.Maui.Controls.Label timer;
        public Microsoft.Maui.Controls.Label organizer;
        public Microsoft.Maui.Controls.Grid slots;
        public Microsoft.Maui.Controls.Grid board;
        public Microsoft.Maui.Controls.Border result;
        public Microsoft.Maui.Controls.Label resultText;
        public Microsoft.Maui.Controls.Button[] playerButtons;
        public Microsoft.Maui.Controls.Label[] marks;
        /// <summary>
        /// Board value last drawn for each cell, compared in Render so a symbol's image source is
        /// set only when that cell's value changes; it is indexed 0 to 8 like marks, symbols and
        /// cells.
        /// </summary>
        public int[] shown;
        public Microsoft.Maui.Controls.Image[] symbols;
        public Microsoft.Maui.Controls.Button[] cells;
        /// <summary>
        /// Game id and last move seen on the previous render, or null when there was no game; a
        /// difference from the next render triggers the pop animation.
        /// </summary>
        public ValueTuple<Guid, int?>? shownMove;
        public Microsoft.Maui.Controls.Button join;
        public Microsoft.Maui.Controls.Button leave;
        public Microsoft.Maui.Controls.Button begin;
        public Microsoft.Maui.Controls.Button start;
        public Microsoft.Maui.Controls.Button stop;
        public Microsoft.Maui.Controls.Grid stage;
        public Microsoft.Maui.Controls.VerticalStackLayout info;

        /// <summary>
        /// With no current game this completes at once without sending anything; otherwise it sends
        /// a Clear edit carrying the game's id.
        /// </summary>
        internal System.Threading.Tasks.Task Delete() { var game = page._model.Snapshot?.Activities?.TicTacToe; return game is null ? System.Threading.Tasks.Task.CompletedTask : page.ApplyActivityEditAsync(new CouncilActivityEdit(CouncilActivityCatalog.TicTacToe, CouncilActivityActions.Clear, game.Id, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null); }
        internal System.Threading.Tasks.Task Open() => page.ApplyActivityEditAsync(new CouncilActivityEdit(CouncilActivityCatalog.TicTacToe, CouncilActivityActions.Start, null, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        internal System.Threading.Tasks.Task ShowRules() => page.DisplayAlertAsync(L.LoungeTicTacToePanel_Title, L.LoungeTicTacToePanel_Rules, L.Common_Ok);

        /// <summary>
        /// Sets text, visibility, accessibility text and enabled state of every control from one
        /// snapshot. It leans on page state: the model's viewer id, CanAct, Organizes,
        /// ActivityManager and the estimated server time.
        /// </summary>
        internal void Render(CouncilActivitiesSnapshot activities)
        {
            var match = new Alsatix.AccessibilityLab.Pages.CouncilRoomPage.ViewerMatch();
            var game = activities.TicTacToe;
            match.viewer = page._model.Snapshot.ViewerId;
            var playing = game?.Phase == Wire.Playing;
            var registering = game?.Phase == Wire.Registration;
            var seated = game is not null && game.Players.Any(match.Holds);
            // While playing, the short status says whose turn it is. It reads "your turn" if the
            // Turn seat holds the viewer, "opponent" if the viewer holds the other seat, and a
            // neutral label otherwise. The symbol for Turn + 1 follows, so Turn 0 gives symbol 1.
            // In other phases the full status text is used.
            status.Text = playing ? string.Concat(game.Players[game.Turn]?.PlayerId == match.viewer ? L.LoungeTicTacToePanel_YourTurn : seated ? L.LoungeTicTacToePanel_OpponentTurn : L.LoungeTicTacToePanel_CurrentTurn, UiText.LabelSeparator, CouncilTicTacToeText.Symbol(game.Turn + 1)) : CouncilTicTacToeText.Status(game, match.viewer);
            // Screen readers always get the full status text, even while the visible label shows
            // only the short turn line.
            SemanticProperties.SetDescription(status, CouncilTicTacToeText.Status(game, match.viewer));
            timer.IsVisible = playing;
            // Whole seconds left, rounded up and never below zero. For example, 2.1 s left shows
            // 3, and a passed deadline gives 0. A game without a deadline also gives 0, which
            // shows the wait-for-server text.
            var secondsLeft = game?.TurnEndsAt is DateTimeOffset endsAt ? Math.Max(0, (int)Math.Ceiling((endsAt - page.EstimatedServerNow(activities)).TotalSeconds)) : 0;
            timer.Text = secondsLeft > 0 ? L.LoungeTicTacToePanel_Seconds(secondsLeft) : L.LoungeTicTacToePanel_WaitServer;
            organizer.IsVisible = game is not null && !playing;
            organizer.Text = L.LoungeTicTacToePanel_Organizer(game?.Organizer.Name ?? UiText.Dash);
            slots.IsVisible = game is not null;
            board.IsVisible = game is not null && !registering;
            result.IsVisible = game?.Phase == Wire.Finished;
            if (result.IsVisible) resultText.Text = CouncilTicTacToeText.Status(game, match.viewer);
            // The status label and the result box never show together; the result box replaces the
            // status once the game is finished.
            status.IsVisible = !result.IsVisible;
            // During registration the two seat buttons read "Player 1" and "Player 2"; afterwards
            // slot 0 is X and slot 1 is O. The seated name, or a select prompt, follows. The
            // buttons are enabled only for the organizer, while registering, when CanAct holds and
            // at least one person is registered.
            for (var slot = 0; slot < 2; slot++) { var player = game?.Players[slot]; playerButtons[slot].Text = string.Concat(registering ? L.LoungeTicTacToePanel_Player(slot + 1) : slot == 0 ? L.LoungeTicTacToePanel_X : L.LoungeTicTacToePanel_O, UiText.LabelSeparator, player?.Name ?? L.LoungeTicTacToePanel_SelectRegistered); playerButtons[slot].IsEnabled = registering && game is not null && page.Organizes(game) && page._model.CanAct && game.Registered.Length > 0; }
            if (game is not null)
                for (var cell = 0; cell < 9; cell++)
                {
                    var value = game.Board[cell];
                    marks[cell].Text = (cell + 1).ToString(UiText.Culture);
                    marks[cell].IsVisible = value == 0;
                    marks[cell].Opacity = .45;
                    // A value of 1 draws the X image and any other nonzero value the O image; a
                    // cleared cell keeps its old source but is hidden below.
                    if (shown[cell] != value) { shown[cell] = value; if (value != 0) symbols[cell].Source = value == 1 ? "tictactoe-x.png" : "tictactoe-o.png"; }
                    symbols[cell].IsVisible = value != 0;
                    SemanticProperties.SetDescription(cells[cell], CouncilTicTacToeText.Cell(game, cell));
                    // The place hint appears only on an empty cell while playing, on the viewer's
                    // turn, with time left; otherwise empty cells get the inspect hint.
                    SemanticProperties.SetHint(cells[cell], game.Board[cell] != 0 ? L.LoungeTicTacToePanel_Occupied : playing && game.Players[game.Turn]?.PlayerId == match.viewer && secondsLeft > 0 ? L.LoungeTicTacToePanel_PlaceHint : L.LoungeTicTacToePanel_Inspect);
                    GameStyle.BindColor(cells[cell], VisualElement.BackgroundColorProperty, game.WinningCells.Contains(cell) ? GameStyle.Gold : GameStyle.Mint);
                    if (game.WinningCells.Contains(cell)) marks[cell].SetAppThemeColor(Label.TextColorProperty, GameStyle.Ink, GameStyle.Ink); else GameStyle.BindColor(marks[cell], Label.TextColorProperty, GameStyle.Ink);
                }
            // The mark pops only when a previous render recorded a state, the game id or last move
            // differs from it, and the move indexes into symbols, with reduced motion off. So the
            // first render after no game records the state silently. The animation task is not
            // awaited.
            if (game is not null) { var previous = shownMove; shownMove = (game.Id, game.LastMove); if (previous is ValueTuple<Guid, int?> last && (last.Item1 != shownMove.Value.Item1 || last.Item2 != shownMove.Value.Item2) && game.LastMove is int move && move < symbols.Length && !CelebrationMotion.Reduced) _ = page.PopMarkAsync(symbols[move]); } else shownMove = null;
            join.IsVisible = registering && game is not null && !game.Registered.Any(match.Registered);
            // Join is enabled only if the viewer appears in the snapshot's members and is not
            // muted; a viewer missing from the list leaves it disabled.
            join.IsEnabled = page._model.CanAct && page._model.Snapshot.Members.FirstOrDefault(match.Member) is { Muted: false };
            // Because && binds before ||, this is visible either while registering with the viewer
            // registered, or while playing with the viewer seated.
            leave.IsVisible = registering && game is not null && game.Registered.Any(match.Leaving) || playing && seated;
            leave.Text = playing ? L.LoungeTicTacToePanel_WithdrawRound : L.LoungeTicTacToePanel_CancelRegistration;
            leave.IsEnabled = page._model.CanAct;
            begin.IsVisible = registering && game is not null && page.Organizes(game);
            // Begin needs both seats filled.
            begin.IsEnabled = page._model.CanAct && game is not null && game.Players.All(player => player is not null);
            // Managers see start only with no game or a finished one, where it reads "new round"
            // instead of "open".
            start.IsVisible = page.ActivityManager && !registering && !playing;
            start.IsEnabled = page._model.CanAct;
            start.Text = game?.Phase == Wire.Finished ? L.LoungeGame_NewRound : L.LoungeGame_Open;
            stop.IsVisible = page.ActivityManager && (registering || playing);
            stop.IsEnabled = page._model.CanAct;
            page._activityNavigation?.Refresh();
        }

        /// <summary>
        /// The wide layout applies when width is at least 580 and height below 500. Info then moves
        /// into column 1 beside the board, both in row 0 with 16 spacing. Otherwise column 1
        /// collapses to zero width and the board drops to row 1 under the info. Cells shrink from
        /// 64 to 56 minimum height when wide.
        /// </summary>
        internal void Arrange() { var wide = page.Width >= 580 && page.Height < 500; stage.ColumnSpacing = wide ? 16 : 0; stage.ColumnDefinitions[1].Width = wide ? GridLength.Star : new GridLength(0); stage.SetColumn(info, wide ? 1 : 0); stage.SetRow(info, 0); stage.SetRow(board, wide ? 0 : 1); foreach (var cell in cells) cell.MinimumHeightRequest = wide ? 56 : 64; }
        internal void Close() => page.CloseSheet(true);
    }

    private sealed class SlotChoice
    {
        public int slot;
        public Alsatix.AccessibilityLab.Pages.CouncilRoomPage.TicTacToePanel panel;
        internal System.Threading.Tasks.Task Choose() => panel.page.CreateTicTacToeForSlotAsync(slot);
    }

    private sealed class CellChoice
    {
        public int index;
        public Microsoft.Maui.Controls.Button button;
        public Alsatix.AccessibilityLab.Pages.CouncilRoomPage.TicTacToePanel panel;
        internal System.Threading.Tasks.Task Play() => panel.page.PlayTicTacToeCellAsync(index);
        /// <summary>
        /// On Windows the native button is stretched to fill its grid cell once the platform
        /// handler exists; other platforms are left unchanged.
        /// </summary>
        internal void OnHandlerChanged(object sender, System.EventArgs e) { if (button.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.Button native) { native.HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch; native.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Stretch; } }
    }

    private sealed partial class ViewerMatch
    {
        /// <summary>
        /// Viewer id compared by the predicates below; Holds also accepts null, since a game's
        /// Players array can hold empty seats.
        /// </summary>
        public Guid viewer;
        internal bool Holds(Alsatix.Contracts.CouncilActivityPerson? person) => person is not null && person.PlayerId == viewer;
        internal bool Registered(Alsatix.Contracts.CouncilActivityPerson person) => person.PlayerId == viewer;
        internal bool Member(Alsatix.Contracts.CouncilMember member) => member.PlayerId == viewer;
        internal bool Leaving(Alsatix.Contracts.CouncilActivityPerson person) => person.PlayerId == viewer;
    }

    private sealed class OpponentFilter
    {
        public Alsatix.Contracts.CouncilTicTacToe game;
        public int slot;
        /// <summary>
        /// 1 - slot maps seat 0 to seat 1 and back. With the other seat empty, the comparison is
        /// against null, so every person passes.
        /// </summary>
        internal bool IsNotOpponent(Alsatix.Contracts.CouncilActivityPerson person) => person.PlayerId != game.Players[1 - slot]?.PlayerId;
    }

    private sealed class StatusPanel
    {
        public Microsoft.Maui.Controls.Label status;
        public Alsatix.AccessibilityLab.Pages.CouncilRoomPage page;
        /// <summary>
        /// The snapshot argument is ignored; the label shows the model's status string.
        /// </summary>
        internal void Render(Alsatix.Contracts.CouncilActivitiesSnapshot activities) => status.Text = page._model.Status;
        internal void OnTapped(object sender, System.EventArgs e) => page.RefreshActivities();
    }

    private sealed class ActivitySummary
    {
        public string[]? supported;
        public Microsoft.Maui.Controls.Label summary;
        public Alsatix.AccessibilityLab.Pages.CouncilRoomPage page;
        /// <summary>
        /// False when no supported list is set; otherwise true only if it contains the entry's
        /// name.
        /// </summary>
        internal bool IsSupported((string Name, string Description, Func<Task> Open) g) => supported?.Contains(g.Name) == true;
        /// <summary>
        /// Joins four parts in a fixed order: poll, clock, topic, singing. A poll counts as active
        /// only if it is not finished and its end time is still ahead of the estimated server time.
        /// </summary>
        internal void Render(Alsatix.Contracts.CouncilActivitiesSnapshot activities) => summary.Text = string.Join(UiText.ListSeparator, [activities.Poll is { Finished: false } poll && poll.EndsAt > page.EstimatedServerNow(activities) ? L.LoungeActivity_ActivePoll(poll.Title) : L.LoungeActivity_NoPoll, activities.Clock is { Phase: CouncilActivityPhases.Running } ? L.LoungeActivity_ClockRunning : L.LoungeActivity_ClockStopped, activities.Topic is { Visible: true } topic ? L.LoungeActivity_ActiveTopic(topic.Text) : L.LoungeActivity_NoTopic, activities.Singing is { Open: true } singing ? L.LoungeActivity_Queue(singing.Queue.Length) : L.LoungeActivity_SingingClosed]);
    }

    private sealed class PollSheet
    {
        public Alsatix.Contracts.CouncilPoll poll;
        public Alsatix.AccessibilityLab.Pages.CouncilRoomPage page;
        /// <summary>
        /// Continues only if the sheet's poll is still current. The viewer and sheet generation are
        /// captured before the dialog. After confirmation, Stop is sent only if the page is still
        /// visible, the same sheet is open and the viewer is unchanged, so a sheet replaced during
        /// the dialog sends nothing. The edit carries the revision, and ShowPoll is passed as the
        /// follow-up.
        /// </summary>
        internal async System.Threading.Tasks.Task EndAsync() { if (page._model.Snapshot?.Activities?.Poll is Alsatix.Contracts.CouncilPoll current && current.Id == poll.Id) { var viewer = page._model.Snapshot.ViewerId; var generation = page._sheetGeneration; if (await page.DisplayAlertAsync(L.LoungeActivity_EndPoll, L.LoungeActivity_EndRules, L.LoungeActivity_End, L.Common_Back) && page._visible && page._sheetGeneration == generation && page._model.Snapshot?.ViewerId == viewer) await page.ApplyActivityEditAsync(new CouncilActivityEdit(CouncilActivityCatalog.Poll, CouncilActivityActions.Stop, current.Id, current.Revision, null, null, null, 180, false, 0, null, null, null, null, null, null), page.ShowPoll); } }
        internal System.Threading.Tasks.Task GoBack() => page.RefreshAndOpenAsync(page.ShowPoll);
    }

    private sealed class PollCountdown
    {
        public Microsoft.Maui.Controls.Label remaining;
        public Microsoft.Maui.Controls.Button end;
        public Alsatix.AccessibilityLab.Pages.CouncilRoomPage.PollSheet sheet;
        /// <summary>
        /// Reads "new poll" when the current poll's id differs, including when none exists.
        /// Otherwise it reads "final results" once finished or expired. Otherwise it shows seconds
        /// rounded up with a minimum of 1, so 0.3 s left shows 1.
        /// </summary>
        internal void RenderRemaining(Alsatix.Contracts.CouncilActivitiesSnapshot activities) => remaining.Text = activities.Poll?.Id != sheet.poll.Id ? L.LoungeActivity_NewPollStarted : activities.Poll.Finished || activities.Poll.EndsAt <= sheet.page.EstimatedServerNow(activities) ? L.LoungeActivity_FinalResults : L.LoungeActivity_Remaining(Math.Max(1, (int)Math.Ceiling((activities.Poll.EndsAt - sheet.page.EstimatedServerNow(activities)).TotalSeconds)));
        internal void RenderEnd(Alsatix.Contracts.CouncilActivitiesSnapshot activities) => end.IsVisible = sheet.page.ActivityManager && activities.Poll?.Id == sheet.poll.Id && !activities.Poll.Finished && activities.Poll.EndsAt > sheet.page.EstimatedServerNow(activities);
    }

    private sealed partial class PollOptionRow
    {
        public Alsatix.Contracts.CouncilPollOption option;
        /// <summary>
        /// Index of this row in the poll's Options, sent as the response value.
        /// </summary>
        public int choice;
        public Microsoft.Maui.Controls.Label count;
        public Microsoft.Maui.Controls.Button vote;
        public Alsatix.AccessibilityLab.Pages.CouncilRoomPage.PollCountdown countdown;
        /// <summary>
        /// Checks that the sheet's poll is current, then confirms with the option text (or the poll
        /// title) and its diamond cost. After confirmation it rereads the snapshot. The vote is
        /// sent only if the page is visible, the id and revision are unchanged, the poll is open
        /// and unexpired, and it allows multiple choices or nothing is selected yet.
        /// </summary>
        internal async System.Threading.Tasks.Task VoteAsync() { var page = countdown.sheet.page; if (page._model.Snapshot?.Activities?.Poll is Alsatix.Contracts.CouncilPoll current && current.Id == countdown.sheet.poll.Id && (await page.DisplayAlertAsync(L.LoungeActivity_ConfirmVote, L.LoungeActivity_VoteConfirm(option.Text ?? current.Title, GrowthAmountText.Amount(GrowthCatalog.Diamonds, current.Cost)), L.LoungeActivity_Vote, L.Common_Cancel) && page._visible && page._model.Snapshot?.Activities?.Poll is Alsatix.Contracts.CouncilPoll latest && latest.Id == current.Id && latest.Revision == current.Revision && !latest.Finished && latest.EndsAt > page.EstimatedServerNow(page._model.Snapshot.Activities)) && (latest.Multiple || !latest.Options.Any(selected => selected.Selected))) await page.ApplyActivityEditAsync(new CouncilActivityEdit(CouncilActivityCatalog.Poll, CouncilActivityActions.Respond, latest.Id, latest.Revision, null, null, null, 180, false, 0, choice, null, null, null, null, null), new Func<Task>(page.ShowPoll)); }
        /// <summary>
        /// Options[choice] is read only when the ids match. current?.Selected == false disables
        /// voting when the option is missing, already selected, or the poll is single-choice with
        /// some other option taken.
        /// </summary>
        internal void Render(Alsatix.Contracts.CouncilActivitiesSnapshot activities) { var poll = activities.Poll?.Id == countdown.sheet.poll.Id ? activities.Poll : null; var current = poll?.Options[choice]; count.Text = current is null ? L.LoungeActivity_OldPoll : string.Concat(L.LoungeActivity_Votes(current.Votes), current.Selected ? L.LoungeActivity_Selected : UiText.Dash); vote.IsEnabled = countdown.sheet.page._model.CanAct && poll is not null && !poll.Finished && poll.EndsAt > countdown.sheet.page.EstimatedServerNow(activities) && current?.Selected == false && (poll.Multiple || !poll.Options.Any(selected => selected.Selected)); }
    }
}
