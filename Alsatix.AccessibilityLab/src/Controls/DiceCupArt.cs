/*
 * Paints a tapered leather dice cup on a Microsoft.Maui.Graphics canvas: a soft ground shadow,
 * then the body, grain, sheen and two stitched bands, then the open mouth, optionally with two
 * dice inside. Draw runs the whole sequence and shares one translated, rotated coordinate frame in
 * which the cup's foot sits at y = 0 and its mouth at y = -size. AppendCup and AppendEllipse build
 * outlines in that frame. The grain strokes are generated once from a fixed seed, so every cup
 * shows the same pattern.
 */
namespace Alsatix.AccessibilityLab.Controls;

internal static class DiceCupArt
{
    private static readonly PaintGradientStop[] Leather =
    {
        new(0f, Color.FromArgb("#2a0a05")),
        new(0.1f, Color.FromArgb("#5e1b0c")),
        new(0.24f, Color.FromArgb("#1b0704")),
        new(0.31f, Color.FromArgb("#4e160a")),
        new(0.4f, Color.FromArgb("#35100a")),
        new(0.64f, Color.FromArgb("#6f210d")),
        new(0.88f, Color.FromArgb("#240907")),
        new(1f, Color.FromArgb("#521809"))
    };

    /// <summary>
    /// Built once from a seeded generator, so the grain never changes between frames or runs.
    /// </summary>
    private static readonly (float X, float Y, float Dx, float Dy, bool Warm)[] Grain = Build();

