using Alsatix.AccessibilityLab.Services;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// An in-flight backgammon dice throw: the pip values shown, the seed of the throw and its progress.
/// </summary>
internal sealed record BackgammonDiceThrow(int[] Values, int Seed, double Progress);

/// <summary>One die on the race board: its pip value, its corner, the seed of its throw, the current throw
/// frame (if any) and its opacity.</summary>
public sealed record RaceBoardDie(
    int Value,
    int Corner,
    int Seed,
    DiceThrowFrame? Frame,
    float Opacity = 1f);

/// <summary>Draws a single race die, following its throw frame, or a dashed placeholder while the die is not in hand.</summary>
public sealed class RaceDieDrawable(
    Func<int> value,
    Func<DiceThrowFrame?>? motion = null,
    DiceStyle? style = null,
    Func<string?>? skin = null,
    Func<bool>? inHand = null) : IDrawable
{
    public void Draw(ICanvas c, RectF dirtyRect)
    {
        var size = Math.Min(dirtyRect.Width, dirtyRect.Height);
        if (float.IsNaN(size) || float.IsInfinity(size) || size <= 8f) return;
        if (inHand?.Invoke() == false)
        {
            var targetSize = size * 0.6f;
            c.StrokeColor = Colors.White.WithAlpha(0.3f);
            c.StrokeSize = 1.6f;
            c.StrokeDashPattern = [5f, 4f];
            c.DrawRoundedRectangle(dirtyRect.Center.X - targetSize / 2f, dirtyRect.Center.Y - targetSize / 2f, targetSize, targetSize, targetSize * 0.2f);
            c.StrokeDashPattern = null;
            return;
        }
        var motionFrame = motion?.Invoke();
        var amplitude = size * 0.16f;
        var center = new PointF(dirtyRect.Center.X + (float)(motionFrame?.X ?? 0) * amplitude,
            dirtyRect.Center.Y + (float)(motionFrame?.Y ?? 0) * amplitude);
        DiceArt.Draw(c, center, size, value(), GameCosmetics.Dice(skin?.Invoke(), style ?? DiceStyle.Ivory),
            motionFrame?.RotX ?? 0, motionFrame?.RotY ?? 0, motionFrame?.RotZ ?? 0, (float)(motionFrame?.Lift ?? 0));
    }
}
