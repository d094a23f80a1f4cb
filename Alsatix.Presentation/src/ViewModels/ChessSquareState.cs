/*
 * Immutable display state for one board square: its piece, highlight flags and texts.
 */
using Alsatix.Chess;

namespace Alsatix.Presentation.ViewModels;

public sealed record ChessSquareState(
    string Coordinate,
    ChessPiece Piece,
    bool Selected,
    bool LegalDestination,
    bool CheckedKing,
    string Text,
    string Description,
    bool LastMove = false);
