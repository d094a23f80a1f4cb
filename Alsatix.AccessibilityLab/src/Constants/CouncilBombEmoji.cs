namespace Alsatix.AccessibilityLab;

/// <summary>The pictures of the council bomb panel.</summary>
public static class CouncilBombEmoji
{
    public const string Bomb = "bomb.png";
    public const string Safe = "bomb-safe.png";
    public const string Hands = "bomb-hands.png";
    public const string HeldArt = "bomb-held.png";
    public const string HoldingArt = "bomb-holding.png";
    public const string SafeArt = "bomb-safe-hands.png";
}
