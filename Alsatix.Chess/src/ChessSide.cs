/*
 * Defines two sides; Opposite returns Black for White and White otherwise.
 */
namespace Alsatix.Chess;

public enum ChessSide
{
    White,
    Black
}

public static class ChessSides
{
    public static ChessSide Opposite(this ChessSide side) =>
        side == ChessSide.White ? ChessSide.Black : ChessSide.White;
}
