/*
 * A MAUI card that shows an estimation round's standings as a grid with a star-sized name column
 * and four numeric columns, plus a countdown label and a next-round button. The constructor builds
 * the layout once and hides the grid and countdown from the accessibility tree. Show fills the
 * card, but rebuilds the grid only when the title or overbid text changes, and fades the card in
 * the first time it becomes visible. Countdown updates only the seconds text between Show calls.
 * Close hides the card and clears the stored signature, so the next Show always rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The estimation round's result as it stands: each player's estimate, the tricks taken, the points, and the running total, with a countdown to the next deal.</summary>
internal sealed class EstimationRoundCard : Border
{
    private readonly Label _title = GameStyle.Title(string.Empty, 20), _countdown = GameStyle.Label(string.Empty, 14, GameStyle.Teal, true);
    private readonly Grid _rows = new() { RowSpacing = 6, ColumnSpacing = 12 };
    private readonly Button _next;
    /// <summary>
    /// Holds the title plus overbid text from the last rebuild; it is empty after construction or
    /// Close, which forces the next Show to rebuild.
    /// </summary>
    private string _shown = string.Empty;

    public EstimationRoundCard(Action next)
    {
        _title.HorizontalTextAlignment = _countdown.HorizontalTextAlignment = TextAlignment.Center;
        _next = GameStyle.Button(L.ScopaTable_NextNow, AppAction.NextRound, next);
        // The countdown is sighted only: rewriting the seconds would drown the screen reader's queue.
        foreach (View hidden in new View[] { _rows, _countdown })
        {
            AutomationProperties.SetIsInAccessibleTree(hidden, false);
            AutomationProperties.SetExcludedWithChildren(hidden, true);
        }
        Content = new VerticalStackLayout { Spacing = 8, Children = { _title, _rows, _countdown, _next } };
        Padding = 14; StrokeThickness = 1; Margin = 10;
        StrokeShape = new RoundRectangle { CornerRadius = 16 };
        GameStyle.BindColor(this, BackgroundColorProperty, GameStyle.Mint);
        GameStyle.BindBrush(this, StrokeProperty, GameStyle.Line);
        VerticalOptions = LayoutOptions.Center; HorizontalOptions = LayoutOptions.Center;
        // Bounded alongside the other table cards.
        MaximumWidthRequest = 440; IsVisible = false;
        // A touch of lift so it reads as a card lying on the felt rather than part of it.
        Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), 0.3f, 14, new Point(0, 6));
    }

    /// <summary>Rows rebuild only when the round itself changes - the seconds ticking on beneath them must not; the cooldown announcement speaks that for the screen reader.</summary>
    public void Show(string title, IReadOnlyList<EstimationRoundLine> rows, string overbid, bool showNext, string countdown)
    {
        // The signature is a plain concatenation, so if row values change while the title and
        // overbid stay the same, the existing grid is left as it is.
        string signature = title + overbid;
        if (signature != _shown)
        {
            _shown = signature;
            _title.Text = title;
            // The grid is hidden from the screen reader, so the overbid text is attached to the
            // title as its semantic description.
            SemanticProperties.SetDescription(_title, overbid);
            _rows.Clear(); _rows.RowDefinitions.Clear(); _rows.ColumnDefinitions.Clear();
            _rows.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            string[] headers = { L.EstimationTable_ColEstimate, L.EstimationTable_ColTricks, L.EstimationTable_ColPoints, L.Scopa_ItemTotal };
            foreach (string _ in headers) _rows.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            // Prepending a placeholder adds one extra auto row for the headers; three players give
            // four row definitions.
            foreach (EstimationRoundLine _ in rows.Prepend(null!)) _rows.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            for (int c = 0; c < headers.Length; c++)
            {
                Label header = GameStyle.Label(headers[c], 13, GameStyle.Muted, true);
                header.HorizontalTextAlignment = TextAlignment.Center;
                // Headers go in row 0, starting at column 1, which leaves column 0 above the names
                // empty.
                _rows.Add(header, c + 1, 0);
            }
            for (int r = 0; r < rows.Count; r++)
            {
                EstimationRoundLine line = rows[r];
                // The caller's name gets the same final flag that the points and total cells use.
                Label name = GameStyle.Label(line.Name, 15, GameStyle.Ink, line.Caller);
                name.MaxLines = 1; name.LineBreakMode = LineBreakMode.TailTruncation;
                _rows.Add(name, 0, r + 1);
                int[] cells = { line.Estimate, line.Tricks, line.Points, line.Total };
                for (int c = 0; c < cells.Length; c++)
                {
                    // Index 2 is the points cell: teal when the line was made, danger colour when
                    // it was not. Positive points get a plus sign, so 12 shows as +12, while 0 or
                    // -5 show unchanged.
                    bool gain = line.Made && c == 2;
                    Label cell = GameStyle.Label(c == 2 && cells[c] > 0 ? "+" + cells[c].ToString(UiText.Culture) : cells[c].ToString(UiText.Culture), 15, gain ? GameStyle.Teal : c == 2 ? GameStyle.Danger : GameStyle.Ink, c >= 2);
                    cell.HorizontalTextAlignment = TextAlignment.Center;
                    _rows.Add(cell, c + 1, r + 1);
                }
            }
        }
        _countdown.Text = countdown;
        _next.IsVisible = showNext;
        // The fade-in runs only on the change from hidden to visible, so refreshes while the card
        // is shown don't restart it. With reduced motion the card simply appears.
        if (!IsVisible)
        {
            IsVisible = true;
            if (!GameMotionPreferences.Reduced)
            {
                Opacity = 0; Scale = 0.92;
                // Runs for 260 ms at a 16 ms rate, easing opacity from 0 to 1 and scale from 0.92
                // to 1.
                new Animation(t => { Opacity = t; Scale = 0.92 + 0.08 * t; }, 0, 1, Easing.CubicOut).Commit(this, AppAction.EstimationRoundOpen, 16, 260);
            }
        }
    }

    public void Countdown(string text) => _countdown.Text = text;

    public void Close()
    {
        // Aborting first stops a running fade from later overwriting the reset opacity and scale.
        this.AbortAnimation(AppAction.EstimationRoundOpen);
        Opacity = 1; Scale = 1; IsVisible = false; _shown = string.Empty;
    }
}