    public static void Draw(ICanvas canvas, PointF center, float size, float tilt, float upness, bool cupLidWithDice, DiceStyle diceStyle)
    {
        // Anything below 10 units, or NaN or infinity, draws nothing at all.
        if (!float.IsFinite(size) || size < 10f) return;

        var wTop = size * 0.8f;
        var wFoot = wTop * 0.84f;
        var ry = wTop * 0.17f;
        var ryFoot = wFoot * 0.17f;
        // Tilt is in degrees, as passed to Rotate below; 30° of tilt gives a shake of 0.3.
        var shake = Math.Abs(tilt) / 100f;
        var hidden = upness * 1.6f;

        // The shadow is drawn before the transform, so it stays on the ground while the cup lifts.
        // Six widening translucent ellipses stack into a soft edge. For example, upness 0.5 gives
        // hidden 0.8, so the first ring's spread is 1.8 and each ring's alpha is 0.075 × 0.6 =
        // 0.045.
        for (var i = 0; i < 6; i++)
        {
            var spread = 1f + i * 0.13f + hidden;
            canvas.FillColor = Colors.Black.WithAlpha(0.075f * (1f - hidden * 0.5f));
            var w = wFoot * (1.15f + shake * 0.7f) * spread;
            var h = ryFoot * 2f * spread;
            canvas.FillEllipse(center.X - w / 2f + Math.Sign(tilt) * shake * size * 0.35f, center.Y - h * 0.45f, w, h);
        }

        // This state is restored by the final RestoreState, after the rim highlight.
        canvas.SaveState();
        canvas.Translate(center.X, center.Y - upness * size);
        canvas.Rotate(tilt);

        // The outline runs down the left side and along the front half of the foot. It then goes
        // up the right side and back along the front half of the mouth. The back half of the mouth
        // is covered later by the filled rim ellipse.
        var outer = new PathF();
        outer.MoveTo(-wTop / 2f, -size);
        outer.LineTo(-wFoot / 2f, 0f);
        AppendEllipse(outer, 0f, 0f, wFoot / 2f, ryFoot, 180f, 0f);
        outer.LineTo(wTop / 2f, -size);
        AppendEllipse(outer, 0f, -size, wTop / 2f, ry, 0f, 180f);
        outer.Close();

        var body = new RectF(-wTop / 2f, -size, wTop, size + ryFoot);
        canvas.SetFillPaint(new LinearGradientPaint(Leather, new Point(0, 0.5), new Point(1, 0.5)), body);
        canvas.FillPath(outer);

        canvas.SaveState();
        // Clipping to the body keeps the grain strokes, sheen strip and bands from spilling
        // outside the tapered outline.
        canvas.ClipPath(outer);
        canvas.StrokeSize = Math.Max(0.5f, size * 0.014f);
        canvas.StrokeLineCap = LineCap.Round;
        foreach (var g in Grain)
        {
            // Grain is spread over the full top width regardless of taper; the clip trims strokes
            // that fall outside the narrower lower body.
            var x = g.X * wTop / 2f;
            var y = -g.Y * size;
            canvas.StrokeColor = g.Warm
                ? Color.FromArgb("#9e5f2a").WithAlpha(0.06f)
                : Colors.Black.WithAlpha(0.1f);
            canvas.DrawLine(x, y, x + g.Dx * size * 0.05f, y + g.Dy * size * 0.02f);
        }

        // A narrow vertical strip left of centre fades from clear to 26% white and back, giving a
        // sheen.
        canvas.SetFillPaint(new LinearGradientPaint(
                [
                    new PaintGradientStop(0f, Colors.White.WithAlpha(0f)),
                    new PaintGradientStop(0.5f, Colors.White.WithAlpha(0.26f)),
                    new PaintGradientStop(1f, Colors.White.WithAlpha(0f))
                ],
                new Point(0, 0.5), new Point(1, 0.5)),
            new RectF(-wTop * 0.3f, -size, wTop * 0.16f, size + ryFoot));
        canvas.FillRectangle(-wTop * 0.3f, -size, wTop * 0.16f, size + ryFoot);
        // Two bands, one just below the mouth and one near the foot.
        AppendCup(canvas, wTop, wFoot, ry, ryFoot, size, -size, size * 0.17f);
        AppendCup(canvas, wTop, wFoot, ry, ryFoot, size, -size * 0.16f, size * 0.14f);
        canvas.RestoreState();

        // Drawn after the clip is released, so the whole outline stays visible.
        canvas.StrokeColor = Colors.Black.WithAlpha(0.55f);
        canvas.StrokeSize = 1f;
        canvas.DrawPath(outer);

        canvas.SetFillPaint(new LinearGradientPaint(
                [
                    new PaintGradientStop(0f, Color.FromArgb("#65250f")),
                    new PaintGradientStop(0.55f, Color.FromArgb("#321108")),
                    new PaintGradientStop(1f, Color.FromArgb("#1b0704"))
                ],
                new Point(0.2, 0), new Point(0.8, 1)),
            new RectF(-wTop / 2f, -size - ry, wTop, ry * 2f));
        canvas.FillEllipse(-wTop / 2f, -size - ry, wTop, ry * 2f);

        // The cavity is inset to 86% of the mouth's width and 74% of its height, leaving a visible
        // lip of rim around it.
        var cavity = new RectF(-wTop * 0.43f, -size - ry * 0.74f, wTop * 0.86f, ry * 1.48f);
        canvas.SetFillPaint(new LinearGradientPaint(
                [
                    new PaintGradientStop(0f, Color.FromArgb("#040201")),
                    new PaintGradientStop(0.45f, Color.FromArgb("#1d0b05")),
                    new PaintGradientStop(1f, Color.FromArgb("#06100f"))
                ],
                new Point(0.5, 0), new Point(0.5, 1)),
            cavity);
        canvas.FillEllipse(cavity);
        // The dice are clipped to the cavity. The following gradient darkens them toward the
        // bottom, so they look sunk inside the cup.
        if (cupLidWithDice)
        {
            var clip = new PathF();
            clip.AppendEllipse(cavity);
            canvas.SaveState();
            canvas.ClipPath(clip);
            var sample = wTop * 0.30f;
            DiceArt.Draw(canvas, new PointF(-wTop * 0.12f, cavity.Center.Y + sample * 0.42f),
                sample, 5, diceStyle, -0.2f, 0.15f, -0.35f);
            DiceArt.Draw(canvas, new PointF(wTop * 0.15f, cavity.Center.Y + sample * 0.5f),
                sample, 3, diceStyle, 0.25f, -0.1f, 0.5f);
            canvas.SetFillPaint(new LinearGradientPaint(
                    [
                        new PaintGradientStop(0f, Colors.Black.WithAlpha(0.05f)),
                        new PaintGradientStop(1f, Colors.Black.WithAlpha(0.55f))
                    ],
                    new Point(0.5, 0), new Point(0.5, 1)),
                cavity);
            canvas.FillEllipse(cavity);
            canvas.RestoreState();
        }

        canvas.StrokeColor = Colors.Black.WithAlpha(0.5f);
        canvas.StrokeSize = 1f;
        canvas.DrawEllipse(cavity);

        var rim = new PathF();
        rim.MoveTo(-wTop / 2f + 0.8f, -size);
        // Arc from 180° through 90° (front) to 40°, inset 0.8 units, a gold glint along the
        // front-left of the lip.
        AppendEllipse(rim, 0f, -size, wTop / 2f - 0.8f, ry - 0.8f, 180f, 40f);
        canvas.StrokeColor = Color.FromArgb("#f3bd25").WithAlpha(0.55f);
        canvas.StrokeSize = 1.1f;
        canvas.DrawPath(rim);
        canvas.RestoreState();
    }

