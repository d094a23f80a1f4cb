namespace Alsatix.AccessibilityLab;

/// <summary>The states of a closed lounge (CouncilClosedRoom.State).</summary>
public static class CouncilLifecycleState
{
    public const string Paused = "paused";
    public const string Admin = "admin";
    public const string Legacy = "legacy";
}
