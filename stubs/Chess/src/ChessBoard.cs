// Stand-in for the chess-rules library that Alsatix.Chess uses (namespace Chess): only the members its callers use.
using System.Globalization;
using System.Text;

namespace Chess;

/// <summary>A position under the standard rules: legal moves with castling, en passant and promotion, check, FEN in and out.</summary>
public sealed class ChessBoard
{
    private static readonly (int X, int Y)[] KnightSteps = [(1, 2), (2, 1), (2, -1), (1, -2), (-1, -2), (-2, -1), (-2, 1), (-1, 2)];
    private static readonly (int X, int Y)[] KingSteps = [(1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0), (-1, -1), (0, -1), (1, -1)];
    private static readonly (int X, int Y)[] RookSteps = [(1, 0), (0, 1), (-1, 0), (0, -1)];
    private static readonly (int X, int Y)[] BishopSteps = [(1, 1), (-1, 1), (-1, -1), (1, -1)];

    private Piece?[,] _squares = new Piece?[8, 8];
    private string _castling = "-";
    private Position? _enPassant;
    private int _halfMoves;
    private int _fullMoves = 1;

    private ChessBoard()
    {
    }

    public PieceColor Turn { get; private set; }
    public Piece? this[short x, short y] => _squares[x, y];
    public Piece? this[int x, int y] => _squares[x, y];
    public bool WhiteKingChecked => KingAttacked(PieceColor.White);
    public bool BlackKingChecked => KingAttacked(PieceColor.Black);

    public static ChessBoard LoadFromFen(string fen, AutoEndgameRules rules)
    {
        var fields = fen.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var board = new ChessBoard();
        var ranks = fields[0].Split('/');
        if (ranks.Length != 8) throw new ArgumentException("Invalid FEN.", nameof(fen));
        for (var row = 0; row < 8; row++)
        {
            var x = 0;
            foreach (var letter in ranks[row])
            {
                if (char.IsDigit(letter)) x += letter - '0';
                else board._squares[x++, 7 - row] = new(char.IsUpper(letter) ? PieceColor.White : PieceColor.Black, PieceType.FromLetter(letter));
            }
            if (x != 8) throw new ArgumentException("Invalid FEN.", nameof(fen));
        }
        board.Turn = fields.Length > 1 && fields[1] == "b" ? PieceColor.Black : PieceColor.White;
        board._castling = fields.Length > 2 ? fields[2] : "-";
        board._enPassant = fields.Length > 3 && fields[3] is [var file, var rank] ? new((short)(file - 'a'), (short)(rank - '1')) : null;
        board._halfMoves = fields.Length > 4 ? int.Parse(fields[4], CultureInfo.InvariantCulture) : 0;
        board._fullMoves = fields.Length > 5 ? int.Parse(fields[5], CultureInfo.InvariantCulture) : 1;
        return board;
    }

    public string ToFen()
    {
        var text = new StringBuilder();
        for (var y = 7; y >= 0; y--)
        {
            var empty = 0;
            for (var x = 0; x < 8; x++)
            {
                if (_squares[x, y] is not { } piece) { empty++; continue; }
                if (empty > 0) text.Append(empty);
                empty = 0;
                text.Append(piece.Letter);
            }
            if (empty > 0) text.Append(empty);
            if (y > 0) text.Append('/');
        }
        return string.Create(CultureInfo.InvariantCulture,
            $"{text} {(Turn == PieceColor.White ? 'w' : 'b')} {(_castling.Length == 0 ? "-" : _castling)} {(_enPassant?.ToString() ?? "-")} {_halfMoves} {_fullMoves}");
    }

    /// <summary>The legal moves of the piece on <paramref name="position"/> when it is that side's turn.</summary>
    public Move[] Moves(Position position, bool allowAmbiguousCastle, bool generateSan)
    {
        if (_squares[position.X, position.Y] is not { } piece || piece.Color != Turn) return [];
        return Candidates(position, piece).Where(move =>
        {
            var after = Clone();
            after.Apply(move);
            return !after.KingAttacked(piece.Color);
        }).ToArray();
    }

    /// <summary>Plays a move given by <see cref="Moves"/>.</summary>
    public bool Move(Move move)
    {
        if (!Moves(move.OriginalPosition, false, false).Any(legal => legal.NewPosition == move.NewPosition
            && legal.Promotion?.Type == move.Promotion?.Type)) return false;
        Apply(move);
        return true;
    }

