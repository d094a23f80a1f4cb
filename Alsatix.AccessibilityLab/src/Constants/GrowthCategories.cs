namespace Alsatix.AccessibilityLab;

/// <summary>Catalog categories of store products and inventory items, as the catalog names them.</summary>
public static class GrowthCategories
{
    public const string Avatar = "Avatar";
    public const string Frame = "ProfileFrame";
    public const string Title = "Title";
    public const string Badge = "Badge";
    public const string Room = "RoomTheme";
    public const string Board = "BoardSkin";
    public const string DominoSkin = "DominoSkin";
    public const string DiceStyle = "DiceSkin";
    public const string PieceStyle = "TokenSkin";
    public const string ChatBubble = "ChatBubble";
    public const string Tag = "EntryEffect";
    public const string GameEntrance = "RoyalVehicle";
    public const string Sticker = "StickerPack";
    public const string Consumable = "GameplayConsumable";
    public const string XpCards = "XpCards";
    public const string Bundle = "Bundle";
    public const string Canvas = "Canvas";
}
