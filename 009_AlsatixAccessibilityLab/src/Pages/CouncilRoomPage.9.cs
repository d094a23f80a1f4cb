using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.Contracts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Windows;

using Microsoft.Maui.Dispatching;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private Task ShowRocketAsync()
    {
        var snapshot = _model.Snapshot;
        var rocket = snapshot?.Rocket;
        if (rocket is null)
        {
            return Task.CompletedTask;
        }

        var view = new VerticalStackLayout { Spacing = 14 };
        view.Add(CouncilVisual.Command(L.LoungeRocket_Moments, Speak.Fb, () => KnowGameAsync(L.LoungeRocket_Moments, "rocket-moments", nameof(VoiceCommand.RocketMoments), VoiceCommand.RocketMoments, L.LoungeRocket_Scene), false));
        view.Add(CouncilVisual.Artwork(CouncilArtwork.RocketLaunch, 100));
        var fuel = GameStyle.Label(Speak.An, 22, null, true);
        var meter = new ProgressBar { ProgressColor = GameStyle.Gold };
        var reset = GameStyle.Label(Speak.An, 14, GameStyle.Muted);
        var title = GameStyle.Label(Speak.An, 16, GameStyle.Gold, true);
        view.Add(fuel);
        view.Add(meter);
        view.Add(reset);
        view.Add(title);
        view.Add(GameStyle.Label(L.LoungeRocket_FuelRules, 14, GameStyle.Muted));
        view.Add(GameStyle.Label(L.LoungeRocket_RewardRules, 14, GameStyle.Muted));
        var launch = CouncilVisual.Command(L.LoungeRocket_Launch, Speak.Fc, () =>
        {
            if (_model.BeginRocket() is null) { SetActivityStatus(L.LoungeRocket_NotEnoughFuel); return Task.CompletedTask; }
            return OpenRocket();
        }, true);
        view.Add(launch);
        view.Add(GameStyle.SectionTitle(L.LoungeRocket_Chests, 22));
        VerticalStackLayout chests;
        view.Add(chests = new VerticalStackLayout { Spacing = 12 });
        var rows = new Dictionary<Guid, (Label, Button)>();
        var empty = GameStyle.Label(L.LoungeRocket_Empty, 15, GameStyle.Muted);
        chests.Add(empty);
        view.Add(GameStyle.SectionTitle(L.LoungeRocket_Public, 22));
        VerticalStackLayout discover;
        view.Add(discover = new VerticalStackLayout { Spacing = 8 });
        var discovered = new Dictionary<Guid, Button>();
        var discoveryEmpty = GameStyle.Label(L.LoungeRocket_NoAnnouncements, 15, GameStyle.Muted);
        discover.Add(discoveryEmpty);
        Label status;
        view.Add(status = GameStyle.Label(Speak.An, 14, GameStyle.Muted));
        SetRoot(L.LoungeRocket_Title, view, null, null, null);

        _economyUpdate = () => MatchDispatcher.Dispatch(UpdateEconomy);
        _economyUpdate();
        _activityClock = Dispatcher.CreateTimer();
        _activityClock.Interval = TimeSpan.FromSeconds(1);
        _activityClock.Tick += OnActivityClockTick;
        _activityClock.Start();
        return Task.CompletedTask;
    }

    private Task ShowFruitPanelAsync()
    {
        var snapshot = _model.Snapshot;
        if (snapshot?.Activities?.SupportedKinds?.Contains(CouncilActivityKinds.FruitSlots) != true)
        {
            return Task.CompletedTask;
        }
        var view = new VerticalStackLayout { Spacing = 12 };
        var layout = new List<Action<CouncilActivitiesSnapshot>>();
        var panel = new Grid { ColumnSpacing = 12, RowSpacing = 4, FlowDirection = UiText.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight };
        panel.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        panel.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        panel.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        panel.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        var status = GameStyle.Label(Speak.An, 20, null, true);
        panel.Add(status);
        Grid.SetColumnSpan(status, 2);
        var timer = GameStyle.Label(Speak.An, 16, GameStyle.Teal, true);
        panel.Add(timer, 0, 1);
        var artwork = new Image { Source = CouncilArtwork.FruitMachine, HeightRequest = 96, Aspect = Aspect.AspectFit, InputTransparent = true };
        AutomationProperties.SetIsInAccessibleTree(artwork, false);
        view.Add(artwork);
        var host = GameStyle.Label(Speak.An, 16, null, true);
        view.Add(host);
        var hint = GameStyle.Label(Speak.An, 15, GameStyle.Muted);
        view.Add(hint);
        var proposal = GameStyle.Label(Speak.An, 17, GameStyle.Teal, true);
        view.Add(proposal);
        var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10, FlowDirection = FlowDirection.RightToLeft };
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        var buttons = new Button[25];
        for (var i = 0; i < buttons.Length; i++)
        {
            var index = i;
            buttons[i] = CouncilVisual.Command(Speak.An, Speak.Fd + index, () => Press(index), false);
            buttons[i].FontSize = 17;
            buttons[i].Padding = 10;
            buttons[i].MinimumHeightRequest = 76;
        }
        view.Add(grid);
        var result = GameStyle.Label(Speak.An, 16, null);
        view.Add(result);
        var ending = Compact(Speak.FE, out var endingText);
        view.Insert(0, ending);
        var players = GameStyle.Label(Speak.An, 15, null);
        view.Add(players);
        Button join, leave, begin, start, stop;
        view.Add(join = CouncilVisual.Command(L.LoungeGame_Join, Speak.Fe, () => Mutate(L.LoungeGame_Join, _model.Join, false), true));
        view.Add(leave = CouncilVisual.Command(L.LoungeFruitPanel_CancelRegistration, Speak.FF, () => Mutate(L.LoungeFruitPanel_CancelRegistration, _model.Leave, false)));
        view.Add(begin = CouncilVisual.Command(L.LoungeGame_Begin, Speak.Ff, () => Mutate(L.LoungeGame_Begin, (snapshot, viewer) => _model.Begin(snapshot, viewer, L.LoungeFruitPanel_MachineStarted), false), true));
        view.Add(start = CouncilVisual.Command(L.LoungeGame_Open, Speak.FG, () => Mutate(L.LoungeGame_Open, (_, viewer) => _model.Start(viewer), false), true));
        view.Add(stop = CouncilVisual.Command(L.LoungeFruitPanel_StopAll, Speak.Fg, () => Mutate(L.LoungeFruitPanel_StopAll, (snapshot, viewer) => _model.Stop(snapshot, viewer, L.LoungeFruitPanel_AllStopped), false)));
        view.Add(Centered(CouncilVisual.Command(L.LoungeGame_Rules, Speak.FH, () => KnowGameAsync(L.LoungeGame_Rules, "fruit-rules", nameof(VoiceCommand.FruitRules), VoiceCommand.FruitRules, L.LoungeFruitPanel_Rules))));
        string? layoutKey = null;
        var generation = 0;
        layout.Add(Apply);
        SetRoot(L.LoungeFruitPanel_Title, view, layout, panel);
        _activityGameSheet = true;
        generation = _sheetGeneration;
        _arrangeActivityGame = ArrangeActivityCells;
        _activityCells = buttons;
        _activityNavigation = new GameNavigationGroup(() => Mutate(L.LoungeFruitPanel_StopAll, (snapshot, viewer) => _model.Stop(snapshot, viewer, L.LoungeFruitPanel_AllStopped)));
        for (var i = 0; i < buttons.Length; i++)
        {
            _activityNavigation.Add(buttons[i], i / 2, 1 - (i % 2));
        }
        ArrangeActivityGame();
        return Task.CompletedTask;
    }

    private async Task RevealChestAsync(int index)
    {
        var task = _chestTask;
        if (task is null || _emote == true)
        {
            return;
        }
        bool confirm;
        try
        {
            confirm = await task;
        }
        finally
        {
            if (ReferenceEquals(_chestTask, task))
            {
                _chestTask = null;
            }
        }

        var refreshed = await _model.RefreshAsync();
        if (!refreshed)
        {
            VoiceSession.AnnounceWhenEnabled(L.LoungeRocket_SyncFailed);
            return;
        }
        if (!confirm)
        {
            DisplaySnapshot(_model.Snapshot!);
            return;
        }

        var reveal = _model.BeginChestReveal(index);
        if (reveal is null)
        {
            VoiceSession.AnnounceWhenEnabled(_model.Status);
            DisplaySnapshot(_model.Snapshot!);
            return;
        }

        VoiceSession.AnnounceWhenEnabled(L.LoungeRocket_MedalReveal, reveal.Medal);
        if (_model.IsChestMutationCurrent(reveal))
        {
            _model.FinishChestReveal(reveal);
        }
        VoiceSession.AnnounceWhenEnabled(L.LoungeRocket_Public, reveal.Medal);
        DisplaySnapshot(_model.Snapshot!);
    }

    private async Task ConfirmChestAsync(string action, string title, string text, string accept)
    {
        var acceptTask = CreateAcceptTask(accept);
        _chestTask = acceptTask;
        await VoiceSession.Ask(BuildChestPrompt(action, title, text, accept), () => acceptTask,
            IsAccessibleBackNavigation, IsUnownedLifecycleIndicator);
    }

    private void StopTurnTimer()
    {
        _turnTicker?.Stop();
        _turnTicker = null;
    }

    private void TickTurnTimer()
    {
        if (!_visible || !_rewardForeground || _model.Snapshot is not { } snapshot || snapshot.Activities is not { } activities
            || CouncilGameSoundCues.OwnDeadline(activities, snapshot.ViewerId) is not { } deadline)
        {
            StopTurnTimer();
            return;
        }
        if (CouncilGameSoundCues.LastSeconds(deadline, Timing(activities)) is not { } secondsLeft || _tickedSecond == (deadline, secondsLeft))
        {
            return;
        }
        _tickedSecond = (deadline, secondsLeft);
        SocialSoundSession.Play(GameSound.TimerTick, () => _visible);
    }

    private void OnNavigationSound(GameSound sound)
    {
        if (sound is not (GameSound.WidgetArrowUp or GameSound.WidgetArrowDown))
        {
            return;
        }
        MainThread.BeginInvokeOnMainThread(() => OnWidgetArrow(sound));
    }
}
