/*
 * Draws one clue as a rounded strip with a glyph column and a wrapping text column, with a
 * transparent Hit button stacked over both, so the strip has a single touch target and a single
 * spoken element. Update sets the glyph and text only when they differ from what is shown. It
 * crosses the text out and fades it when through is true, sets the button's description, and
 * outlines the strip in gold when underDog is true.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.Accessibility;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A clue on the board: its glyph, what is known, and the 44-point control that is
/// the whole of its accessibility element.</summary>
internal sealed class InvestigationLine : Border
{
    private readonly Label _glyph;
    private readonly Label _text;
    public Button Hit { get; }
    public InvestigationLine(string id, Action press)
    {
        _glyph = InvestigationStyle.Label_("");
        _text = InvestigationStyle.Label_("");
        Hit = InvestigationStyle.Hit(id, press);
        var row = new Grid { ColumnSpacing = 6, ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) } };
        _glyph.VerticalTextAlignment = TextAlignment.Center; row.Add(_glyph);
        row.Add(_text, 1, 0);
        Content = new Grid { Children = { row, Hit } };
        Padding = new Thickness(8, 5); BackgroundColor = Colors.White.WithAlpha(0.6f);
        Stroke = InvestigationStyle.PaperEdge; StrokeThickness = 1; StrokeShape = new RoundRectangle { CornerRadius = 6 };
    }
    public void Update(string glyph, string text, string description, bool through = false, bool underDog = false)
    {
        if (_glyph.Text != glyph) _glyph.Text = glyph;
        if (_text.Text != text) _text.Text = text;         // MAUI resets accessibility focus on every write,
        _text.TextDecorations = through ? TextDecorations.Strikethrough : TextDecorations.None; // even an identical one
        _text.TextColor = through ? InvestigationStyle.Faded : InvestigationStyle.Ink;
        SemanticProperties.SetDescription(Hit, description); // the control is its whole element; a label's words would be said twice over
        Stroke = underDog ? GameStyle.Gold : InvestigationStyle.PaperEdge;
        // Gold at 2.5 points when underDog is true, otherwise the 1-point paper edge, so a later
        // call with false removes the highlight.
        StrokeThickness = underDog ? 2.5 : 1;
    }
}
