using System.Diagnostics;
using Microsoft.Maui.Dispatching;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Presentation.Services;
namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// The search animation, drawn natively.
///
/// Twenty-four marks run around a centred image; one lights up per beat and leaves a fading
/// wake, while two rings spread from the plate. Redrawn from a stopwatch on a timer. With
/// reduced motion the wake is a single mark, the rings are left out and the timer ticks once
/// per half beat.
/// </summary>
internal sealed class SearchPulse : Grid
{
    private const int Marks = 24;
    private const int Tail = 6;
    private const double Beat = 222.75;
    private readonly GraphicsView _dial;
    private readonly Stopwatch _clock = new();
    private IDispatcherTimer? _timer;
    private bool _calm;

    private static readonly Color Lit = GameStyle.Gold;

    public SearchPulse(string art)
    {
        WidthRequest = HeightRequest = 236;
        HorizontalOptions = LayoutOptions.Center;
        FlowDirection = FlowDirection.LeftToRight;
        InputTransparent = true;
        _dial = new GraphicsView { Drawable = new Painter(this), InputTransparent = true };
        var orb = new Image
        {
            Source = art,
            WidthRequest = 128,
            HeightRequest = 128,
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true
        };
        // Decoration: the drawn surface and the image are both kept out of the accessibility tree.
        foreach (View decoration in new View[] { _dial, orb })
        {
            AutomationProperties.SetIsInAccessibleTree(decoration, false);
            AutomationProperties.SetExcludedWithChildren(decoration, true);
        }

        Add(_dial); Add(orb);
        Unloaded += (_, _) => Stop();
    }

    /// <summary>Begin the sweep. Does nothing when it is already running.</summary>
    public void Start()
    {
        if (_clock.IsRunning) return;
        _clock.Restart();
        _calm = CelebrationMotion.Reduced;
        _timer ??= CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(_calm ? Beat / 2 : 33);
        _timer.Start();
        _dial.Invalidate();
    }

    /// <summary>Restart a running sweep from its first beat.</summary>
    public void Resume()
    {
        if (_clock.IsRunning) _clock.Restart();
    }

    /// <summary>Withdraw the sweep entirely.</summary>
    public void Stop()
    {
        if (!_clock.IsRunning) return;
        _clock.Reset();
        _timer?.Stop();
        _dial.Invalidate();
    }

    private IDispatcherTimer CreateTimer()
    {
        var timer = Dispatcher.CreateTimer();
        timer.Tick += (_, _) => _dial.Invalidate();
        return timer;
    }

    private sealed class Painter(SearchPulse pulse) : IDrawable
    {
        public void Draw(ICanvas canvas, RectF rect)
        {
            float x = rect.Center.X, y = rect.Center.Y;
            float radius = Math.Min(rect.Width, rect.Height) / 2 - 8;
            bool moving = pulse._clock.IsRunning, calm = pulse._calm;
            double now = pulse._clock.Elapsed.TotalMilliseconds;

            float plate = radius * 0.62f;
            canvas.FillColor = Colors.White.WithAlpha(0.10f);
            canvas.FillCircle(x, y, plate);

            // Two rings spreading from the plate, half a cycle apart.
            if (moving && !calm)
            {
                const double travel = Beat * 8;
                for (int w = 0; w < 2; w++)
                {
                    float progress = (float)((now / travel + w * 0.5) % 1);
                    canvas.StrokeColor = Colors.White.WithAlpha((1 - progress) * 0.3f);
                    canvas.StrokeSize = 2;
                    canvas.DrawCircle(x, y, plate + (radius - 20 - plate) * progress);
                }
            }

            int beat = moving ? (int)(now / Beat) : -1;
            float fraction = moving && !calm ? (float)(now % Beat / Beat) : 0;
            int wake = calm ? 1 : Tail;
            canvas.StrokeLineCap = LineCap.Round;
            for (int n = 0; n < Marks; n++)
            {
                // How long ago this mark gave its pop: zero is the beat that has just landed,
                // fraction the way through the beat still to come.
                int age = beat < 0 ? wake : ((beat - n) % Marks + Marks) % Marks;
                float glow = age >= wake ? 0 : 1 - (age + (age == 0 ? 0 : fraction)) / wake;
                float angle = (float)(-Math.PI / 2 + Math.Tau * n / Marks);
                float start = radius - (n % 6 == 0 ? 15 : 10) - 4 * glow, end = radius;
                canvas.StrokeColor = glow > 0
                    ? Lit.WithAlpha(0.45f + 0.55f * glow)
                    : Colors.White.WithAlpha(n % 6 == 0 ? 0.55f : 0.32f);
                canvas.StrokeSize = 3 + 2 * glow;
                canvas.DrawLine(x + MathF.Cos(angle) * start, y + MathF.Sin(angle) * start,
                    x + MathF.Cos(angle) * end, y + MathF.Sin(angle) * end);
                if (age == 0)
                {
                    canvas.FillColor = Lit.WithAlpha(1 - fraction * 0.75f);
                    canvas.FillCircle(x + MathF.Cos(angle) * (end + 1), y + MathF.Sin(angle) * (end + 1),
                        3 + 3 * (1 - fraction));
                }
            }
        }
    }
}

