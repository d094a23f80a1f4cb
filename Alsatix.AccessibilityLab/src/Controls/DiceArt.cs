using System;
using System.Linq;
using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Controls
{
    /// <summary>
    /// The shared three-dimensional single die, drawn onto an ICanvas.
    /// </summary>
    public static class DiceArt
    {
        /// <summary>Face index of the photographed blank die, shown for a hidden die.</summary>
        public const int BlankDie = 7;

        /// <summary>Face index of the photographed waiting die. No pips.</summary>
        public const int WaitingDie = 8;

        /// <summary>Landing-frame count of the photographed throw animation.</summary>
        public const int ThrowFrames = 24;

        // Edge length of the photographed box relative to the die size.
        private const float PictureScale = 1.6727272f;

        /// <summary>
        /// Optional provider of captured die images. For a face and a landing
        /// frame (-1 for a steady pose) it returns the <see cref="DicePhotograph"/>
        /// for that pose, or null when that pose is missing — in which case the
        /// canvas path paints instead.
        /// </summary>
        public static Func<int, int, DicePhotograph?>? Photographs { get; set; }

        // Origin-centered cube faces as orthonormal frames (normal, u, v);
        // frames come in opposite pairs, matching the 7 - value pairs of Mirror.
        private static readonly FaceFrame[] Frames = new FaceFrame[]
        {
            new(new Vec(0, 0, 1),  new Vec(1, 0, 0),  new Vec(0, 1, 0)),
            new(new Vec(0, 0, -1), new Vec(-1, 0, 0), new Vec(0, 1, 0)),
            new(new Vec(0, 1, 0),  new Vec(1, 0, 0),  new Vec(0, 0, -1)),
            new(new Vec(0, -1, 0), new Vec(1, 0, 0),  new Vec(0, 0, 1)),
            new(new Vec(1, 0, 0),  new Vec(0, 0, -1), new Vec(0, 1, 0)),
            new(new Vec(-1, 0, 0), new Vec(0, 0, 1),  new Vec(0, 1, 0)),
        };

        private static readonly Vec Light = Normalize(new Vec(-0.42, 0.66, 0.62));
        private static readonly Vec Half = Normalize(Light + new Vec(0, 0, 1));

        // Pip offsets in face (u, v) coordinates, per value.
        private static readonly (double U, double V)[][] PipLayout = new (double U, double V)[][]
        {
            Array.Empty<(double, double)>(),
            new[] { (0.0, 0.0) },
            new[] { (-0.46, 0.46), (0.46, -0.46) },
            new[] { (-0.46, 0.46), (0.0, 0.0), (0.46, -0.46) },
            new[] { (-0.46, 0.46), (0.46, 0.46), (-0.46, -0.46), (0.46, -0.46) },
            new[] { (-0.46, 0.46), (0.46, 0.46), (0.0, 0.0), (-0.46, -0.46), (0.46, -0.46) },
            new[] { (-0.46, 0.5), (0.46, 0.5), (-0.46, 0.0), (0.46, 0.0), (-0.46, -0.5), (0.46, -0.5) },
        };

        // The sides meet at rounded edges and corners: each one is a flat panel
        // spanning 80% of its face, with a curved strip bridging the gap to the
        // neighbour. 3 segments per quarter = 12 segments around each rounding,
        // so the spin shows as a smooth turn instead of a hard corner.
        private const double Round = 0.2;
        private const double Inner = 1 - Round;
        private const int EdgeSteps = 3;
        private const int CornerSteps = 3;

        // Distance of the eye from the die's centre, for the perspective.
        private const double Camera = 6.5;

        private readonly record struct Vec(double X, double Y, double Z)
        {
            public static Vec operator +(Vec a, Vec b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
            public static Vec operator -(Vec a, Vec b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
            public static Vec operator *(Vec a, double f) => new(a.X * f, a.Y * f, a.Z * f);
            public double Dot(Vec o) => X * o.X + Y * o.Y + Z * o.Z;
            public Vec Cross(Vec o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        }

        private readonly record struct FaceFrame(Vec Normal, Vec U, Vec V);

        /// <summary>
        /// Draw one die, centered at a point. <paramref name="value"/> 1-6 selects
        /// the face, 0 is shaken, and <paramref name="hidden"/> forces the shaken
        /// look. The face combines <paramref name="rotX"/>/<paramref name="rotY"/>
        /// (orientation), <paramref name="rotZ"/> (in-plane tilt) and
        /// <paramref name="lift"/> (rise and shadow). <paramref name="dimmed"/>
        /// renders a held die. A <paramref name="tumble"/> in [0,1) marks a thrown
        /// frame; a value outside that range means steady.
        /// </summary>
        public static void Draw(ICanvas canvas, PointF centre, float size, int value, DiceStyle style,
            double rotX = 0, double rotY = 0, double rotZ = 0, float lift = 0,
            bool dimmed = false, bool hidden = false, float tumble = -1)
        {
            if (!float.IsFinite(size) || size <= 4 || !float.IsFinite(centre.X) || !float.IsFinite(centre.Y))
                return;

            // The photographed path: a real captured die. The canvas path remains
            // the fallback whenever a captured pose is missing.
            if (style.Photographed && TryDrawPhotographed(canvas, centre, size, value, rotZ, lift, dimmed, hidden, tumble))
                return;

            bool hiddenDie = value == 0 && !hidden;
            bool motionBlur = tumble >= 0 && tumble < 1;
            int edgeSteps = motionBlur ? 1 : EdgeSteps;
            int cornerSteps = motionBlur ? 1 : CornerSteps;

            // The shaken placeholder stands propped up on a corner rather than
            // flat on a face, so the tray reads as holding a loose die.
            bool resting = hiddenDie && rotX == 0 && rotY == 0;
            if (resting)
            {
                rotX = 0.62;
                rotY = -0.74;
                if (rotZ == 0)
                    rotZ = 0.16;
            }

            int[] faces = Mirror(hiddenDie ? 5 : Math.Clamp(value, 0, 6));
            float scale = size / 2.75f * (1 + lift * 0.28f) * (resting ? 0.74f : 1);
            var lifted = new PointF(centre.X, centre.Y - lift * size * 0.55f);

            Shadow(canvas, centre, size, lift, resting, motionBlur ? 3 : 9);

            // The eye is a fixed point in front of the die; faces turned away
            // from it are skipped below.
            Vec eye = new(0, 0, Camera);

            // A held die is drawn in a faded body color.
            Color body = dimmed ? Fade(style.Body, Color.FromArgb("#777777"), 0.28f) : style.Body;

            // Dimming a held die also cuts its gloss.
            float gloss = dimmed ? style.Gloss * 0.4f : style.Gloss;

            // The darkest tone a face can take, away from the light.
            Color deep = Fade(style.Shade, style.Edge, 0.42f);

            Vec Orient(Vec v) => Project(Rotate(v, rotX, rotY, rotZ));

            PointF Screen(Vec v)
            {
                Vec p = Orient(v);
                double perspective = Camera / (Camera - p.Z);
                return new PointF((float)(lifted.X + p.X * scale * perspective),
                    (float)(lifted.Y - p.Y * scale * perspective));
            }

            bool Faces(Vec point, Vec normal) => Orient(normal).Dot(eye - Orient(point)) > 0;

            // How one point is shaded with the die's fake lighting.
            Color ShadeAt(Vec n, Color tone, float boost = 0)
            {
                Vec s = Orient(n);
                double lit = Math.Max(0, s.Dot(Light));
                double specular = Math.Pow(Math.Max(0, s.Dot(Half)), 46) * gloss
                    + Math.Pow(Math.Max(0, s.Dot(Half)), 8) * gloss * 0.18;
                double intensity = Math.Clamp(0.4 + 0.66 * lit + boost, 0, 1.15);
                Color c = Fade(Fade(deep, tone, (float)Math.Min(1, intensity)),
                    Colors.White, (float)Math.Max(0, intensity - 1));
                return Fade(c, Colors.White, (float)Math.Clamp(specular, 0, Inner));
            }

            // Points on the spherical grid around a corner.
            Vec Corner(int a, int b, ref CornerGrid grid)
            {
                int c = cornerSteps - a - b;
                return Normalize(grid.A * a + grid.B * b + grid.C * c);
            }

            // The faces themselves, drawn first so the rounded edges and corners
            // sit on top and close the seams between them. A slight gradient
            // gives the flat fill a touch of contour.
            foreach (var f in Frames)
            {
                if (!Faces(f.Normal, f.Normal)) continue;
                var path = new PathF();
                path.MoveTo(Screen(f.Normal + f.U * -Inner + f.V * -Inner));
                path.LineTo(Screen(f.Normal + f.U * Inner + f.V * -Inner));
                path.LineTo(Screen(f.Normal + f.U * Inner + f.V * Inner));
                path.LineTo(Screen(f.Normal + f.U * -Inner + f.V * Inner));
                path.Close();
                var facet = ShadeAt(f.Normal, body);
                var bounds = path.Bounds;
                canvas.SaveState();
                canvas.SetFillPaint(new LinearGradientPaint
                {
                    StartColor = Fade(facet, Colors.White, 0.1f),
                    EndColor = Fade(facet, style.Shade, 0.16f),
                    StartPoint = new Point(0.15, 0.05),
                    EndPoint = new Point(0.85, 1),
                }, bounds);
                canvas.FillPath(path);
                canvas.RestoreState();
                canvas.StrokeColor = facet;
                canvas.StrokeSize = 0.7f;
                canvas.DrawPath(path);

                // Gloss: a specular hot spot on faces turned toward the light.
                // Steady drawing only — the blurred frames skip it.
                double facing = Orient(f.Normal).Dot(Half);
                if (!motionBlur && facing > 0.55 && gloss > 0)
                {
                    canvas.SaveState();
                    canvas.ClipPath(path);
                    canvas.SetFillPaint(new RadialGradientPaint
                    {
                        StartColor = Colors.White.WithAlpha(
                            (float)Math.Min(0.42, (facing - 0.55) * gloss * 2.4)),
                        EndColor = Colors.White.WithAlpha(0),
                        Center = new Point(0.3, 0.22),
                        Radius = 0.62,
                    }, bounds);
                    canvas.FillRectangle(bounds);
                    canvas.RestoreState();
                }
            }

            // Rounded edges close the gaps between faces; each strip is culled
            // and shaded by its own normal, so the tones flow around the die.
            for (int i = 0; i < 6; i++)
                for (int j = i + 1; j < 6; j++)
                {
                    Vec n1 = Frames[i].Normal, n2 = Frames[j].Normal;
                    if (Math.Abs(n1.Dot(n2)) > 0.5) continue; // not an edge pair
                    Vec pivot = n1.Cross(n2);
                    for (int s = 0; s < edgeSteps; s++)
                    {
                        double a = Math.PI / 2 * s / edgeSteps, b = Math.PI / 2 * (s + 1) / edgeSteps;
                        double mid = (a + b) / 2;
                        Vec centroid = n1 * Math.Cos(mid) + n2 * Math.Sin(mid);
                        if (!Faces(EdgeDirection(mid, n1, n2), centroid)) continue;
                        Quad(canvas, Screen,
                            EdgeDirection(a, n1, n2) + pivot * -Inner,
                            EdgeDirection(b, n1, n2) + pivot * -Inner,
                            EdgeDirection(b, n1, n2) + pivot * Inner,
                            EdgeDirection(a, n1, n2) + pivot * Inner,
                            ShadeAt(centroid, body, 0.04f));
                    }
                }

            // Corner patches: triangles on a spherical grid around each corner,
            // each culled and shaded by its own normal.
            foreach (double sx in new[] { -1.0, 1 })
                foreach (double sy in new[] { -1.0, 1 })
                    foreach (double sz in new[] { -1.0, 1 })
                    {
                        var apex = new Vec(sx * Inner, sy * Inner, sz * Inner);
                        var grid = new CornerGrid(new Vec(sx, 0, 0), new Vec(0, sy, 0), new Vec(0, 0, sz));
                        for (int a = 0; a < cornerSteps; a++)
                            for (int b = 0; b < cornerSteps - a; b++)
                            {
                                Quad(canvas, Screen, Faces,
                                    apex, Corner(a, b, ref grid), Corner(a + 1, b, ref grid), Corner(a, b + 1, ref grid),
                                    normal => ShadeAt(normal, body, 0.04f));
                                if (a + b < cornerSteps - 1)
                                    Quad(canvas, Screen, Faces,
                                        apex, Corner(a + 1, b, ref grid), Corner(a + 1, b + 1, ref grid), Corner(a, b + 1, ref grid),
                                        normal => ShadeAt(normal, body, 0.04f));
                            }
                    }

            // Pips (and the shake carve) last, on each face's own tone.
            for (int f = 0; f < Frames.Length; f++)
            {
                var frame = Frames[f];
                if (!Faces(frame.Normal, frame.Normal)) continue;
                if (!hidden)
                    Pips(canvas, frame, faces[f], Screen, Orient, style, dimmed ? 0.45f : 1, motionBlur);
                else if (f == 0)
                    Carve(canvas, frame, Screen, style);
            }
        }

        /// <summary>
        /// Draws the captured image for the pose scaled into a (size*1.6727272)
        /// box at the die's screen centre, with the z-tilt (<paramref name="rankZ"/>,
        /// radians) and lift. Returns false when no image is held for this pose
        /// (<see cref="DiceArt.Photographs"/> unwired or missing), so Draw falls
        /// through to the code drawing. A thrown frame (<paramref name="tumble"/>
        /// in [0,1)) blends the two landing frames straddling the time; a hidden
        /// die shows the blank die; any other non-face value shows the waiting die.
        /// </summary>
        private static bool TryDrawPhotographed(ICanvas canvas, PointF centre, float size, int value,
            double rankZ, float lift, bool dimmed, bool hidden, float tumble)
        {
            bool faceTransition = value is >= 1 and <= 6;
            bool motionBlur = tumble >= 0 && tumble < 1 && faceTransition;
            int photographedFace = motionBlur ? value : hidden ? BlankDie
                : faceTransition ? value
                : WaitingDie;
            float photographedFrame = motionBlur ? tumble * ThrowFrames : 0f;
            int photographedPhase = motionBlur ? Math.Min(ThrowFrames - 1, (int)photographedFrame) : -1;
            if (Photographs?.Invoke(photographedFace, photographedPhase) is not { } photograph)
                return false;

            float photographedBlend = motionBlur && photographedPhase + 1 < ThrowFrames
                ? photographedFrame - photographedPhase : 0;
            var blended = photographedBlend > 0.08f
                ? Photographs?.Invoke(photographedFace, photographedPhase + 1)
                : null;
            bool waitingFace = photographedFace == WaitingDie;

            if (motionBlur || waitingFace)
                Shadow(canvas, centre, size, lift, waitingFace);

            float box = size * PictureScale * (1 + lift * 0.28f);
            float centerX = centre.X;
            float centerY = centre.Y - lift * size * 0.55f;

            canvas.SaveState();
            float opacity = dimmed ? 0.55f : 1;
            canvas.Alpha = opacity;
            if (rankZ != 0)
                canvas.Rotate((float)(rankZ * 180 / Math.PI), centerX, centerY);
            canvas.ClipRectangle(centerX - box / 2, centerY - box / 2, box, box);
            canvas.DrawImage(photograph.Sheet,
                centerX - box / 2 - photograph.Column * box,
                centerY - box / 2 - photograph.Row * box,
                box * photograph.Columns,
                box * photograph.Rows);
            if (blended is { } secondary && ReferenceEquals(secondary.Sheet, photograph.Sheet))
            {
                canvas.Alpha = opacity * photographedBlend;
                canvas.DrawImage(secondary.Sheet,
                    centerX - box / 2 - secondary.Column * box,
                    centerY - box / 2 - secondary.Row * box,
                    box * secondary.Columns,
                    box * secondary.Rows);
            }
            canvas.RestoreState();
            return true;
        }

        // Each steady pip is a small stack of discs: a light rim, a darkened
        // hole, the pip itself nudged away from the light and a faint highlight.
        // Thrown frames draw just one coarse disc per pip.
        private static void Pips(ICanvas canvas, FaceFrame frame, int value,
            Func<Vec, PointF> screen, Func<Vec, Vec> project, DiceStyle style, float intensity, bool blur = false)
        {
            if (value is < 1 or > 6) return;
            double radius = value == 1 ? 0.25 : 0.165;
            Color pipColor = (value == 1 ? style.AcePip : null) ?? style.Pip;
            Color pip = pipColor.WithAlpha(intensity);
            var up = project(frame.U);
            var seat = project(frame.V);
            // Direction of the light across the face.
            double ux = Light.Dot(up), uy = Light.Dot(seat);
            double mag = Math.Max(1e-6, Math.Sqrt(ux * ux + uy * uy));
            ux /= mag;
            uy /= mag;
            foreach (var p in PipLayout[value])
            {
                double pu = p.U, pv = p.V;
                if (blur)
                {
                    Blur(canvas, frame, pu, pv, radius, screen, pip, 10);
                    continue;
                }
                Blur(canvas, frame, pu - ux * radius * 0.12, pv - uy * radius * 0.12, radius * 1.07, screen,
                    Colors.White.WithAlpha(0.32f * intensity), 18);
                Blur(canvas, frame, pu, pv, radius, screen,
                    Fade(pip, Colors.Black, 0.45f).WithAlpha(intensity), 18);
                Blur(canvas, frame, pu - ux * radius * 0.13, pv - uy * radius * 0.13, radius * 0.86, screen, pip, 18);
                Blur(canvas, frame, pu - ux * radius * 0.34, pv - uy * radius * 0.34, radius * 0.3, screen,
                    Colors.White.WithAlpha(0.1f * intensity), 18);
            }
        }

        private static void Blur(ICanvas canvas, FaceFrame frame, double u, double v, double r,
            Func<Vec, PointF> screen, Color color, int segments = 18)
        {
            var path = new PathF();
            for (int i = 0; i < segments; i++)
            {
                double a = 2 * Math.PI * i / segments;
                var p = screen(frame.Normal * 1.001 + frame.U * (u + Math.Cos(a) * r) + frame.V * (v + Math.Sin(a) * r));
                if (i == 0) path.MoveTo(p); else path.LineTo(p);
            }
            path.Close();
            canvas.FillColor = color;
            canvas.FillPath(path);
        }

        // The ring outline marking the front face of a hidden die.
        private static void Carve(ICanvas canvas, FaceFrame frame, Func<Vec, PointF> screen, DiceStyle style)
        {
            var carved = new PathF();
            const int segments = 16;
            for (int i = 0; i <= segments; i++)
            {
                double a = 2 * Math.PI * i / segments;
                var p = screen(frame.Normal * 1.001 + frame.U * (Math.Cos(a) * 0.38) + frame.V * (Math.Sin(a) * 0.38));
                if (i == 0) carved.MoveTo(p); else carved.LineTo(p);
            }
            canvas.StrokeColor = style.Edge.WithAlpha(0.7f);
            canvas.StrokeSize = 2;
            canvas.DrawPath(carved);
        }

        // The die's shadow on the tray: stacked translucent ellipses, soft and
        // wider than the die, so it reads as the tray darkening rather than as
        // a drawn edge. A lifted die casts a wider, fainter shadow.
        private static void Shadow(ICanvas canvas, PointF centre, float size, float lift, bool resting, int rings = 9)
        {
            float boost = 1 + lift * 1.1f;
            float fade = Math.Clamp(1 - lift * 0.7f, 0.25f, 1f);
            float drop = centre.Y + size * (resting ? 0.2f : 0.24f);
            float nudge = size * 0.07f;
            for (int ring = 0; ring < rings; ring++)
            {
                float w = size * (1.36f - ring * (9f / rings) * 0.065f) * boost;
                float h = w * 0.42f;
                canvas.FillColor = Colors.Black.WithAlpha(0.30600002f / rings * fade);
                canvas.FillEllipse(centre.X - w / 2 + nudge, drop - h / 2 + nudge * 0.5f, w, h);
            }

            // Contact occlusion: where the die meets the tray its shadow stays a
            // hair darker right against the bottom.
            if (lift < 0.2f)
            {
                float w = size * 0.72f;
                float h = w * 0.30f;
                canvas.FillColor = Colors.Black.WithAlpha(0.22f * (1 - lift * 5));
                canvas.FillEllipse(centre.X - w / 2 + nudge * 0.4f, drop - h / 2 - size * 0.02f, w, h);
            }
        }

        private static void Quad(ICanvas canvas, Func<Vec, PointF> screen,
            Vec a, Vec b, Vec c, Vec d, Color color)
        {
            var path = new PathF();
            path.MoveTo(screen(a));
            path.LineTo(screen(b));
            path.LineTo(screen(c));
            path.LineTo(screen(d));
            path.Close();
            Fill(canvas, path, color);
        }

        private static void Quad(ICanvas canvas, Func<Vec, PointF> screen, Func<Vec, Vec, bool> faces,
            Vec apex, Vec b, Vec c, Vec d, Func<Vec, Color> tone)
        {
            Vec centroid = Normalize(b + c + d);
            if (!faces(apex + centroid * Round, centroid)) return;
            var path = new PathF();
            path.MoveTo(screen(apex + b * Round));
            path.LineTo(screen(apex + c * Round));
            path.LineTo(screen(apex + d * Round));
            path.Close();
            Fill(canvas, path, tone(centroid));
        }

        // Filled and then outlined in the same color, so neighbouring patches
        // meet without anti-aliasing seams.
        private static void Fill(ICanvas canvas, PathF path, Color color)
        {
            canvas.FillColor = color;
            canvas.FillPath(path);
            canvas.StrokeColor = color;
            canvas.StrokeSize = 0.7f;
            canvas.StrokeLineJoin = LineJoin.Round;
            canvas.DrawPath(path);
        }

        // A point on the rounded edge between two adjacent faces, at the given
        // angle (0 on n1's side, pi/2 on n2's side).
        private static Vec EdgeDirection(double angle, Vec n1, Vec n2)
            => n1 * (Inner + Round * Math.Cos(angle))
             + n2 * (Inner + Round * Math.Sin(angle));

        private readonly struct CornerGrid
        {
            public CornerGrid(Vec a, Vec b, Vec c) { A = a; B = b; C = c; }
            public Vec A { get; init; }
            public Vec B { get; init; }
            public Vec C { get; init; }
        }

        /// <summary>Faces cover all six values once, opposite faces 7 - value.</summary>
        private static int[] Mirror(int front)
        {
            if (front == 0)
                return new int[6];
            // The up value is the lowest one that is neither the front nor its opposite.
            int up = Enumerable.Range(1, 6).First(v => v != front && v != 7 - front);
            int right = Enumerable.Range(1, 6).First(v => v != front && v != 7 - front && v != up && v != 7 - up);
            return new[] { front, 7 - front, up, 7 - up, right, 7 - right };
        }

        private static Vec Rotate(Vec v, double rotX, double rotY, double rotZ)
        {
            var (sx, cx) = Math.SinCos(rotX);
            var (sy, cy) = Math.SinCos(rotY);
            var (sz, cz) = Math.SinCos(rotZ);
            double y1 = v.Y * cx - v.Z * sx;
            double z1 = v.Y * sx + v.Z * cx;
            double x2 = v.X * cy + z1 * sy;
            double z2 = -v.X * sy + z1 * cy;
            return new Vec(x2 * cz - y1 * sz, x2 * sz + y1 * cz, z2);
        }

        private const double Tilt = -0.46; // seated a little toward the top edge

        private static Vec Project(Vec v)
        {
            var (s, c) = Math.SinCos(Tilt);
            return new Vec(v.X, v.Y * c - v.Z * s, v.Y * s + v.Z * c);
        }

        private static Vec Normalize(Vec v)
        {
            double len = Math.Sqrt(v.Dot(v));
            return new Vec(v.X / len, v.Y / len, v.Z / len);
        }

        private static Color Fade(Color a, Color b, float t)
            => new(a.Red + (b.Red - a.Red) * t,
                   a.Green + (b.Green - a.Green) * t,
                   a.Blue + (b.Blue - a.Blue) * t,
                   a.Alpha + (b.Alpha - a.Alpha) * t);
    }
}
