/*
 * Localizes the council progress records: level rows, club rankings, the weekly club tier,
 * cooperation trophies, tasks and rewards. A task or reward is translated only when its id is
 * recognized and its stored name and description still equal the known fallback text. Any other
 * text is shown as stored. Reward ids are split on colons, and only the daily, level and club-task
 * layouts checked below are recognized.
 */
using System;
using System.Globalization;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;
/// Display names for shared progress records; canonical server rows stay unchanged.
public static class CouncilProgressText
{
    /// Localizes one own-club progress row: level, badge, lit state and points.
    public static string Membership(CouncilLevelProgress member) =>
        L.LoungeProgress_Membership(member.Level, CouncilDisplayText.Badge(member.Level, member.Badge),
            member.Lit ? L.LoungeProgress_Lit : L.LoungeProgress_Dim, member.Points);

    /// Localizes one ranking row — the membership row's fields plus rank and club name.
    public static string Ranking(CouncilClubStanding member, int rank) =>
        L.LoungeProgress_Ranking(rank, member.Name, member.Level,
            member.Points, CouncilDisplayText.Badge(member.Level, member.Badge),
            member.Lit ? L.LoungeProgress_Lit : L.LoungeProgress_Dim);

    /// <summary>
    /// An unknown tier string is returned unchanged rather than mapped to a label.
    /// </summary>
    public static string ClubTier(string tier) => tier switch
    {
        "new" => L.LoungeProgress_TierNew, "gold" => L.LoungeProgress_TierGold,
        "diamond" => L.LoungeProgress_TierDiamond, "legendary" => L.LoungeProgress_TierLegendary, _ => tier,
    };

    /// <summary>
    /// A week whose tier equals catalog tier name 3 gets the highest-tier wording instead of the
    /// next tier and threshold. ValidUntil is shifted to a fixed three-hour offset before
    /// formatting.
    /// </summary>
    public static string Week(CouncilClubWeek week) => L.LoungeProgress_Week(
        ClubTier(week.Tier), week.Points, week.Tier == CouncilProgressCatalog.ClubTierName(3)
            ? L.LoungeProgress_HighestTier : L.LoungeProgress_NextTier(ClubTier(week.NextTier), week.NextThreshold),
        week.ValidUntil.ToOffset(TimeSpan.FromHours(3)));

    /// <summary>
    /// Translates only when the name equals the rule's default name for that tier. A renamed
    /// trophy, or a tier outside 0 to 3, keeps the given name.
    /// </summary>
    public static string Trophy(int tier, string name) => name == CouncilCooperationRules.Name(tier)
        ? tier switch { 0 => L.LoungeCooperation_JourneyStart, 1 => L.LoungeCooperation_TrophyStart,
            2 => L.LoungeCooperation_TrophyCompany, 3 => L.LoungeCooperation_TrophyHarmony, _ => name } : name;

    /// <summary>
    /// Name and description come from one lookup, so both always use the same branch.
    /// </summary>
    public static string TaskName(CouncilTaskProgress task) => Task(task).Name;

    public static string TaskDescription(CouncilTaskProgress task) => Task(task).Description;

    /// <summary>
    /// Each known id is localized only when both the name and the description equal their fallback
    /// strings. If either differs, both stored values are returned.
    /// </summary>
    static (string Name, string Description) Task(CouncilTaskProgress a) => a.Id switch
    {
        Alsatix.Contracts.CouncilProgressCatalog.TextTask when a.Name == L.LoungeTask_TextsFallback
            && a.Description == L.LoungeTask_TextsDescriptionFallback =>
            (L.LoungeTask_Texts, L.LoungeTask_TextsDescription),
        Alsatix.Contracts.CouncilProgressCatalog.VoiceTask when a.Name == L.LoungeTask_VoiceFallback
            && a.Description == L.LoungeTask_VoiceDescriptionFallback =>
            (L.LoungeTask_Voice, L.LoungeTask_VoiceDescription),
        Alsatix.Contracts.CouncilProgressCatalog.InvitationTask when a.Name == L.LoungeTask_InvitationsFallback
            && a.Description == L.LoungeTask_InvitationsDescriptionFallback =>
            (L.LoungeTask_Invitations, L.LoungeTask_InvitationsDescription),
        Alsatix.Contracts.CouncilProgressCatalog.GoldTask when a.Name == L.LoungeTask_GoldFallback
            && a.Description == L.LoungeTask_GoldDescriptionFallback =>
            (L.LoungeTask_Gold, L.LoungeTask_GoldDescription),
        Alsatix.Contracts.CouncilProgressCatalog.DiamondTask when a.Name == L.LoungeTask_DiamondsFallback
            && a.Description == L.LoungeTask_DiamondsDescriptionFallback =>
            (L.LoungeTask_Diamonds, L.LoungeTask_DiamondsDescription),
        _ => (a.Name, a.Description),
    };

