/*
 * Holds the id of one domino picked with Begin and answers later reads only while that same tile
 * stays focused. Read repeats the tile's own prompt when the requested number is on neither end.
 * Otherwise it hands the board to DominoChainSummary to list every tile showing that number. If
 * the tile has left the board, the state is cleared.
 */
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Tracks a focused chain domino and reads either that tile or every chain tile showing a chosen number.</summary>
public sealed partial class DominoChainReading
{
    public int? TileId { get; private set; }

    public string? Begin(IReadOnlyList<PlacedDomino> board, int tileId)
    {
        var matches = board.FirstOrDefault(b => b.TileId == tileId);
        TileId = matches?.TileId;
        return matches == null ? null : Describe(matches);
    }

    public string? Read(IReadOnlyList<PlacedDomino> board, int focusedTileId, int value)
    {
        // A focus move to another tile returns null but keeps the stored id, so Begin must be
        // called again for the new tile.
        if (TileId != focusedTileId) return null;
        var focused = board.FirstOrDefault(b => b.TileId == focusedTileId);
        if (focused == null)
        {
            Clear();
            return null;
        }
        // Example: with 2|5 focused, value 3 repeats its prompt, while value 5 lists every chain
        // tile with a five.
        if (value != focused.Left && value != focused.Right) return Describe(focused);
        return DominoChainSummary.Describe(board, value);
    }

    public bool Clear()
    {
        if (TileId is null) return false;
        TileId = null;
        return true;
    }

    private static string Describe(PlacedDomino tile)
        => L.DominoChain_Prompt(
            DominoChainSpeech.Describe(tile),
            tile.Left == tile.Right ? GameNumberSpeech.Domino(tile.Left)
                : L.DominoChain_Either(GameNumberSpeech.Domino(tile.Left), GameNumberSpeech.Domino(tile.Right)));
}
