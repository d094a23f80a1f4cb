namespace Alsatix.AccessibilityLab;

/// <summary>The free avatars' ids and their package images.</summary>
public static class AvatarCatalog
{
    public const string SunId = "sun";
    public const string MoonId = "moon";
    public const string LeafId = "leaf";
    public const string StarId = "star";
    public const string CrownId = "crown";
    public const string SunArt = "avatar_sun.png";
    public const string MoonArt = "avatar_moon.png";
    public const string LeafArt = "avatar_leaf.png";
    public const string StarArt = "avatar_star.png";
    public const string CrownArt = "avatar_crown.png";
    public const string DefaultArt = "avatar_default.png";
}
