/*
 * Nested helper classes of the council room page turn an activities snapshot into the visibility
 * and enabled state of controls, and turn button presses into CouncilActivityEdit requests sent
 * through the page's SendActivityAsync. Each helper reaches the page either through its own Page
 * field or through a Parent chain: PollForm through ActivitySheet, ClockControls through
 * ClockDisplay, TopicEditor through TopicDisplay, and SingingControls through SingingQueue.
 * Refresh methods read the snapshot they are given. Action methods instead read the page model's
 * current snapshot, do nothing when the targeted activity is absent, and otherwise send that
 * activity's Id and, for most edits, its Revision. Poll starts and topic edits pass a follow-up
 * callback; the other edits pass null.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    sealed partial class VoteOption
    {
        /// <summary>
        /// Casts a vote, asking for confirmation only when the poll has a cost. The user can leave
        /// the page or switch viewer while the dialog is open, so state captured beforehand is
        /// checked again after the await.
        /// </summary>
        internal async Task VoteAsync()
        {
            // The viewer and the sheet generation are captured before the await so that the guard
            // below can detect a change made while the dialog was open.
            Guid? viewer = Parent.Parent.Page._model.Snapshot?.ViewerId;
            int generation = Parent.Parent.Page._sheetGeneration;
            // With Cost 0 the dialog is skipped entirely; answering Back in the dialog drops the
            // vote.
            if (Parent.Parent.poll.Cost > 0 && !await Parent.Parent.Page.DisplayAlertAsync(L.LoungeActivity_ConfirmVote, L.LoungeActivity_VoteConfirm(option.Text, GrowthAmountText.Amount(AccessibilityLocale.CurrentCulture(), Parent.Parent.poll.Cost)), L.LoungeActivity_Vote, L.Common_Back)) return;
            // Any change here drops the vote without sending it: page hidden, sheet rebuilt
            // (generation changed), different viewer, or the model no longer allowing actions.
            if (!Parent.Parent.Page._visible || Parent.Parent.Page._sheetGeneration != generation || Parent.Parent.Page._model.Snapshot?.ViewerId != viewer || !Parent.Parent.Page._model.CanAct) return;
            // The edit carries the poll Id, this option's choice and the poll cost, so the cost
            // the user confirmed is the one sent.
            await Parent.Parent.Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.PollActivity(), AccessibilityLocale.VoteAction(), Parent.Parent.poll.Id, null, null, null, null, 180, false, 0, choice, Parent.Parent.poll.Cost, null, null, null, null), null);
        }
    }
    /// <summary>
    /// Mode index 0 is a poll with typed choices, one per line; index 1 is a poll over checked
    /// people.
    /// </summary>
    sealed class PollForm
    {
        public Editor choices;
        public Picker mode;
        public VerticalStackLayout people;
        public Entry title;
        public List<(Guid, CheckBox)> selected;
        public int[] minutes;
        public Picker duration;
        public Picker multiple;
        public Picker cost;
        public VerticalStackLayout form;
        public Button start;
        public CouncilRoomPage.ActivitySheet Parent;
        internal void ModeChanged(object? sender, EventArgs e)
        {
            // Exactly one of the two inputs is visible at a time, and the choice follows the mode
            // picker.
            choices.IsVisible = mode.SelectedIndex == 0;
            people.IsVisible = !choices.IsVisible;
        }
        internal Task StartAsync()
        {
            // Choices are split per line, trimmed and stripped of empty lines, so "Red\n  \n Blue
            // " gives ["Red", "Blue"]. Options stay null outside mode 0.
            string[]? options = mode.SelectedIndex == 0 ? (choices.Text ?? AccessibilityLocale.Empty()).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : null;
            // Invited ids are collected only in mode 1, from the pairs whose checkbox passes
            // IsPersonChecked.
            Guid[]? invited = mode.SelectedIndex == 1 ? selected.Where(CouncilRoomPage.SharedLambdas.Instance.IsPersonChecked).Select(CouncilRoomPage.SharedLambdas.Instance.PersonId).ToArray() : null;
            // The duration picker indexes the minutes table, and no selection (-1) is clamped to
            // index 0. The result is sent as seconds, so minutes[i] = 5 becomes 300.
            // Multiple-choice is on for picker index 1, and cost index 1 means 5, otherwise 0.
            return Parent.Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.PollActivity(), AccessibilityLocale.StartAction(), null, null, title.Text, options, invited, minutes[Math.Max(0, duration.SelectedIndex)] * 60, multiple.SelectedIndex == 1, cost.SelectedIndex == 1 ? 5 : 0, null, null, null, null, null, null), Parent.Page.PollStartedAsync);
        }
        internal void Refresh(CouncilActivitiesSnapshot s)
        {
            // The form is shown only to an activity manager, and only while there is no poll or
            // the current one is finished or past its end by server time.
            form.IsVisible = Parent.Page.ActivityManager && (s.Poll is null || s.Poll.Finished || s.Poll.EndsAt <= Parent.Page.ServerNow(s));
            // The text is split exactly as StartAsync splits it, so the validation below checks
            // the same list that would be sent.
            string[] options = (choices.Text ?? AccessibilityLocale.Empty()).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Person mode needs at least two selected people. Choice mode needs 2 to 8 valid,
            // case-insensitively distinct choices: "Yes\nyes" has two entries but only one
            // distinct, so Start stays disabled.
            start.IsEnabled = Parent.Page._model.CanAct && (mode.SelectedIndex == 1 ? selected.Count(CouncilRoomPage.SharedLambdas.Instance.IsPersonSelected) >= 2 : options.Length is >= 2 and <= 8 && options.All(CouncilRoomPage.SharedLambdas.Instance.IsValidChoice) && options.Distinct(StringComparer.OrdinalIgnoreCase).Count() == options.Length);
        }
    }
    sealed class ClockDisplay
    {
        public Label display;
        public Label state;
        public CouncilRoomPage Page;
        internal void Refresh(CouncilActivitiesSnapshot s)
        {
            CouncilClock? clock = s.Clock;
            if (clock is null)
            {
                display.Text = AccessibilityLocale.ClockPlaceholder();
                state.Text = L.LoungeActivity_ClockNotStarted;
                return;
            }
            double elapsed = Page.ClockElapsedMilliseconds(clock);
            // Timer mode counts down and rounds up, clamping at 0. For example, duration 90 with
            // 30500 ms elapsed gives ceil(59.5) = 60. Stopwatch mode counts up, truncating, and is
            // capped at 86400 seconds.
            int seconds = clock.Mode == AccessibilityLocale.TimerMode() ? Math.Max(0, (int)Math.Ceiling(clock.DurationSeconds - elapsed / 1000d)) : Math.Min(86400, (int)(elapsed / 1000d));
            // Shown as minutes:seconds, so 60 gives minutes 1 and seconds 0. Minutes do not wrap
            // at 60, so the cap shows 1440 minutes.
            display.Text = (seconds / 60).ToString(AccessibilityLocale.TwoDigitFormat()) + AccessibilityLocale.Colon() + (seconds % 60).ToString(AccessibilityLocale.TwoDigitFormat());
            // Screen readers get a spoken form of the same minutes and seconds instead of the
            // colon text.
            SemanticProperties.SetDescription(display, L.LoungeActivity_ClockSpeech(seconds / 60, seconds % 60));
            string kind = clock.Mode == AccessibilityLocale.TimerMode() ? L.LoungeActivity_Timer : L.LoungeActivity_StopwatchState;
            string separator = AccessibilityLocale.StateSeparator();
            string phase;
            // A timer that has reached 0 already reads as finished, even before its phase says so.
            if (clock.Phase == AccessibilityLocale.FinishedPhase() || clock.Mode == AccessibilityLocale.TimerMode() && seconds == 0)
                phase = L.LoungeActivity_Finished;
            else if (clock.Phase == AccessibilityLocale.PausedPhase())
                phase = L.LoungeActivity_Paused;
            else
                phase = L.LoungeActivity_Running;
            state.Text = kind + separator + phase;
        }
        internal Task TogglePauseAsync()
        {
            // Reads the live model snapshot rather than a refreshed one; without a clock nothing
            // is sent.
            CouncilClock? clock = Page._model.Snapshot?.Activities?.Clock;
            if (clock is null)
                return Task.CompletedTask;
            // Sends resume when the clock is paused and pause otherwise, with the clock's
            // Revision.
            return Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.ClockActivity(), clock.Phase == AccessibilityLocale.PausedPhase() ? AccessibilityLocale.ResumeAction() : AccessibilityLocale.PauseAction(), clock.Id, clock.Revision, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }
        internal Task StopAsync()
        {
            CouncilClock? clock = Page._model.Snapshot?.Activities?.Clock;
            if (clock is null)
                return Task.CompletedTask;
            return Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.ClockActivity(), AccessibilityLocale.StopAction(), clock.Id, clock.Revision, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }
    }
    sealed class ClockControls
    {
        public Button pause;
        public Button stop;
        public Entry seconds;
        public Picker mode;
        public Button start;
        public CouncilRoomPage.ClockDisplay Parent;
        internal void Refresh(CouncilActivitiesSnapshot s)
        {
            CouncilClock? clock = s.Clock;
            // Pause and Stop share visibility: only for an activity manager while a clock exists
            // and IsClockFinished reports it unfinished.
            pause.IsVisible = stop.IsVisible = Parent.Page.ActivityManager && clock is not null && !Parent.Page.IsClockFinished(clock);
            pause.IsEnabled = stop.IsEnabled = Parent.Page._model.CanAct;
            // The button caption follows the phase, so a paused clock offers Resume.
            pause.Text = clock?.Phase == AccessibilityLocale.PausedPhase() ? L.LoungeActivity_Resume : L.LoungeActivity_Pause;
        }
        /// <summary>
        /// The seconds entry is used only by timer mode (index 0).
        /// </summary>
        internal void ModeChanged(object? sender, EventArgs e) => seconds.IsVisible = mode.SelectedIndex == 0;
        internal Task StartAsync()
        {
            int value;
            string clockMode = mode.SelectedIndex == 0 ? AccessibilityLocale.TimerMode() : AccessibilityLocale.StopwatchMode();
            // A stopwatch always sends 1 as its total. A timer sends the parsed seconds, and
            // unparsable text becomes 0.
            int total = mode.SelectedIndex == 1 ? 1 : int.TryParse(seconds.Text, out value) ? value : 0;
            return Parent.Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.ClockActivity(), AccessibilityLocale.StartAction(), null, null, null, null, null, total, false, 0, null, null, clockMode, null, null, null), null);
        }
        internal void RefreshStart(CouncilActivitiesSnapshot s)
        {
            // A new clock can be started only when none exists or the current one is finished.
            start.IsEnabled = Parent.Page._model.CanAct && Parent.Page.ActivityManager && (s.Clock is null || Parent.Page.IsClockFinished(s.Clock));
        }
    }
    sealed class TopicDisplay
    {
        public Label current;
        public Label limit;
        public CouncilRoomPage Page;
        internal void Refresh(CouncilActivitiesSnapshot s)
        {
            // A topic that exists but is not Visible is shown as no topic.
            current.Text = s.Topic is { Visible: true } topic ? topic.Text : L.LoungeActivity_NoTopic;
            limit.Text = L.LoungeActivity_TopicsLeft(s.TopicChangesLeft);
        }
        internal Task StopAsync()
        {
            CouncilTopic? topic = Page._model.Snapshot?.Activities?.Topic;
            if (topic is null)
                return Task.CompletedTask;
            // Stopping passes the topic's Revision and runs TopicChangedAsync as the follow-up.
            return Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.TopicActivity(), AccessibilityLocale.StopAction(), topic.Id, topic.Revision, null, null, null, 180, false, 0, null, null, null, null, null, null), Page.TopicChangedAsync);
        }
        internal Task NewTopicAsync() => Page.NewTopicAsync(Page.TopicChangedAsync);
    }
    sealed class TopicEditor
    {
        /// <summary>
        /// The topic being replaced. When it is null, the replace edit is sent with a null Id and
        /// Revision.
        /// </summary>
        public CouncilTopic previous;
        public Editor text;
        public Button save;
        public Button stop;
        public CouncilRoomPage.TopicDisplay Parent;
        internal Task SaveAsync()
        {
            return Parent.Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.TopicActivity(), AccessibilityLocale.ReplaceAction(), previous?.Id, previous?.Revision, text.Text, null, null, 180, false, 0, null, null, null, null, null, null), Parent.Page.TopicChangedAsync);
        }
        internal void Refresh(CouncilActivitiesSnapshot s)
        {
            // Saving needs remaining topic changes, so at 0 the editor cannot submit.
            save.IsEnabled = Parent.Page._model.CanAct && Parent.Page.ActivityManager && s.TopicChangesLeft > 0;
            // Stop is offered only for a topic that is currently Visible.
            stop.IsVisible = Parent.Page.ActivityManager && s.Topic is { Visible: true };
            stop.IsEnabled = Parent.Page._model.CanAct;
        }
    }
    sealed class SingingQueue
    {
        public Label current;
        public Label queue;
        public CouncilRoomPage Page;
        public Button join;
        public Button leave;
        internal void Refresh(CouncilActivitiesSnapshot s)
        {
            CouncilSinging? singing = s.Singing;
            // An open session shows the current singer, or a waiting message when nobody is
            // singing.
            if (singing is { Open: true })
                current.Text = s.Singing.Current is { } person ? L.LoungeActivity_SingingTurn(person.Name) : L.LoungeActivity_WaitingNext;
            else
                current.Text = L.LoungeActivity_SingingClosed;
            singing = s.Singing;
            // The queue is listed only while the session is open and non-empty, with each entry
            // formatted by QueueEntry.
            queue.Text = singing is { Open: true } && singing.Queue is { Length: > 0 }
                ? string.Join(AccessibilityLocale.QueueSeparator(), singing.Queue.Select(CouncilRoomPage.SharedLambdas.Instance.QueueEntry))
                : L.LoungeActivity_QueueEmpty;
        }
        internal Task JoinAsync()
        {
            CouncilSinging? singing = Page._model.Snapshot?.Activities?.Singing;
            if (singing is null)
                return Task.CompletedTask;
            return Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.SingingActivity(), AccessibilityLocale.JoinAction(), singing.Id, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }
        internal Task LeaveAsync()
        {
            CouncilSinging? singing = Page._model.Snapshot?.Activities?.Singing;
            if (singing is null)
                return Task.CompletedTask;
            return Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.SingingActivity(), AccessibilityLocale.LeaveAction(), singing.Id, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }
        internal void RefreshButtons(CouncilActivitiesSnapshot s)
        {
            CouncilSinging? singing = s.Singing;
            // The viewer counts as in line when they are the current singer or appear anywhere in
            // the queue.
            bool inLine = singing?.Current?.PlayerId == Page._model.Snapshot?.ViewerId || (singing is not null && singing.Queue.Any(IsViewer));
            // Join and Leave are mutually exclusive, and both are hidden unless the session is
            // open.
            join.IsVisible = singing?.Open == true && !inLine;
            leave.IsVisible = (singing?.Open ?? false) && inLine;
            join.IsEnabled = leave.IsEnabled = Page._model.CanAct;
        }
        /// <summary>
        /// Used as the queue predicate above; it compares against the live model's viewer, not
        /// against the snapshot being refreshed.
        /// </summary>
        internal bool IsViewer(CouncilActivityPerson person) => person.PlayerId == Page._model.Snapshot?.ViewerId;
        internal Task StartAsync()
        {
            // Starting a session sends no Id or Revision because no session exists yet.
            return Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.SingingActivity(), AccessibilityLocale.StartAction(), null, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }
        internal Task NextAsync()
        {
            CouncilSinging? singing = Page._model.Snapshot?.Activities?.Singing;
            if (singing is null)
                return Task.CompletedTask;
            // Advancing and stopping pass the Revision, while joining and leaving send only the
            // Id.
            return Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.SingingActivity(), AccessibilityLocale.NextAction(), singing.Id, singing.Revision, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }
        internal Task StopAsync()
        {
            CouncilSinging? singing = Page._model.Snapshot?.Activities?.Singing;
            if (singing is null)
                return Task.CompletedTask;
            return Page.SendActivityAsync(new CouncilActivityEdit(AccessibilityLocale.SingingActivity(), AccessibilityLocale.StopAction(), singing.Id, singing.Revision, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }
    }
    sealed class SingingControls
    {
        public Button start;
        public Button next;
        public Button stop;
        public CouncilRoomPage.SingingQueue Parent;
        internal void Refresh(CouncilActivitiesSnapshot s)
        {
            // Start is offered while no session is open; Next and Stop are offered only while one
            // is.
            start.IsVisible = Parent.Page.ActivityManager && s.Singing?.Open != true;
            next.IsVisible = stop.IsVisible = Parent.Page.ActivityManager && s.Singing?.Open == true;
            start.IsEnabled = stop.IsEnabled = Parent.Page._model.CanAct;
            // Next is enabled only when someone is singing or queued, because otherwise there is
            // nobody to advance to.
            next.IsEnabled = Parent.Page._model.CanAct && s.Singing is { } singing && (singing.Current is not null || singing.Queue.Length != 0);
        }
    }
    sealed partial class MiniGameView
    {
        /// <summary>
        /// Holds the page reference, the game's controls and state, and delegates for scale, timer,
        /// target and refresh updates that other code invokes.
        /// </summary>
        public CouncilRoomPage Page;
        public bool autoJoin;
        public Label status;
        public Label timer;
        public Image artwork;
        public string art;
        public string scene;
        public int generation;
        public Label hint;
        public Grid targets;
        public Border result;
        public Label resultText;
        public Button[] buttons;
        public Label registration;
        public Button join;
        public Label seatHint;
        public Button leave;
        public Button begin;
        public Button start;
        public Button stop;
        public string layoutKey;
        public Action<double> applyScale;
        public Action<double, bool> applyTimer;
        public Action<double, bool> applyTargets;
        public Action refresh;
    }
}
