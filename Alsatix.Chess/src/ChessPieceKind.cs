/*
 * Names six piece kinds, numbered Pawn (0) through King (5) in order.
 */
namespace Alsatix.Chess;

public enum ChessPieceKind
{
    Pawn,
    Knight,
    Bishop,
    Rook,
    Queen,
    King
}
