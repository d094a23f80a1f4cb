using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;

namespace Alsatix.Tests.App.GamesA;

public class GamesADominoTests
{
    static readonly PlacedDomino[] Chain = [new(1, 2, 5), new(2, 5, 5, IsSpinner: true), new(3, 5, 6)];

    // A focused chain tile reads itself; one of its numbers reads every chain tile showing that number.
    [Fact]
    public void ChainReadingFollowsTheFocusedTile()
    {
        var reading = new DominoChainReading();
        var tile = reading.Begin(Chain, 1);
        Assert.NotNull(tile);
        Assert.Equal(DominoChainSummary.Describe(Chain, 5), reading.Read(Chain, 1, 5));
        Assert.Equal(tile, reading.Read(Chain, 1, 6));
        Assert.Null(reading.Read(Chain, 3, 5));
        Assert.Null(reading.Read([Chain[1]], 1, 5));
        Assert.Null(reading.TileId);
    }

    // Every chain tile gets its own place inside the layout, in the line and on both arms around the spinner.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ChainTilesDoNotOverlap(bool arms)
    {
        PlacedDomino[] board = arms ? [.. Chain, new(4, 5, 1, DominoEnd.Up), new(5, 5, 3, DominoEnd.Down)] : Chain;
        var layout = arms ? DominoBoardLayout.FourArms(board, 400, 400) : DominoBoardLayout.Classic(board, 2, 400, 300);
        Assert.Equal(board.Length, layout.Tiles.Count);
        foreach (var a in layout.Tiles)
            foreach (var b in layout.Tiles.Where(b => b.Index > a.Index))
                Assert.True(a.X + a.Width <= b.X + 0.01 || b.X + b.Width <= a.X + 0.01 || a.Y + a.Height <= b.Y + 0.01 || b.Y + b.Height <= a.Y + 0.01);
    }
}
