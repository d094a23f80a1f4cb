namespace Alsatix.AccessibilityLab;

/// <summary>Catalogue ids of the table board skins and the slot they are equipped in.</summary>
internal static class PresentationCatalogV1
{
    public const string BoardSkinSlot = "board";
    public const string ElegantWalnutSkinId = "board_elegant_walnut";
    public const string MidnightEmeraldSkinId = "board_midnight_emerald";
}
