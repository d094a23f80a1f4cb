namespace Alsatix.Presentation;

/// <summary>The statuses of a private table (PrivateTableSnapshot.Status).</summary>
public static class PrivateTableStates
{
    public const string Open = "Open";
    public const string Started = "Started";
    public const string Completed = "Completed";
    public const string Cancelled = "Cancelled";
    public const string Expired = "Expired";
}
