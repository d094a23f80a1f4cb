using Alsatix.Client;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage {
  private Task ShowPoll() {
    CouncilActivitiesSnapshot? activities = _model.Snapshot?.Activities;
    if (activities is null) return Task.CompletedTask;
    var stack = new VerticalStackLayout { Spacing = 14 };
    var views = new List<Action<CouncilActivitiesSnapshot>>();
    var pollSnapshot = activities.Poll;
    if (pollSnapshot is not null) {
      stack.Add(GameStyle.Label(pollSnapshot.Title, 20, bold: true));
      stack.Add(GameStyle.Label(pollSnapshot.Multiple ? L.LoungeActivity_MultipleRules : L.LoungeActivity_SingleRules, 14, GameStyle.Muted));
      var remaining = GameStyle.Label(string.Empty, 16, bold: true); stack.Add(remaining);
      views.Add(_ => remaining.Text = CouncilVisual.Remaining(pollSnapshot.EndsAtUtc));
      for (var optionIndex = 0; optionIndex < pollSnapshot.Options.Length; optionIndex++) {
        var choice = optionIndex;
        var option = pollSnapshot.Options[optionIndex];
        var row = new VerticalStackLayout { Spacing = 6 }; row.Add(GameStyle.Label(option.Text, 17, bold: true));
        var count = GameStyle.Label(string.Empty, 15); row.Add(count);
        var vote = CouncilVisual.Action(pollSnapshot.Cost == 0 ? L.LoungeActivity_FreeVote : L.LoungeActivity_VoteCost(GrowthAmountText.Amount(CouncilIcons.Vote, pollSnapshot.Cost)), CouncilIcons.VotePrefix + optionIndex, () => _model.VoteAsync(choice), primary: true);
        SemanticProperties.SetDescription(vote, L.LoungeActivity_VoteSpeech(option.Text, pollSnapshot.Cost == 0 ? L.LoungeActivity_Free : GrowthAmountText.Amount(CouncilIcons.Vote, pollSnapshot.Cost))); row.Add(vote);
        views.Add(activities => { var counts = activities.Poll?.Counts ?? []; count.Text = L.LoungeActivity_VotesCount(choice < counts.Length ? counts[choice] : 0); vote.Text = CouncilVisual.Icon(CouncilIcons.VotePrefix + choice) + " " + (activities.Poll?.Voted == true ? L.VoteActionChange(option.Text) : L.VoteActionCast(option.Text)); });
        stack.Add(GameStyle.Surface(row));
      }
      var endPoll = CouncilVisual.Action(L.LoungeActivity_EndPoll, CouncilIcons.EndPoll, () => _model.EndPollAsync()); stack.Add(endPoll);
      views.Add(activities => endPoll.IsVisible = ActivityManager && activities.Poll?.Active == true);
    }
    var refreshPoll = CouncilVisual.Action(L.LoungeActivity_Refresh, CouncilIcons.Refresh, () => _model.RefreshAsync()); stack.Add(refreshPoll);
    if (ActivityManager) {
      var form = new VerticalStackLayout { Spacing = 12 }; form.Add(GameStyle.SectionTitle(L.LoungeActivity_NewPoll));
      var title = new Entry { Placeholder = L.LoungeActivity_OptionalTitle, MaxLength = 120 }; SemanticProperties.SetDescription(title, L.LoungeActivity_PollTitle); form.Add(title);
      var mode = new Picker { Title = L.LoungeActivity_VoteOn, ItemsSource = new[] { L.LoungeActivity_Topics, L.LoungeActivity_MicPeople }, SelectedIndex = 0 }; form.Add(mode);
      var choices = new Editor { Placeholder = L.LoungeActivity_OptionsPlaceholder, MaxLength = 647, AutoSize = EditorAutoSizeOption.TextChanges, MinimumHeightRequest = 120 }; SemanticProperties.SetDescription(choices, L.LoungeActivity_OptionsSpeech); form.Add(choices);
      var people = new VerticalStackLayout { Spacing = 6, IsVisible = false };
      var selected = new List<(Guid PlayerId, CheckBox Box)>();
      foreach (var player in _model.Snapshot!.Members.Where(member => member.Connected)) { var check = new CheckBox { IsChecked = true }; SemanticProperties.SetDescription(check, L.LoungeActivity_VotePerson(player.Name)); var line = new HorizontalStackLayout { Spacing = 8 }; line.Add(check); line.Add(GameStyle.Label(player.Name, 16)); people.Add(line); selected.Add((player.PlayerId, check)); }
      if (selected.Count < 2) people.Add(GameStyle.Label(L.LoungeActivity_NeedTwo, 14, GameStyle.Muted)); form.Add(people);
      mode.SelectedIndexChanged += (_, _) => people.IsVisible = mode.SelectedIndex == 1;
      var minutes = new[] { 1, 3, 5, 10, 15, 30, MessageStep };
      var duration = new Picker { Title = L.LoungeActivity_PollMinutes, ItemsSource = minutes.Select(L.LoungeActivity_Minutes).ToArray(), SelectedIndex = 1 }; form.Add(duration);
      var multiple = new Picker { Title = L.LoungeActivity_ChoicesPerPerson, ItemsSource = new[] { L.LoungeActivity_OneOption, L.LoungeActivity_MultipleOptions }, SelectedIndex = 0 }; form.Add(multiple);
      var cost = new Picker { Title = L.LoungeActivity_VoteFee, ItemsSource = new[] { L.LoungeActivity_Free, L.LoungeActivity_FiveDiamonds }, SelectedIndex = 0 }; form.Add(cost);
      var start = CouncilVisual.Action(L.LoungeActivity_StartPoll, CouncilIcons.StartPoll, async () => { try { await _model.StartPollAsync(title.Text, mode.SelectedIndex, choices.Text, minutes[duration.SelectedIndex], multiple.SelectedIndex == 1, [.. selected.Where(item => item.Box.IsChecked).Select(item => item.PlayerId)], CouncilDefaults.VoteCosts[cost.SelectedIndex]); } finally { await Refresh(); } }, primary: true); form.Add(start);
      views.Add(activities => start.IsVisible = activities.Poll?.Active != true);
      stack.Add(form);
    }
    Render(L.LoungeActivity_Poll, stack, views, null);
    return Task.CompletedTask;
  }
  private Task ShowClock() {
    var stack = new VerticalStackLayout { Spacing = 14 };
    var views = new List<Action<CouncilActivitiesSnapshot>>();
    var display = GameStyle.Label(string.Empty, 36, bold: true); SemanticProperties.SetHeadingLevel(display, SemanticHeadingLevel.Level2); stack.Add(display);
    var state = GameStyle.Label(string.Empty, 16); stack.Add(state);
    views.Add(activities => { display.Text = Clock(); state.Text = activities.Clock is null ? L.LoungeIdle : L.LoungeActivity_ClockState(Clock(), activities.Clock.Running); });
    if (ActivityManager) {
      var pause = CouncilVisual.Action(L.LoungeActivity_Pause, CouncilIcons.Pause, () => _model.StopClockAsync(resetSeconds: false)); stack.Add(pause);
      var stop = CouncilVisual.Action(L.LoungeActivity_StopClock, CouncilIcons.StopClock, () => _model.StopClockAsync()); stack.Add(stop);
      views.Add(activities => { pause.IsVisible = activities.Clock?.Running == true; stop.IsVisible = activities.Clock is not null; });
      var mode = new Picker { Title = L.LoungeActivity_ClockType, ItemsSource = new[] { L.LoungeActivity_Countdown, L.LoungeActivity_Stopwatch }, SelectedIndex = 0 }; stack.Add(mode);
      var seconds = new Entry { Placeholder = L.LoungeActivity_SecondsPlaceholder, Text = CouncilDefaults.DefaultClockSeconds.ToString(System.Globalization.CultureInfo.CurrentUICulture), Keyboard = Keyboard.Numeric, MaxLength = 4 };
      SemanticProperties.SetDescription(seconds, L.LoungeActivity_SecondsSpeech); stack.Add(seconds);
      mode.SelectedIndexChanged += (_, _) => seconds.IsVisible = mode.SelectedIndex == 0;
      var start = CouncilVisual.Action(L.LoungeActivity_StartClock, CouncilIcons.StartClock, async () => { await _model.StartClockAsync(mode.SelectedIndex == 0, seconds.Text); await Refresh(); }, primary: true); stack.Add(start);
      views.Add(activities => start.IsVisible = activities.Clock?.Running != true);
    }
    Render(L.LoungeActivity_Clock, stack, views, null);
    return Task.CompletedTask;
  }
  private Task ShowTopic() {
    var stack = new VerticalStackLayout { Spacing = 14 };
    var views = new List<Action<CouncilActivitiesSnapshot>>();
    var current = GameStyle.Label(string.Empty, 21, bold: true); stack.Add(current);
    var limit = GameStyle.Label(string.Empty, 14, GameStyle.Muted); stack.Add(limit);
    views.Add(activities => { current.Text = activities.Topic?.Text ?? L.LoungeActivity_NoTopic; limit.Text = L.LoungeActivity_TopicLimit(CouncilDefaults.TopicLength); });
    if (ActivityManager) {
      var previous = _model.Snapshot?.Activities?.Topic;
      var text = new Editor { Placeholder = L.LoungeActivity_TopicPlaceholder, MaxLength = 240, MinimumHeightRequest = 120, AutoSize = EditorAutoSizeOption.TextChanges };
      SemanticProperties.SetDescription(text, L.LoungeActivity_NewTopic); stack.Add(text);
      var save = CouncilVisual.Action(L.LoungeActivity_PinTopic, CouncilIcons.PinTopic, async () => { await _model.SetTopicAsync(text.Text); await Refresh(); }, primary: true); stack.Add(save);
      var stop = CouncilVisual.Action(L.LoungeActivity_RemoveTopic, CouncilIcons.RemoveTopic, () => _model.StopTopicAsync()); stack.Add(stop);
      views.Add(_ => { if (text.Text != previous?.Text) text.Text = previous?.Text; stop.IsVisible = _model.Snapshot?.Activities?.Topic is not null; });
    }
    stack.Add(CouncilVisual.Action(L.LoungeActivity_Refresh, CouncilIcons.Refresh, () => _model.RefreshAsync()));
    Render(L.LoungeActivity_Topic, stack, views, null);
    return Task.CompletedTask;
  }
  private Task ShowSinging() {
    var stack = new VerticalStackLayout { Spacing = 14 };
    var views = new List<Action<CouncilActivitiesSnapshot>>();
    stack.Add(GameStyle.Label(L.LoungeActivity_SingingRules, 15, GameStyle.Muted));
    var current = GameStyle.Label(string.Empty, 21, bold: true); var queue = GameStyle.Label(string.Empty, 17); stack.Add(current); stack.Add(queue);
    views.Add(activities => {
      var songSeconds = CouncilDefaults.SingingSongSeconds;
      var activeSong = activities.Singing?.SongStartedAt is DateTimeOffset start && activities.Singing.CurrentPlayerId is not null
        ? Math.Max(0, (int)Math.Ceiling((start.AddSeconds(songSeconds).UtcDateTime - DateTime.UtcNow).TotalSeconds))
        : 0;
      current.Text = activities.Singing?.CurrentName is { } name ? L.LoungeActivity_CurrentSinger(name, activities.Singing.QueuePosition ?? 1, activeSong) : L.LoungeActivity_SongStopped;
      queue.Text = activities.Singing?.Queue is { Length: > 0 } names ? L.LoungeActivity_QueueSpeech(activities.Singing.QueuePosition ?? 1, names.Length, string.Join(L.TopicListSeparator, names)) : L.LoungeActivity_QueueEmpty;
    });
    var join = CouncilVisual.Action(L.LoungeActivity_JoinQueue, CouncilIcons.JoinQueue, () => _model.JoinSingingAsync(), primary: true); stack.Add(join);
    var leave = CouncilVisual.Action(L.LoungeActivity_LeaveQueue, CouncilIcons.LeaveQueue, () => _model.LeaveSingingAsync()); stack.Add(leave);
    views.Add(activities => {
      join.IsVisible = ActivityManager && (activities.Singing?.Queued != true || activities.Singing.CurrentPlayerId != activities.Singing.YourPlayerId); leave.IsVisible = activities.Singing?.Queued == true;
    });
    if (ActivityManager) {
      var start = CouncilVisual.Action(L.LoungeActivity_OpenSinging, CouncilIcons.OpenSinging, async () => { await _model.StartSingingAsync(); await Refresh(); }, primary: true); stack.Add(start);
      var next = CouncilVisual.Action(L.LoungeActivity_NextPerson, CouncilIcons.NextSinger, async () => { await _model.NextSingerAsync(); await Refresh(); }, primary: true); stack.Add(next);
      var stop = CouncilVisual.Action(L.LoungeActivity_EndSinging, CouncilIcons.EndSinging, () => _model.StopSingingAsync()); stack.Add(stop);
      views.Add(activities => {
        start.IsVisible = activities.Singing?.Active != true;
        var hasSinger = activities.Singing?.CurrentPlayerId is not null;
        var rest = hasSinger && activities.Singing?.QueuePosition is int position
          ? Math.Max(0, (int)Math.Ceiling(activities.Singing!.LastAdvanceAt.AddSeconds(CouncilDefaults.SingingRestSeconds).Subtract(DateTime.UtcNow).TotalSeconds))
          : 0;
        var songSeconds = CouncilDefaults.SingingSongSeconds;
        var activeSong = activities.Singing?.SongStartedAt is DateTimeOffset songStart ? Math.Max(0, (int)Math.Ceiling((songStart.AddSeconds(songSeconds).UtcDateTime - DateTime.UtcNow).TotalSeconds)) : 0;
        next.IsVisible = activities.Singing?.Active == true && activities.Singing.QueuePosition is 1 && rest == 0;
        next.Text = CouncilVisual.Icon(CouncilIcons.NextSinger) + " " + (rest > 0 ? L.LoungeActivity_NextSongZero(L.CountdownSeconds(L.CountdownOptionClock, rest)) : activeSong > 0 ? L.LoungeActivity_NextPersonSong(L.CountdownSeconds(L.CountdownOptionClock, activeSong)) : L.LoungeActivity_NextPerson);
        stop.IsVisible = activities.Singing is not null;
      });
    }
    Render(L.LoungeActivity_Singing, stack, views, null);
    return Task.CompletedTask;
  }
}