/// <summary>
/// A throw in progress: the thrown values, the seed their motion is drawn from, how far the
/// throw has run and, optionally, each die's opacity.
/// </summary>
internal sealed record TrayThrow(int[] Values, int Seed, double Progress, float[]? Opacity = null);

/// <summary>Geometry and drawing of the dice tray a seat's GraphicsView draws into.</summary>
internal static class DiceTrayArt
{
    public const float Glow = 5;

    /// <summary>The view size that leaves room for the Glow margin on every side.</summary>
    public static (double Width, double Height) Outer(double width, double height) =>
        (width + Glow * 2, height + Glow * 2);

    public static RectF Inner(RectF frame) =>
        new(frame.X + Glow, frame.Y + Glow, frame.Width - Glow * 2, frame.Height - Glow * 2);

    /// <summary>Draws the tray: an optional gold halo, the dark shell, the cream face inset from
    /// it with a thin dark rim, and a gold outline when active. Returns the face, which the dice
    /// are drawn in.</summary>
    public static RectF Shell(ICanvas canvas, RectF rect, bool gold, bool active)
    {
        float radius = Math.Min(rect.Height * 0.32f, 36);
        if (gold)
        {
            for (int n = 0; n < 4; n++)
            {
                canvas.FillColor = GameStyle.Gold.WithAlpha(0.09f);
                canvas.FillRoundedRectangle(rect.X - 2 - n, rect.Y - 2 - n,
                    rect.Width + 4 + n * 2, rect.Height + 4 + n * 2, radius + 2 + n);
            }
        }

        // Dark shell, then a lighter face inset by the padding.
        canvas.SetFillPaint(new LinearGradientPaint
        {
            StartColor = Color.FromArgb("#4A4458"),
            EndColor = Color.FromArgb("#605A72"),
            StartPoint = new Point(0, 0),
            EndPoint = new Point(0.3, 1)
        }, rect);
        canvas.FillRoundedRectangle(rect, radius);
        float padding = Math.Clamp(rect.Height * 0.09f, 3f, 12f);
        RectF face = new(rect.X + padding, rect.Y + padding,
            rect.Width - padding * 2, rect.Height - padding * 2);
        canvas.SetFillPaint(new RadialGradientPaint
        {
            StartColor = Color.FromArgb("#FCF9F2"),
            EndColor = Color.FromArgb("#E4DDC9"),
            Center = new Point(0.45, 0.4),
            Radius = 0.8
        }, face);
        canvas.FillRoundedRectangle(face, radius - padding * 0.6f);
        canvas.StrokeColor = Colors.Black.WithAlpha(0.35f);
        canvas.StrokeSize = 1.4f;
        canvas.DrawRoundedRectangle(face.X + 0.7f, face.Y + 0.7f,
            face.Width - 1.4f, face.Height - 1.4f, radius - padding * 0.6f);
        if (active)
        {
            canvas.StrokeColor = GameStyle.Gold.WithAlpha(0.85f);
            canvas.StrokeSize = 2;
            canvas.DrawRoundedRectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2, radius);
        }
        return face;
    }

    public static void Size(View element, double width, double height)
    {
        var (outerWidth, outerHeight) = Outer(width, height);
        if (element.WidthRequest != outerWidth) element.WidthRequest = outerWidth;
        if (element.HeightRequest != outerHeight) element.HeightRequest = outerHeight;
    }
}