    private IEnumerable<Move> Candidates(Position from, Piece piece)
    {
        int x = from.X, y = from.Y;
        var type = piece.Type;
        if (type == PieceType.Pawn)
        {
            var forward = piece.Color == PieceColor.White ? 1 : -1;
            var home = piece.Color == PieceColor.White ? 1 : 6;
            var targets = new List<(int X, int Y, bool EnPassant)>();
            if (Empty(x, y + forward))
            {
                targets.Add((x, y + forward, false));
                if (y == home && Empty(x, y + 2 * forward)) targets.Add((x, y + 2 * forward, false));
            }
            foreach (var side in new[] { -1, 1 })
            {
                int tx = x + side, ty = y + forward;
                if (!Inside(tx, ty)) continue;
                if (_squares[tx, ty] is { } target && target.Color != piece.Color) targets.Add((tx, ty, false));
                else if (_enPassant == At(tx, ty)) targets.Add((tx, ty, true));
            }
            foreach (var (tx, ty, enPassant) in targets)
            {
                if (ty is 0 or 7)
                {
                    foreach (var promotion in new[] { PieceType.Queen, PieceType.Rook, PieceType.Bishop, PieceType.Knight })
                        yield return new(from, At(tx, ty), new Piece(piece.Color, promotion));
                }
                else yield return new(from, At(tx, ty), null, enPassant);
            }
            yield break;
        }
        var steps = type == PieceType.Knight ? KnightSteps : type == PieceType.Bishop ? BishopSteps
            : type == PieceType.Rook ? RookSteps : KingSteps;
        var slides = type == PieceType.Bishop || type == PieceType.Rook || type == PieceType.Queen;
        foreach (var (dx, dy) in steps)
        {
            for (int tx = x + dx, ty = y + dy; Inside(tx, ty); tx += dx, ty += dy)
            {
                if (_squares[tx, ty] is { } target)
                {
                    if (target.Color != piece.Color) yield return new(from, At(tx, ty));
                    break;
                }
                yield return new(from, At(tx, ty));
                if (!slides) break;
            }
        }
        if (type == PieceType.King)
        {
            var rank = piece.Color == PieceColor.White ? 0 : 7;
            var enemy = Opposite(piece.Color);
            if (x != 4 || y != rank || Attacked(4, rank, enemy)) yield break;
            var (king, queen) = piece.Color == PieceColor.White ? ('K', 'Q') : ('k', 'q');
            if (_castling.Contains(king) && Rook(7, rank, piece.Color) && Empty(5, rank) && Empty(6, rank)
                && !Attacked(5, rank, enemy) && !Attacked(6, rank, enemy))
                yield return new(from, At(6, rank));
            if (_castling.Contains(queen) && Rook(0, rank, piece.Color) && Empty(3, rank) && Empty(2, rank) && Empty(1, rank)
                && !Attacked(3, rank, enemy) && !Attacked(2, rank, enemy))
                yield return new(from, At(2, rank));
        }
    }

    private void Apply(Move move)
    {
        int fx = move.OriginalPosition.X, fy = move.OriginalPosition.Y, tx = move.NewPosition.X, ty = move.NewPosition.Y;
        var piece = _squares[fx, fy]!;
        var capture = _squares[tx, ty] is not null || move.IsEnPassant;
        if (move.IsEnPassant) _squares[tx, fy] = null;
        if (piece.Type == PieceType.King && Math.Abs(tx - fx) == 2)
        {
            var (rookFrom, rookTo) = tx == 6 ? (7, 5) : (0, 3);
            _squares[rookTo, ty] = _squares[rookFrom, ty];
            _squares[rookFrom, ty] = null;
        }
        _squares[tx, ty] = move.Promotion is { } promotion ? new Piece(piece.Color, promotion.Type) : piece;
        _squares[fx, fy] = null;
        if (piece.Type == PieceType.King) Forget(piece.Color == PieceColor.White ? "KQ" : "kq");
        foreach (var (x, y, right) in new[] { (0, 0, "Q"), (7, 0, "K"), (0, 7, "q"), (7, 7, "k") })
        {
            if ((fx == x && fy == y) || (tx == x && ty == y)) Forget(right);
        }
        _enPassant = piece.Type == PieceType.Pawn && Math.Abs(ty - fy) == 2 ? At(fx, (fy + ty) / 2) : null;
        _halfMoves = piece.Type == PieceType.Pawn || capture ? 0 : _halfMoves + 1;
        if (Turn == PieceColor.Black) _fullMoves++;
        Turn = Opposite(Turn);
    }

    private void Forget(string rights)
    {
        foreach (var right in rights) _castling = _castling.Replace(right.ToString(), string.Empty);
        if (_castling.Length == 0) _castling = "-";
    }

    private bool KingAttacked(PieceColor color)
    {
        for (var x = 0; x < 8; x++)
            for (var y = 0; y < 8; y++)
                if (_squares[x, y] is { } piece && piece.Type == PieceType.King && piece.Color == color)
                    return Attacked(x, y, Opposite(color));
        return false;
    }

    private bool Attacked(int x, int y, PieceColor by)
    {
        var pawnRank = y - (by == PieceColor.White ? 1 : -1);
        if (Is(x - 1, pawnRank, by, PieceType.Pawn) || Is(x + 1, pawnRank, by, PieceType.Pawn)) return true;
        if (KnightSteps.Any(step => Is(x + step.X, y + step.Y, by, PieceType.Knight))) return true;
        if (KingSteps.Any(step => Is(x + step.X, y + step.Y, by, PieceType.King))) return true;
        return Slides(RookSteps, PieceType.Rook) || Slides(BishopSteps, PieceType.Bishop);

        bool Slides((int X, int Y)[] steps, PieceType type)
        {
            foreach (var (dx, dy) in steps)
            {
                for (int tx = x + dx, ty = y + dy; Inside(tx, ty); tx += dx, ty += dy)
                {
                    if (_squares[tx, ty] is not { } piece) continue;
                    if (piece.Color == by && (piece.Type == type || piece.Type == PieceType.Queen)) return true;
                    break;
                }
            }
            return false;
        }
    }

    private ChessBoard Clone()
    {
        var copy = (ChessBoard)MemberwiseClone();
        copy._squares = (Piece?[,])_squares.Clone();
        return copy;
    }

    private bool Is(int x, int y, PieceColor color, PieceType type) =>
        Inside(x, y) && _squares[x, y] is { } piece && piece.Color == color && piece.Type == type;
    private bool Rook(int x, int y, PieceColor color) => Is(x, y, color, PieceType.Rook);
    private bool Empty(int x, int y) => Inside(x, y) && _squares[x, y] is null;
    private static bool Inside(int x, int y) => x is >= 0 and < 8 && y is >= 0 and < 8;
    private static Position At(int x, int y) => new((short)x, (short)y);
    private static PieceColor Opposite(PieceColor color) => color == PieceColor.White ? PieceColor.Black : PieceColor.White;
}
