/*
 * Describes a game's clock state and the string codes for its time controls. GameClock carries the
 * control code, the deadline and any per-player remaining milliseconds. GameTimeControls checks a
 * code against the rules in play and maps it to seconds, an increment and an Arabic label.
 */
namespace Alsatix.Contracts;

public sealed record GameClock(
    string Control,
    DateTimeOffset? Anchor = null,
    Guid? ActivePlayer = null,
    DateTimeOffset? Deadline = null,
    IReadOnlyList<PlayerClock>? Players = null,
    DateTimeOffset? ServerNow = null,
    long AutomaticMoves = 0,
    long? PausedMilliseconds = null)
{
    /// <summary>Controls that give each player a clock of their own (the chess ones).</summary>
    public const string PlayerClockControlPrefix = "chess";

    /// <summary>
    /// Null when there is no Deadline; otherwise the deadline in Unix milliseconds.
    /// </summary>
    public long? DueUnixMs => Deadline?.ToUnixTimeMilliseconds();
}

public sealed record PlayerClock(Guid PlayerId, long Milliseconds);

public static class GameTimeControls
{
    public const string NoLimit = "none";
    public const string Move30 = "move-30";
    public const string Move60 = "move-60";
    public const string Move90 = "move-90";
    public const string Chess5 = "chess-300";
    public const string Chess10 = "chess-600";
    public const string Chess15Increment = "chess-900-5";

    public static string[] Codes(bool chess) => chess
        ? ["none", "chess-300", "chess-600", "chess-900-5"]
        : ["none", "move-30", "move-60", "move-90"];

    /// <summary>
    /// A null code counts as valid. Only the exact rules string "chess-standard-v1" selects the
    /// chess list, so "chess-600" fails under any other rules.
    /// </summary>
    public static bool Valid(string? code, string? rules) => code is null || Codes(rules == "chess-standard-v1").Contains(code);

    /// <summary>
    /// "none", null and unknown codes all give 0. The chess codes are totals per player and the
    /// move codes are per move.
    /// </summary>
    public static int Seconds(string? code) => code switch
    {
        "move-30" => 30,
        "move-60" => 60,
        "move-90" => 90,
        "chess-300" => 300,
        "chess-600" => 600,
        "chess-900-5" => 900,
        _ => 0
    };

    /// <summary>
    /// Only "chess-900-5" adds an increment, of 5 seconds.
    /// </summary>
    public static int Increment(string? code) => code == "chess-900-5" ? 5 : 0;

    public static string Label(string? code) => code switch
    {
        "move-30" => "30 ثانية لكل نقلة",
        "move-60" => "60 ثانية لكل نقلة",
        "move-90" => "90 ثانية لكل نقلة",
        "chess-300" => "5 دقائق لكل لاعب",
        "chess-600" => "10 دقائق لكل لاعب",
        "chess-900-5" => "15 دقيقة + 5 ثوانٍ لكل نقلة",
        _ => "بلا مؤقت"
    };
}
