namespace Alsatix.Presentation;

/// <summary>The phases and outcomes of the council's tic-tac-toe and surprise games.</summary>
public static class Wire
{
    public const string Registration = "Registration";
    public const string Playing = "Playing";
    public const string Finished = "Finished";
    public const string Draw = "draw";
    public const string Cancelled = "cancelled";
    public const string Won = "won";
    public const string AbandonedLoss = "abandoned_loss";
    public const string Completed = "completed";
    public const string TimedOut = "timed_out";
    public const string HostLeft = "host_left";
}
