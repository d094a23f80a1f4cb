namespace Alsatix.AccessibilityLab;

/// <summary>Icon glyphs drawn with the text font, so no icon font is needed.</summary>
public static class IconGlyphs
{
    public static class Org
    {
        public static string GetProfile() => "\U0001F464";
        public static string GetPalette() => "\U0001F3A8";
        public static string GetTrophy() => "\U0001F3C6";
        public static string GetScroll() => "\U0001F4DC";
        public static string GetArrowForward() => "\u2192";
        public static string GetWallet() => "\U0001F45B";
        public static string GetPack() => "\U0001F392";
        public static string GetTag() => "\U0001F3F7";
        public static string GetCrown() => "\U0001F451";
        public static string GetBox() => "\U0001F4E6";
        public static string GetPhoto() => "\U0001F4F7";
        public static string GetGlasses() => "\U0001F453";
        public static string GetBook() => "\U0001F4D6";
        public static string GetBarChart() => "\U0001F4CA";
        public static string GetSettings() => "\u2699";
    }

    public static class Nav
    {
        public static string GetTrophy() => "\U0001F3C6";
        public static string GetShare() => "\U0001F517";
    }
}
