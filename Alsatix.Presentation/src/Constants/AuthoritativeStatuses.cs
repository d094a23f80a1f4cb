namespace Alsatix.Presentation;

/// <summary>The statuses of a Ninety-Nine match (NinetyNineView.Status).</summary>
public static class AuthoritativeStatuses
{
    public const string Pending = "waiting";
    public const string Active = "playing";
    public const string Completed = "completed";
    public const string Cancelled = "cancelled";
}
