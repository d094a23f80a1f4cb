namespace Alsatix.Presentation;

/// <summary>The statuses of an Estimation match (EstimationView.Status); None is the empty text.</summary>
public static class SessionState
{
    public const string None = "";
    public const string Waiting = "waiting";
    public const string Playing = "playing";
    public const string RoundOver = "roundEnded";
    public const string Finished = "completed";
    public const string Cancelled = "cancelled";
}
