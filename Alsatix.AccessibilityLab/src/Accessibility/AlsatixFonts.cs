namespace Alsatix.Accessibility;

/// <summary>Font aliases of the text styles; MauiProgram registers a font under each alias.</summary>
public static class AlsatixFonts
{
    public const string Heading = Alsatix.AccessibilityLab.Controls.GameStyle.Fonts.Heavy;
    public const string Mono = "RyvoMono";
}
