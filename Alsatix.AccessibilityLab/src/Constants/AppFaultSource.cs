namespace Alsatix.AccessibilityLab;

/// <summary>Fault-log ids of the lounge background services.</summary>
public static class AppFaultSource
{
    public const string CouncilBackground = "council.background";
}
