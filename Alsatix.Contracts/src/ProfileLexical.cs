/*
 * Validates and normalizes profile display names, builds a player's badge list from per-game
 * statistics, and declares profile, gift and push-registration records. Callers are expected to
 * run Normalize before IsValid, which rejects bad lengths, control or format characters, and
 * reserved names. IsReserved strips accents and folds look-alike characters so that disguised
 * spellings still match. ProfileBadges.For derives every badge's progress from the profile's Stats
 * and Level.
 */
using System.Globalization;
using System.Text;

namespace Alsatix.Contracts;

public static class ProfileNameRules
{
    public const long ChangeDiamonds = 60;
    private static readonly string[] ReservedNames = ["lanromex", "samplefounder", "admin", "user", "accountmanager", "accountadmin", "moderator", "support", "staff", "operator", "owner", "official"];
    /// <summary>
    /// NFKC maps compatibility forms (full-width letters, ligatures) to plain ones before the
    /// surrounding whitespace is trimmed.
    /// </summary>
    public static string Normalize(string value) => value.Normalize(NormalizationForm.FormKC).Trim();

    /// <summary>
    /// Length counts UTF-16 chars, so a surrogate-pair character uses two of the 32. Format
    /// characters such as zero-width joiners are rejected, so they cannot split a name invisibly.
    /// </summary>
    public static bool IsValid(string normalized) =>
        normalized.Length is >= 2 and <= 32 &&
        !normalized.Any(c => char.IsControl(c) || char.GetUnicodeCategory(c) == UnicodeCategory.Format) &&
        !IsReserved(normalized);

    public static bool IsReserved(string value)
    {
        // Null, empty and all-whitespace names are never reserved here; IsValid's length check
        // still rejects empty ones.
        if (string.IsNullOrWhiteSpace(value)) return false;
        var builder = new StringBuilder(value.Length);
        var decomposed = value.Normalize(NormalizationForm.FormKD);
        for (var i = 0; i < decomposed.Length; i++)
        {
            var c = decomposed[i];
            // Dropping combining marks after NFKD removes accents, so "Ádmín" reduces to "admin".
            if (char.GetUnicodeCategory(c) is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark) continue;
            var folded = FoldConfusable(c);
            // Folding runs before the letter-or-digit filter, so '!', '@' and '$' survive as
            // letters: "$upp0rt" becomes "support". Characters that are not folded, such as '_',
            // are discarded.
            if (char.IsLetterOrDigit(folded)) builder.Append(char.ToLowerInvariant(folded));
        }

        var compact = builder.ToString();
        // Substring matching means any name containing a reserved word is reserved, for example
        // "superuser" contains "user".
        return ReservedNames.Any(name => compact.Contains(name, StringComparison.Ordinal));
    }

    /// <summary>
    /// Unmatched characters come back in their original case; the caller lowercases them
    /// afterwards.
    /// </summary>
    private static char FoldConfusable(char value) => char.ToLowerInvariant(value) switch
    {
        'α' or 'а' => 'a', 'β' or 'в' => 'b', 'ϲ' or 'с' => 'c', 'ԁ' => 'd', 'ε' or 'е' => 'e', 'η' or 'һ' => 'h', 'ι' or 'і' => 'i',
        'ј' => 'j', 'κ' or 'к' => 'k', 'μ' or 'м' => 'm', 'ν' or 'ո' => 'n', 'ο' or 'о' => 'o', 'ρ' or 'р' => 'p', 'ԛ' => 'q',
        'г' => 'r', 'ѕ' => 's', 'τ' or 'т' => 't', 'υ' or 'ү' => 'u', 'ѵ' => 'v', 'χ' or 'х' => 'x', 'γ' or 'у' => 'y', 'ζ' => 'z',
        '0' => 'o', '!' or '1' => 'i', '3' => 'e', '4' or '@' => 'a', '$' or '5' => 's', '7' => 't', _ => value
    };

    /// <summary>
    /// Only Normalize's NFKC and trim are applied, so a change in letter case still counts as a
    /// change, while added outer spaces do not.
    /// </summary>
    public static bool Changes(string current, string proposed) => !string.Equals(Normalize(current), Normalize(proposed), StringComparison.Ordinal);
}

public sealed record ProfileBadge(string Id, string Name, string Description, int Progress, int Target, int Tier = 0, string? Family = null)
{
    /// <summary>
    /// Earned needs Progress to reach Target. For caps Progress at Target with Math.Min.
    /// </summary>
    public bool Earned => Progress >= Target;
}

