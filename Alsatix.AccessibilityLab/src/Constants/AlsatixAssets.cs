namespace Alsatix.AccessibilityLab;

/// <summary>Package images the pages name.</summary>
public static class AlsatixAssets
{
    public static class Growth
    {
        public const string ArtExtension = ".png";
        public const string GiftDefault = "gift.png";
        /// <summary>Assets whose id starts with this have their own image, named after the id.</summary>
        public const string AssetPrefix = "shop_";
        public const string GoldIcon = "coin.png";
        public const string DiamondIcon = "diamond.png";
        public const string GoldArt = "coins.png";
        public const string DiamondArt = "diamonds.png";
        public const string StickerPackArt = "sticker_pack.png";
        public const string ProfileFrameArt = "profile_frame.png";
        public const string StickyTokensPackId = "sticky_tokens";
        public const string StickyTokensArt = "sticky_tokens.png";
        public const string VigorShotPackId = "vigor_shot";
        public const string VigorShotArt = "vigor_shot.png";
        public const string ConsumableArt = "consumable.png";
        public const string BoardSkinAId = "board_skin_a";
        public const string BoardSkinAArt = "board_skin_a.png";
        public const string BoardSkinBId = "board_skin_b";
        public const string BoardSkinBArt = "board_skin_b.png";
        public const string BoardSkinArt = "board_skin.png";
        /// <summary>Badge medallions: a badge without a tier shows the skull, a tier n shows root + n + extension.</summary>
        public const string MedallionSkull = "medallion_skull.png";
        public const string MedallionRoot = "medallion_";
        public const string LevelIcon = "reward_level.png";
        public const string AdIcon = "reward_ad.png";
    }

    public static class GameColors
    {
        public const string Bronze = "#CD7F32";
        public const string Silver = "#C0C0C0";
    }
}
