using Chess;

namespace Alsatix.Chess;

/// <summary>One game of standard chess from the initial position, with its history and repetition counts.</summary>
public sealed class ChessGame
{
    public const string Id = "chess";
    private const string InitialFen = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";

    private readonly ChessBoard _board = ChessRules.Load(InitialFen);
    private readonly Dictionary<string, int> _repetitions = [];
    private readonly List<ChessPly> _history = [];

    public ChessGame() => _repetitions[ChessRules.PositionKey(_board)] = 1;

    public ChessSide Turn => ChessRules.Side(_board.Turn);
    public ChessOutcome Outcome { get; private set; } = new(ChessEnding.None);
    public string Fen => _board.ToFen();
    public bool IsCheck => ChessRules.IsChecked(_board);
    public IReadOnlyList<ChessPly> History => _history;

    public IReadOnlyList<ChessMove> LegalMoves() =>
        Outcome.IsFinished ? [] : ChessRules.LegalMoves(_board).Select(ChessRules.Move).ToArray();

    public ChessPiece? PieceAt(string square) =>
        ChessRules.IsSquare(square) && _board[square[0] - 'a', square[1] - '1'] is { } piece ? ChessRules.Piece(piece) : null;

    public ChessMoveResult Play(ChessSide side, ChessMove move)
    {
        if (Outcome.IsFinished) return new(false, "GameFinished");
        if (side != Turn) return new(false, "NotYourTurn");
        var legal = ChessRules.LegalMoves(_board);
        if (legal.FirstOrDefault(candidate => ChessRules.Move(candidate) == move) is not { } chosen)
        {
            return new(false, "IllegalMove");
        }
        Position from = chosen.OriginalPosition, to = chosen.NewPosition;
        var piece = ChessRules.Piece(_board[from.X, from.Y]!);
        var captured = _board[to.X, chosen.IsEnPassant ? from.Y : to.Y] is { } taken ? ChessRules.Piece(taken) : null;
        bool castling = piece.Kind == ChessPieceKind.King && Math.Abs(to.X - from.X) == 2;
        string san = San(chosen, piece, captured is not null, castling, legal);
        _board.Move(chosen);
        var after = ChessRules.LegalMoves(_board);
        string key = ChessRules.PositionKey(_board, after);
        _repetitions[key] = _repetitions.GetValueOrDefault(key) + 1;
        Outcome = ChessRules.Outcome(_board, _repetitions[key]);
        san += Outcome.Ending == ChessEnding.Checkmate ? "#" : ChessRules.IsChecked(_board) ? "+" : "";
        var ply = new ChessPly(move, piece, captured, castling, chosen.IsEnPassant, san);
        _history.Add(ply);
        return new(true, Ply: ply);
    }

    /// <summary>The draw the side to move may claim now, or after <paramref name="move"/>; None when there is none.</summary>
    public ChessEnding ClaimableDraw(ChessMove? move = null)
    {
        if (Outcome.IsFinished) return ChessEnding.None;
        var board = _board;
        if (move is not null)
        {
            board = ChessRules.Load(Fen);
            if (ChessRules.LegalMoves(board).FirstOrDefault(candidate => ChessRules.Move(candidate) == move) is not { } chosen)
            {
                return ChessEnding.None;
            }
            board.Move(chosen);
        }
        int seen = _repetitions.GetValueOrDefault(ChessRules.PositionKey(board)) + (move is null ? 0 : 1);
        return seen >= 3 ? ChessEnding.ThreefoldRepetition
            : ChessRules.HalfMoves(board) >= 100 ? ChessEnding.FiftyMoves
            : ChessEnding.None;
    }

    public bool ClaimDraw(ChessSide side, ChessMove? intended = null)
    {
        if (side != Turn || ClaimableDraw(intended) is not (not ChessEnding.None and var ending)) return false;
        Outcome = new(ending);
        return true;
    }

    public bool AgreeDraw()
    {
        if (Outcome.IsFinished) return false;
        Outcome = new(ChessEnding.Agreement);
        return true;
    }

    public bool Resign(ChessSide side)
    {
        if (Outcome.IsFinished) return false;
        Outcome = new(ChessEnding.Resignation, side.Opposite());
        return true;
    }

    public ChessSearchPosition SearchPosition() => new(Fen, new Dictionary<string, int>(_repetitions));

    private string San(Move move, ChessPiece piece, bool capture, bool castling, List<Move> legal)
    {
        if (castling) return move.NewPosition.X == 6 ? "O-O" : "O-O-O";
        string from = move.OriginalPosition.ToString(), to = move.NewPosition.ToString();
        if (piece.Kind == ChessPieceKind.Pawn)
        {
            return (capture ? from[..1] + "x" : "") + to
                + (move.Promotion is { } promotion ? "=" + Letter(ChessRules.Piece(promotion).Kind) : "");
        }
        var rivals = legal.Where(other => other.NewPosition == move.NewPosition && other.OriginalPosition != move.OriginalPosition
            && ChessRules.Piece(_board[other.OriginalPosition.X, other.OriginalPosition.Y]!).Kind == piece.Kind)
            .Select(other => other.OriginalPosition).ToList();
        string hint = rivals.Count == 0 ? ""
            : rivals.All(other => other.X != move.OriginalPosition.X) ? from[..1]
            : rivals.All(other => other.Y != move.OriginalPosition.Y) ? from[1..]
            : from;
        return Letter(piece.Kind) + hint + (capture ? "x" : "") + to;
    }

    private static char Letter(ChessPieceKind kind) => "PNBRQK"[(int)kind];
}
