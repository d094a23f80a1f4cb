namespace Alsatix.AccessibilityLab;

/// <summary>Formats and placeholder text of the leaderboard.</summary>
public static class Fmt
{
    /// <summary>Text of a row label before its data arrives.</summary>
    public const string List = "";
    public const string DecimalDefinition = "N0";
    /// <summary>Automation id prefix of a player's row.</summary>
    public const string VisualName = "LeaderboardPlayer-";
}
