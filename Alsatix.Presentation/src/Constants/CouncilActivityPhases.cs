namespace Alsatix.Presentation;

/// <summary>The phases of a council clock (CouncilClock.Phase).</summary>
public static class CouncilActivityPhases
{
    public const string Running = "Running";
    public const string Stopped = "Stopped";
}
