/*
 * Holds the palette of the investigation views and three factories the rows build on. Paper_ wraps
 * content in a raised note. Label_ makes text that ignores touch and is hidden from screen
 * readers. Hit makes a transparent button to lay over a row, so one control takes both the touches
 * and the spoken description. Because Label_ hides every label it makes, whatever a row shows must
 * also be said by the description on its Hit button.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.Accessibility;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>What every view of the investigation shares: its paper, its ink, its marks, and
/// the few constructors worth naming.</summary>
internal static class InvestigationStyle
{
    public static readonly Color Paper = Color.FromArgb("#F4E7BE");
    public static readonly Color PaperEdge = Color.FromArgb("#C8B07A");
    public static readonly Color Wood = Color.FromArgb("#6E4B2A");
    public static readonly Color Ink = Color.FromArgb("#101820");
    public static readonly Color Faded = Color.FromArgb("#8C8575");
    public static readonly Color Stamp = Color.FromArgb("#B8322F");
    /// <summary>The one yellow the investigation uses.</summary>
    public static readonly Color Pin = Color.FromArgb("#FFDE4D");

    /// <summary>A note pinned to the board: the paper's look, with a raised shadow.</summary>
    public static Border Paper_(View content, double padding = 12) => new()
    {
        Content = content, Padding = padding, BackgroundColor = Paper,
        Stroke = PaperEdge, StrokeThickness = 1.5,
        StrokeShape = new RoundRectangle { CornerRadius = 10 },
        Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), radius: 8, opacity: 0.35f, offset: new Point(0, 3)),
    };
    /// <summary>A record or fact label: inert, passed through by the pointer, and out of the
    /// tree, because the control it records already says all of this.</summary>
    public static Label Label_(string text, double size = 15, Color? color = null, bool mono = false)
    {
        // A null colour falls back to Ink; mono set to false leaves FontFamily null, which keeps
        // the platform's default font.
        var l = new Label { Text = text, FontSize = size, TextColor = color ?? Ink,
                             FontFamily = mono ? AlsatixFonts.Mono : null, LineBreakMode = LineBreakMode.WordWrap };
        l.InputTransparent = true;
        AutomationProperties.SetIsInAccessibleTree(l, false);
        return l;
    }
    /// <summary>A heading or line of the page's own text, read where it stands.</summary>
    public static Label Text(string text, double size = 15, Color? color = null, bool bold = false) => new()
    {
        Text = text, FontSize = size, TextColor = color ?? Ink,
        FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None, LineBreakMode = LineBreakMode.WordWrap,
    };
    /// <summary>A control laid over its own row: clear and edgeless, so the paper behind it
    /// still paints.</summary>
    public static Button Hit(string id, Action press)
    {
        var b = new Button { Text = "", AutomationId = id,
            BackgroundColor = Colors.Transparent, BorderWidth = 0, Padding = 0,
            MinimumHeightRequest = 44,
            MinimumWidthRequest = 44,
            CornerRadius = 8 };
        b.Clicked += (_, _) => press();
        return b;
    }
}
