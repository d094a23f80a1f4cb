/*
 * Builds two sheets for the council room: a rocket panel and a fruit-cutting activity panel. Each
 * one creates its controls, shows them in a sheet, and then hands those controls to a scope object
 * (RocketPanel or FruitPanelScope). The page keeps callbacks into that scope in its fields, so
 * later updates reach the same controls. A turn timer plays a clock-tick sound for the viewer's
 * own deadline and stops itself once that deadline or the page's visibility is gone.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.Contracts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

using Microsoft.Maui.Dispatching;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private Task ShowRocketAsync()
    {
        // The snapshot is read once here. With no snapshot or no rocket, nothing is shown.
        var snapshot = _model.Snapshot;
        var rocket = snapshot?.Rocket;
        if (rocket is null)
        {
            return Task.CompletedTask;
        }

        var view = new VerticalStackLayout { Spacing = 14 };
        view.Add(CouncilVisual.Button(L.LoungeRocket_Moments, Speak.Fb, ShowRocketMomentsAsync, false));
        view.Add(new Image { Source = GrowthArt.RocketCard, HeightRequest = 100, Aspect = Aspect.AspectFit });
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
        var launch = CouncilVisual.Button(L.LoungeRocket_Launch, Speak.Fc, () =>
        {
            // Reads the current snapshot when tapped and uses the rocket captured at open only if
            // the snapshot no longer has one. The viewer id still comes from the snapshot captured
            // at open.
            return LaunchRocketAsync(snapshot!.ViewerId, _model.Snapshot?.Rocket ?? rocket);
        }, true);
        view.Add(launch);
        view.Add(GameStyle.SectionTitle(L.LoungeRocket_Chests, 22));
        VerticalStackLayout chests;
        view.Add(chests = new VerticalStackLayout { Spacing = 12 });
        // Chest rows are keyed by Guid, and the empty label is added first as the placeholder
        // shown while there are no chests.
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
        Sheet(L.LoungeRocket_Title, view, null, null, null);

        // The scope gets every control that its Refresh and clock handler update, along with the
        // snapshot and rocket captured when the sheet opened.
        var scope = new RocketPanel { page = this, snapshot = snapshot!, rocket = rocket, fuel = fuel, meter = meter, reset = reset, title = title, launch = launch, status = status, rows = rows, chests = chests, empty = empty, discovered = discovered, discover = discover, discoveryEmpty = discoveryEmpty };
        // Stored on the page so later economy changes refresh this sheet, then run once so the
        // controls are filled in before the first update arrives.
        _economyUpdate = scope.Refresh;
        _economyUpdate();
        // A one-second dispatcher timer drives the scope's clock handler. It replaces any timer
        // already held in _activityClock.
        _activityClock = Dispatcher.CreateTimer();
        _activityClock.Interval = TimeSpan.FromSeconds(1);
        _activityClock.Tick += scope.OnClockTick;
        _activityClock.Start();
        return Task.CompletedTask;
    }

    private Task ShowFruitPanelAsync()
    {
        var snapshot = _model.Snapshot;
        // The `!= true` test also rejects a missing snapshot, activities or kind list, because the
        // null-conditional chain gives null in those cases.
        if (snapshot?.Activities?.SupportedKinds?.Contains(CouncilActivityCatalog.Fruit) != true)
        {
            return Task.CompletedTask;
        }
        var scope = new FruitPanelScope { page = this };
        var view = new VerticalStackLayout { Spacing = 12 };
        var layout = new List<Action<CouncilActivitiesSnapshot>>();
        // The status and timer strip follows the text direction, while the cell grid below is
        // always right-to-left.
        var panel = new Grid { ColumnSpacing = 12, RowSpacing = 4, FlowDirection = UiText.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight };
        panel.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        panel.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        panel.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        panel.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        var status = GameStyle.Label(Speak.An, 20, null, true);
        panel.Add(status);
        // Status fills row 0 across both columns, and the timer sits in row 0's column below it
        // (column 0, row 1).
        Grid.SetColumnSpan(status, 2);
        var timer = GameStyle.Label(Speak.An, 16, GameStyle.Teal, true);
        panel.Add(timer, 0, 1);
        var artwork = new Image { Aspect = Aspect.AspectFit, InputTransparent = true };
        // The artwork is decorative: hidden from screen readers and passing touches through to
        // what lies beneath.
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
        // 25 cut cells, each bound to its own FruitCutChoice, so a tap reports that cell's index.
        // The cells are created here but not added to grid in this method.
        var buttons = new Button[25];
        for (var i = 0; i < buttons.Length; i++)
        {
            var index = i;
            buttons[i] = CouncilVisual.Button(Speak.An, Speak.Fd + index, new FruitCutChoice { index = index, panel = scope }.CutAsync, false);
            buttons[i].FontSize = 17;
            buttons[i].Padding = 10;
            buttons[i].MinimumHeightRequest = 76;
        }
        view.Add(grid);
        var result = GameStyle.Label(Speak.An, 16, null);
        view.Add(result);
        var endingText = GameStyle.Label(Speak.FE, 18, GameStyle.Gold, true);
        var ending = CouncilVisual.PanelBorder(endingText);
        // Inserted at index 0, so the ending banner sits above the artwork added earlier.
        view.Insert(0, ending);
        var players = GameStyle.Label(Speak.An, 15, null);
        view.Add(players);
        Button join, leave, begin, start, stop;
        view.Add(join = CouncilVisual.Button(L.LoungeGame_Join, Speak.Fe, JoinFruitAsync, true));
        view.Add(leave = CouncilVisual.Button(L.LoungeFruitPanel_CancelRegistration, Speak.FF, LeaveFruitAsync));
        view.Add(begin = CouncilVisual.Button(L.LoungeGame_Begin, Speak.Ff, StartFruitAsync, true));
        view.Add(start = CouncilVisual.Button(L.LoungeGame_Open, Speak.FG, CreateFruitAsync, true));
        view.Add(stop = CouncilVisual.Button(L.LoungeFruitPanel_StopAll, Speak.Fg, CancelFruitAsync));
        var rules = CouncilVisual.Button(L.LoungeGame_Rules, Speak.FH, ShowFruitRulesAsync);
        rules.HorizontalOptions = LayoutOptions.Center;
        view.Add(rules);
        (scope.status, scope.timer, scope.artwork, scope.host, scope.hint, scope.proposal, scope.grid, scope.buttons, scope.result, scope.ending, scope.endingText, scope.players) = (status, timer, artwork, host, hint, proposal, grid, buttons, result, ending, endingText, players);
        (scope.join, scope.leave, scope.begin, scope.start, scope.stop) = (join, leave, begin, start, stop);
        layout.Add(scope.Render);
        ShowActivityPanel(L.LoungeFruitPanel_Title, view, layout, panel);
        _activityGameSheet = true;
        // The sheet generation is captured after ShowActivityPanel, so the scope carries the value
        // current for this sheet.
        scope.generation = _sheetGeneration;
        _arrangeActivityGame = scope.ApplyLayout;
        _activityCells = buttons;
        _activityNavigation = new GameNavigationGroup(scope.Close);
        for (var i = 0; i < buttons.Length; i++)
        {
            // Two cells per navigation row. Even indices go to column 1 and odd ones to column 0,
            // so i=0 lands at row 0, column 1, i=1 at row 0, column 0, and i=24 at row 12, column
            // 1.
            _activityNavigation.Add(buttons[i], i / 2, 1 - (i % 2));
        }
        // Runs the scope's layout once now that the cells and navigation are registered.
        _arrangeActivityGame();
        return Task.CompletedTask;
    }

    private void StopTurnTimer()
    {
        // Calling this is harmless when no ticker exists. Clearing the field lets a new ticker be
        // created later.
        _turnTicker?.Stop();
        _turnTicker = null;
    }

    private void TickTurnTimer()
    {
        // The ticker stops itself once the page is hidden, rewards are not in the foreground, or
        // the viewer has no deadline of their own.
        if (!_visible || !_rewardForeground || _model.Snapshot is not { } snapshot || snapshot.Activities is not { } activities
            || CouncilGameSoundCues.OwnDeadline(activities, snapshot.ViewerId) is not { } deadline)
        {
            StopTurnTimer();
            return;
        }
        // No sound plays when there is no countdown value, or when this deadline and second were
        // already ticked, so each second of a deadline sounds at most once however often this
        // runs.
        if (CouncilGameSoundCues.LastSeconds(deadline, EstimatedServerNow(activities)) is not { } secondsLeft || _tickedSecond == (deadline, secondsLeft))
        {
            return;
        }
        _tickedSecond = (deadline, secondsLeft);
        // The visibility check is passed along as a callback, so playback can see _visible as it
        // stands later.
        SocialSoundSession.Play(GameSound.CueClockTick, () => _visible);
    }
}
