namespace Alsatix.Presentation;

/// <summary>The statuses of an online race match (RaceView.Status).</summary>
public static class ViewStatus
{
    public const string Preparing = "preparing";
    public const string Active = "active";
    public const string Resolved = "resolved";
    public const string Cancelled = "cancelled";
}
