/*
 * Picks the board cell to focus when moving from a position in a direction, choosing among the
 * given positions.
 */
using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Controls;

public readonly record struct BoardPosition(int Row, int Column);

public enum BoardDirection { Left, Right, Up, Down }

public static class SpatialNavigation
{
    public static BoardPosition Move(BoardPosition current, BoardDirection direction, IEnumerable<BoardPosition> positions)
    {
        // Left and Right look only within the same row, while Up and Down take any column. Nearest
        // row wins, then nearest column, then lower column. From (2,3) going Up with (1,1), (1,5)
        // and (0,3), the tie between the first two goes to (1,1). With no candidate, current is
        // returned.
        return positions
        .Where(b => direction switch {
            BoardDirection.Left => b.Row == current.Row && b.Column < current.Column,
            BoardDirection.Right => b.Row == current.Row && b.Column > current.Column,
            BoardDirection.Up => b.Row < current.Row,
            BoardDirection.Down => b.Row > current.Row,
            _ => false
        })
        .OrderBy(b => Math.Abs(b.Row - current.Row))
        .ThenBy(b => Math.Abs(b.Column - current.Column))
        .ThenBy(b => b.Column)
        .Cast<BoardPosition?>()
        .FirstOrDefault() ?? current;
    }
}
