/*
 * Builds four council activity sheets: poll, clock, topic and singing. Each sheet creates its
 * controls once and collects callbacks that take a CouncilActivitiesSnapshot and update label text
 * and button visibility. It then passes its title, control stack and callbacks to
 * ShowActivityPanel. Buttons send an edit through ApplyActivityEditAsync with an activity catalog
 * entry, an action and, for most actions, the activity's id and revision. Some buttons then call
 * RefreshAsync. Manager-only controls exist only when ActivityManager is true at the moment the
 * sheet is built.
 */
using Alsatix.Client;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage {
  private Task ShowPoll() {
    CouncilActivitiesSnapshot? activities = _model.Snapshot?.Activities;
    // With no activities snapshot, no panel is shown. Past this point _model.Snapshot was non-null
    // when read.
    if (activities is null) return Task.CompletedTask;
    var stack = new VerticalStackLayout { Spacing = 14 };
    var views = new List<Action<CouncilActivitiesSnapshot>>();
    var pollSnapshot = activities.Poll;
    // Without a running or past poll, the sheet holds only the refresh button and, for managers,
    // the new-poll form.
    if (pollSnapshot is not null) {
      stack.Add(GameStyle.Label(pollSnapshot.Title, 20, bold: true));
      stack.Add(GameStyle.Label(pollSnapshot.Multiple ? L.LoungeActivity_MultipleRules : L.LoungeActivity_SingleRules, 14, GameStyle.Muted));
      var remaining = GameStyle.Label(string.Empty, 16, bold: true); stack.Add(remaining);
      // Remaining seconds round up and never go below zero: 12.3 s left shows 13, and a time past
      // EndsAt shows 0. EndsAt comes from the poll captured at build time; the server time
      // estimate comes from each new snapshot.
      views.Add(a => remaining.Text = L.LoungeActivity_Remaining(Math.Max(0, (int)Math.Ceiling((pollSnapshot.EndsAt - EstimatedServerNow(a)).TotalSeconds))));
      for (var optionIndex = 0; optionIndex < pollSnapshot.Options.Length; optionIndex++) {
        // The loop variable is copied because a for-loop variable is shared across iterations, so
        // lambdas capturing it would all see Options.Length.
        var choice = optionIndex;
        var option = pollSnapshot.Options[optionIndex];
        var row = new VerticalStackLayout { Spacing = 6 }; row.Add(GameStyle.Label(option.Text, 17, bold: true));
        var count = GameStyle.Label(string.Empty, 15); row.Add(count);
        // The vote edit carries the id and revision of the poll captured when the sheet was built,
        // plus this option's index as Choice.
        var vote = CouncilVisual.Button(pollSnapshot.Cost == 0 ? L.LoungeActivity_FreeVote : L.LoungeActivity_VoteCost(GrowthAmountText.Amount(GrowthCatalog.Diamonds, pollSnapshot.Cost)), CouncilIcons.VotePrefix + optionIndex, () => ApplyActivityEditAsync(new(CouncilActivityCatalog.Poll, CouncilActivityActions.Respond, pollSnapshot.Id, pollSnapshot.Revision, Choice: choice)), primary: true);
        // Screen readers hear the option text together with its price, or the free wording when
        // Cost is 0.
        SemanticProperties.SetDescription(vote, L.LoungeActivity_VoteSpeech(option.Text, pollSnapshot.Cost == 0 ? L.LoungeActivity_Free : GrowthAmountText.Amount(GrowthCatalog.Diamonds, pollSnapshot.Cost))); row.Add(vote);
        // Vote counts are read by position from the newer snapshot, and an index past its option
        // list shows 0. The button switches to change-vote wording once any option is marked
        // Selected.
        views.Add(activities => { var counts = activities.Poll?.Options.Select(o => o.Votes).ToArray() ?? []; count.Text = L.LoungeActivity_Votes(choice < counts.Length ? counts[choice] : 0); vote.Text = (activities.Poll?.Options.Any(o => o.Selected) == true ? L.LoungeActivity_VoteChange(option.Text) : L.LoungeActivity_VoteCast(option.Text)); });
        stack.Add(GameStyle.Surface(row));
      }
      var endPoll = CouncilVisual.Button(L.LoungeActivity_EndPoll, CouncilIcons.EndPoll, () => ApplyActivityEditAsync(new(CouncilActivityCatalog.Poll, CouncilActivityActions.Stop, pollSnapshot.Id, pollSnapshot.Revision))); stack.Add(endPoll);
      // A null poll makes Finished == false evaluate to false, so the end button hides when the
      // poll is gone as well as when it has finished.
      views.Add(activities => endPoll.IsVisible = ActivityManager && activities.Poll?.Finished == false);
    }
    // This calls the model's refresh directly rather than the page's RefreshAsync.
    var refreshPoll = CouncilVisual.Button(L.LoungeActivity_Refresh, CouncilIcons.Refresh, () => _model.RefreshAsync()); stack.Add(refreshPoll);
    if (ActivityManager) {
      var form = new VerticalStackLayout { Spacing = 12 }; form.Add(GameStyle.SectionTitle(L.LoungeActivity_NewPoll));
      var title = new Entry { Placeholder = L.LoungeActivity_OptionalTitle, MaxLength = 120 }; SemanticProperties.SetDescription(title, L.LoungeActivity_PollTitle); form.Add(title);
      var mode = new Picker { Title = L.LoungeActivity_VoteOn, ItemsSource = new[] { L.LoungeActivity_Topics, L.LoungeActivity_MicPeople }, SelectedIndex = 0 }; form.Add(mode);
      var choices = new Editor { Placeholder = L.LoungeActivity_OptionsPlaceholder, MaxLength = 647, AutoSize = EditorAutoSizeOption.TextChanges, MinimumHeightRequest = 120 }; SemanticProperties.SetDescription(choices, L.LoungeActivity_OptionsSpeech); form.Add(choices);
      var people = new VerticalStackLayout { Spacing = 6, IsVisible = false };
      var selected = new List<(Guid PlayerId, CheckBox Box)>();
      // Every member starts checked, so a topic-mode poll switched to people targets the whole
      // room unless boxes are cleared.
      foreach (var player in _model.Snapshot!.Members) { var check = new CheckBox { IsChecked = true }; SemanticProperties.SetDescription(check, L.LoungeActivity_VotePerson(player.Name)); var line = new HorizontalStackLayout { Spacing = 8 }; line.Add(check); line.Add(GameStyle.Label(player.Name, 16)); people.Add(line); selected.Add((player.PlayerId, check)); }
      // The hint for fewer than two members is only shown; it does not block the start button.
      if (selected.Count < 2) people.Add(GameStyle.Label(L.LoungeActivity_NeedTwo, 14, GameStyle.Muted)); form.Add(people);
      // The member list is shown only for the second mode, voting on people.
      mode.SelectedIndexChanged += (_, _) => people.IsVisible = mode.SelectedIndex == 1;
      var minutes = new[] { 1, 3, 5, 10, 15, 30, 60 };
      // SelectedIndex 1 picks the second entry of minutes, a 3-minute default.
      var duration = new Picker { Title = L.LoungeActivity_PollMinutes, ItemsSource = minutes.Select(L.LoungeActivity_Minutes).ToArray(), SelectedIndex = 1 }; form.Add(duration);
      var multiple = new Picker { Title = L.LoungeActivity_ChoicesPerPerson, ItemsSource = new[] { L.LoungeActivity_OneOption, L.LoungeActivity_MultipleOptions }, SelectedIndex = 0 }; form.Add(multiple);
      var cost = new Picker { Title = L.LoungeActivity_VoteFee, ItemsSource = new[] { L.LoungeActivity_Free, L.LoungeActivity_FiveDiamonds }, SelectedIndex = 0 }; form.Add(cost);
      // In topic mode, options are split on newlines, trimmed, and empty lines are dropped, so
      // "A\n\n B \n" becomes ["A", "B"]. Exactly one of Options and Targets is non-null. Seconds
      // is minutes × 60, for example 3 gives 180. Cost is 5 or 0. The finally block refreshes even
      // when the edit throws.
      var start = CouncilVisual.Button(L.LoungeActivity_StartPoll, CouncilIcons.StartPoll, async () => { try { await ApplyActivityEditAsync(new(CouncilActivityCatalog.Poll, CouncilActivityActions.Start, Title: title.Text, Options: mode.SelectedIndex == 0 ? (choices.Text ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : null, Targets: mode.SelectedIndex == 1 ? [.. selected.Where(item => item.Box.IsChecked).Select(item => item.PlayerId)] : null, Seconds: minutes[duration.SelectedIndex] * 60, Multiple: multiple.SelectedIndex == 1, Cost: cost.SelectedIndex == 1 ? 5 : 0)); } finally { await RefreshAsync(); } }, primary: true); form.Add(start);
      // Starting a poll is offered when there is no poll (null != false is true) or the current
      // one has finished.
      views.Add(activities => start.IsVisible = activities.Poll?.Finished != false);
      stack.Add(form);
    }
    ShowActivityPanel(L.LoungeActivity_Poll, stack, views, null);
    return Task.CompletedTask;
  }
  private Task ShowClock() {
    var stack = new VerticalStackLayout { Spacing = 14 };
    var views = new List<Action<CouncilActivitiesSnapshot>>();
    var display = GameStyle.Label(string.Empty, 36, bold: true); SemanticProperties.SetHeadingLevel(display, SemanticHeadingLevel.Level2); stack.Add(display);
    var state = GameStyle.Label(string.Empty, 16); stack.Add(state);
    // The status reads not started when no clock exists, running for the Running phase, and
    // stopped for any other phase.
    views.Add(activities => { display.Text = Clock(); state.Text = activities.Clock is null ? L.LoungeActivity_ClockNotStarted : activities.Clock.Phase == CouncilActivityPhases.Running ? L.LoungeActivity_ClockRunning : L.LoungeActivity_ClockStopped; });
    if (ActivityManager) {
      // Unlike the poll sheet, pause and stop read the clock's id and revision from the model at
      // click time.
      var pause = CouncilVisual.Button(L.LoungeActivity_Pause, CouncilIcons.Pause, () => ApplyActivityEditAsync(new(CouncilActivityCatalog.Clock, CouncilActivityActions.Pause, _model.Snapshot?.Activities?.Clock?.Id, _model.Snapshot?.Activities?.Clock?.Revision))); stack.Add(pause);
      var stop = CouncilVisual.Button(L.LoungeActivity_StopClock, CouncilIcons.StopClock, () => ApplyActivityEditAsync(new(CouncilActivityCatalog.Clock, CouncilActivityActions.Stop, _model.Snapshot?.Activities?.Clock?.Id, _model.Snapshot?.Activities?.Clock?.Revision))); stack.Add(stop);
      // Pause needs a running clock, while stop is shown for any existing clock, including a
      // paused one.
      views.Add(activities => { pause.IsVisible = activities.Clock?.Phase == CouncilActivityPhases.Running; stop.IsVisible = activities.Clock is not null; });
      var mode = new Picker { Title = L.LoungeActivity_ClockType, ItemsSource = new[] { L.LoungeActivity_Countdown, L.LoungeActivity_Stopwatch }, SelectedIndex = 0 }; stack.Add(mode);
      var seconds = new Entry { Placeholder = L.LoungeActivity_SecondsPlaceholder, Text = "60", Keyboard = Keyboard.Numeric, MaxLength = 4 };
      SemanticProperties.SetDescription(seconds, L.LoungeActivity_SecondsSpeech); stack.Add(seconds);
      // The seconds entry applies only to the countdown; it starts visible because index 0 is
      // selected.
      mode.SelectedIndexChanged += (_, _) => seconds.IsVisible = mode.SelectedIndex == 0;
      // A stopwatch always sends 1 second. A countdown parses the entry, so "90" sends 90 and
      // unparsable text sends 0. RefreshAsync runs only if the edit completes without throwing.
      var start = CouncilVisual.Button(L.LoungeActivity_StartClock, CouncilIcons.StartClock, async () => { await ApplyActivityEditAsync(new(CouncilActivityCatalog.Clock, CouncilActivityActions.Start, Seconds: mode.SelectedIndex == 1 ? 1 : int.TryParse(seconds.Text, out var total) ? total : 0, Mode: mode.SelectedIndex == 0 ? CouncilClockModes.Timer : CouncilClockModes.Stopwatch)); await RefreshAsync(); }, primary: true); stack.Add(start);
      // Start is offered in every state except Running, so it also restarts a paused or stopped
      // clock.
      views.Add(activities => start.IsVisible = activities.Clock?.Phase != CouncilActivityPhases.Running);
    }
    ShowActivityPanel(L.LoungeActivity_Clock, stack, views, null);
    return Task.CompletedTask;
  }
  private Task ShowTopic() {
    var stack = new VerticalStackLayout { Spacing = 14 };
    var views = new List<Action<CouncilActivitiesSnapshot>>();
    var current = GameStyle.Label(string.Empty, 21, bold: true); stack.Add(current);
    var limit = GameStyle.Label(string.Empty, 14, GameStyle.Muted); stack.Add(limit);
    // The limit text uses 240, the same figure as the editor's MaxLength below.
    views.Add(activities => { current.Text = activities.Topic?.Text ?? L.LoungeActivity_NoTopic; limit.Text = L.LoungeActivity_TopicLimit(240); });
    if (ActivityManager) {
      // The topic captured here supplies the Id and Revision for both pinning and removing, for as
      // long as this sheet is open.
      var previous = _model.Snapshot?.Activities?.Topic;
      var text = new Editor { Placeholder = L.LoungeActivity_TopicPlaceholder, MaxLength = 240, MinimumHeightRequest = 120, AutoSize = EditorAutoSizeOption.TextChanges };
      SemanticProperties.SetDescription(text, L.LoungeActivity_NewTopic); stack.Add(text);
      var save = CouncilVisual.Button(L.LoungeActivity_PinTopic, CouncilIcons.PinTopic, async () => { await ApplyActivityEditAsync(new(CouncilActivityCatalog.Topic, CouncilActivityActions.Start, previous?.Id, previous?.Revision, text.Text)); await RefreshAsync(); }, primary: true); stack.Add(save);
      var stop = CouncilVisual.Button(L.LoungeActivity_RemoveTopic, CouncilIcons.RemoveTopic, () => ApplyActivityEditAsync(new(CouncilActivityCatalog.Topic, CouncilActivityActions.Stop, previous?.Id, previous?.Revision))); stack.Add(stop);
      // The editor is reset to the captured topic's text whenever it differs, not to the text in
      // the incoming snapshot. Remove visibility reads the model's current snapshot instead of the
      // callback argument.
      views.Add(_ => { if (text.Text != previous?.Text) text.Text = previous?.Text; stop.IsVisible = _model.Snapshot?.Activities?.Topic is not null; });
    }
    stack.Add(CouncilVisual.Button(L.LoungeActivity_Refresh, CouncilIcons.Refresh, () => _model.RefreshAsync()));
    ShowActivityPanel(L.LoungeActivity_Topic, stack, views, null);
    return Task.CompletedTask;
  }
  private Task ShowSinging() {
    var stack = new VerticalStackLayout { Spacing = 14 };
    var views = new List<Action<CouncilActivitiesSnapshot>>();
    stack.Add(GameStyle.Label(L.LoungeActivity_SingingRules, 15, GameStyle.Muted));
    var current = GameStyle.Label(string.Empty, 21, bold: true); var queue = GameStyle.Label(string.Empty, 17); stack.Add(current); stack.Add(queue);
    views.Add(activities => {
      var activeSong = 0;
      // With a current singer, the label names them along with the viewer's queue position;
      // otherwise it shows the stopped text.
      current.Text = activities.Singing?.Current?.Name is { } name ? L.LoungeActivity_CurrentSinger(name, SingingPosition(activities.Singing), activeSong) : L.LoungeActivity_SongStopped;
      // A non-empty queue shows position, length and names joined by the localized list separator.
      // A null or empty queue shows the empty-queue text.
      queue.Text = activities.Singing?.Queue is { Length: > 0 } names ? L.LoungeActivity_QueueSpeech(SingingPosition(activities.Singing), names.Length, string.Join(L.Common_ListSeparator, names.Select(person => person.Name))) : L.LoungeActivity_QueueEmpty;
    });
    var join = CouncilVisual.Button(L.LoungeActivity_JoinQueue, CouncilIcons.JoinQueue, () => ApplyActivityEditAsync(new(CouncilActivityCatalog.Singing, CouncilActivityActions.Join, _model.Snapshot?.Activities?.Singing?.Id)), primary: true); stack.Add(join);
    var leave = CouncilVisual.Button(L.LoungeActivity_LeaveQueue, CouncilIcons.LeaveQueue, () => ApplyActivityEditAsync(new(CouncilActivityCatalog.Singing, CouncilActivityActions.Leave, _model.Snapshot?.Activities?.Singing?.Id))); stack.Add(leave);
    views.Add(activities => {
      // Joining is offered to managers who are not queued (position 0), or whose queued turn is
      // not the current singer. Leaving is offered whenever the viewer's position is above zero.
      join.IsVisible = ActivityManager && (SingingPosition(activities.Singing) == 0 || activities.Singing!.Current?.PlayerId != _model.Snapshot?.ViewerId); leave.IsVisible = SingingPosition(activities.Singing) > 0;
    });
    if (ActivityManager) {
      var start = CouncilVisual.Button(L.LoungeActivity_OpenSinging, CouncilIcons.OpenSinging, async () => { await ApplyActivityEditAsync(new(CouncilActivityCatalog.Singing, CouncilActivityActions.Start)); await RefreshAsync(); }, primary: true); stack.Add(start);
      var next = CouncilVisual.Button(L.LoungeActivity_NextPerson, CouncilIcons.NextSinger, async () => { await ApplyActivityEditAsync(new(CouncilActivityCatalog.Singing, CouncilActivityActions.Next, _model.Snapshot?.Activities?.Singing?.Id)); await RefreshAsync(); }, primary: true); stack.Add(next);
      var stop = CouncilVisual.Button(L.LoungeActivity_EndSinging, CouncilIcons.EndSinging, () => ApplyActivityEditAsync(new(CouncilActivityCatalog.Singing, CouncilActivityActions.Stop, _model.Snapshot?.Activities?.Singing?.Id))); stack.Add(stop);
      views.Add(activities => {
        // Opening is offered whenever singing is absent or not open.
        start.IsVisible = activities.Singing?.Open != true;
        var rest = 0;
        var activeSong = 0;
        // The next-person button appears only while singing is open and SingingPosition reports
        // exactly 1.
        next.IsVisible = activities.Singing?.Open == true && SingingPosition(activities.Singing) is 1 && rest == 0;
        next.Text = (rest > 0 ? L.LoungeActivity_NextSongZero(rest) : activeSong > 0 ? L.LoungeActivity_NextPersonSong(activeSong) : L.LoungeActivity_NextPerson);
        // Ending is available whenever a singing activity exists, open or not.
        stop.IsVisible = activities.Singing is not null;
      });
    }
    ShowActivityPanel(L.LoungeActivity_Singing, stack, views, null);
    return Task.CompletedTask;
  }
}
