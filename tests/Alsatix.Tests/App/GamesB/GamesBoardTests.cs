using Alsatix.AccessibilityLab.Controls;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;

namespace Alsatix.Tests.App.GamesB;

public class GamesBoardTests
{
    static RaceTokenView Token(int player, int colour, int progress) => new(player, 0, colour, progress, false, "", "");

    // Two pawns on one square are drawn apart, each on the board (or, before the start of the snakes board, in its tray below).
    [Theory]
    [InlineData(RaceGameKind.Ludo, 13, 0, 0)]
    [InlineData(RaceGameKind.Ludo, -1, -1, 0)]
    [InlineData(RaceGameKind.Snakes, 37, 37, 0)]
    [InlineData(RaceGameKind.Snakes, 0, 0, 0)]
    [InlineData(RaceGameKind.Ludo, 13, 0, 1)]
    public void PawnsSharingASquareStayApart(RaceGameKind kind, int first, int second, int turns)
    {
        const float side = 600;
        var pawns = RaceBoardDrawable.PawnPositions(kind, [Token(0, 0, first), Token(1, 1, second)], side, turns);
        Assert.Equal(2, pawns.Count);
        Assert.True(Math.Abs(pawns[0].X - pawns[1].X) + Math.Abs(pawns[0].Y - pawns[1].Y) >= pawns[0].Diameter / 2);
        Assert.All(pawns, pawn => Assert.InRange(pawn.X, 0, side));
        Assert.All(pawns, pawn => Assert.InRange(pawn.Y, 0, kind == RaceGameKind.Snakes && first == 0 ? side + RaceBoardDrawable.StartTrayHeight : side));
    }

    // A touch at the middle of a drawn point selects that point, in both orientations and from either seat.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BackgammonTouchFindsTheDrawnPoint(bool tall)
    {
        var board = BackgammonGeometry.Create(tall ? 400 : 640, tall ? 640 : 400, tall);
        foreach (var flip in new[] { false, true })
            for (var point = 1; point <= 24; point++)
            {
                var box = board.Point(point, flip);
                Assert.Equal(point, BackgammonGeometry.Facing(board.At(box.CenterX, box.CenterY)!.Value, flip));
            }
        Assert.Equal(0, board.At(board.Bar.CenterX, board.Bar.CenterY));
        Assert.Equal(25, board.At(board.Tray.CenterX, board.Tray.CenterY));
    }
}
