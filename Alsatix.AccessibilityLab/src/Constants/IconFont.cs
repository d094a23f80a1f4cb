namespace Alsatix.AccessibilityLab;

/// <summary>Glyphs of the council gift sheet.</summary>
public static class IconFont
{
    public const string Heart = "\u2665";
    public const string Gold = "\U0001FA99";
    public const string Diamond = "\U0001F48E";
}
