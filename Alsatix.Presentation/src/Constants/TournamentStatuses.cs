namespace Alsatix.Contracts;

/// <summary>The statuses of a tournament and of its fixtures, as TournamentText names them.</summary>
public static class TournamentStatuses
{
    public const string Draft = "draft";
    public const string Upcoming = "upcoming";
    public const string Running = "running";
    public const string Paused = "paused";
    public const string Review = "review";
    public const string Completed = "completed";
    public const string Cancelled = "cancelled";
    public const string Queued = "queued";
    public const string Waiting = "waiting";
}
