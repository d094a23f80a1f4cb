namespace Alsatix.Presentation.Services;

/// <summary>An authored dice toss: a pure function of time and a per-roll seed, so the deterministic simulation
/// owns the randomness and the animation replays identically (doctrine — deterministic motion). The rest pose is
/// the canonical <see cref="DiceFormation.Orientation"/> with only a fine in-plane twist, so the settle lands on
/// the reported result. Everything here is arithmetic — no timers, no GPU.</summary>
public static class DiceThrowMotion
{
    public const int ThrowMilliseconds = 500;

    /// <summary>Phase-change instants (ms): release, then the three ground contacts.</summary>
    private static readonly double[] Contacts = [90, 165, 225, 275];

    private static readonly double[] BounceHeights = [0.20, 0.12, 0.06];
    private const double EntryLift = 0.34;
    private const double RollingStops = 450;
    private const double SettleWobble = 0.06;

    /// <summary>The die's pose at <paramref name="progress"/> ∈ [0,1] within the throw. At 1.0, or with reduced
    /// motion, the die rests on the result.</summary>
    public static DiceThrowFrame Frame(int dieIndex, int throwSeed, double progress, bool reduced, double fromY = 1.0)
    {
        var twist = RestTwist(dieIndex, throwSeed);
        progress = Math.Clamp(progress, 0, 1);
        if (reduced || progress >= 1)
        {
            return new DiceThrowFrame(0, 0, 0, 0, 0, twist, Settled: true);
        }

        var rng = new Random(throwSeed * 7919 + dieIndex * 104729);
        var t = progress * ThrowMilliseconds;

        var side = rng.NextDouble() < 0.5 ? -1.0 : 1.0;                            // thrown from the player's side
        var release = (x: side * (0.25 + rng.NextDouble() * 0.45), Math.Sign(fromY == 0 ? 1 : fromY) * (0.9 + rng.NextDouble() * 0.10));
        var twoBounces = rng.NextDouble() < 0.45;                                    // ~45% of throws skip off the line first
        var mid = (x: -side * 1.0, release.Item2 * (0.25 + rng.NextDouble() * 0.30));
        var pathLength = twoBounces ? Distance(release, mid) : Distance(release, (0, 0));
        var totalLength = twoBounces ? pathLength + Distance(mid, (0, 0)) : pathLength;

        var rollToward = Math.Min(1, t / RollingStops);
        var rolled = (1 - Math.Pow(1 - rollToward, 1.6)) * totalLength;
        var pos = twoBounces && rolled < pathLength
            ? (x: Lerp(release, mid, rolled / pathLength).X, y: Lerp(release, mid, rolled / pathLength).Y)
            : twoBounces
                ? (x: Lerp(mid, (0, 0), (rolled - pathLength) / Math.Max(1e-6, totalLength - pathLength)).X,
                  y: Lerp(mid, (0, 0), (rolled - pathLength) / Math.Max(1e-6, totalLength - pathLength)).Y)
                : (x: Lerp(release, (0, 0), rolled / totalLength).X, y: Lerp(release, (0, 0), rolled / totalLength).Y);

        var height = 0.0;
        if (t < Contacts[0])
        {
            height = EntryLift * (1 - Math.Pow(t / Contacts[0], 2));                // fling bursting from the cup
        }
        else
        {
            for (var i = 0; i < BounceHeights.Length; i++)
            {
                if (t >= Contacts[i] && t < Contacts[i + 1])
                {
                    var s = (t - Contacts[i]) / (Contacts[i + 1] - Contacts[i]);
                    height = BounceHeights[i] * 4 * s * (1 - s);                    // parabola between contacts
                }
            }
        }

        var turns = Math.Abs(release.x) + (twoBounces ? 2 : 0);
        var spinX = Math.Max(1, Math.Round(Math.Abs(release.Item2) * 2.2 + rng.NextDouble())) * Math.PI * 2 * Math.Sign(release.Item2);
        var spinY = Math.Round(turns * 1.1 + rng.NextDouble() * 0.6) * Math.PI * 2 * -side;
        var roll = rolled / totalLength;
        var randomTwist = (rng.NextDouble() - 0.5) * Math.PI * 2.2;
        var settleTwist = twist + randomTwist * (1 - roll);
        if (t > RollingStops)
        {
            var w = (t - RollingStops) / (ThrowMilliseconds - (int)RollingStops);
            settleTwist += SettleWobble * (1 - w) * Math.Sin(w * Math.PI * 3);
        }

        return new DiceThrowFrame(pos.x, pos.y, height, spinX * roll, spinY * roll, settleTwist, Settled: false);
    }

    public static (double X, double Y) Rest(int dieIndex, int throwSeed)
    {
        // Tumbled within the tray, loosely apart, always inboard of the walls (±0.9 leaves room to read).
        var rng = new Random(throwSeed * 131 + 977);
        var reach = 0.35 + rng.NextDouble() * 0.20;
        var lateral = (rng.NextDouble() - 0.5) * 0.40;
        var along = (rng.NextDouble() - 0.5) * 0.70;
        var lane = dieIndex % 2 == 0 ? -1.0 : 1.0;
        return (Math.Clamp(lateral + lane * reach, -0.9, 0.9), Math.Clamp(lane * along / 2 + (rng.NextDouble() - 0.5) * 0.3, -0.8, 0.8));
    }

    public static double RestTwist(int dieIndex, int throwSeed)
    {
        var rng = new Random(throwSeed * 31 + dieIndex * 17);
        return (rng.NextDouble() - 0.5) * 0.42;                                      // ≈ ±12°
    }

    private static double Distance((double X, double Y) a, (double X, double Y) b) => Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));

    private static (double X, double Y) Lerp((double X, double Y) a, (double X, double Y) b, double f) =>
        (a.X + (b.X - a.X) * Math.Clamp(f, 0, 1), a.Y + (b.Y - a.Y) * Math.Clamp(f, 0, 1));
}
