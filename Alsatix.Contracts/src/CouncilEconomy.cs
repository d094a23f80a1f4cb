/*
 * Defines the council economy's fixed constants and its tier catalogue, with lookups that map a
 * tier id to its tier, upgrade quotes, deputy counts and the welcome flag.
 */
namespace Alsatix.Contracts;

public sealed record CouncilRocketSnapshot(string Policy, long Fuel, int Launched, DateTimeOffset ResetsAt, DateTimeOffset? TitleUntil, CouncilRocketChest[] Chests, CouncilRocketChest[] Discover);

public static class CouncilEconomy
{
    public const string Header = "X-Ryvo-Council-Economy", Policy = "ryvo-council-economy-v1";
    public const int RocketFuel = 200000, DailyRockets = 3, ChestMinutes = 10, ChestClaims = 20, RewardDays = 7;

    public static readonly CouncilTier[] Tiers =
    {
        new("start5","البداية",50,5,5,2,50,100),
        new("start7","الرفاق",150,7,7,3,100,100),
        new("start10","اللقاء",500,10,10,5,500,100),
        new("standard","قياسي",1000,20,10,7,1000,100),
        new("superior","متفوق",4000,50,15,7,2000,120),
        new("luxury","فاخر",8000,100,15,7,3000,130),
        new("premium","متميز",40000,1000,15,13,40000,150),
        new("suite","جناح",400000,2000,15,30,100000,180),
        new("villa","فيلا",800000,3000,15,40,200000,200),
    };
    public static readonly CouncilTier Legacy = new("legacy", "الصالون القائم", 0, 100, 15, 10, int.MaxValue, 100);
    /// <summary>
    /// An unknown or null id falls back to Legacy rather than returning null.
    /// </summary>
    public static CouncilTier Get(string id) => Tiers.FirstOrDefault(t => t.Id == id) ?? Legacy;
    /// <summary>
    /// Offers tiers with more guests than the current tier and at least as many microphones. For
    /// "legacy" it also offers tiers with exactly Legacy's guest count. Each price is reduced by
    /// the amount already paid, floored at zero. An unknown id uses Legacy's numbers but does not
    /// get the equal-guests clause, because that clause tests the string "legacy".
    /// </summary>
    public static CouncilUpgradeQuote[] Upgrades(string current, long paid) =>
        Tiers.Where(t => t.Guests > Get(current).Guests || (current == "legacy" && t.Guests == Legacy.Guests)).Where(t => t.Microphones >= Get(current).Microphones)
            .Select(t => new CouncilUpgradeQuote(t, Math.Max(0, t.Price - paid))).ToArray();
    /// <summary>
    /// Only premium, suite and villa get deputies (1, 2 and 3). Any other id gives 0.
    /// </summary>
    public static int Deputies(string tier) => tier switch { "premium" => 1, "suite" => 2, "villa" => 3, _ => 0 };
    public static bool HasWelcome(string tier) => tier is "suite" or "villa";
}
