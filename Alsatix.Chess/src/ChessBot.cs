using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Alsatix.Chess;

/// <summary>Training opponent: mates when it can, else takes the most material, else plays a seeded random legal move.</summary>
public sealed class ChessBot : IChessOpponent
{
    private readonly byte[] _seed;
    private long _counter;

    public ChessBot(byte[]? seed = null)
    {
        seed ??= RandomNumberGenerator.GetBytes(32);
        if (seed.Length != 32) throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
        _seed = seed;
    }

    public Task<ChessMove> ChooseAsync(ChessSearchPosition position, CancellationToken cancellationToken) =>
        Task.Run(() => Choose(position, cancellationToken), cancellationToken);

    private ChessMove Choose(ChessSearchPosition position, CancellationToken cancellationToken)
    {
        var board = ChessRules.Load(position.Fen);
        var moves = ChessRules.LegalMoves(board);
        if (moves.Count == 0) throw new InvalidOperationException("No legal move.");
        var scored = moves.Select(move =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            var after = ChessRules.Load(position.Fen);
            after.Move(move);
            var mates = ChessRules.Outcome(after, 1).Ending == ChessEnding.Checkmate;
            var taken = board[move.NewPosition.X, move.NewPosition.Y] is { } piece ? Value(ChessRules.Piece(piece).Kind) : 0;
            var promoted = move.Promotion is { } promotion ? Value(ChessRules.Piece(promotion).Kind) : 0;
            return (Move: move, Score: mates ? 100 : taken + promoted);
        }).ToList();
        var best = scored.Max(item => item.Score);
        var candidates = scored.Where(item => item.Score == best).ToList();
        return ChessRules.Move(candidates[NextRandom(candidates.Count)].Move);
    }

    private static int Value(ChessPieceKind kind) => kind switch
    {
        ChessPieceKind.Pawn => 1,
        ChessPieceKind.Knight or ChessPieceKind.Bishop => 3,
        ChessPieceKind.Rook => 5,
        ChessPieceKind.Queen => 9,
        _ => 0,
    };

    private int NextRandom(int bound)
    {
        Span<byte> nonce = stackalloc byte[sizeof(long)];
        var ceiling = uint.MaxValue - (uint.MaxValue % (uint)bound);
        uint value;
        do
        {
            BinaryPrimitives.WriteInt64LittleEndian(nonce, Interlocked.Increment(ref _counter));
            value = BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(_seed, nonce));
        } while (value >= ceiling);
        return (int)(value % (uint)bound);
    }
}