public sealed record ProfileGift(string Id, string Name, string Asset, long Quantity);
public sealed record ProfileShowcase(ProfileGift[] Gifts, bool CanSendGift);

public static class ProfileBadges
{
    public const string LevelApprovalPrefix = "level-title-";
    public const string PositiveFamily = "wins";
    public const string HumanFamily = "journey";
    public const string WinnerFamily = "victories";
    public const string VarietyFamily = "variety";

    public static ProfileBadge[] For(PlayerProfileView profile)
    {
        // Withdrawals are subtracted per game and floored at zero. Example: domino 5 played and 2
        // withdrawn, chess 3 and 3, gives 3 games played and a game count of 1.
        var juniorPlayedCount = profile.Stats.Sum(stats => Math.Max(0, stats.Played - stats.Withdrawals));
        var wins = profile.Stats.Sum(stats => stats.Wins);
        var juniorGameCount = profile.Stats.Count(stats => stats.Played > stats.Withdrawals);
        var badges = new List<ProfileBadge>
        {
            new("first-game", "أول خطوة", "أكمل أول مباراة", Math.Min(juniorPlayedCount, 1), 1),
            new("regular", "من أهل الطاولة", "العب 50 مباراة", Math.Min(juniorPlayedCount, 50), 50),
            new("winner", "عشر انتصارات", "حقق الفوز عشر مرات", Math.Min(wins, 10), 10),
            new("explorer", "متعدد المواهب", "جرّب أربع ألعاب مختلفة", Math.Min(juniorGameCount, 4), 4),
            new("level-ten", "صاحب خبرة", "بلغ المستوى العاشر", Math.Min(profile.Level, 10), 10)
        };
        foreach (var milestone in LevelMilestones.All)
            badges.Add(new($"level-title-{milestone.Level}", milestone.Title, $"لقب المستوى {milestone.Level}؛ للتميز فقط", Math.Min(profile.Level, milestone.Level), milestone.Level));
        // A game whose every match was a withdrawal still gets its own per-game badge, because
        // this filter only requires Played > 0.
        foreach (var stats in profile.Stats.Where(s => s.Played > 0))
            badges.Add(new($"wins-{stats.GameCode}", $"نجم {GameName(stats.GameCode)}", "حقق 25 فوزًا في هذه اللعبة", Math.Min(stats.Wins, 25), 25));

        // Graded badges award the accomplishments at progressive tiers.
        foreach (var (id, name, progress, thresholds) in new[]
        {
            ("journey", "رحلة اللعب", juniorPlayedCount, new[] { 10, 50, 200, 500 }),
            ("victories", "سجل الانتصارات", wins, new[] { 10, 50, 150, 400 }),
            ("variety", "مستكشف الألعاب", juniorGameCount, new[] { 2, 4, 6, 9 })
        })
        for (var tier = 1; tier <= thresholds.Length; ++tier)
            badges.Add(new($"graded-{id}-{tier}", $"{name} · {TierName(tier)}", id == "journey" ? $"أكمل {thresholds[tier - 1]} مباراة دون انسحاب" : id == "victories" ? $"حقق {thresholds[tier - 1]} انتصارًا" : $"أكمل مباراة في {thresholds[tier - 1]} ألعاب مختلفة", Math.Min(progress, thresholds[tier - 1]), thresholds[tier - 1], tier, id));
        return badges.ToArray();
    }

    /// <summary>
    /// Tiers outside 1 to 4 get an empty name.
    /// </summary>
    public static string TierName(int tier) => tier switch { 1 => "برونزية", 2 => "فضية", 3 => "ذهبية", 4 => "ماسية", _ => "" };

    /// <summary>
    /// Unknown game codes fall back to a generic label.
    /// </summary>
    private static string GameName(string code) => code switch
    {
        "domino" => "الدومينو", "chess" => "الشطرنج", "ludo" => "لودو", "snakes" => "السلم والثعبان", "ninety-nine" => "99", "scopa" => "سكوبا", "estimation" => "استميشن", "mille-bornes" => "ألف ميل", "splendor" => "سبلندر", "farkle" => "فاركل", "jackaroo" => "جاكارو", "backgammon" => "الطاولة", _ => "اللعبة"
    };

}

public sealed record PushDeviceRegistration(Guid DeviceId, string Token, int ContentVersion = 0, string? VoipToken = null);
public sealed record PushRegistrationResult(bool Registered);
