namespace Alsatix.Presentation;

/// <summary>The statuses of an online match that every game's view shares (its Status).</summary>
public static class MatchStatus
{
    public const string Waiting = "waiting";
    public const string Active = "playing";
    public const string Completed = "completed";
    public const string Cancelled = "cancelled";
}
