namespace Alsatix.Presentation;

/// <summary>The statuses of a Farkle match (FarkleView.Status), as FarkleGame.Observe writes them.</summary>
public static class FarkleStatuses
{
    public const string Pending = "waiting";
    public const string Active = "playing";
    public const string Completed = "completed";
    public const string Cancelled = "cancelled";
}
