/*
 * Builds a row of equal-width tab buttons, each with a small count badge over it, and keeps
 * exactly one tab selected. Select changes the selection and raises Changed, and SetReady changes
 * one tab's badge count. Both go through Refresh, which redraws every tab's colours, badge and
 * screen-reader description. The arrays hold one entry per tab, indexed by the tab's position in
 * the title list.
 */
using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.AccessibilityLab.Services;
using L = Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Peer segments for switching content inside one page.</summary>
public sealed class GrowthTabs : ContentView
{
    private readonly Button[] _buttons;
    private readonly Border[] _badges;
    private readonly Label[] _counts;
    private readonly string[] _titles;
    /// <summary>
    /// Holds each tab's badge count. Every count starts at zero, so no badge shows until SetReady
    /// is called.
    /// </summary>
    private readonly int[] _ready;
    private int _selected;

    /// <summary>Noun appended to a tab's screen-reader name when it has ready items.</summary>
    public string CountNoun { get; init; } = L.Growth_Controls_Ready;

    /// <summary>
    /// At least one title is required: with none, the clamp's upper bound is -1 and Math.Clamp
    /// throws. An out-of-range selection is clamped, so 5 with three titles selects the last tab.
    /// </summary>
    public GrowthTabs(string idPrefix, int selected, params string[] titles)
    {
        _titles = titles;
        _ready = new int[titles.Length];
        _buttons = new Button[titles.Length];
        _badges = new Border[titles.Length];
        _counts = new Label[titles.Length];
        _selected = Math.Clamp(selected, 0, titles.Length - 1);
        var grid = new Grid { ColumnSpacing = 4 };
        for (var i = 0; i < titles.Length; i++)
        {
            // Each lambda captures its own copy of the index. Capturing i directly would make
            // every tab call Select with titles.Length, which Select ignores.
            var index = i;
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            var title = titles[i];
            var button = GameStyle.Button(title, $"{idPrefix}Tab{i}", () => Select(index));
            button.FontSize = 15;
            button.Padding = new Thickness(6, 8);
            button.MinimumHeightRequest = 48;
            button.CornerRadius = 11;
            button.BorderWidth = 0;
            // The count badge is decorative; the tab's description carries the count.
            var count = new Label
            {
                FontSize = 12,
                FontFamily = GameStyle.Fonts.Bold,
                TextColor = Colors.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };
            var badge = new Border
            {
                Content = count,
                BackgroundColor = Color.FromArgb(GameTheme.AccentHex),
                StrokeThickness = 1.5,
                Stroke = Colors.White,
                Padding = new Thickness(5, 0),
                MinimumWidthRequest = 20,
                HeightRequest = 20,
                StrokeShape = new RoundRectangle { CornerRadius = 10 },
                InputTransparent = true,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, -4, -2, 0),
                ZIndex = 2
            };
            AutomationProperties.SetIsInAccessibleTree(badge, false);
            AutomationProperties.SetExcludedWithChildren(badge, true);
            _buttons[i] = button;
            _badges[i] = badge;
            _counts[i] = count;
            // The inner grid stacks the badge over its button, so the badge's end/start alignment,
            // negative margin and ZIndex pin it to the button's top-right corner.
            grid.Add(new Grid { Children = { button, badge } }, i, 0);
        }
        var border = GameStyle.Surface(grid, padding: 4);
        border.StrokeShape = new RoundRectangle { CornerRadius = 15 };
        Content = border;
        // This runs before any object initializer sets CountNoun. With all counts still zero, no
        // description uses the noun yet, and later refreshes pick up the value that was set.
        Refresh();
        WindowsKeyboardRegions.RegisterTabGroup(_buttons);
    }

    public event Action? Changed;
    public int Selected => _selected;

    public void Select(int index)
    {
        // Tapping the current tab, or passing an out-of-range index, changes nothing and raises no
        // Changed event.
        if (index == _selected || index < 0 || index >= _buttons.Length)
        {
            return;
        }

        _selected = index;
        Refresh();
        Changed?.Invoke();
    }

    /// <summary>Sets the number of ready items shown as a badge on a tab; zero hides the badge.</summary>
    public void SetReady(int index, int count)
    {
        // An unchanged count skips the redraw of all tabs.
        if (_ready[index] == count)
        {
            return;
        }
        _ready[index] = count;
        Refresh();
    }

    private void Refresh()
    {
        for (var i = 0; i < _buttons.Length; i++)
        {
            var selected = i == _selected;
            var button = _buttons[i];
            button.Text = _titles[i];
            var ready = _ready[i];
            _badges[i].IsVisible = ready > 0;
            // Counts above 99 are capped so the badge keeps its size.
            _counts[i].Text = ready > 99 ? $"{GrowthVisual.FormatWhole(99)}+" : GrowthVisual.FormatWhole(ready);
            GameStyle.BindColor(button, VisualElement.BackgroundColorProperty, selected ? GameStyle.Gold : GameStyle.Panel);
            // In light theme the text stays Ink either way. In dark theme only the selected gold
            // tab uses Ink, and the others use DarkInk.
            button.SetAppThemeColor(Button.TextColorProperty, GameStyle.Ink, selected ? GameStyle.Ink : GameStyle.DarkInk);
            // For a selected tab with 3 ready items, the description is the Count text built from
            // the Selected text, the formatted 3 and CountNoun.
            var name = selected ? L.Growth_Controls_Selected(_titles[i]) : _titles[i];
            if (ready > 0)
            {
                name = L.Growth_Controls_Count(name, GrowthVisual.FormatWhole(ready), CountNoun);
            }
            SemanticProperties.SetDescription(button, name);
        }
    }
}
