namespace Alsatix.Presentation;

/// <summary>The ids of the council economy tiers (CouncilEconomy.Tiers and Legacy).</summary>
public static class EconomyTiers
{
    public const string FiveDayLimited = "start5";
    public const string SevenDayLimited = "start7";
    public const string TenDayLimited = "start10";
    public const string Standard = "standard";
    public const string Superior = "superior";
    public const string Luxury = "luxury";
    public const string Premium = "premium";
    public const string Suite = "suite";
    public const string Villa = "villa";
    public const string LegacySevenDayPaid = "legacy";
}
