/*
 * Builds a fixed-size tool card that stacks a glyph over a short name, with a button laid over
 * both to take taps and run the press callback. The labels start empty, so call Set after
 * constructing the card. Set fills in the glyph and name for a tool kind, puts the screen-reader
 * description on the button, and changes the card's look for the enabled and selected states.
 */
using Microsoft.Maui.Controls.Shapes;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

internal sealed class InvestigationToolCard : Border
{
    private readonly Label _glyph;
    private readonly Label _name;

    public int CardId { get; }
    public Button Button { get; }

    public InvestigationToolCard(int cardId, string id, Action press)
    {
        _glyph = InvestigationStyle.Text(string.Empty, 24);
        _name = InvestigationStyle.Text(string.Empty, 12, bold: true);
        CardId = cardId;
        // The button id joins the two values as strings, so id "tool" with card 3 gives "tool3".
        Button = InvestigationStyle.Hit(id + cardId, press);
        _glyph.HorizontalTextAlignment = _name.HorizontalTextAlignment = TextAlignment.Center;
        _name.MaxLines = 2;
        _name.LineBreakMode = LineBreakMode.TailTruncation;
        var content = new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center,
            Children = { _glyph, _name } };
        // Both children share the grid's only cell, and the button is added last, so it sits on
        // top of the labels.
        Content = new Grid { Children = { content, Button } };
        WidthRequest = 70;
        HeightRequest = 94;
        Padding = 4;
        BackgroundColor = InvestigationStyle.Paper;
        Stroke = InvestigationStyle.PaperEdge;
        StrokeThickness = 1.5;
        StrokeShape = new RoundRectangle { CornerRadius = 9 };
        Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), .30f, 5, new Point(0, 2));
    }

    public void Set(
        InvestigationToolKind kind,
        string accessibleText,
        bool enabled,
        bool selected = false)
    {
        _glyph.Text = InvestigationText.ToolGlyph(kind);
        _name.Text = InvestigationText.ToolShort(kind);
        SemanticProperties.SetDescription(Button, accessibleText);
        // This only dims the card: the button's enabled state is not changed here.
        Opacity = enabled ? 1 : .55;
        Stroke = selected ? GameStyle.Gold : InvestigationStyle.PaperEdge;
        // These unselected values match the stroke set in the constructor, so deselecting restores
        // the original look.
        StrokeThickness = selected ? 3 : 1.5;
    }
}
