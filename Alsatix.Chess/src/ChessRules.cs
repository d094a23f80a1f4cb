/*
 * Translates between the chess library's boards, pieces and moves and this project's own records,
 * and applies the game-ending rules on top of a library board. LegalMoves feeds both PositionKey
 * and Outcome. Outcome checks the endings in a fixed order: no legal moves, then insufficient
 * material, then repetition count, then the half-move clock. Load builds boards from FEN with the
 * caller's synchronization context cleared for the duration of the call.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using Chess;

namespace Alsatix.Chess;

/// <summary>
/// Keeps the third-party chess library behind this internal boundary.
/// </summary>
internal static class ChessRules
{
    internal static ChessSide Side(PieceColor color) => color == PieceColor.White ? ChessSide.White : ChessSide.Black;

    /// <summary>
    /// Any type value outside 1 to 6 throws rather than producing a kind.
    /// </summary>
    internal static ChessPiece Piece(Piece piece)
    {
        var side = Side(piece.Color);
        var kind = piece.Type.Value switch
        {
            1 => ChessPieceKind.Pawn,
            2 => ChessPieceKind.Rook,
            3 => ChessPieceKind.Knight,
            4 => ChessPieceKind.Bishop,
            5 => ChessPieceKind.Queen,
            6 => ChessPieceKind.King,
            _ => throw new System.InvalidOperationException("Unknown chess piece."),
        };
        return new(side, kind);
    }

    /// <summary>
    /// File and rank are zero-based, so file 4 and rank 3 give "e4".
    /// </summary>
    internal static string Square(int file, int rank) => $"{(char)('a' + file)}{(rank + 1).ToString(CultureInfo.InvariantCulture)}";
    internal static bool IsSquare(string square) =>
        square is [var file, var rank] && file is >= 'a' and <= 'h' && rank is >= '1' and <= '8';

    /// <summary>
    /// Both squares come from the library positions' ToString, and a promotion keeps only its piece
    /// kind.
    /// </summary>
    internal static ChessMove Move(Move move)
    {
        string from = move.OriginalPosition.ToString();
        string to = move.NewPosition.ToString();
        ChessPieceKind? promotion = move.Promotion is { } piece ? Piece(piece).Kind : null;
        return new(from, to, promotion);
    }

    /// <summary>
    /// Only squares holding a piece of the side to move are asked for moves, so the list covers
    /// that side alone and is empty at checkmate or stalemate.
    /// </summary>
    internal static List<Move> LegalMoves(ChessBoard board)
    {
        var moves = new List<Move>();
        for (short y = 0; y < 8; y++)
        {
            for (short x = 0; x < 8; x++)
            {
                if (board[x, y]?.Color == board.Turn)
                {
                    moves.AddRange(board.Moves(new(x, y), false, false));
                }
            }
        }
        return moves;
    }

    /// <summary>
    /// Keeps the first four FEN fields (placement, side to move, castling, en passant target) and
    /// drops the move counters. An en passant target with no en passant capture in the legal moves
    /// is replaced by "-", so positions differing only by an unusable target give the same key.
    /// Passing moves skips recomputing LegalMoves.
    /// </summary>
    internal static string PositionKey(ChessBoard board, IReadOnlyList<Move>? moves = null)
    {
        var parts = board.ToFen().Split(' ');
        if (parts[3] != "-" && !(moves ?? LegalMoves(board)).Any(move => move.IsEnPassant))
        {
            parts[3] = "-";
        }
        return string.Join(' ', parts.Take(4));
    }

    /// <summary>
    /// FEN field 4 is the half-move clock.
    /// </summary>
    internal static int HalfMoves(ChessBoard board) =>
        int.Parse(board.ToFen().Split(' ')[4], System.Globalization.CultureInfo.InvariantCulture);

    internal static bool IsChecked(ChessBoard board) =>
        board.Turn == PieceColor.White ? board.WhiteKingChecked : board.BlackKingChecked;

    /// <summary>
    /// Returns true when at most one non-king piece remains, or when every non-king piece is a
    /// bishop and all stand on one square colour. Any pawn, rook or queen returns false at once,
    /// and any knight beside another piece makes the result false. Bishops on (0,0) and (2,0) both
    /// give colour 0, so the result is true; bishops on (0,0) and (1,0) give 0 and 1, so it is
    /// false.
    /// </summary>
    internal static bool InsufficientMaterial(ChessBoard board)
    {
        int count = 0;
        bool knightsOnly = true;
        int? bishopSquareColor = null;
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 8; x++)
            {
                if (board[x, y] is not { Type: var type } || type == PieceType.King)
                {
                    continue;
                }
                if (type is var pawn && (pawn == PieceType.Pawn || pawn == PieceType.Rook || pawn == PieceType.Queen))
                {
                    return false;
                }
                count++;
                if (type == PieceType.Knight)
                {
                    knightsOnly = false;
                    continue;
                }
                int squareColor = (x + y) % 2;
                if (bishopSquareColor is { } existing && squareColor != existing)
                {
                    knightsOnly = false;
                }
                bishopSquareColor ??= squareColor;
            }
        }
        return count <= 1 || knightsOnly;
    }

    internal static ChessOutcome Outcome(ChessBoard board, int repetitions)
    {
        var moves = LegalMoves(board);
        if (moves.Count == 0)
        {
            // With no legal moves, check means the side to move is mated and the other side wins.
            return IsChecked(board)
                ? new(ChessEnding.Checkmate, Side(board.Turn).Opposite())
                : new(ChessEnding.Stalemate);
        }
        if (InsufficientMaterial(board))
        {
            return new(ChessEnding.InsufficientMaterial);
        }
        if (repetitions >= 5) return new(ChessEnding.FivefoldRepetition);
        // 150 half-moves equal seventy-five full moves.
        if (HalfMoves(board) >= 150) return new(ChessEnding.SeventyFiveMoves);
        return new(ChessEnding.None);
    }

    internal static ChessBoard Load(string fen)
    {
        // Loads without a synchronization context and restores the caller's afterwards.
        var synchronization = SynchronizationContext.Current;
        try
        {
            SynchronizationContext.SetSynchronizationContext(null);
            return ChessBoard.LoadFromFen(fen, AutoEndgameRules.None);
        }
        finally
        {
            // Runs even when LoadFromFen throws, so the caller's context is always put back.
            SynchronizationContext.SetSynchronizationContext(synchronization);
        }
    }
}
