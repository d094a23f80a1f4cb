namespace Alsatix.AccessibilityLab;

internal static class Core
{
    /// <summary>The parts of a packaged card face's name: scheme, suit, separator, rank, extension.</summary>
    internal static class CardAssets
    {
        public const string Scheme = "cards/ninetynine/";
        public const string Separator = "/rank-";
        public const string Extension = ".svg";
    }
}
