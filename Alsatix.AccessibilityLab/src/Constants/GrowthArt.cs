namespace Alsatix.AccessibilityLab;

/// <summary>Art, cosmetic categories and colours of the profile card.</summary>
public static class GrowthArt
{
    public const string RocketCard = "rocket_card.png";
    public const string Id = "Profile.Copy";
    public const string Wallpaper = "WallDecor";
    public const string NameColor = "ProfileCard";
    /// <summary>The category of a profile frame.</summary>
    public const string Gold = "ProfileFrame";
    public const string GoldColor = "#F7C948";
    public const string PinkColor = "#E8A0BF";
}
