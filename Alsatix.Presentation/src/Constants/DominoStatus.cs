namespace Alsatix.Presentation;

/// <summary>The statuses of a domino match (DominoView.Status).</summary>
public static class DominoStatus
{
    public const string Preparing = "awaitingReady";
    public const string Active = "playing";
    public const string RoundCompleted = "roundEnded";
    public const string Completed = "completed";
    public const string Aborted = "cancelled";
}
