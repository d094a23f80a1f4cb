/*
 * Splits growth events into daily missions, the activity counter row, trail stages and weekly
 * goals, and orders reward levels for the rewards windows. Daily versus weekly is decided by
 * duration alone, and the mission lists pass through Ordered, which groups by claim state and
 * keeps input order within each group. ReadyToday and ReadyWeek use the same daily test, so the
 * counts agree with the lists. Hint and Brief clean description text that is joined with the " · "
 * separator.
 */
namespace Alsatix.Presentation.Services;

using System.Linq;
using Alsatix.Contracts;
using Alsatix.Localization;

/// <summary>Grouping and ordering of the rewards windows.</summary>
public static class RewardSections
{
    /// <summary>The group prefix of every session's counter events.</summary>
    public const string ActivityGroupPrefix = "activity-gold-";

    /// <summary>Whether the event belongs to the standing all-session activity counter row.</summary>
    public static bool IsActivity(GrowthEventView item) =>
        item.Group?.StartsWith(ActivityGroupPrefix, StringComparison.Ordinal) ?? false;

    /// <summary>Whether the event is a trail stage, which keeps its own reveal order instead of sorting.</summary>
    public static bool IsTrail(GrowthEventView item) =>
        item.Group == WeeklyChallenge.Group;

    /// <summary>Whether the event is a local-day mission rather than a weekly goal.</summary>
    public static bool IsDaily(GrowthEventView item) => item.EndsAt - item.StartsAt <= TimeSpan.FromHours(25);

    /// <summary>Daily missions, without the activity counter row.</summary>
    public static IReadOnlyList<GrowthEventView> DailyMissions(IEnumerable<GrowthEventView> events) =>
        Ordered(events.Where(c => IsDaily(c) && !IsActivity(c)));

    /// <summary>
    /// Returns the first activity row in input order, or null when there is none.
    /// </summary>
    public static GrowthEventView? Activity(IEnumerable<GrowthEventView> events) =>
        events.FirstOrDefault(IsActivity);

    /// <summary>
    /// Sorted by stage number; OrderBy is stable, so equal stages keep their input order.
    /// </summary>
    public static IReadOnlyList<GrowthEventView> Trail(IEnumerable<GrowthEventView> events) =>
        events.Where(IsTrail).OrderBy(c => c.Stage).ToArray();

    /// <summary>Events that are neither daily missions nor trail stages.</summary>
    public static IReadOnlyList<GrowthEventView> WeeklyGoals(IEnumerable<GrowthEventView> events) =>
        Ordered(events.Where(c => !IsDaily(c) && !IsTrail(c)));

    /// <summary>Ready-to-claim ahead of active ahead of claimed; otherwise in input order.</summary>
    public static IReadOnlyList<GrowthEventView> Ordered(IEnumerable<GrowthEventView> items) =>
        items
            .Select((item, index) => (item, index))
            .OrderBy(x => x.item.Claimed ? 2 : x.item.Eligible ? 0 : 1)
            .ThenBy(x => x.index)
            .Select(x => x.item)
            .ToArray();

    /// <summary>The claimable levels, lowest first, as they sit in the snapshot's ascending catalog.</summary>
    public static IReadOnlyList<GrowthRewardView> ReadyLevels(IEnumerable<GrowthRewardView> rewards) =>
        rewards.Where(c => c.Eligible && !c.Claimed).ToArray();

    /// <summary>Unclaimed levels not yet reached, lowest first.</summary>
    public static IReadOnlyList<GrowthRewardView> ComingLevels(IEnumerable<GrowthRewardView> rewards) =>
        rewards.Where(c => !c.Eligible && !c.Claimed).ToArray();

    /// <summary>Claimed levels, highest first, for the collapsed history below.</summary>
    public static IReadOnlyList<GrowthRewardView> ClaimedLevels(IEnumerable<GrowthRewardView> rewards) =>
        rewards.Where(c => c.Claimed).Reverse().ToArray();

    /// <summary>Ready daily items, the daily reward included.</summary>
    public static int ReadyToday(GrowthSnapshot? snapshot, IEnumerable<GrowthEventView> events) =>
        ((snapshot?.DailyReward is { Eligible: true, Claimed: false }) ? 1 : 0) + events.Count(c => IsDaily(c) && c.Eligible && !c.Claimed);

    /// <summary>Ready items that are not daily missions.</summary>
    public static int ReadyWeek(IEnumerable<GrowthEventView> events) =>
        events.Count(c => !IsDaily(c) && c.Eligible && !c.Claimed);

    /// <summary>How a visible mission is earned, reset time removed; activity has its own sentence.</summary>
    public static string Hint(GrowthEventView item)
    {
        // Only trail stages and the weekly games mission get a hint; every other event gets an
        // empty string.
        if (!IsTrail(item) && item.Title != L.RewardContent_WeeklyGames_Title) return "";
        // Keeps the first cleaned part, so "Play 3 games · Earn gold." becomes "Play 3 games" here
        // and gets its period back below.
        var first = Brief(item.Description).Split([" · "], 2, StringSplitOptions.None)[0].TrimEnd('.');
        // An empty description gives an empty hint rather than a lone period.
        return first.Length == 0 ? "" : first + ".";
    }

    /// <summary>The description's parts without the reset clause or idle reports.</summary>
    public static string Brief(string description)
    {
        // Trims each part and its trailing periods, then drops empty parts, idle reports and the
        // localized reset sentence, which is compared without its period; for example, "Win 2
        // matches. · Idle reports 4" keeps only "Win 2 matches".
        var parts = description
            .Split([" · "], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(c => c.TrimEnd('.'))
            .Where(c => c.Length > 0 && !c.StartsWith("Idle reports", StringComparison.Ordinal) &&
                c != L.RewardContent_Mission_Reset.TrimEnd('.'))
            .ToArray();
        // Rejoins the parts with the same separator and adds one final period; when nothing is
        // left the result is an empty string.
        return parts.Length == 0 ? "" : string.Join(" · ", parts) + ".";
    }
}
