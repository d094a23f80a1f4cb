namespace Alsatix.Presentation;

/// <summary>The MatchXpEntry.Reason codes of match XP.</summary>
public static class GrowthReasonCodes
{
    public const string Win = "Win";
    public const string Loss = "Loss";
    public const string Draw = "Draw";
    public const string RoundWin = "RoundWin";
    public const string Capture = "Capture";
    public const string Home = "Home";
    public const string BearOff = "BearOff";
    public const string Enter = "Enter";
    public const string Boost = "Boost";
}
