/*
 * Localizes daily, level and mission reward texts, leaving text it cannot match as it is. Each
 * Localize overload uses the structured Display info when it is present. Otherwise a ReadCatalog
 * overload infers the kind by round-tripping: it re-runs Localize with a candidate kind and
 * accepts that kind only if the result reproduces the item's current title and description
 * exactly. In this way only text that this client's catalog could have produced gets
 * re-translated. The event overload signals that it has no text for a kind by returning the same
 * instance, and the inference loop checks for this with ReferenceEquals.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>
/// يعرض نصوص المكافآت حسب لغة العميل مع الاحتفاظ بأي نص مُترجَم مسبقًا من
/// الخادم و الصيغة الحرفية التاريخية.
/// </summary>
public static class GrowthRewardText
{
    /// <summary>
    /// Recognises the literal paid-activity description. Named groups capture gold, level, bonus,
    /// paid and progress, and the trailing .* accepts everything after the fixed prefix.
    /// NonBacktracking and the 50 ms timeout bound the matching time.
    /// </summary>
    private static readonly Regex Activity = new(
        @"^لقيت مكسباً قدره (?<gold>[0-9]+) ذهبة من مستوى (?<level>[0-9]+) بعد خصم مكافأة (?<bonus>[0-9]+)%\. أدخلت (?<paid>[0-9]+) من (?<progress>[0-9]+) حركة مدفوعة حتى ([0-9]+) أيار\. المستويات والمكافآت:.*$",
        RegexOptions.CultureInvariant | RegexOptions.NonBacktracking,
        TimeSpan.FromMilliseconds(50));

    /// <summary>
    /// Appends the mission reset notice after a single space.
    /// </summary>
    private static string WithResetTime(string value) => value + " " + Localization.L.RewardContent_Mission_Reset;

    /// <summary>
    /// Daily bonus, daily and top-up kinds get fixed texts. Level rewards are handled only for a
    /// RequiredLevel from 2 to 90, and everything else is returned as received.
    /// </summary>
    public static GrowthRewardView Localize(GrowthRewardView reward)
    {
        var display = reward.Display ?? ReadCatalog(reward);
        if (display?.Kind == GrowthRewardKinds.DailyBonus)
        {
            return reward with
            {
                Title = Localization.L.RewardContent_Daily_Title,
                Description = Localization.L.RewardContent_Daily_DeviceClaimed,
            };
        }

        if (display?.Kind is GrowthRewardKinds.Daily or GrowthRewardKinds.DailyTopUp)
        {
            return reward with
            {
                Title = display.Kind == GrowthRewardKinds.DailyTopUp
                    ? Localization.L.RewardContent_Daily_Topup
                    : Localization.L.RewardContent_Daily_Title,
                Description = Localization.L.RewardContent_Daily_Description,
            };
        }

        if (display?.Kind != GrowthRewardKinds.Level
            || reward.RequiredLevel is not (>= 2 and <= 90))
        {
            return reward;
        }
        var level = reward.RequiredLevel.Value;

        var milestone = LevelMilestones.All.FirstOrDefault(item => item.Level == level);
        // Multiples of 5 take the milestone-style title. The description tries these in order: the
        // claimed text, then a milestone title if LevelMilestones.All has one at this level, then
        // the progress or regular text chosen by the same multiple-of-5 test. For example, an
        // unclaimed level 7 with no milestone gets RewardContent_Level_Title(7) and the regular
        // description.
        return reward with
        {
            Title = level % 5 == 0
                ? Localization.L.RewardContent_Level_MilestoneTitle(level)
                : Localization.L.RewardContent_Level_Title(level),
            Description = reward.Claimed
                ? Localization.L.RewardContent_Level_Claimed
                : milestone is not null
                    ? Localization.L.RewardContent_Level_Milestone(GrowthProgressText.Title(milestone))
                    : level % 5 == 0
                        ? Localization.L.RewardContent_Level_Progress
                        : Localization.L.RewardContent_Level_Regular,
        };
    }

    /// <summary>
    /// Negative Target or Progress, an unknown kind, or a failed guard (such as WeeklyGame with a
    /// target other than 3) each return the same instance unchanged. A match returns a copy
    /// carrying the new title and description.
    /// </summary>
    public static GrowthEventView Localize(GrowthEventView item)
    {
        if (item.Target < 0 || item.Progress < 0)
        {
            return item;
        }

        var display = item.Display ?? ReadCatalog(item);
        if (display is null)
        {
            return item;
        }

        // The paid-activity case needs target 8, a non-null UnitGold and PaidUnits of at least 0,
        // CalculationLevel from 1 to 90, BonusPercent from 0 to 25, and PaidUnits no greater than
        // Progress. Its description joins the amount, the paid units, the rules and, when Frozen,
        // the frozen notice, dropping empty parts so that no double spaces appear.
        var texts = display.Kind switch
        {
            GrowthMissionKinds.WeeklyGame
                when item.Target == 3
                => (
                    Localization.L.RewardContent_WeeklyGames_Title,
                    Localization.L.RewardContent_WeeklyGames_Description),
            GrowthMissionKinds.TrailCheckpoint
                when item.Stage > 0
                => (
                    Localization.L.RewardContent_Trail_Title(item.Stage),
                    Localization.L.RewardContent_Trail_Description(item.Target)),
            GrowthMissionKinds.WeeklyXp
                => (
                    Localization.L.RewardContent_WeeklyXp_Title(item.Target),
                    Localization.L.RewardContent_WeeklyXp_Description(item.Target)),
            GrowthMissionKinds.DailyMatches
                => (
                    Localization.L.RewardContent_Mission_Play(item.Target),
                    WithResetTime(Localization.L.RewardContent_Mission_MatchRequirement)),
            GrowthMissionKinds.DailyWins when item.Target == 1
                => (
                    Localization.L.RewardContent_Mission_Win,
                    WithResetTime(Localization.L.RewardContent_Mission_MatchRequirement)),
            GrowthMissionKinds.DailyGiftGames when item.Target == 1
                => (
                    Localization.L.RewardContent_Mission_Gift,
                    WithResetTime(Localization.L.RewardContent_Mission_GiftRequirement)),
            GrowthMissionKinds.DailyGames when item.Target == 2
                => (
                    Localization.L.RewardContent_Mission_Variety,
                    WithResetTime(Localization.L.RewardContent_Mission_VarietyRequirement)),
            GrowthMissionKinds.DailyXp
                => (
                    Localization.L.RewardContent_Mission_Xp(item.Target),
                    WithResetTime(Localization.L.RewardContent_Mission_XpRequirement)),
            GrowthMissionKinds.DailyLogin when item.Target == 1
                => (
                    Localization.L.RewardContent_Mission_Visit,
                    WithResetTime(Localization.L.RewardContent_Mission_VisitRequirement)),
            GrowthMissionKinds.DailyPaidActivity
                when item.Target == 8
                    && display.UnitGold is >= 0
                    && display.CalculationLevel is >= 1 and <= 90
                    && display.BonusPercent is >= 0 and <= 25
                    && display.PaidUnits is >= 0
                    and var paidUnits
                    && paidUnits <= item.Progress
                => (
                    Localization.L.RewardContent_Activity_Title,
                    string.Join(
                        " ",
                        ((IEnumerable<string>)[
                            Localization.L.RewardContent_Activity_Amount(
                                display.UnitGold.Value,
                                display.CalculationLevel.Value,
                                display.BonusPercent.Value),
                    Localization.L.RewardContent_Activity_Paid(display.PaidUnits.Value, item.Progress),
                            Localization.L.RewardContent_Activity_Rules,
                            display.Frozen ? Localization.L.RewardContent_Activity_Frozen : string.Empty,
                        ])
                        .Where(text => text.Length > 0))),
            _ => ((string, string)?)null,
        };
        return texts is null
            ? item
            : item with { Title = texts.Value.Item1, Description = texts.Value.Item2 };
    }

    /// <summary>
    /// Recognises the daily reward by its id plus both exact texts, and chooses Daily or DailyTopUp
    /// by title. Other rewards count as Level only if localizing them as Level leaves the title and
    /// description unchanged. Passing an explicit Display keeps Localize from calling back into
    /// this method.
    /// </summary>
    private static GrowthDisplayInfo? ReadCatalog(GrowthRewardView reward)
    {
        // The comparisons run inside a language scope built from the current UI language, which is
        // disposed when the method returns.
        using var _ = Localization.UiText.UseLanguage(Localization.UiText.Language);
        if (reward.Id == GrowthRewardIds.Daily
            && reward.Description == Localization.L.RewardContent_Daily_Description)
        {
            return reward.Title == Localization.L.RewardContent_Daily_Title
                ? new(GrowthRewardKinds.Daily)
                : reward.Title == Localization.L.RewardContent_Daily_Topup
                    ? new(GrowthRewardKinds.DailyTopUp)
                    : null;
        }

        if (reward.RequiredLevel is not (>= 2 and <= 90))
        {
            return null;
        }
        var translated = Localize(reward with
        {
            Display = new(GrowthRewardKinds.Level),
        });
        if (translated.Title != reward.Title || translated.Description != reward.Description)
        {
            return null;
        }

        return new(GrowthRewardKinds.Level);
    }

    /// <summary>
    /// Descriptions over 2500 characters are rejected before any comparison or regex match. The
    /// listed kinds are tried in order, and the first whose re-localized texts equal the item's
    /// texts wins. DailyPaidActivity is not in the list and is recognised only through the Activity
    /// pattern.
    /// </summary>
    private static GrowthDisplayInfo? ReadCatalog(GrowthEventView item)
    {
        using var _ = Localization.UiText.UseLanguage(Localization.UiText.Language);
        if (item.Description.Length > 2500)
        {
            return null;
        }

        string[] kinds =
        [
            GrowthMissionKinds.DailyMatches,
            GrowthMissionKinds.DailyWins,
            GrowthMissionKinds.DailyGiftGames,
            GrowthMissionKinds.DailyGames,
            GrowthMissionKinds.DailyXp,
            GrowthMissionKinds.DailyLogin,
            GrowthMissionKinds.WeeklyGame,
            GrowthMissionKinds.TrailCheckpoint,
            GrowthMissionKinds.WeeklyXp,
        ];
        foreach (var kind in kinds)
        {
            var candidate = item with
            {
                Display = new(kind),
            };
            var translated = Localize(candidate);
            if (ReferenceEquals(translated, candidate))
            {
                continue;
            }

            // For DailyMatches with target 4, the expected title is the level title for Progress
            // rather than the localized play-mission title.
            var title = kind == GrowthMissionKinds.DailyMatches && item.Target == 4
                ? Localization.L.RewardContent_Level_Title(item.Progress)
                : translated.Title;
            var description = kind == GrowthMissionKinds.TrailCheckpoint
                ? Localization.L.RewardContent_Trail_Description(item.Target)
                : translated.Description;
            if (title == item.Title && description == item.Description)
            {
                return new(kind);
            }
        }

        if (item.Title != Localization.L.RewardContent_Activity_Title
            || item.Target != 8)
        {
            return null;
        }
        // Each captured number is parsed as digits only. An overflow, or a progress figure
        // different from item.Progress, rejects the text. The parsed values are then run through
        // Localize and accepted only if it recognises them and reproduces the description exactly,
        // which also fails when paid exceeds progress.
        var match = Activity.Match(item.Description);
        if (!match.Success
            || !long.TryParse(match.Groups["gold"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var gold)
            || !int.TryParse(match.Groups["level"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var level)
            || !int.TryParse(match.Groups["bonus"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var bonus)
            || !int.TryParse(match.Groups["paid"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var total)
            || !int.TryParse(match.Groups["progress"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var documented)
            || documented != item.Progress)
        {
            return null;
        }
        var display = new GrowthDisplayInfo(
            GrowthMissionKinds.DailyPaidActivity,
            gold,
            level,
            bonus,
            total,
            match.Groups["frozen"].Success);
        var withDisplay = item with { Display = display };
        var localized = Localize(withDisplay);
        return !ReferenceEquals(localized, withDisplay) && localized.Description == item.Description
            ? display
            : null;
    }
}
