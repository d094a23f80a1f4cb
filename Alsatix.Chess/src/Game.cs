namespace Alsatix.Chess;

public sealed record ChessPiece(ChessSide Side, ChessPieceKind Kind);

/// <summary>A requested move.</summary>
public sealed record ChessMove(string From, string To, ChessPieceKind? Promotion = null);

/// <summary>Ending and, for a checkmate or resignation, the winner.</summary>
public sealed record ChessOutcome(ChessEnding Ending, ChessSide? Winner = null)
{
    public bool IsFinished => Ending != ChessEnding.None;
}

/// <summary>One accepted move together with its recorder text.</summary>
public sealed record ChessPly(ChessMove Move, ChessPiece Piece, ChessPiece? Captured, bool IsCastling, bool IsEnPassant, string San);

public sealed record ChessMoveResult(bool Accepted, string? Error = null, ChessPly? Ply = null);