    /// <summary>
    /// Fills a dark band between the front arcs at y = top and y = top + thickness. It adds two
    /// gold edge lines and a dashed stitch line between them.
    /// </summary>
    private static void AppendCup(
        ICanvas canvas, float wTop, float wFoot, float ry, float ryFoot,
        float height, float top, float thickness)
    {
        var bottom = top + thickness;
        var layer = new PathF();
        layer.MoveTo(-WidthAt(top), top);
        AppendEllipse(layer, 0f, top, WidthAt(top), RadiusAt(top), 180f, 0f);
        layer.LineTo(WidthAt(bottom), bottom);
        AppendEllipse(layer, 0f, bottom, WidthAt(bottom), RadiusAt(bottom), 0f, 180f);
        layer.Close();
        canvas.FillColor = Colors.Black.WithAlpha(0.24f);
        canvas.FillPath(layer);

        foreach (var (offset, alpha) in new[] { (top + thickness * 0.12f, 0.7f), (bottom - thickness * 0.1f, 0.55f) })
        {
            var path = new PathF();
            path.MoveTo(-WidthAt(offset), offset);
            AppendEllipse(path, 0f, offset, WidthAt(offset), RadiusAt(offset), 180f, 0f);
            canvas.StrokeColor = Color.FromArgb("#f3bd25").WithAlpha(alpha);
            canvas.StrokeSize = Math.Max(0.7f, height * 0.02f);
            canvas.DrawPath(path);
        }

        var dashed = top + thickness / 2f;
        var dash = new PathF();
        dash.MoveTo(-WidthAt(dashed) + 1.5f, dashed);
        AppendEllipse(dash, 0f, dashed, WidthAt(dashed) - 1.5f, RadiusAt(dashed), 180f, 0f);
        canvas.StrokeColor = Color.FromArgb("#b1830a").WithAlpha(0.85f);
        canvas.StrokeSize = Math.Max(0.8f, height * 0.026f);
        canvas.StrokeDashPattern = [Math.Max(1.6f, height * 0.055f), Math.Max(1.3f, height * 0.045f)];
        canvas.DrawPath(dash);
        // Reset so the cup outline and later strokes are drawn solid.
        canvas.StrokeDashPattern = null;

        // Linear taper of the half-width: wFoot/2 at y = 0 and wTop/2 at y = -height. With size
        // 100, wTop is 80 and wFoot is 67.2, so y = -50 gives 33.6 + 3.2 = 36.8.
        float WidthAt(float y) => wFoot / 2f + (wTop - wFoot) / 2f * (-y / height);

        float RadiusAt(float y) => ryFoot + (ry - ryFoot) * (-y / height);
    }

    /// <summary>
    /// Angles are in degrees, and y grows downward, so 90° is the front of the ellipse. Only points
    /// after the start angle are added, so the path must already stand at the start point.
    /// </summary>
    private static void AppendEllipse(
        PathF path, float x, float y, float width, float radius, float start, float end, int steps = 22)
    {
        for (var i = 1; i <= steps; i++)
        {
            var angle = (start + (end - start) * i / steps) * MathF.PI / 180f;
            path.LineTo(x + width * MathF.Cos(angle), y + radius * MathF.Sin(angle));
        }
    }

    private static (float X, float Y, float Dx, float Dy, bool Warm)[] Build()
    {
        var random = new Random(2310);
        return Enumerable.Range(0, 150).Select(_ =>
        {
            // Raising |spread| to the 0.8 power pushes strokes toward the sides; 0.5 becomes about
            // 0.574. Y lies in [0, 1). Dx has a magnitude in [0.3, 1.1) and a random sign. About
            // one stroke in three is warm.
            var spread = (float)(random.NextDouble() * 2d - 1d);
            return (
                Math.Sign(spread) * MathF.Pow(Math.Abs(spread), 0.8f),
                (float)random.NextDouble(),
                (float)(random.NextDouble() * 0.8 + 0.3) * (random.Next(2) * 2 - 1),
                (float)(random.NextDouble() * 2 - 1),
                random.Next(3) == 0);
        }).ToArray();
    }
}
