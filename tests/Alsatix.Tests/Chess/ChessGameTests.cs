using Alsatix.Chess;

namespace Alsatix.Tests.Chess;

public class ChessGameTests
{
    // The view model's loop: the human's move through ChessTrainingSession.Play, then RunBotAsync's PlayBotTurnAsync.
    [Fact]
    public async Task TrainingGameFromASeedEndsWithAResult()
    {
        using var session = new ChessTrainingSession(new byte[32]);
        var human = new ChessBot(Enumerable.Repeat((byte)7, 32).ToArray());
        session.Reset(ChessTrainingMode.HumanBlack);
        session.Resume();
        for (var ply = 0; !session.Game.Outcome.IsFinished && ply < 3000; ply++)
        {
            var legal = session.Game.LegalMoves();
            var result = session.IsBotTurn ? await session.PlayBotTurnAsync()
                : session.Play(await human.ChooseAsync(session.Game.SearchPosition(), CancellationToken.None));
            Assert.True(result!.Accepted);
            if (result.Ply is { } played) Assert.Contains(played.Move, legal);
        }
        Assert.True(session.Game.Outcome.IsFinished);
        Assert.Equal("GameFinished", session.Play(session.Game.LegalMoves().FirstOrDefault() ?? new("a2", "a3")).Error);
    }

    [Theory]
    [InlineData("e2e5")]
    [InlineData("e2e4 f7f5 d1h5 a7a6")] // leaves the king in check
    public void RefusesAnIllegalMove(string moves)
    {
        var game = Play(moves[..Math.Max(0, moves.LastIndexOf(' '))]);
        var fen = game.Fen;
        Assert.Equal("IllegalMove", game.Play(game.Turn, Move(moves[(moves.LastIndexOf(' ') + 1)..])).Error);
        Assert.Equal(fen, game.Fen);
    }

    [Theory]
    [InlineData("f2f3 e7e5 g2g4 d8h4", ChessEnding.Checkmate)]
    [InlineData("e2e3 a7a5 d1h5 a8a6 h5a5 h7h5 h2h4 a6h6 a5c7 f7f6 c7d7 e8f7 d7b7 d8d3 b7b8 d3h7 b8c8 f7g6 c8e6", ChessEnding.Stalemate)]
    public void RecognisesCheckmateAndStalemate(string moves, ChessEnding ending)
    {
        var game = Play(moves);
        Assert.Equal(new ChessOutcome(ending, ending == ChessEnding.Checkmate ? ChessSide.Black : null), game.Outcome);
        Assert.Empty(game.LegalMoves());
    }

    [Theory]
    [InlineData("e2e4 e7e5 g1f3 b8c6 f1c4 f8c5 e1g1", "f1", ChessPieceKind.Rook, true, false)]
    [InlineData("e2e4 a7a6 e4e5 d7d5 e5d6", "d5", null, false, true)]
    [InlineData("h2h4 g7g5 h4g5 h7h6 g5h6 f8g7 h6g7 g8f6 g7h8q", "h8", ChessPieceKind.Queen, false, false)]
    public void PlaysCastlingEnPassantAndPromotion(string moves, string square, ChessPieceKind? kind, bool castling, bool enPassant)
    {
        var game = Play(moves);
        var ply = game.History[^1];
        Assert.Equal(kind, game.PieceAt(square)?.Kind);
        Assert.Equal((castling, enPassant), (ply.IsCastling, ply.IsEnPassant));
    }

    private static ChessGame Play(string moves)
    {
        var game = new ChessGame();
        foreach (var move in moves.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            Assert.True(game.Play(game.Turn, Move(move)).Accepted, move);
        return game;
    }

    private static ChessMove Move(string text) => new(text[..2], text[2..4], text.Length > 4 ? ChessPieceKind.Queen : null);
}
