namespace Alsatix.Presentation;

/// <summary>The statuses and phases of a Mille Bornes match (MilleBornesView.Status and Phase).</summary>
public static class MilleBornesMatch
{
    public const string StatusWaiting = "waiting";
    public const string StatusActive = "playing";
    public const string StatusCompleted = "completed";
    public const string StatusCancelled = "cancelled";
    public const string PhaseDraw = "Draw";
    public const string PhasePlay = "Play";
    public const string PhaseRespond = "Reaction";
    public const string PhaseCompleted = "Completed";
    /// <summary>The last-action kind of a reaction left to expire.</summary>
    public const string ActionTimeout = "Timeout";
}
