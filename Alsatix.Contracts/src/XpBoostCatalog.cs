namespace Alsatix.Contracts;

/// <summary>
/// XP card offered in the catalogue. XpPerMatch is granted for each of <c>Matches</c> matches.
/// </summary>
public sealed record XpBoostCard(
    string ItemId,
    string Title,
    long XpPerMatch,
    int Matches,
    long Diamonds)
{
    public long TotalXp => checked(XpPerMatch * Matches);
}

public static class XpBoostCatalog
{
    public const string Category = "XpBoost";
    public const string Version = "xp-cards-v1";

    public static IReadOnlyList<XpBoostCard> All { get; } = Array.AsReadOnly<XpBoostCard>(
    [
        new("xp_card_copper",  "بطاقة خبرة نحاسية", 60,    5,    100),
        new("xp_card_bronze",  "بطاقة خبرة برونزية",   200,   5,    300),
        new("xp_card_silver",  "بطاقة خبرة فضية",  1000,  5,   1250),
        new("xp_card_gold",    "بطاقة خبرة ذهبية", 5000,  5,   5000),
        new("xp_card_royal",   "بطاقة خبرة ملكية", 24000, 5,  20000)
    ]);

    public static XpBoostCard? Find(string id) => All.FirstOrDefault(c => c.ItemId == id);
}

/// <summary>Unused card inventory.</summary>
/// <param name="NextMatchXp">XP the next match grant would yield.</param>
public sealed record XpBoostView(long NextMatchXp, int MatchesLeft, long RemainingXp);
