namespace Alsatix.Presentation;

/// <summary>The outcomes of the council's bomb game.</summary>
public static class BombStatus
{
    public const string Exploded = "exploded";
    public const string Draw = "draw";
    public const string TimedOut = "timed_out";
}