    /// Localizes a reward from its fixed recognition before using persisted text.
    public static string RewardName(CouncilProgressReward reward) => Reward(reward).Name;

    public static string RewardDescription(CouncilProgressReward reward) => Reward(reward).Description;

    static (string Name, string Description) Reward(CouncilProgressReward a)
    {
        // The list patterns below need exact segment counts. For example, a daily id must split
        // into exactly two parts.
        var parts = a.Id.Split(':');
        // A daily reward needs a second segment that parses as a date in the day format, plus both
        // fallback texts.
        if (parts is [Alsatix.Contracts.CouncilProgressCatalog.DailyRewardPrefix, var day]
            && DateOnly.TryParseExact(day, Alsatix.Contracts.CouncilLevelRules.DayFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
            && a.Name == L.LoungeReward_DailyFallbackName
            && a.Description == L.LoungeReward_DailyFallbackDescription)
            return (L.LoungeReward_DailyName, L.LoungeReward_DailyDescription);
        // NumberStyles.None allows digits only, so a sign or whitespace fails. The level must be
        // one of the listed values, and the name must be the prefix plus the invariant level
        // number.
        if (parts is [Alsatix.Contracts.CouncilProgressCatalog.LevelRewardPrefix, var levelText]
            && int.TryParse(levelText, NumberStyles.None, CultureInfo.InvariantCulture, out var level)
            && level is 2 or 3 or 5 or 7 or 10 or 13 or 18 or 23 or 27 or 30
            && a.Name == (L.LoungeReward_LevelFallbackNamePrefix + level.ToString(CultureInfo.InvariantCulture))
            && a.Description == L.LoungeReward_LevelFallbackDescription)
            return (L.LoungeReward_LevelName(level), L.LoungeReward_LevelDescription);
        // A club-task id has four segments: prefix, week date, kind and tier. Only tiers 1 to 3
        // pass, and each indexes its target at tier minus one, so tier 1 reads the first target.
        if (parts is [Alsatix.Contracts.CouncilProgressCatalog.ClubTaskRewardPrefix, var weekText, var kind, var tierText]
            && DateOnly.TryParseExact(weekText, Alsatix.Contracts.CouncilLevelRules.DayFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
            && int.TryParse(tierText, NumberStyles.None, CultureInfo.InvariantCulture, out var tier) && tier is >= 1 and <= 3)
        {
            // The fallback description is rebuilt from the same target and compared, so text
            // written against another target is not translated.
            if (kind == Alsatix.Contracts.CouncilProgressCatalog.ClubTaskPersonal
                && a.Name == Alsatix.Contracts.CouncilProgressCatalog.PersonalRewardNamePrefix + tier.ToString(CultureInfo.InvariantCulture)
                && a.Description == string.Format(CultureInfo.InvariantCulture, L.LoungeReward_PersonalFallbackDescriptionFormat,
                    Alsatix.Contracts.CouncilCooperationRules.PersonalTargets[tier - 1]))
                return (L.LoungeReward_PersonalName(tier),
                    L.LoungeReward_PersonalDescription(Alsatix.Contracts.CouncilCooperationRules.PersonalTargets[tier - 1]));
            // A team reward's name goes through Trophy, which shares the default-name check.
            if (kind == Alsatix.Contracts.CouncilProgressCatalog.ClubTaskTeam && a.Name == Alsatix.Contracts.CouncilCooperationRules.Name(tier)
                && a.Description == string.Format(CultureInfo.InvariantCulture, L.LoungeReward_TeamFallbackDescriptionFormat,
                    Alsatix.Contracts.CouncilCooperationRules.TeamTargets[tier - 1]))
                return (Trophy(tier, a.Name), L.LoungeReward_TeamDescription(Alsatix.Contracts.CouncilCooperationRules.TeamTargets[tier - 1]));
        }
        // No recognized layout with matching fallback text was found, so the stored name and
        // description are shown.
        return (a.Name, a.Description);
    }
}
