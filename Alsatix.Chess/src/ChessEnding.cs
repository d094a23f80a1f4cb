/*
 * Enumerates thirteen endings; None is declared first, so it is the default value.
 */
namespace Alsatix.Chess;

public enum ChessEnding
{
    None,
    Checkmate,
    Stalemate,
    InsufficientMaterial,
    ThreefoldRepetition,
    FivefoldRepetition,
    FiftyMoves,
    SeventyFiveMoves,
    Resignation,
    Agreement,
    DrawAfterResignation,
    Timeout,
    DrawOnTime
}
