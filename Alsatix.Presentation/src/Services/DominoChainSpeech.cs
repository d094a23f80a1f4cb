using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>The reading order of a board: the main line first, then a cross's two arms, and
/// <see cref="Describe"/> names each arm tile.</summary>
public static class DominoChainSpeech
{
    /// <summary>The board in narration order: tiles off any arm first, then the upper arm, then the lower arm, then
    /// any other arm — within each group the simulation's own order is kept.</summary>
    public static IReadOnlyList<PlacedDomino> Order(IReadOnlyList<PlacedDomino> board) =>
        [.. board.OrderBy(t => t.Arm switch { null => 0, DominoEnd.Up => 1, DominoEnd.Down => 2, _ => 3 })];

    /// <summary>«doble cuatro» / «seis cinco», with the attached arm named for a cross's branches.</summary>
    public static string Describe(PlacedDomino tile)
    {
        var pair = GameNumberSpeech.DominoChainPair(tile.Left, tile.Right);
        return tile.Arm switch
        {
            DominoEnd.Up => L.DominoChain_UpperArmTile(pair),
            DominoEnd.Down => L.DominoChain_LowerArmTile(pair),
            _ => pair,
        };
    }
}
