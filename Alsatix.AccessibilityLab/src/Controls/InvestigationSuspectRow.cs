/*
 * Lays out one suspect in two columns: a card with the name, the testimony and a rotated stamp,
 * covered by a full-size Row button, and a round mark face covered by its own Mark button. The
 * owner creates the row once with the suspect's number, which becomes part of both buttons'
 * automation ids. It then calls Update whenever the game changes. Update redraws the card, the
 * stamp and the mark from its arguments alone and keeps no state of its own.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.Localization;
using Alsatix.Accessibility;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>One name on the board, testimony and all, with its card mark at its end.</summary>
internal sealed class InvestigationSuspectRow : Grid
{
    private readonly Border _card;
    private readonly Border _markFace;
    public Button Row { get; }
    public Button Mark { get; }
    /// <summary>
    /// All four labels come from the shared factory, so they are out of the accessibility tree;
    /// their words reach a screen reader only through the descriptions passed to Update.
    /// </summary>
    private readonly Label _name = InvestigationStyle.Label_("", 16, null, true);
    private readonly Label _testimony = InvestigationStyle.Label_("", 14);
    private readonly Label _stamp = InvestigationStyle.Label_("", 13, InvestigationStyle.Stamp, true);
    private readonly Label _markText = InvestigationStyle.Label_("", 18, InvestigationStyle.Ink, true);
    public InvestigationSuspectRow(int suspect, Action read, Action mark)
    {
        ColumnSpacing = 6;
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        _stamp.IsVisible = false;
        _stamp.HorizontalOptions = LayoutOptions.End; _stamp.VerticalOptions = LayoutOptions.Start; _stamp.Rotation = -8;
        var lines = new VerticalStackLayout { Spacing = 2, Children = { _name, _testimony } };
        Row = InvestigationStyle.Hit("investigation-suspect" + suspect, read);
        // Row is the last child of the inner grid, so it covers the lines and the stamp and takes
        // every touch on the card.
        _card = new Border { Content = new Grid { Children = { lines, _stamp, Row } }, Padding = new Thickness(10, 6),
            BackgroundColor = Colors.White.WithAlpha(0.55f), Stroke = InvestigationStyle.PaperEdge, StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 8 } };
        Add(_card);
        _markText.HorizontalTextAlignment = TextAlignment.Center; _markText.VerticalTextAlignment = TextAlignment.Center;
        Mark = InvestigationStyle.Hit("investigation-mark" + suspect, mark);
        _markFace = new Border { Content = new Grid { Children = { _markText, Mark } }, WidthRequest = 46, HeightRequest = 46,
            VerticalOptions = LayoutOptions.Center,
            // The colour the cycle shows IS the colour of the button; a button drawn by the
            // platform's own rules could not agree with itself from one to the next.
            BackgroundColor = Colors.White,
            Stroke = InvestigationStyle.PaperEdge, StrokeThickness = 1.5, StrokeShape = new RoundRectangle { CornerRadius = 23 } };
        this.Add(_markFace, 1, 0);
    }
    public void Update(string name, string testimony, string description, bool proven, bool accused, int mark, string markDescription, bool underDog)
    {
        if (_name.Text != name) _name.Text = name;       // MAUI resets accessibility focus on every write,
        if (_testimony.Text != testimony) _testimony.Text = testimony; // even an identical one
        // Proven wins over accused. With both true, the stamp reads as proved in stamp red;
        // accused alone shows the named text in faded ink; with neither, the stamp is hidden.
        _stamp.Text = proven ? L.Investigation_StampProved : accused ? L.Investigation_StampNamed : "";
        _stamp.IsVisible = accused || proven;
        _stamp.TextColor = proven ? InvestigationStyle.Stamp : InvestigationStyle.Faded;
        SemanticProperties.SetDescription(Row, description);
        // The mark is a three-way code: 1 is innocent on green, 2 is guilty on red, and any other
        // value, 0 included, gives a blank white face.
        _markText.Text = mark == 1 ? L.Investigation_MarkInnocent : mark == 2 ? L.Investigation_MarkGuilty : "";
        _markFace.BackgroundColor = mark == 1 ? Color.FromArgb("#3E855E") : mark == 2 ? Color.FromArgb("#B8322F") : Colors.White;
        SemanticProperties.SetDescription(Mark, markDescription);
        SemanticProperties.SetHint(Mark, L.Investigation_MarkHint);
        // The stroke takes the first case that applies: underDog in gold at 3 points, else proven
        // in stamp red at 2, else the plain 1-point paper edge.
        _card.Stroke = underDog ? GameStyle.Gold : proven ? InvestigationStyle.Stamp : InvestigationStyle.PaperEdge;
        _card.StrokeThickness = underDog ? 3 : proven ? 2 : 1;
    }
}
