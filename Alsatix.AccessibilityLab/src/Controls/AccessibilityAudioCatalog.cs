namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The colours, rank letters and suit glyphs the Jackaroo board draws with.</summary>
internal static class AccessibilityAudioCatalog
{
    public static class LuxuryColours
    {
        public const string RaceSquare = "#1A120B";
        public const string CelticWhite = "#FBF7EE";
        public const string Ivory = "#E9DFC8";
        public const string Crimson = "#7A1F2B";
        public const string AutumnOrange = "#B5562A";
        public const string BlackPawn = "#141414";
        public const string ShortcutRed = "#C62828";
        public const string BlackSoFr = "#1E1E1E";
        public const string ColourStripBlack = "#2B2B2B";
        public const string Muntjac = "#8A7560";
        public const string SearIvory = "#F3ECDC";
        public const string CoralOrange = "#E0774E";
        public const string Coral = "#D64545";
    }

    public static class CardSymbols
    {
        public const string Ace = "A";
        public const string Jack = "J";
        public const string Queen = "Q";
        public const string King = "K";
    }

    public static class LuxuryEmoji
    {
        public const string RedHeart = "\u2665";
        public const string OrangeDiamond = "\u2666";
        public const string GreenClubs = "\u2663";
        public const string BlackSpades = "\u2660";
    }
}
