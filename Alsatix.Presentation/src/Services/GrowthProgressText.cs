/*
 * Builds the localized growth texts for match results and progress views from numbers the server
 * already computed. Summary joins, in a fixed order, the XP heading, one phrase per grant entry,
 * the text from GrowthCompletionText.Describe, a cap notice, the level state and any unlocked
 * titles. Title, NextTitle and LevelTitle share one level-to-title mapping, which falls back to
 * the server's own title text.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>
/// مصدر النصوص العربية لتقدم العضو والعنوان والمهام الأسبوعية. الآليات
/// الثابتة والأرقام المصدرة من الخادم هي المرجع الحتمي؛ لا تعيد الحساب محليًا.
/// </summary>
public static class GrowthProgressText
{
    /// <summary>
    /// Matches the server title exactly against LevelMilestones.All; an unknown title is returned
    /// unchanged.
    /// </summary>
    public static string LevelTitle(string title)
    {
        var milestone = LevelMilestones.All.FirstOrDefault(item => item.Title == title);
        return milestone is null ? title : Title(milestone);
    }

    public static string Summary(MatchXpSummary summary)
    {
        // Each entry becomes its granted XP plus a reason. An entry with Count above 1 is wrapped
        // in the repeated form, so a win worth 10 XP counted 3 times yields
        // Growth_Summary_Repeated(entry text, 3). The sequence is only evaluated inside
        // string.Join.
        var entries = summary.Entries.Select(entry =>
        {
            var text = Localization.L.Growth_Summary_Entry(entry.GrantedXp, Reason(entry.Reason));
            return entry.Count > 1
                ? Localization.L.Growth_Summary_Repeated(text, entry.Count)
                : text;
        });
        var message = Localization.L.Growth_Summary_Heading(summary.GrantedXp);
        if (summary.Entries.Count > 0)
        {
            message += " " + string.Join(Localization.L.Common_ListSeparator, entries) + ".";
        }
        var completion = GrowthCompletionText.Describe(summary);
        if (!string.IsNullOrWhiteSpace(completion))
        {
            message += " " + completion;
        }
        // The limited notice is added once if any entry was granted less XP than it requested.
        if (summary.Entries.Any(entry => entry.GrantedXp < entry.RequestedXp))
        {
            message += " " + Localization.L.Growth_Summary_Limited;
        }
        // RemainingXp of zero is shown as the maximum; any other value shows the level and the XP
        // still needed.
        message += " " + (summary.RemainingXp == 0
            ? Localization.L.Growth_Summary_Maximum
            : Localization.L.Growth_Summary_Level(summary.Level, summary.RemainingXp));
        foreach (var milestone in summary.UnlockedTitles)
        {
            message += " " + Localization.L.Growth_Title_Unlocked(
                Title(milestone),
                milestone.Level);
        }
        return message;
    }

    /// <summary>
    /// Only levels 10 through 90 in steps of ten have localized titles; any other level keeps the
    /// milestone's Title.
    /// </summary>
    public static string Title(LevelMilestone milestone) => milestone.Level switch
    {
        10 => Localization.L.Growth_Title_Level10,
        20 => Localization.L.Growth_Title_Level20,
        30 => Localization.L.Growth_Title_Level30,
        40 => Localization.L.Growth_Title_Level40,
        50 => Localization.L.Growth_Title_Level50,
        60 => Localization.L.Growth_Title_Level60,
        70 => Localization.L.Growth_Title_Level70,
        80 => Localization.L.Growth_Title_Level80,
        90 => Localization.L.Growth_Title_Level90,
        _ => milestone.Title,
    };

    /// <summary>
    /// A null from LevelMilestones.Next means no milestone remains above the level, which gives the
    /// all-unlocked text.
    /// </summary>
    public static string NextTitle(int level)
    {
        var next = LevelMilestones.Next(level);
        return next is null
            ? Localization.L.Growth_Title_All
            : Localization.L.Growth_Title_Next(Title(next), next.Level);
    }

    public static string NextTitleBrief(int level)
    {
        var next = LevelMilestones.Next(level);
        return next is null
            ? Localization.L.Growth_Title_AllBrief
            : Localization.L.Growth_Title_NextBrief(Title(next), next.Level);
    }

    /// <summary>
    /// MatchesLeft of exactly 1 uses the last-match wording. Every other value, including zero,
    /// shows the active form with the remaining XP and the match count.
    /// </summary>
    public static string Boost(XpBoostView boost) => boost.MatchesLeft == 1
        ? Localization.L.Growth_Boost_Last(boost.NextMatchXp)
        : Localization.L.Growth_Boost_Active(
            boost.NextMatchXp,
            boost.RemainingXp,
            Localization.L.Growth_Boost_Matches(boost.MatchesLeft));

    /// <summary>
    /// Home and BearOff share one text, and a null or unknown code uses the generic reason.
    /// </summary>
    private static string Reason(string? code) => code switch
    {
        GrowthReasonCodes.Win => Localization.L.Growth_Reason_Win,
        GrowthReasonCodes.Loss => Localization.L.Growth_Reason_Loss,
        GrowthReasonCodes.Draw => Localization.L.Growth_Reason_Draw,
        GrowthReasonCodes.RoundWin => Localization.L.Growth_Reason_Round,
        GrowthReasonCodes.Capture => Localization.L.Growth_Reason_Capture,
        GrowthReasonCodes.Home or GrowthReasonCodes.BearOff => Localization.L.Growth_Reason_Home,
        GrowthReasonCodes.Enter => Localization.L.Growth_Reason_Enter,
        GrowthReasonCodes.Boost => Localization.L.Growth_Reason_Boost,
        _ => Localization.L.Growth_Reason_Other,
    };
}
