/*
 * Builds the activities area of a council room page: a sheet of tool and game buttons, live status
 * text, and helpers for banners, quiet buttons and shared clocks. ShowActivities assembles the
 * buttons and drops any game whose kind the snapshot does not list. It then passes the body to
 * ShowActivityPanel, which shows the sheet, stores the rendering callbacks and starts a one-second
 * dispatcher timer. On each tick, RefreshActivities hands the latest activities snapshot to every
 * stored callback, so the text is recomputed from fresh data. Actions go through RunActivity,
 * which runs them on the main thread and turns any exception into an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>Opens the named tool or game; anything else shows the activities panel.</summary>
    private Task OpenTool(string tool)
        => tool switch
        {
            _ when tool == ada.ctq.dK() => ShowSharePanelAsync(),
            _ when tool == ada.ctq.dm() => ShowPoll(),
            _ when tool == ada.ctq.dk() => ShowClock(),
            _ when tool == ada.ctq.dL() => ShowTopic(),
            _ when tool == ada.ctq.dO() => ShowSinging(),
            _ when tool == ada.ctq.dN() => ShowActivities(),
            _ when tool == ada.ctq.@do() => ShowActivities(),
            _ when tool == ada.ctq.dp() => ShowActivities(),
            _ when tool == ada.ctq.dl() => ShowActivities(),
            _ when tool == ada.ctq.dP() => ShowActivities(),
            _ when tool == ada.ctq.dn() => ShowActivities(),
            _ when tool == ada.ctq.dM() => ShowFruitPanelAsync(),
            _ when tool == ada.ctq.dQ() => ShowActivities(),
            _ => ShowActivities(),
        };

    /// <summary>
    /// An activity counts as live unless its kind matches one excluded kind, or matches a second
    /// kind while its state equals one particular value.
    /// </summary>
    private static bool IsLive(string kind, string state)
        => kind != ada.ctq.dq() && !(kind == ada.ctq.dR() && state == ada.ctq.dr());

    /// <summary>
    /// Changes the given button and returns that same instance, so it can be styled inline where it
    /// is created; the 44 minimum height keeps a tall touch target despite the small font.
    /// </summary>
    private static Button QuietButton(Button button)
    {
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        button.SetAppThemeColor(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        GameStyle.BindColor(button, Button.TextColorProperty, GameStyle.Muted);
        button.FontSize = 13d;
        button.Padding = new Thickness(12d, 4d);
        button.MinimumHeightRequest = 44d;
        button.HorizontalOptions = LayoutOptions.Center;
        return button;
    }

    /// <summary>A hidden banner: an icon beside a text line on a gradient.</summary>
    private static Border NoticeBanner(string icon, out Label text)
    {
        // The label goes back to the caller through the out parameter, so the caller can set its
        // text later and then reveal the banner.
        text = GameStyle.Label(ada.ctq.an(), 19d, GameStyle.Ink, true);
        text.VerticalTextAlignment = TextAlignment.Center;
        // Uses the same ink colour for light and dark themes, so the text stays readable on the
        // fixed gradient.
        text.SetAppThemeColor(Label.TextColorProperty, GameStyle.Ink, GameStyle.Ink);
        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 12d,
        };
        row.Add(CouncilVisual.Picture(icon, 48d));
        // The text sits in column 1 and takes the remaining width beside the auto-sized icon in
        // column 0.
        row.Add(text, 1, 0);
        var banner = new Border
        {
            Content = row,
            Padding = new Thickness(14d, 10d),
            StrokeThickness = 0d,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 16d },
        };
        banner.Background = new LinearGradientBrush(
            new GradientStopCollection
            {
                new GradientStop(Color.FromArgb(ada.ctq.dS()), 0f),
                new GradientStop(Color.FromArgb(ada.ctq.ds()), 1f),
            },
            new Point(0d, 0d),
            new Point(1d, 1d));
        // Starts hidden; callers make it visible once they have filled in the text.
        banner.IsVisible = false;
        return banner;
    }

    /// <summary>
    /// False while there is no snapshot; otherwise the Activities permission decides.
    /// </summary>
    private bool ActivityManager
        => _model.Snapshot is { } snapshot
        && May(snapshot, CouncilPermission.Activities);

    // Shared clocks extrapolate on this client from the last server sample.
    private DateTimeOffset EstimatedServerNow(CouncilActivitiesSnapshot snapshot)
        => snapshot.ServerNow.AddMilliseconds(_model.MediaSampleAgeMs);

    private double ClockElapsed(CouncilClock clock)
    {
        // When Mode matches one value, the limit is DurationSeconds in milliseconds; otherwise it
        // is 86,400,000 ms (one day). For example, 90 s gives 90,000; elapsed 89,500 plus 700 ms
        // of drift gives 90,200, which is capped at 90,000.
        var limit = clock.Mode == ada.ctq.dT() ? clock.DurationSeconds * 1000 : 86400000;
        // Sample age is added only while Phase matches one value, so a clock in any other phase
        // shows its stored elapsed time unchanged.
        var drift = clock.Phase == ada.ctq.dt() ? _model.MediaSampleAgeMs : 0d;
        return Math.Min(limit, clock.ElapsedMilliseconds + drift);
    }

    /// <summary>
    /// Because ClockElapsed never goes past the same limit, the &gt;= test is true exactly when the
    /// capped value reaches it; a matching Phase ends the clock regardless of time.
    /// </summary>
    private bool ClockFinished(CouncilClock clock)
        => clock.Phase == ada.ctq.dU() || ClockElapsed(clock) >= (clock.Mode == ada.ctq.dT() ? clock.DurationSeconds * 1000 : 86400000);

    /// <summary>Runs an activity action and shows its failure as an alert.</summary>
    private async Task RunActivity(Func<Task> open)
    {
        try
        {
            // Awaiting here lets exceptions thrown by the action reach the catch below.
            await MainThread.InvokeOnMainThreadAsync(open);
        }
        catch (Exception bb)
        {
            // The alert is also shown on the main thread, and its text comes from the caught
            // exception.
            await MainThread.InvokeOnMainThreadAsync(() =>
                DisplayAlertAsync(L.LoungeDisplay_Title, NetworkFaultDetails.Describe(bb), L.Common_Ok));
        }
    }

    // Every reading is computed from the snapshot it is given.
    private void RefreshActivities()
    {
        // While the page is hidden, ticks do nothing but keep firing.
        if (!_visible) return;
        // Nothing renders until the model holds a snapshot that includes activities.
        if (_model.Snapshot?.Activities is not { } snapshot) return;
        // Each binding receives the same snapshot instance, so all readings on screen come from
        // one sample.
        foreach (var binding in _activityBindings!) binding(snapshot);
    }

    private void ShowActivityPanel(string title, VerticalStackLayout body,
        List<Action<CouncilActivitiesSnapshot>> bindings, View? fixedSummary = null)
    {
        var status = GameStyle.Label(ada.ctq.an(), 14d, GameStyle.Muted, false);
        body.Add(status);
        // The status binding is appended last, so it runs after the callers' own bindings on each
        // refresh.
        bindings.Add(new StatusPanel { status = status, page = this }.Render);
        Sheet(title, body, null, fixedSummary, null);
        _activityBindings = bindings;
        // An immediate refresh fills the panel before the first timer tick, one second later.
        RefreshActivities();
        _activityClock = Dispatcher.CreateTimer();
        _activityClock.Interval = TimeSpan.FromSeconds(1);
        _activityClock.Tick += (_, _) => RefreshActivities();
        _activityClock.Start();
    }

    /// <summary>
    /// The after callback runs only when the edit succeeds; a failure in either step becomes the
    /// same alert.
    /// </summary>
    private async Task StartActivity(CouncilActivityEdit edit, Func<Task>? after = null)
        => await RunActivity(async () =>
        {
            await ApplyActivityEditAsync(edit);
            if (after is not null) await after();
        });

    private Task ShowActivities()
    {
        var body = new VerticalStackLayout { Spacing = 14d };
        var bindings = new List<Action<CouncilActivitiesSnapshot>>();
        body.Add(GroupTitle(L.LoungeActivity_ToolsGroup, null));
        (string Title, string Icon, Func<Task> Open)[] tools =
        [
            (L.LoungeActivity_Poll, ada.ctq.dm(), ShowPoll),
            (L.LoungeActivity_Clock, ada.ctq.dk(), ShowClock),
            (L.LoungeActivity_Topic, ada.ctq.dL(), ShowTopic),
            (L.LoungeActivity_Singing, ada.ctq.dO(), ShowSinging),
        ];
        for (var i = 0; i < tools.Length; i++)
        {
            // Ids are the prefix plus a 1-based index, so the first tool gets the prefix followed
            // by 1.
            body.Add(ActivityButton(tools[i].Title, tools[i].Icon, ada.ctq.du() + (i + 1), tools[i].Open));
        }
        // The share button appears only while ShareOffered is true.
        if (ShareOffered)
        {
            body.Add(ActivityButton(L.LoungeShare_Title, ada.ctq.dK(), ada.ctq.dV(), ShowSharePanelAsync));
        }
        // A null list means no filtering, so every game in the table below is shown.
        var supported = _model.Snapshot?.Activities?.SupportedKinds;
        var games = new (string Kind, string Title, Func<Task> Open)[]
        {
            (ada.ctq.@do(), L.LoungeActivity_TicTacToe, ShowActivities),
            (ada.ctq.dp(), L.LoungeActivity_Spy, ShowActivities),
            (ada.ctq.dl(), L.LoungeActivity_Guess, ShowActivities),
            (ada.ctq.dP(), L.LoungeActivity_Crocodile, ShowActivities),
            (ada.ctq.dn(), L.LoungeActivity_Bomb, ShowActivities),
            (ada.ctq.dM(), L.LoungeActivity_Fruit, ShowFruitPanelAsync),
            (ada.ctq.dN(), L.LoungeActivity_Dice, ShowActivities),
            (ada.ctq.dQ(), L.LoungeActivity_Surprise, ShowActivities),
        }.Where(game => supported is null || supported.Contains(game.Kind)).ToArray();
        // The games heading is added only when at least one game remains after filtering.
        if (games.Length != 0)
        {
            body.Add(GroupTitle(L.LoungeActivity_GamesGroup, ada.ctq.dv()));
        }
        foreach (var game in games)
        {
            // A game's kind serves as both its icon name and its id suffix.
            body.Add(ActivityButton(game.Title, game.Kind, ada.ctq.du() + game.Kind, game.Open));
        }
        var summary = GameStyle.Label(ada.ctq.an(), 15d, null, false);
        body.Add(summary);
        // The summary label is refreshed every tick through the bindings and not filled in once.
        bindings.Add(new ActivitySummary { summary = summary, page = this }.Render);
        ShowActivityPanel(L.LoungeActivity_Title, body, bindings);
        return Task.CompletedTask;
    }

    private static Button ActivityButton(string title, string icon, string id, Func<Task> open)
    {
        var button = CouncilVisual.Button(title, id, open, true, false);
        // The image path is the icon name placed between a fixed prefix and a fixed suffix.
        button.ImageSource = ada.ctq.dJ() + icon + ada.ctq.dj();
        button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 12d);
        return button;
    }

    private static View GroupTitle(string title, string? mark)
    {
        var label = GameStyle.SectionTitle(title, 17d);
        label.VerticalOptions = LayoutOptions.Center;
        // Without a mark, the bare label is returned with a smaller top margin than the marked
        // row.
        if (mark is null)
        {
            label.Margin = new Thickness(0d, 6d, 0d, 0d);
            return label;
        }
        var row = new HorizontalStackLayout
        {
            Spacing = 8d,
            Margin = new Thickness(0d, 10d, 0d, 0d),
        };
        var image = new Image
        {
            Source = mark,
            WidthRequest = 28d,
            HeightRequest = 28d,
            VerticalOptions = LayoutOptions.Center,
        };
        // The mark is decorative, so it is kept out of the accessibility tree and screen readers
        // announce only the title.
        AutomationProperties.SetIsInAccessibleTree(image, false);
        row.Add(image);
        row.Add(label);
        return row;
    }
}
