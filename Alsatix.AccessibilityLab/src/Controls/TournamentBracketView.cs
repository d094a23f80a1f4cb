/*
 * Draws a single-elimination bracket from a flat list of fixtures: Update groups the non-bronze
 * fixtures by round, checks that round 1 has a power-of-two count, and rebuilds absolutely
 * positioned cards, round labels and connector polylines. Column turns a displayed round index
 * into an x position, mirrored for right-to-left. Card and Name build each fixture's card. The
 * Connectors drawable holds the line list that Update fills, and the GraphicsView paints it
 * beneath the cards. The last Update arguments are kept so that a size change can re-run the
 * layout with the new width.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The playoff chart: elimination rounds as columns, mirrored for right-to-left languages, with
/// connectors as a GraphicsView overlay. It spans the full card width and sizes itself to its content, and it
/// repaints only when something it shows actually changes.</summary>
internal sealed class TournamentBracketView : ContentView
{
    private const double CardHeight = 60, RowGap = 10, ColumnGap = 22, Header = 26;
    private const double WideCard = 148, NarrowCard = 100;
    /// <summary>
    /// Last arguments passed to Update, replayed by the SizeChanged handler.
    /// </summary>
    private (IReadOnlyList<TournamentFixture>, Func<Guid?, string>, Func<int, string>, Guid?)? _last;

    /// <summary>
    /// The canvas and the line overlay are pinned left-to-right so the right-to-left positions
    /// computed by Column are not mirrored a second time by the framework.
    /// </summary>
    private readonly AbsoluteLayout _canvas = new() { FlowDirection = FlowDirection.LeftToRight };
    private readonly GraphicsView _lines = new() { InputTransparent = true, FlowDirection = FlowDirection.LeftToRight };
    private readonly Connectors _connectors = new();
    /// <summary>
    /// Change key of the bracket on screen. It is empty when nothing is shown, so the next valid
    /// Update always renders.
    /// </summary>
    private string _shown = string.Empty;

    public TournamentBracketView()
    {
        _lines.Drawable = _connectors;
        // The bracket and everything in it stay out of the accessibility tree.
        AutomationProperties.SetIsInAccessibleTree(this, false);
        AutomationProperties.SetExcludedWithChildren(this, true);
        Content = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            Content = _canvas,
        };
        IsVisible = false;
        // A width change alters card width and column positions, so the last data is laid out
        // again. The width is part of the change key, so this is not skipped.
        SizeChanged += (_, _) =>
        {
            if (_last is { } l) Update(l.Item1, l.Item2, l.Item3, l.Item4);
        };
    }

    /// <param name="name">Maps a player id to a display name.</param>
    public void Update(IReadOnlyList<TournamentFixture> fixtures, Func<Guid?, string> name,
        Func<int, string> roundName, Guid? actor)
    {
        // Stored before any early return, so a later resize re-evaluates even a bracket that is
        // currently hidden.
        _last = (fixtures, name, roundName, actor);
        var main = fixtures.Where(static f => !f.Bronze).GroupBy(static f => f.Round).OrderBy(static g => g.Key)
            .ToDictionary(static g => g.Key, static g => g.ToArray());
        if (main.Count == 0 || !main.ContainsKey(1)) { IsVisible = false; _shown = string.Empty; return; }
        // Round count is derived from the first round's size. For example, 8 fixtures gives
        // log2(16) = 4 rounds, and the next check confirms 8 == 1 << 3. With 5 fixtures, log2(10)
        // rounds to 3 and 4 != 5, so the bracket is hidden.
        var rounds = (int)Math.Round(Math.Log2(main[1].Length * 2d));
        if (rounds < 2 || main[1].Length != (1 << (rounds - 1))) { IsVisible = false; _shown = string.Empty; return; }

        var bronze = fixtures.LastOrDefault(static f => f.Bronze);
        // Re-render only when something that shows actually changed. The language, the light/dark theme and the
        // width are part of the key too: they change the layout or the colours without altering `fixtures`.
        var app = Microsoft.Maui.Controls.Application.Current;
        var key = string.Join("|", fixtures.Select(static f => f.Id + ":" + f.Status + ":" + f.Winner + ":" + f.First + ":" + f.Second))
            + "|" + actor + "|" + UiText.Language + "|" + app?.RequestedTheme + "|" + (Width > 0 ? Math.Floor(Width) : 0);
        if (key == _shown) return;
        _shown = key;

        // Drop leading rounds until the first shown round has at most 8 slots.
        var firstShownRound = 1;
        while (1 << (rounds - firstShownRound) > 8) firstShownRound++;
        var shownRounds = rounds - firstShownRound + 1;

        var layout = default(ColumnLayout);
        layout.rtl = UiText.IsRightToLeft;
        // Width 500 with 3 columns gives floor((500 - 44) / 3) = 152, clamped to 148. Width 300
        // gives 85, raised to 100, so the canvas is 344 wide and scrolls horizontally.
        layout.CardWidth = Width > 0
            ? Math.Clamp(Math.Floor((Width - (shownRounds - 1) * ColumnGap) / shownRounds), NarrowCard, WideCard)
            : WideCard;
        layout.width = shownRounds * layout.CardWidth + (shownRounds - 1) * ColumnGap;

        // Clearing also removes the line overlay, which is re-added first so it sits below every
        // card.
        _canvas.Children.Clear();
        _connectors.Lines.Clear();
        _canvas.Add(_lines);

        Slot[]? above = null;
        var maxBottom = 0d;
        for (var r = firstShownRound; r <= rounds; r++)
        {
            var displayedRound = r - firstShownRound;
            // Each round has half the slots of the one before, so round r-1 always has exactly 2 *
            // i and 2 * i + 1 for each slot i here.
            var slots_ = 1 << (rounds - r);
            // Fixtures fill slots in the order they appear in the input. A missing fixture leaves
            // a null slot, which shows as pending, and fixtures beyond the slot count are not
            // drawn.
            var fixtures_ = main.GetValueOrDefault(r) ?? [];
            var slots = new Slot[slots_];
            for (var i = 0; i < slots_; i++)
            {
                // First shown column: cards stacked 70 apart below the header (26, 96, 166 and so
                // on). Later rounds centre each card between its two feeder cards, for example
                // between 26 and 96 at 61.
                var y = above is null ? Header + i * (CardHeight + 10d) : (above[2 * i].Y + above[2 * i + 1].Y) / 2;
                slots[i] = new Slot(i < fixtures_.Length ? fixtures_[i] : null, y);
                var card = Card(slots[i].Fixture, name, actor, layout.CardWidth < 120);
                AbsoluteLayout.SetLayoutBounds(card, new Rect(Column(displayedRound, ref layout), y, layout.CardWidth, CardHeight));
                _canvas.Add(card);
                maxBottom = Math.Max(maxBottom, y + CardHeight);
                if (above is not null)
                {
                    // An elbow from each child's facing edge through the channel midway between the two columns
                    // into the parent's facing edge.
                    var pastParent = layout.rtl
                        ? Column(displayedRound, ref layout) + layout.CardWidth
                        : Column(displayedRound, ref layout);
                    var parentPast = layout.rtl
                        ? Column(displayedRound - 1, ref layout)
                        : Column(displayedRound - 1, ref layout) + layout.CardWidth;
                    // In left-to-right layout, the line starts at the right edge of the earlier
                    // column, runs to the midpoint of the gap, then into the left edge of this
                    // column. In right-to-left layout the edges swap.
                    var channelX = (pastParent + parentPast) / 2;
                    var parentY = y + CardHeight / 2d;
                    foreach (var child in new[] { above[2 * i], above[2 * i + 1] })
                    {
                        var childY = child.Y + CardHeight / 2d;
                        _connectors.Lines.Add([
                            new PointF((float)parentPast, (float)childY),
                            new PointF((float)channelX, (float)childY),
                            new PointF((float)channelX, (float)parentY),
                            new PointF((float)pastParent, (float)parentY),
                        ]);
                    }
                }
            }
            var roundLabel = new Label
            {
                Text = roundName(r), FontSize = 13, FontFamily = GameStyle.Fonts.Bold, HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            roundLabel.SetAppThemeColor(Label.TextColorProperty, GameStyle.Muted, GameStyle.DarkMuted);
            AbsoluteLayout.SetLayoutBounds(roundLabel, new Rect(Column(displayedRound, ref layout), 0, layout.CardWidth, ColumnGap));
            _canvas.Add(roundLabel);
            // The slots just built become the feeder positions for the next round.
            above = slots;
        }

        // Only the last bronze fixture in the list is shown, placed under the final's card in the
        // last column.
        if (bronze is not null && above is not null)
        {
            // The final's y plus its card height, then room for the label and an 8-unit gap.
            var y = above[0].Y + CardHeight + Header + 8.0;
            var bronzeLabel = new Label
            {
                Text = L.Tournaments_BronzeFixture, FontSize = 13, FontFamily = GameStyle.Fonts.Bold, HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            bronzeLabel.SetAppThemeColor(Label.TextColorProperty, GameStyle.Muted, GameStyle.DarkMuted);
            AbsoluteLayout.SetLayoutBounds(bronzeLabel, new Rect(Column(shownRounds - 1, ref layout), y - Header + 4, layout.CardWidth, ColumnGap));
            _canvas.Add(bronzeLabel);
            var card = Card(bronze, name, actor, layout.CardWidth < 120);
            AbsoluteLayout.SetLayoutBounds(card, new Rect(Column(shownRounds - 1, ref layout), y, layout.CardWidth, CardHeight));
            _canvas.Add(card);
            maxBottom = Math.Max(maxBottom, y + CardHeight);
        }

        _canvas.WidthRequest = layout.width;
        // Explicit size requests let the horizontal ScrollView and the parent measure the canvas,
        // whose children are all absolutely positioned.
        _canvas.HeightRequest = maxBottom + 4;
        AbsoluteLayout.SetLayoutBounds(_lines, new Rect(0, 0, layout.width, maxBottom + 4));
        // The drawable does not react to the app theme, so the current theme is copied in before
        // it is invalidated.
        _connectors.Dark = Microsoft.Maui.Controls.Application.Current?.RequestedTheme == AppTheme.Dark;
        _lines.Invalidate();
        IsVisible = true;
    }

    /// <summary>A fixture card: both seats separated by a line, with a gold rim while the fixture has the
    /// highlighted status.</summary>
    private static Border Card(TournamentFixture? f, Func<Guid?, string> name, Guid? actor, bool narrow)
    {
        var line = new BoxView { HeightRequest = 1 };
        line.SetAppThemeColor(BoxView.ColorProperty, GameStyle.Line, GameStyle.DarkLine);
        var content = new Grid
        {
            RowDefinitions = [new(GridLength.Star), new(1), new(GridLength.Star)],
            Padding = new Thickness(narrow ? 6 : 8, 2),
        };
        content.Add(Name(f?.First, f is not null, f, actor, name, narrow));
        content.Add(line, row: 1);
        content.Add(Name(f?.Second, f is not null, f, actor, name, narrow), row: 2);
        // Only a fixture whose status equals TournamentStatuses.Completed gets the thicker gold
        // stroke. Any other fixture, or an empty slot, gets the themed 1-unit line.
        var winner = f?.Status == TournamentStatuses.Completed;
        var border = new Border
        {
            Content = content,
            StrokeThickness = winner ? 2 : 1,
            StrokeShape = new RoundRectangle { CornerRadius = RowGap },
            Padding = 0,
        };
        border.SetAppThemeColor(VisualElement.BackgroundColorProperty, GameStyle.Panel, GameStyle.DarkPanel);
        if (winner)
            border.Stroke = new SolidColorBrush(GameStyle.Gold);
        else
            border.SetAppTheme<Brush>(Border.StrokeProperty, new SolidColorBrush(GameStyle.Line), new SolidColorBrush(GameStyle.DarkLine));
        return border;
    }

    private static Label Name(Guid? id, bool contested, TournamentFixture? f, Guid? actor, Func<Guid?, string> name, bool narrow)
    {
        // A seat is marked won when its id equals the fixture's Winner. A null seat can never
        // match a non-null winner.
        var won = f?.Winner is { } w && id == w;
        // The seat of the player given as actor gets bold text and an accent colour. A null id is
        // excluded, so an empty seat is not highlighted when actor is null.
        var pill = id is not null && id == actor;
        // Dimmed as the loser only when the status string is "Decided" and a winner other than
        // this seat is recorded.
        var lost = f?.Status == "Decided" && f.Winner is not null && !won;
        var label = new Label
        {
            Text = contested ? name(id) : L.TournamentBracket_Pending,
            FontSize = narrow ? 12 : 13,
            MaxLines = 1,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontFamily = pill || won ? GameStyle.Fonts.Bold : null,
            VerticalTextAlignment = TextAlignment.Center,
            Opacity = lost || !contested ? 0.6 : 1,
            HorizontalTextAlignment = TextAlignment.Start,
            FlowDirection = LanguageSettings.Direction,
        };
        if (pill)
            label.SetAppThemeColor(Label.TextColorProperty, GameStyle.Teal, GameStyle.Gold);
        else
            label.SetAppThemeColor(Label.TextColorProperty, GameStyle.Ink, GameStyle.DarkInk);
        return label;
    }

    /// <summary>The x of a displayed round's column, counted from the right in right-to-left layouts.</summary>
    private static double Column(int round, ref ColumnLayout layout) => layout.rtl
        ? layout.width - ((round + 1) * layout.CardWidth) - (round * ColumnGap)
        : round * (layout.CardWidth + ColumnGap);

    /// <summary>
    /// A placed card: its fixture, or null for an empty slot, and its top y, which the next round
    /// reads to centre its cards.
    /// </summary>
    private sealed record Slot(TournamentFixture? Fixture, double Y);

    /// <summary>
    /// Passed by ref to Column so that every position uses the same width and card size chosen in
    /// Update.
    /// </summary>
    private struct ColumnLayout
    {
        public bool rtl;
        public double width;
        public double CardWidth;
    }

    private sealed class Connectors : IDrawable
    {
        public bool Dark { get; set; }

        /// <summary>
        /// Each entry is one polyline, drawn by joining its points in order. Update clears and
        /// refills it on every render.
        /// </summary>
        public List<PointF[]> Lines { get; } = [];

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // The dark theme uses the themed line colour. Otherwise the fixed ARGB value is used.
            canvas.StrokeColor = Dark ? GameStyle.DarkLine : Color.FromArgb("#FFC8C8C8");
            canvas.StrokeSize = 1.5f;
            canvas.StrokeLineJoin = LineJoin.Round;
            foreach (var points in Lines)
            {
                var path = new PathF();
                path.MoveTo(points[0]);
                for (var i = 1; i < points.Length; i++)
                    path.LineTo(points[i]);
                canvas.DrawPath(path);
            }
        }
    }
}
