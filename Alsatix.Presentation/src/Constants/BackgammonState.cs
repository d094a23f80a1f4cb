namespace Alsatix.Presentation;

/// <summary>The statuses of a backgammon match (BackgammonView.Status).</summary>
public static class BackgammonState
{
    public const string WaitingReady = "waiting";
    public const string Active = "active";
    public const string Completed = "completed";
    public const string Cancelled = "cancelled";
}
