/*
 * Builds a tappable banner from three layers stacked in one grid cell: a rounded gradient card
 * with an icon, the title and a status line; a small red dot at its top end; and a clear button
 * over everything. Only the button is in the accessibility tree. Its description starts as the
 * title, and once SetStatus runs it becomes the title combined with the status through the
 * localized detail text. SetStatus is the only way the status line and the dot change after
 * construction.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Localization;
using Alsatix.Accessibility;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class GrowthBanner : Grid
{
    private readonly Label _status;
    private readonly Border _attention;
    private readonly Button _button;
    private readonly string _title;
    public GrowthBanner(string icon, string title, string id, Action action)
    {
        _status = new Label { FontSize = 15, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.FromArgb("#D8D2EC") };
        _title = title;
        MinimumHeightRequest = 76;
        var name = new Label { Text = title, FontSize = 20, FontFamily = AlsatixFonts.Heading, TextColor = GameStyle.Ink };
        // Both labels leave the tree so a screen reader does not read their words a second time
        // beside the button's description.
        AutomationProperties.SetIsInAccessibleTree(name, false);
        AutomationProperties.SetIsInAccessibleTree(_status, false);
        var visual = new Grid { ColumnSpacing = 12, ColumnDefinitions = { new ColumnDefinition(new GridLength(52)), new ColumnDefinition(GridLength.Star) } };
        visual.Add(GrowthVisual.Art(icon, 52));
        visual.Add(new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { name, _status } }, 1, 0);
        Add(new Border { Content = visual, Padding = new Thickness(14, 12), StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 20 },
            Background = GameStyle.Gradient(Color.FromArgb("#2B2442"), Color.FromArgb("#11111E")),
            Shadow = GameStyle.Lift(new SolidColorBrush(Color.FromArgb("#F2B705")), radius: 4, opacity: 0.22f, offset: new Point(0, 3)) });
        // Added after the card and before the button, so the dot draws over the card while taps
        // still fall through to the button; it starts hidden until SetStatus asks for attention.
        _attention = new Border { WidthRequest = 14, HeightRequest = 14, StrokeThickness = 2, Stroke = Colors.White, BackgroundColor = Color.FromArgb("#FF6B6B"),
            StrokeShape = new RoundRectangle { CornerRadius = 7 }, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(12), IsVisible = false, InputTransparent = true };
        AutomationProperties.SetIsInAccessibleTree(_attention, false);
        Add(_attention);
        // Added last so it lies over the whole banner; its empty text and transparent colours
        // leave the card visible through it.
        _button = GameStyle.Button("", id, action, false, false, false);
        _button.SetAppThemeColor(BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        _button.SetAppThemeColor(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        _button.BorderWidth = 2;
        _button.Padding = 0;
        _button.CornerRadius = 20;
        // The 2-point border stays transparent until the button takes focus, which gives a visible
        // focus ring in Ink without changing the layout.
        _button.Focused += (_, _) => _button.BorderColor = GameStyle.Ink;
        _button.Unfocused += (_, _) => _button.BorderColor = Colors.Transparent;
        SemanticProperties.SetDescription(_button, title);
        Add(_button);
    }
    public void SetStatus(string status, bool attention)
    {
        _status.Text = status;
        _attention.IsVisible = attention;
        // The description is rebuilt from the stored title each time, so a second SetStatus
        // replaces the status rather than appending to it.
        SemanticProperties.SetDescription(_button, L.Accessibility_Detail(_title, status));
    }
}
