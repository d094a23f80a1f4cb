namespace Alsatix.Presentation;

/// <summary>The modes of a council clock (CouncilClock.Mode).</summary>
public static class CouncilClockModes
{
    public const string Timer = "timer";
    public const string Stopwatch = "stopwatch";
}
