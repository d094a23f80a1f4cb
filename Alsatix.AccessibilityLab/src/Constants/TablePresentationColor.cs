namespace Alsatix.AccessibilityLab;

/// <summary>Table colours as hex: the felt, its gold, the active seat and the occupied-seat dot.</summary>
internal static class TablePresentationColor
{
    public const string Gold = "#F7C948";
    public const string GoldDark = "#7A5A00";
    public const string FeltDeep = "#214F46";
    public const string FeltTop = "#2E6B5F";
    public const string FeltActiveCell = "#7D5D6E2E";
    public const string OccupiedDot = "#7BCFC4";
}
