namespace Alsatix.AccessibilityLab.Services;

/// <summary>Small visual timer; Windows uses a local minimum to avoid the 10-15 ms default floor.</summary>
internal static class FramePacer
{
    public static Task Delay(CancellationToken ct) => Task.Delay(OperatingSystem.IsWindows() ? 8 : 16, ct);
}
