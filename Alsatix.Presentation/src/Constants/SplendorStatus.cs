namespace Alsatix.Presentation;

/// <summary>The statuses of a Splendor match (SplendorView.Status) and its turn phases (SplendorView.Phase).</summary>
public static class SplendorStatus
{
    public const string Waiting = "waiting";
    public const string Playing = "playing";
    public const string Completed = "completed";
    public const string Cancelled = "cancelled";
    public const string Action = "action";
    public const string Returning = "return";
    public const string NobleChoice = "noble";
}
