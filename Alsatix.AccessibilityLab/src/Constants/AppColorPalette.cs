namespace Alsatix.AccessibilityLab;

/// <summary>Colours (hex) of the lounge controls.</summary>
public static class AppColorPalette
{
    public const string Cream = "#FFF7E3";
    public const string Window = "#FFFDF8";
    public const string Charcoal = "#1B1D18";
    public const string Border = "#D9D1C3";
    public const string DarkBorder = "#4A4D45";
    public const string AccentFill = "#214F46";
    public const string AccentDarkFill = "#2E6B5F";
    public const string AccentBorder = "#F7C948";
    public const string AccentDarkBorder = "#F7C948";
    public const string ControlTextLight = "#F2EFE8";
}
