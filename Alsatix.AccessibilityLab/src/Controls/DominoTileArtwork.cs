/*
 * Draws card-table pieces with MAUI graphics. DominoOpponentHandView lays out a face-down rack of
 * up to 28 tile backs. It works out one rectangle per back in Render, gives the list to its nested
 * painter, then invalidates the GraphicsView. The count is also kept as the semantic description
 * of a transparent button placed over the art, and tapping the button hands that text to a
 * caller's callback. DominoTileArtwork paints face-up tiles from its Faces list, with an optional
 * skin looked up on each Draw. SuitDrawable draws a suit mark, asking its delegate for the suit
 * value on every draw.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Face-down domino rack that shows and announces an opponent's tile count.</summary>
public sealed class DominoOpponentHandView : Grid
{
    private readonly GraphicsView _artwork;
    private readonly Button _summary;
    /// <summary>
    /// True gives a single column and a narrower fallback width when no measured width exists yet.
    /// </summary>
    private readonly bool _side;
    /// <summary>
    /// Number of backs, kept within 0..28 by Update.
    /// </summary>
    private int _count;
    private readonly RackArtwork _painter = new();

    /// <summary>
    /// The announce callback gets the button's description text each time the button is clicked.
    /// </summary>
    public DominoOpponentHandView(bool side, Action<string> announce)
    {
        _side = side;
        // Fixed left-to-right so the rectangles worked out from the left edge are not mirrored by
        // an inherited flow direction.
        FlowDirection = FlowDirection.LeftToRight;
        _artwork = new GraphicsView
        {
            Drawable = _painter,
            InputTransparent = true
        };
        // The artwork and anything inside it are hidden from accessibility, so only the button
        // carries the count.
        AutomationProperties.SetExcludedWithChildren(_artwork, true);
        _summary = new Button
        {
            Text = string.Empty,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 0,
            Padding = new(0),
            MinimumHeightRequest = 48,
            MinimumWidthRequest = 48
        };
        // The description is read at click time, so it always reflects the most recent Update.
        _summary.Clicked += (_, _) => announce(SemanticProperties.GetDescription(_summary));
        AutomationProperties.SetIsInAccessibleTree(_summary, false);
        Add(_artwork);
        Add(_summary);
        // The column count depends on Width, so the layout is redone whenever the size changes.
        SizeChanged += (_, _) => Render();
    }

    public void Update(string name, string position, int count)
    {
        // For example, -2 becomes 0 and 40 becomes 28.
        _count = Math.Clamp(count, 0, 28);
        SemanticProperties.SetDescription(_summary, L.DominoTable_HandCount(name, _count));
        Render();
    }

    private void Render()
    {
        // Before the first layout Width is not positive, so a default width is used instead.
        var width = Width > 0 ? Width : _side ? 64 : 176;
        // Each slot is a 20-pixel back plus a 3-pixel gap, which makes 23. Adding 3 allows for the
        // missing trailing gap. For example, 176 gives (179)/23 = 7 columns.
        var columns = _side ? 1 : Math.Max(1, (int)((width + 3) / 23));
        // Ceiling division: 10 backs in 7 columns need 2 rows, and 0 backs need 0 rows.
        var rows = (_count + columns - 1) / columns;
        // Rows times 23, minus the last gap, plus a 3-pixel margin above and below, never under
        // 48. For example, 2 rows give 46 - 3 + 6 = 49, and 0 rows give 48.
        HeightRequest = Math.Max(48f, rows * 23f - 3f + 6f);
        _painter.Bounds = Enumerable.Range(0, _count).Select(i =>
        {
            // Full rows hold `columns` backs and the last row holds the rest. For example, with 10
            // backs in 7 columns, i = 8 is in row 1, which holds 10 - 7 = 3.
            var inRow = Math.Min(columns, _count - i / columns * columns);
            // Each row is centred on its own. Three backs span 66 pixels, so with a width of 176
            // the row starts at (176 - 66)/2 = 55.
            var total = inRow * 20f + (inRow - 1) * 3f;
            return new RectF(
                (float)(width - total) / 2 + i % columns * 23,
                3 + i / columns * 23,
                20,
                20);
        }).ToArray();
        // Asks the GraphicsView to redraw with the new Bounds.
        _artwork.Invalidate();
    }

    private sealed class RackArtwork : IDrawable
    {
        /// <summary>
        /// Replaced as a whole array by Render, never changed in place.
        /// </summary>
        public IReadOnlyList<RectF> Bounds { get; set; } = [];

        /// <summary>
        /// Each back is drawn as a shaded slab shifted 2 pixels down, a bone face above it, an
        /// inset outline and a small gold dot at the centre.
        /// </summary>
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            foreach (var rect in Bounds)
            {
                canvas.FillColor = Color.FromArgb(MatchMaterials.BoneShade);
                canvas.FillRoundedRectangle(rect.X, rect.Y + 2, rect.Width, rect.Height, 2);
                canvas.FillColor = Color.FromArgb(MatchMaterials.Bone);
                canvas.FillRoundedRectangle(rect.X, rect.Y, rect.Width, rect.Height, 2);
                canvas.StrokeColor = Color.FromArgb(MatchMaterials.Edge);
                canvas.StrokeSize = 1;
                canvas.DrawRoundedRectangle(rect.X + 2, rect.Y + 2, rect.Width - 4, rect.Height - 4, 1);
                canvas.FillColor = GameStyle.Gold;
                canvas.FillCircle(rect.Center.X, rect.Center.Y, 1.5f);
            }
        }
    }
}

/// <summary>One rendered domino tile; a vertical tile shows the first value on top and the second below.</summary>
public sealed record DominoTileFace(int First, int Second, RectF Bounds, bool Vertical, bool Selected = false);

/// <summary>Draws ivory domino tiles with a divider, pips and a centre pin.</summary>
public sealed class DominoTileArtwork : IDrawable
{
    public IReadOnlyList<DominoTileFace> Faces { get; set; } = [];
    /// <summary>
    /// Called on every Draw. Its result goes to CosmeticCatalog.Find, and a null style falls back
    /// to the ivory colours.
    /// </summary>
    public Func<string?>? Skin { get; set; }

    // One pip colour per value; a blank half has none.
    private static readonly Color[] PipColours =
    [
        Colors.Transparent,
        Color.FromArgb(MatchMaterials.Pip0),
        Color.FromArgb(MatchMaterials.Pip1),
        Color.FromArgb(MatchMaterials.Pip2),
        Color.FromArgb(MatchMaterials.Pip3),
        Color.FromArgb(MatchMaterials.Pip4),
        Color.FromArgb(MatchMaterials.Pip5)
    ];
    private static readonly Color Ivory = Color.FromArgb(MatchMaterials.Ivory);
    private static readonly Color IvoryShade = Color.FromArgb(MatchMaterials.IvoryShade);
    private static readonly Color Edge = Color.FromArgb(MatchMaterials.Edge);

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Looked up once per Draw, so every face in one pass shares the same style.
        var style = CosmeticCatalog.Find(Skin?.Invoke());
        foreach (var face in Faces)
        {
            var r = face.Bounds;
            // Empty or non-finite bounds are skipped.
            if (r.Width <= 0 || r.Height <= 0 || !float.IsFinite(r.Width) || !float.IsFinite(r.Height))
            {
                continue;
            }
            // Corner radius is 12% of the shorter side. Depth is 6% of it but at least 1.5. For
            // example, a 40×80 tile gets a corner of 4.8 and a depth of 2.4.
            var corner = Math.Min(r.Width, r.Height) * 0.12f;
            var depth = Math.Max(1.5f, Math.Min(r.Width, r.Height) * 0.06f);
            // Shadow and bone edge under the face; a skin may replace the ivory gradient.
            canvas.FillColor = Color.FromArgb(MatchMaterials.Shadow).WithAlpha(0.3f);
            canvas.FillRoundedRectangle(r.X + depth * 0.4f, r.Y + depth * 1.2f, r.Width, r.Height, corner);
            canvas.FillColor = Color.FromArgb(MatchMaterials.BoneShade);
            canvas.FillRoundedRectangle(r.X, r.Y + depth * 0.5f, r.Width, r.Height - depth * 0.5f, corner);
            // The face is shortened by 0.6 × depth so a strip of the bone edge drawn above shows
            // along the bottom.
            var tile = new RectF(r.X, r.Y, r.Width, r.Height - depth * 0.6f);
            // Save and Restore bracket the gradient paint so it does not become the fill for the
            // drawing that follows.
            canvas.SaveState();
            // Start and end points are relative to the tile rectangle, so the gradient runs
            // diagonally from top-left to bottom-right.
            canvas.SetFillPaint(new LinearGradientPaint
            {
                StartColor = style is null ? Ivory : Color.FromArgb(style.Primary),
                EndColor = style is null ? IvoryShade : Color.FromArgb(style.Secondary),
                StartPoint = new(0, 0),
                EndPoint = new(1, 1)
            }, tile);
            canvas.FillRoundedRectangle(tile, corner);
            canvas.RestoreState();
            // A selected tile gets a thicker gold outline. The outline is inset by half a pixel so
            // it stays within the face.
            canvas.StrokeColor = face.Selected ? GameStyle.Gold : Edge;
            canvas.StrokeSize = face.Selected ? 2.5f : 1;
            canvas.DrawRoundedRectangle(tile.X + .5f, tile.Y + .5f, tile.Width - 1, tile.Height - 1, corner);
            canvas.StrokeColor = Colors.White.WithAlpha(.7f);
            canvas.StrokeSize = 1;
            // A light line along the top edge, held between the corners so it does not cross the
            // rounded ends.
            canvas.DrawLine(tile.X + corner, tile.Y + 1.5f, tile.Right - corner, tile.Y + 1.5f);
            // Keeps the divider ends 12% of the shorter side away from the edges.
            var inset = Math.Min(tile.Width, tile.Height) * 0.12f;
            RectF left, right;
            if (face.Vertical)
            {
                // A vertical tile is split across the middle: top half, then bottom half.
                DrawDivider(canvas, tile.X + inset, tile.Center.Y, tile.Right - inset, tile.Center.Y, tile);
                left = new RectF(tile.X, tile.Y, tile.Width, tile.Height / 2);
                right = new RectF(tile.X, tile.Center.Y, tile.Width, tile.Height / 2);
            }
            else
            {
                // A horizontal tile is split down the middle, with First on the left and Second on
                // the right.
                DrawDivider(canvas, tile.Center.X, tile.Y + inset, tile.Center.X, tile.Bottom - inset, tile);
                left = new RectF(tile.X, tile.Y, tile.Width / 2, tile.Height);
                right = new RectF(tile.Center.X, tile.Y, tile.Width / 2, tile.Height);
            }
            DrawPips(canvas, face.First, left);
            DrawPips(canvas, face.Second, right);
            // The pin is drawn last so it sits on top of the divider at the tile centre.
            DrawPin(canvas, tile);
        }
    }

    private static void DrawDivider(ICanvas canvas, float x1, float y1, float x2, float y2, RectF tile)
    {
        // Thickness is 4.5% of the tile's shorter side, at least 1 pixel.
        var thickness = Math.Max(1f, Math.Min(tile.Width, tile.Height) * 0.045f);
        canvas.StrokeColor = Color.FromArgb(MatchMaterials.Divider);
        canvas.StrokeSize = thickness;
        canvas.DrawLine(x1, y1, x2, y2);
        canvas.StrokeColor = Colors.White.WithAlpha(.55f);
        canvas.StrokeSize = Math.Max(.6f, thickness * .5f);
        // Equal y values mean a horizontal line. The highlight is then shifted down by 0.7 ×
        // thickness; a vertical line's highlight is shifted right instead.
        var horizontal = y1 == y2;
        var dx = horizontal ? 0 : thickness * .7f;
        var dy = horizontal ? thickness * .7f : 0;
        canvas.DrawLine(x1 + dx, y1 + dy, x2 + dx, y2 + dy);
    }

    private static void DrawPin(ICanvas canvas, RectF tile)
    {
        // Radius is 9% of the shorter side, at least 1.6. The highlight is 72% of that size,
        // shifted up and to the left.
        var radius = Math.Max(1.6f, Math.Min(tile.Width, tile.Height) * 0.09f);
        canvas.FillColor = Color.FromArgb(MatchMaterials.Pin);
        canvas.FillCircle(tile.Center.X, tile.Center.Y, radius);
        canvas.FillColor = Color.FromArgb(MatchMaterials.PinHighlight);
        canvas.FillCircle(tile.Center.X - radius * .15f, tile.Center.Y - radius * .15f, radius * .72f);
    }

    private static void DrawPips(ICanvas canvas, int pips, RectF half)
    {
        // Radius is 10% of the shorter side of the half, with positions given as fractions of the
        // half.
        var radius = Math.Min(half.Width, half.Height) * 0.1f;
        // Only the colour index is clamped to 0..6; the pip pattern below uses the value as
        // passed.
        var colour = PipColours[Math.Clamp(pips, 0, 6)];
        // Draws a slightly larger shadow raised by 8% of the radius, then the coloured pip, then a
        // small highlight shifted down and to the right.
        void Pip(float x, float y)
        {
            canvas.FillColor = Color.FromArgb(MatchMaterials.DropShadow).WithAlpha(.55f);
            canvas.FillCircle(half.X + half.Width * x, half.Y + half.Height * y - radius * .08f, radius * 1.12f);
            canvas.FillColor = colour;
            canvas.FillCircle(half.X + half.Width * x, half.Y + half.Height * y, radius);
            canvas.FillColor = Colors.White.WithAlpha(.28f);
            canvas.FillCircle(half.X + half.Width * x + radius * .25f, half.Y + half.Height * y + radius * .35f, radius * .32f);
        }
        // The tests add up: odd values get a centre pip, 2 and up one diagonal, 4 and up the other
        // diagonal, and 6 the two middle-side pips. For example, 5 gives the centre plus four
        // corners, while 0 or a negative value draws nothing.
        if (pips is 1 or 3 or 5)
        {
            Pip(.5f, .5f);
        }
        if (pips >= 2)
        {
            Pip(.25f, .25f);
            Pip(.75f, .75f);
        }
        if (pips >= 4)
        {
            Pip(.75f, .25f);
            Pip(.25f, .75f);
        }
        if (pips == 6)
        {
            Pip(.25f, .5f);
            Pip(.75f, .5f);
        }
    }
}

/// <summary>Suit marks drawn as solid red or black shapes; any other value draws a crossed circle.</summary>
internal sealed class SuitDrawable(Func<int> suit) : IDrawable
{
    public static readonly Color Red = Color.FromArgb(MatchMaterials.Red);
    public static readonly Color Black = Color.FromArgb(MatchMaterials.Black);

    /// <summary>
    /// The suit is fetched from the delegate on every draw.
    /// </summary>
    public void Draw(ICanvas canvas, RectF rect) => Draw(canvas, rect, suit());

    public static void Draw(ICanvas canvas, RectF rect, int suit)
    {
        // The mark fills a centred square 84% of the shorter side. Drawing is skipped when that
        // square is under 4 pixels or not finite.
        var side = Math.Min(rect.Width, rect.Height) * 0.84f;
        if (!float.IsFinite(side) || side < 4)
        {
            return;
        }
        var x = rect.Center.X - side / 2;
        var y = rect.Center.Y - side / 2;
        // Values 1 and 2 fill red; every other value fills black.
        canvas.FillColor = suit is 1 or 2 ? Red : Black;
        var path = new PathF();
        switch (suit)
        {
            // Three round lobes, a centre circle to join them, and a stem.
            case 0:
                foreach (var (px, py) in new[] { (.5f, .27f), (.27f, .58f), (.73f, .58f) })
                {
                    canvas.FillCircle(x + px * side, y + py * side, side * .225f);
                }
                canvas.FillCircle(x + side * .5f, y + side * .5f, side * .12f);
                Stem(ref canvas, ref x, ref y, ref side);
                break;
            // Four straight edges joining points near the middle of each side.
            case 1:
                path.MoveTo(Point(.5f, .02f, ref x, ref y, ref side));
                path.LineTo(Point(.88f, .5f, ref x, ref y, ref side));
                path.LineTo(Point(.5f, .98f, ref x, ref y, ref side));
                path.LineTo(Point(.12f, .5f, ref x, ref y, ref side));
                path.Close();
                canvas.FillPath(path);
                break;
            // Starts at the bottom tip and curves up each side to a notch at (.5, .3).
            case 2:
                path.MoveTo(Point(.5f, .96f, ref x, ref y, ref side));
                path.CurveTo(Point(.02f, .6f, ref x, ref y, ref side), Point(0, .12f, ref x, ref y, ref side), Point(.28f, .1f, ref x, ref y, ref side));
                path.CurveTo(Point(.42f, .09f, ref x, ref y, ref side), Point(.5f, .2f, ref x, ref y, ref side), Point(.5f, .3f, ref x, ref y, ref side));
                path.CurveTo(Point(.5f, .2f, ref x, ref y, ref side), Point(.58f, .09f, ref x, ref y, ref side), Point(.72f, .1f, ref x, ref y, ref side));
                path.CurveTo(Point(1, .12f, ref x, ref y, ref side), Point(.98f, .6f, ref x, ref y, ref side), Point(.5f, .96f, ref x, ref y, ref side));
                path.Close();
                canvas.FillPath(path);
                break;
            // Starts at the top point, curves down to two lobes that meet at (.5, .62), then adds
            // the stem.
            case 3:
                path.MoveTo(Point(.5f, .02f, ref x, ref y, ref side));
                path.CurveTo(Point(.98f, .36f, ref x, ref y, ref side), Point(1, .76f, ref x, ref y, ref side), Point(.72f, .78f, ref x, ref y, ref side));
                path.CurveTo(Point(.6f, .79f, ref x, ref y, ref side), Point(.52f, .7f, ref x, ref y, ref side), Point(.5f, .62f, ref x, ref y, ref side));
                path.CurveTo(Point(.48f, .7f, ref x, ref y, ref side), Point(.4f, .79f, ref x, ref y, ref side), Point(.28f, .78f, ref x, ref y, ref side));
                path.CurveTo(Point(0, .76f, ref x, ref y, ref side), Point(.02f, .36f, ref x, ref y, ref side), Point(.5f, .02f, ref x, ref y, ref side));
                path.Close();
                canvas.FillPath(path);
                Stem(ref canvas, ref x, ref y, ref side);
                break;
            // A ring of radius 0.36 × side crossed by a line from lower left to upper right, drawn
            // with round caps.
            default:
                canvas.StrokeColor = Black;
                canvas.StrokeSize = side * .13f;
                canvas.StrokeLineCap = LineCap.Round;
                canvas.DrawCircle(x + side * .5f, y + side * .5f, side * .36f);
                canvas.DrawLine(Point(.25f, .75f, ref x, ref y, ref side), Point(.75f, .25f, ref x, ref y, ref side));
                break;
        }
    }

    /// <summary>
    /// Maps unit coordinates into the square, with (0,0) at top-left and (1,1) at bottom-right. For
    /// example, x = 10 and side = 42 give px .5 → 31.
    /// </summary>
    private static PointF Point(float px, float py, ref float x, ref float y, ref float side) => new(x + px * side, y + py * side);

    /// <summary>
    /// A triangle from the middle of the square (.55) down to a base at .98, spanning .36 to .64,
    /// filled with the current fill colour.
    /// </summary>
    private static void Stem(ref ICanvas canvas, ref float x, ref float y, ref float side)
    {
        var path = new PathF();
        path.MoveTo(Point(.5f, .55f, ref x, ref y, ref side));
        path.LineTo(Point(.64f, .98f, ref x, ref y, ref side));
        path.LineTo(Point(.36f, .98f, ref x, ref y, ref side));
        path.Close();
        canvas.FillPath(path);
    }
}
