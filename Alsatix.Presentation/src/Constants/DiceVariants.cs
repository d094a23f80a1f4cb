namespace Alsatix.Presentation;

/// <summary>The variants of the council's dice table (CouncilActivityCatalog.DiceVariants).</summary>
public static class DiceVariants
{
    public const string Classic = "classic";
    public const string Triple = "triple";
    public const string Bomb = "bomb";
}