/// <summary>
/// Draws a seat's dice on the tray face, or, while a throw is running, the thrown values moving
/// over that same face.
/// </summary>
internal sealed class PlayerDiceDrawable : IDrawable
{
    // Read on every repaint.
    private readonly Func<SeatDice> _dice;
    private readonly Func<TrayThrow?> _rolling;
    private readonly Func<bool> _inviting;
    private readonly Func<bool> _active;
    private readonly Func<DiceStyle> _style;

    public PlayerDiceDrawable(Func<SeatDice> dice, Func<TrayThrow?> rolling,
        Func<bool> inviting, Func<bool> active, Func<DiceStyle> style)
    {
        _dice = dice;
        _rolling = rolling;
        _inviting = inviting;
        _active = active;
        _style = style;
    }

    public void Draw(ICanvas c, RectF r)
    {
        if (!float.IsFinite(r.Width) || !float.IsFinite(r.Height) || r.Width < 40 || r.Height < 34) return;
        var inset = DiceTrayArt.Inner(r);
        var frame = DiceTrayArt.Shell(c, inset, _inviting(), _active());
        var roll = _rolling();
        var seat = roll != null ? new SeatDice(roll.Values, new bool[roll.Values.Length], 0) : _dice();
        if (seat.Values.Length == 0) return;
        int count = seat.Values.Length;
        float side = Math.Min(frame.Height * 0.70f, frame.Width / (count + 0.7f));
        bool still = GameMotionPreferences.Reduced;
        int seed = roll?.Seed ?? _dice().Seed;
        var style = _style();
        for (int k = 0; k < count; k++)
        {
            PointF rest = new(frame.Center.X + (count == 1 ? 0 : (k - 0.5f) * side * 1.18f),
                frame.Center.Y + side * 0.02f);
            var (cr, cw) = Alsatix.Presentation.Services.DiceThrowMotion.Rest(k, seed);
            PointF at = new(rest.X + (float)cr * side * 0.08f, rest.Y + (float)cw * side * 0.05f);
            DiceThrowFrame? sway = roll == null ? null
                : Alsatix.Presentation.Services.DiceThrowMotion.Frame(
                    k, roll.Seed, roll.Progress, still, 1.0);
            PointF frameAt = sway == null ? at :
                new(at.X + (float)sway.Value.X * frame.Width * 0.22f,
                    at.Y + (float)sway.Value.Y * frame.Height * 0.20f);
            var fading = roll?.Opacity;
            float opacity = fading != null && k < fading.Length ? fading[k] : 1;
            if (opacity <= 0.01f) continue;
            c.SaveState();
            c.Alpha = opacity;
            DiceArt.Draw(c, frameAt, side, seat.Values[k], style,
                sway?.RotX ?? 0, sway?.RotY ?? 0, sway?.RotZ ?? Alsatix.Presentation.Services.DiceThrowMotion.RestTwist(k, seed),
                (float)(sway?.Lift ?? 0), seat.Used.ElementAtOrDefault(k), false, sway?.Settled != false ? -1 : (float)roll!.Progress);
            c.RestoreState();
        }
    }
}
