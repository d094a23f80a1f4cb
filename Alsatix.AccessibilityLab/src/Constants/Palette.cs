namespace Alsatix.AccessibilityLab;

/// <summary>Colours of the tournament cards: the felt they sit on, their shadow and their quiet text.</summary>
public static class Palette
{
    public const string FeltHighlight = "#2E6B5F";
    public const string FeltDeep = "#214F46";
    public const string CardShadow = "#000000";
    public const string InkMuted = "#61665E";
}
