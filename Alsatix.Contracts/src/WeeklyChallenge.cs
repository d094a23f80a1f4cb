/*
 * Computes the Monday-to-Monday week in UTC+3 that contains a given instant. It also builds the
 * per-stage challenge id from that Monday.
 */
namespace Alsatix.Contracts;

/// <summary>The shared public weekly trail contract. Windows start Monday at 00:00 Arabia time (UTC+3).</summary>
public static class WeeklyChallenge
{
    public const string Group = "weekly-trail-v1";
    public static IReadOnlyList<int> Targets { get; } = [2, 4, 7, 10, 15];
    /// <summary>
    /// For a Monday of 2024-01-01 and stage 3, the id is "trail-v1-2024-01-01-3".
    /// </summary>
    public static string Id(DateOnly monday, int stage)
        => $"trail-v1-{monday:yyyy-MM-dd}-{stage}";

    public static (DateTimeOffset Start, DateTimeOffset End) Window(DateTimeOffset now)
    {
        // The instant is shifted to UTC+3 before taking its date, so Sunday 22:00 UTC counts as
        // Monday 01:00 and falls in the new week.
        var local = now.ToOffset(TimeSpan.FromHours(3));
        var date = DateOnly.FromDateTime(local.DateTime);
        // Steps back to Monday: for Sunday, DayOfWeek is 0 and (0+6)%7 = 6 days back; for Monday
        // it is (1+6)%7 = 0.
        DateOnly monday = date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        var start = new DateTimeOffset(monday.ToDateTime(TimeOnly.MinValue), TimeSpan.FromHours(3));
        return (start, start.AddDays(7));
    }
}
