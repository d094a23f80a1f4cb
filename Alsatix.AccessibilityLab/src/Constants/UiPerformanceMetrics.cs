namespace Alsatix.AccessibilityLab;

/// <summary>Operation names timed by <see cref="Alsatix.Client.UiOperationTracker"/>.</summary>
public static class UiPerformanceMetrics
{
    public const string HomeRender = "Building the lobby.";
    public const string HomeRefresh = "Updating the lobby account information.";
}
