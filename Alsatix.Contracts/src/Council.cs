/*
 * Holds the shared rules and wire shapes for council progression. Point thresholds grow
 * quadratically with level, and Level inverts them. Gift unlock levels and weekly club tiers are
 * fixed tables. The records give the JSON shapes for club-week status, owner reward history and
 * council settings, with explicit property names and order.
 */
namespace Alsatix.Contracts;

using System.Text.Json.Serialization;

public static class CouncilProgressCatalog
{
    public const string PolicyVersion = "revo-council-progress-v1";
    public const string Header = "X-Revo-Council-Progress";
    public const string TextTask = "texts", VoiceTask = "voice", InvitationTask = "invitations", GoldTask = "gold", DiamondTask = "diamonds";
    public const string DailyRewardPrefix = "daily", LevelRewardPrefix = "level", ClubTaskRewardPrefix = "club";
    public const string ClubTaskPersonal = "personal", ClubTaskTeam = "team", PersonalRewardNamePrefix = "Personal reward ";
    public const int MaxLevel = 30;
    public const int MaxRoomLevel = 60;
    /// <summary>
    /// The checked arithmetic throws OverflowException instead of wrapping for extreme levels. For
    /// example, level 1 needs 0 points and level 3 needs 100*2*2 = 400.
    /// </summary>
    public static long MemberThreshold(int level) => checked(100L * (level - 1) * (level - 1));
    public static long RoomThreshold(int level) => checked(1000L * (level - 1) * (level - 1));
    /// <summary>
    /// This inverts the threshold formulas: 400 points gives sqrt(4)+1 = 3, while 399 gives 2.997,
    /// which the cast truncates to 2. Negative points are clamped to 0, giving level 1. The result
    /// is capped at 30 for members or 60 for rooms.
    /// </summary>
    public static int Level(long points, bool room = false) => (int)Math.Min(room ? MaxRoomLevel : MaxLevel, Math.Sqrt(Math.Max(0L, points) / (room ? 1000.0 : 100.0)) + 1);
    /// <summary>
    /// Any level below 7, including zero or negative, gets the base badge.
    /// </summary>
    public static string Badge(int level) => level >= 27 ? "النخبة" : level >= 18 ? "السفير" : level >= 13 ? "الكبير" : level >= 7 ? "المتقدم" : "العضو";
    /// <summary>
    /// Gift ids other than these four are delegated to CouncilGiftExpansion.RequiredLevel.
    /// </summary>
    public static int RequiredLevel(string gift) => gift switch { "star" => 2, "coffee" => 3, "cake" => 5, "bouquet" => 7, _ => CouncilGiftExpansion.RequiredLevel(gift) };
    /// <summary>
    /// For example, "star" becomes "council_gift_star".
    /// </summary>
    public static string InventoryId(string gift) => "council_gift_" + gift;

    /// <summary>
    /// These ids are the ones RequiredLevel handles in its own switch.
    /// </summary>
    public static readonly CouncilGift[] AdditionalGifts =
    [
        new CouncilGift("star", "نجمة", "council_star", "gold", 150, 150, "club", true),
        new CouncilGift("coffee", "فنجان قهوة", "council_coffee", "gold", 200, 200, "club", true),
        new CouncilGift("cake", "كعكة احتفال", "council_cake", "diamonds", 20, 2000, "club", true),
        new CouncilGift("bouquet", "باقة الزهور", "council_bouquet", "diamonds", 30, 3000, "club", true)
    ];

    /// <summary>
    /// AdditionalGifts is declared above this field so it is already initialized when the static
    /// initializers run in textual order. The combined array lists CouncilCatalog entries first,
    /// then these, then the expansion.
    /// </summary>
    public static readonly CouncilGift[] Gifts = [.. CouncilCatalog.Gifts, .. AdditionalGifts, .. CouncilGiftExpansion.Gifts];

    /// <summary>
    /// Boundaries match ClubTierThreshold: 49999 points is tier 1 and 50000 is tier 2.
    /// </summary>
    public static int ClubTier(long points) => points >= 150000 ? 3 : points >= 50000 ? 2 : points >= 10000 ? 1 : 0;

    public static string ClubTierName(int tier) => tier switch { 3 => "الأسطوري", 2 => "الماسي", 1 => "الذهبي", _ => "ناشئ" };

    public static long ClubTierThreshold(int tier) => tier switch { 3 => 150000, 2 => 50000, 1 => 10000, _ => 0 };
}

/// <summary>
/// Property names and order are pinned, so renaming a C# parameter does not change the JSON.
/// </summary>
public sealed record CouncilClubWeek([property: JsonPropertyName("tier"), JsonPropertyOrder(0)] string Tier, [property: JsonPropertyName("points"), JsonPropertyOrder(1)] long Points, [property: JsonPropertyName("nextThreshold"), JsonPropertyOrder(2)] long NextThreshold, [property: JsonPropertyName("nextTier"), JsonPropertyOrder(3)] string NextTier, [property: JsonPropertyName("validUntil"), JsonPropertyOrder(4)] DateTimeOffset ValidUntil);
/// <summary>
/// RoomNumber is 0 when the caller omits it.
/// </summary>
public sealed record CouncilOwnerReward(
    [property: JsonPropertyName("day"), JsonPropertyOrder(0)] DateOnly Day,
    [property: JsonPropertyName("diamonds"), JsonPropertyOrder(1)] long Diamonds,
    [property: JsonPropertyName("sevenDayDiamonds"), JsonPropertyOrder(2)] long SevenDayDiamonds,
    [property: JsonPropertyName("roomLevel"), JsonPropertyOrder(3)] int RoomLevel,
    [property: JsonPropertyName("rateBasisPoints"), JsonPropertyOrder(4)] int RateBasisPoints,
    [property: JsonPropertyName("points"), JsonPropertyOrder(5)] decimal Points,
    [property: JsonPropertyName("settledAt"), JsonPropertyOrder(6)] DateTimeOffset SettledAt,
    [property: JsonPropertyName("roomNumber"), JsonPropertyOrder(7)] long RoomNumber = 0);
public sealed record CouncilOwnerRewards(
    [property: JsonPropertyName("totalPoints"), JsonPropertyOrder(0)] decimal TotalPoints,
    [property: JsonPropertyName("todayDiamonds"), JsonPropertyOrder(1)] long TodayDiamonds,
    [property: JsonPropertyName("sevenDayDiamonds"), JsonPropertyOrder(2)] long SevenDayDiamonds,
    [property: JsonPropertyName("rateBasisPoints"), JsonPropertyOrder(3)] int RateBasisPoints,
    [property: JsonPropertyName("nextSettlementAt"), JsonPropertyOrder(4)] DateTimeOffset NextSettlementAt,
    [property: JsonPropertyName("history"), JsonPropertyOrder(5)] CouncilOwnerReward[] History);
/// <summary>
/// A council is public with no password unless the caller sets Private or Password.
/// </summary>
public sealed record CouncilSettings([property: JsonPropertyName("name"), JsonPropertyOrder(0)] string Name, [property: JsonPropertyName("country"), JsonPropertyOrder(1)] string Country, [property: JsonPropertyName("theme"), JsonPropertyOrder(2)] string Theme, [property: JsonPropertyName("notice"), JsonPropertyOrder(3)] string Notice, [property: JsonPropertyName("private"), JsonPropertyOrder(4)] bool Private = false, [property: JsonPropertyName("password"), JsonPropertyOrder(5)] string? Password = null);
