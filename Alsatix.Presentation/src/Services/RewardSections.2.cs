/*
 * Sorts growth missions and level rewards into the groups shown to the player: daily missions, one
 * activity mission, the trail, weekly goals, and ready, coming and claimed levels. It also counts
 * what can be claimed today or this week, and shortens mission descriptions into hints. Each
 * method filters the same input independently, and several reuse IsDaily, IsActivity, IsTrail and
 * Ordered.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Splits growth missions and level rewards into the sections shown to the player.
/// </summary>
public static class RewardSections
{
    /// <summary>
    /// A group marks the activity mission when it starts with this prefix, compared ordinally and
    /// case-sensitively; a null group never matches.
    /// </summary>
    public const string ActivityGroupPrefix = "activity-gold-";

    public static bool IsActivity(GrowthEventView item) =>
        item.Group?.StartsWith(ActivityGroupPrefix, StringComparison.Ordinal) == true;

    public static bool IsTrail(GrowthEventView item) => item.Group == GrowthMissionGroups.Trail;

    /// <summary>
    /// A mission counts as daily when its window spans 25 hours or less, so a 24-hour window is
    /// daily and a seven-day one is not; no other field is checked.
    /// </summary>
    public static bool IsDaily(GrowthEventView item) => item.EndsAt - item.StartsAt <= TimeSpan.FromHours(25);

    /// <summary>
    /// Activity missions are left out here because Activity returns them separately.
    /// </summary>
    public static IReadOnlyList<GrowthEventView> DailyMissions(IEnumerable<GrowthEventView> events) =>
        Ordered(events.Where(c => IsDaily(c) && !IsActivity(c)));

    /// <summary>
    /// Returns the first activity mission in input order, or null when there is none.
    /// </summary>
    public static GrowthEventView? Activity(IEnumerable<GrowthEventView> events) =>
        events.FirstOrDefault(IsActivity);

    public static IReadOnlyList<GrowthEventView> Trail(IEnumerable<GrowthEventView> events) =>
        events.Where(IsTrail).OrderBy(c => c.Stage).ToArray();

    /// <summary>
    /// Every mission longer than the daily window that is not on the trail lands here, including an
    /// activity mission whose window exceeds 25 hours.
    /// </summary>
    public static IReadOnlyList<GrowthEventView> WeeklyGoals(IEnumerable<GrowthEventView> events) =>
        Ordered(events.Where(c => !IsDaily(c) && !IsTrail(c)));

    /// <summary>
    /// Eligible unclaimed missions come first, then ineligible ones, then claimed ones, and input
    /// order is kept within each rank; for example claimed A, ineligible B, eligible C comes out as
    /// C, B, A.
    /// </summary>
    public static IReadOnlyList<GrowthEventView> Ordered(IEnumerable<GrowthEventView> items) =>
        items.Select((c, i) => (Mission: c, Index: i)).OrderBy(x =>
            x.Mission.Claimed ? 2 : !x.Mission.Eligible ? 1 : 0).ThenBy(x => x.Index)
            .Select(x => x.Mission).ToArray();

    public static IReadOnlyList<GrowthRewardView> ReadyLevels(IEnumerable<GrowthRewardView> rewards) =>
        rewards.Where(c => c.Eligible && !c.Claimed).ToArray();

    public static IReadOnlyList<GrowthRewardView> ComingLevels(IEnumerable<GrowthRewardView> rewards) =>
        rewards.Where(c => !c.Eligible && !c.Claimed).ToArray();

    /// <summary>
    /// Claimed levels come back in reverse input order.
    /// </summary>
    public static IReadOnlyList<GrowthRewardView> ClaimedLevels(IEnumerable<GrowthRewardView> rewards) =>
        rewards.Where(c => c.Claimed).Reverse().ToArray();

    /// <summary>
    /// Adds one for the snapshot's daily reward when it is eligible and unclaimed, and nothing when
    /// the snapshot is null, to the count of claimable daily missions; activity missions are
    /// included in that count.
    /// </summary>
    public static int ReadyToday(GrowthSnapshot? snapshot, IEnumerable<GrowthEventView> events) =>
        (snapshot?.DailyReward is { Eligible: true, Claimed: false } ? 1 : 0) + events.Count(c => IsDaily(c) && c.Eligible && !c.Claimed);

    public static int ReadyWeek(IEnumerable<GrowthEventView> events) =>
        events.Count(c => !IsDaily(c) && c.Eligible && !c.Claimed);

    public static string Hint(GrowthEventView item)
    {
        // Only trail missions and the mission titled with the weekly-games text get a hint built
        // from the description; every other mission gets the generic fallback.
        if (!IsTrail(item) && item.Title != L.RewardContent_WeeklyGames_Title)
            return L.Growth_BadgeExplainer_State_Social;
        // Keeps the Brief text up to its first middot, drops trailing periods and appends the
        // ellipsis; the fallback is used when nothing is left.
        var remaining = Brief(item.Description).Split(Punctuation.middot, 2, StringSplitOptions.None)[0].TrimEnd('.');
        return remaining.Length == 0 ? L.Growth_BadgeExplainer_State_Social : remaining + Punctuation.EllipsisCharacter;
    }

    /// <summary>The criteria without its `reward ·` prefix or `· reset` suffix.</summary>
    public static string Brief(string description)
    {
        // Splits on the middot, trims each piece and drops its trailing periods, then discards
        // empty pieces, pieces starting with the credits prefix, and the reset text compared
        // without its trailing periods.
        var parts = description.Split(Punctuation.middot, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(c => c.TrimEnd('.'))
            .Where(c => c.Length > 0 && !c.StartsWith(Punctuation.CreditsSuffixStart, StringComparison.Ordinal) &&
                c != L.RewardContent_Mission_Reset.TrimEnd('.')).ToArray();
        // With no pieces left the fallback is returned; otherwise the remaining pieces are joined
        // again with the middot and end with the ellipsis.
        return parts.Length == 0 ? L.Growth_BadgeExplainer_State_Social :
            string.Join(Punctuation.middot, parts) + Punctuation.EllipsisCharacter;
    }
}
