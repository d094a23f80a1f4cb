namespace Alsatix.Domino.Domain;

/// <summary>Glyphs a domino seat's details may show, which its spoken form reads as list separators.</summary>
internal static class DominoRules
{
    public const string CentreDashGlyph = "–";
    public const string PipDigitsSeparatorGlyph = "|";
}
