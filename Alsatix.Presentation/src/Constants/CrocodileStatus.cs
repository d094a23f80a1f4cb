namespace Alsatix.Presentation;

/// <summary>The outcomes of the council's crocodile game.</summary>
public static class CrocodileStatus
{
    public const string Bitten = "bitten";
    public const string Draw = "draw";
    public const string TimedOut = "timed_out";
}
