namespace Alsatix.AccessibilityLab;

/// <summary>The statuses a table's match binding carries (the games' view Status; "playing" as Farkle, Scopa and Ninety-Nine send it).</summary>
internal static class AlsatixMatchStatus
{
    public const string Playing = "playing";
    public const string Scoring = "roundEnded";
    public const string Completed = "completed";
    public const string Cancelled = "cancelled";
}
