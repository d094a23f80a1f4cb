/*
 * Lays out a tappable banner: an icon visual and a title over a status line sit on a rounded
 * gradient card, a small red dot overlays its corner, and a transparent button covers everything
 * on top. The visible labels are kept out of the accessibility tree, so screen readers hear only
 * the button's description. SetStatus changes the status text, shows or hides the dot, and
 * rewrites that description to include the new status.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The Academy's growth journey as one large button. It carries a
/// status line and a small attention dot that stays hidden until a status asks
/// for it, and the button's description always names the banner.</summary>
public sealed class GrowthBanner : Grid
{
    /// <summary>
    /// The status line has no text until SetStatus runs. Screen readers reach it only through the
    /// button description.
    /// </summary>
    private readonly Label _status;
    private readonly Border _attention;
    private readonly Button _button;
    /// <summary>
    /// Kept so SetStatus can rebuild the description as title plus status.
    /// </summary>
    private readonly string _title;

    public GrowthBanner(string icon, string title, string id, Action action)
    {
        _status = new Label { FontSize = 15, LineBreakMode = LineBreakMode.TailTruncation,
            TextColor = Color.FromArgb("#D4C2A0") };
        _title = title;
        MinimumHeightRequest = 76;

        var stack = new Grid { ColumnSpacing = 12 };
        stack.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(52)));
        stack.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        // Added without a column index, so it lands in the 52-wide first column. The text stack
        // goes into the star column.
        stack.Add(GrowthVisual.A(icon));
        // The same words sit in the button name below; a VoiceOver reader has no
        // business being handed them twice.
        var headline = new Label { Text = title, FontSize = 20,
            FontFamily = GameStyle.DisplayFace, TextColor = GameStyle.Ink };
        AutomationProperties.SetIsInAccessibleTree(headline, false);
        AutomationProperties.SetIsInAccessibleTree(_status, false);
        stack.Add(new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center,
            Children = { headline, _status } }, 1);
        // All three children share this grid's single cell, so the order of Add decides stacking:
        // the card goes first, then the dot, then the button on top, which takes taps anywhere on
        // the banner.
        Add(new Border
        {
            Content = stack,
            Padding = new Thickness(14, 12),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 20 },
            Background = GameStyle.Gradient(Color.FromArgb("#302412"), Color.FromArgb("#211D15")),
            Shadow = GameStyle.Lift(new SolidColorBrush(Color.FromArgb("#050402")),
                0.22f, 4, new Point(0, 3)),
        });
        _attention = new Border
        {
            WidthRequest = 14,
            HeightRequest = 14,
            StrokeThickness = 2,
            Stroke = Colors.White,
            BackgroundColor = Color.FromArgb("#C53A34"),
            StrokeShape = new RoundRectangle { CornerRadius = 7 },
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Margin = 12,
            IsVisible = false,
            InputTransparent = true,
        };
        AutomationProperties.SetIsInAccessibleTree(_attention, false);
        // Added before the button, so the transparent button still lies above the dot.
        Add(_attention);
        _button = GameStyle.Button(L.Open, id, action, neutral: false,
            emphasised: false, disableWhenWorking: false);
        // The background is transparent in both light and dark themes so the gradient card shows
        // through.
        _button.SetAppTheme(VisualElement.BackgroundColorProperty, Colors.Transparent,
            Colors.Transparent);
        _button.SetAppTheme(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        // The 2-unit border stays transparent until focus. The handlers below only swap its
        // colour, which makes the focus ring visible.
        _button.BorderWidth = 2;
        _button.Padding = 0;
        _button.CornerRadius = 20;
        _button.Focused += (_, _) => _button.BorderColor = GameStyle.Ink;
        _button.Unfocused += (_, _) => _button.BorderColor = Colors.Transparent;
        // Until SetStatus is called, the title alone is announced.
        SemanticProperties.SetDescription(_button, title);
        Add(_button);
    }

    public void SetStatus(string status, bool attention)
    {
        _status.Text = status;
        _attention.IsVisible = attention;
        // For example, SetStatus("2 new", true) shows the dot and makes the description combine
        // the title with "2 new".
        SemanticProperties.SetDescription(_button, L.Accessibility_Detail(_title, status));
    }
}
