using Microsoft.Maui.Controls.Shapes;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The between-rounds tally: a grid of round figures with the side names heading each
/// column, rebuilt only when the title or heading changes and otherwise just counted down in
/// place. The grid and the countdown are kept out of the accessibility tree; a screen reader
/// reads the breakdown from the title's description.</summary>
internal sealed class ScopaRoundCard : Border
{
    private readonly Label _title = GameStyle.Title("", 20);
    private readonly Label _countdown = GameStyle.Label("", 14, GameStyle.Teal, bold: true);
    private readonly Grid _rows = new() { RowSpacing = 4, ColumnSpacing = 12 };
    private readonly Button _next;
    private string _shown = "";

    public ScopaRoundCard(Action next)
    {
        _title.HorizontalTextAlignment = _countdown.HorizontalTextAlignment = TextAlignment.Center;
        _next = GameStyle.Button(L.ScopaTable_NextNow, "Scopa.NextRound", next, highlighted: true);
        foreach (var skip in new View[] { _rows, _countdown })
        {
            AutomationProperties.SetIsInAccessibleTree(skip, false);
            AutomationProperties.SetExcludedWithChildren(skip, true);
        }
        Content = new VerticalStackLayout { Spacing = 8, Children = { _title, _rows, _countdown, _next } };
        Padding = 14; StrokeThickness = 1; Margin = new Thickness(10);
        StrokeShape = new RoundRectangle { CornerRadius = 16 };
        GameStyle.BindColor(this, BackgroundColorProperty, GameStyle.Mint);
        GameStyle.BindBrush(this, StrokeProperty, GameStyle.Line);
        VerticalOptions = LayoutOptions.Center; HorizontalOptions = LayoutOptions.Center;
        MaximumWidthRequest = 440; IsVisible = false;
        Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), 0.3f, 14, new Point(0, 4));
    }

    /// <summary>Show a tally: one column per listed side, one row per round, plus the seconds
    /// left. The grid is rebuilt only when the title or heading changes.</summary>
    public void Show(string title, IReadOnlyList<string> sides, IReadOnlyList<ScopaRoundRow> rounds,
        string heading, bool showNext, string seconds)
    {
        var structure = title + heading;
        if (structure != _shown)
        {
            _shown = structure;
            _title.Text = title;
            SemanticProperties.SetDescription(_title, heading);
            _rows.Clear();
            _rows.RowDefinitions.Clear();
            _rows.ColumnDefinitions.Clear();
            _rows.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            foreach (var _ in sides) _rows.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            foreach (var _ in rounds.Prepend(null)) _rows.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            for (int s = 0; s < sides.Count; s++)
            {
                var head = GameStyle.Label(sides[s], 13, GameStyle.Ink, bold: true);
                head.MaxLines = 1; head.MaximumWidthRequest = 96; head.LineBreakMode =
                    LineBreakMode.TailTruncation; head.HorizontalTextAlignment = TextAlignment.Center;
                _rows.Add(head, s + 1, 0);
            }
            for (int r = 0; r < rounds.Count; r++)
            {
                _rows.Add(GameStyle.Label(rounds[r].Item, 14, GameStyle.Ink, bold: false), 0, r + 1);
                for (int s = 0; s < rounds[r].Values.Count; s++)
                {
                    bool won = rounds[r].Highlighted is { } g && g == s;
                    var cell = GameStyle.Label(rounds[r].Values[s].ToString(UiText.Culture),
                        15, won ? GameStyle.Teal : GameStyle.Ink, bold: won);
                    cell.HorizontalTextAlignment = TextAlignment.Center;
                    _rows.Add(cell, s + 1, r + 1);
                }
            }
        }
        _countdown.Text = seconds;
        _next.IsVisible = showNext;
        IsVisible = true;
    }

    /// <summary>Count the pause down, leaving the rows built and their focus untouched.</summary>
    public void Tick(string seconds) => _countdown.Text = seconds;

    public void Hide() { IsVisible = false; _shown = ""; }
}
