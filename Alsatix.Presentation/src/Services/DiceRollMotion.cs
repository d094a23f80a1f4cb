namespace Alsatix.Presentation.Services;

/// <summary>The canonical local phase of a controlled throw. UI may interpolate visually, but every
/// observer renders this same pure timing law before the authored result settles.</summary>
public static class DiceRollMotion
{
    public const int RollMilliseconds = 720;
    public const int SettleMilliseconds = 180;

    /// <summary>The transient tumble face and remaining roll after a progress fraction (0–1). While
    /// tumbling, the face steps through the die's six sides by progress and die index and the roll
    /// swings with the sine of progress; it settles exactly on the authored result.</summary>
    public static (int Face, double Degrees) Frame(int result, double progress, bool reduced, int dieIndex = 0)
    {
        progress = Math.Clamp(progress, 0, 1);
        if (reduced || progress >= 1) return (result, 0);
        return (1 + ((int)(progress * 13) + dieIndex * 3) % 6, 540 * Math.Sin(Math.PI * progress));
    }
}

/// <summary>One frame of a die's throw: position, lift, rotation, and whether it has settled.</summary>
public readonly record struct DiceThrowFrame(
    double X, double Y, double Lift, double RotX, double RotY, double RotZ, bool Settled);
