// Stand-in for the chess-rules library that Alsatix.Chess uses (namespace Chess): only the members its callers use.
namespace Chess;

public enum PieceColor
{
    White,
    Black
}

public enum AutoEndgameRules
{
    None
}

public sealed class PieceType
{
    public static readonly PieceType Pawn = new(1, 'p');
    public static readonly PieceType Rook = new(2, 'r');
    public static readonly PieceType Knight = new(3, 'n');
    public static readonly PieceType Bishop = new(4, 'b');
    public static readonly PieceType Queen = new(5, 'q');
    public static readonly PieceType King = new(6, 'k');
    private static readonly PieceType[] All = [Pawn, Rook, Knight, Bishop, Queen, King];

    private PieceType(int value, char letter)
    {
        Value = value;
        Letter = letter;
    }

    public int Value { get; }
    internal char Letter { get; }

    internal static PieceType FromLetter(char letter) =>
        All.First(type => type.Letter == char.ToLowerInvariant(letter));
}

public sealed class Piece(PieceColor color, PieceType type)
{
    public PieceColor Color { get; } = color;
    public PieceType Type { get; } = type;
    internal char Letter => Color == PieceColor.White ? char.ToUpperInvariant(Type.Letter) : Type.Letter;
}

/// <summary>A square: X is the file (0 = a), Y the rank (0 = 1).</summary>
public readonly record struct Position(short X, short Y)
{
    public override string ToString() => $"{(char)('a' + X)}{Y + 1}";
}

public sealed class Move(Position originalPosition, Position newPosition, Piece? promotion = null, bool isEnPassant = false)
{
    public Position OriginalPosition { get; } = originalPosition;
    public Position NewPosition { get; } = newPosition;
    public Piece? Promotion { get; } = promotion;
    public bool IsEnPassant { get; } = isEnPassant;
}
