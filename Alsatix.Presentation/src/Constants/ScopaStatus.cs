namespace Alsatix.Presentation;

/// <summary>The statuses of a Scopa match (ScopaView.Status).</summary>
public static class ScopaStatus
{
    public const string WaitingForPlayers = "waiting";
    public const string Playing = "playing";
    public const string AwaitingNextRound = "roundEnded";
    public const string Complete = "completed";
    public const string Cancelled = "cancelled";
}
