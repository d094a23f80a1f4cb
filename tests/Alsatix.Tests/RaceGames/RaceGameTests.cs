using Alsatix.RaceGames;

namespace Alsatix.Tests.RaceGames;

public class RaceGameTests
{
    sealed class Dice(params int[] rolls) : IRaceDie
    {
        readonly Random _random = new(7);
        int _next;
        public int Roll() => _next < rolls.Length ? rolls[_next++] : _random.Next(1, 7);
    }

    // The settings RaceGameViewModel.CreateGame uses; the bots' loop of ExecuteBotTurnsAsync on every seat.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BotsPlayLudoToAWinner(bool seatedColours)
    {
        var game = new LudoGame(4, new Dice(), false, true, true, true, true, true, true, true, seatedColours);
        var colourChoices = 0;
        for (var step = 0; game.Winner is null && step < 20000; step++)
        {
            if (game.AwaitingColourChoice) { Assert.True(game.ChooseColour(RaceBot.ChooseColour(game)).Accepted); colourChoices++; continue; }
            if (!game.AwaitingMove) Assert.True(game.RollAndMoveOnlyChoice(false, 6).Accepted);
            if (game.AwaitingMove) Assert.True(game.MoveAndMoveOnlyChoices(RaceBot.ChooseToken(game)).Accepted);
        }
        Assert.NotNull(game.Winner);
        Assert.All(game.Tokens.Where(t => t.Player == game.Winner), t => Assert.Equal(LudoGame.Home, t.Progress));
        Assert.Equal(seatedColours ? 0 : 1, colourChoices);
    }

    [Fact]
    public void LudoRefusesAPieceTheDieCannotMove()
    {
        var game = new LudoGame(2, new Dice(6, 3));
        game.Roll();
        game.Move(0);
        game.Roll();
        Assert.Equal([0], game.LegalTokens);
        Assert.False(game.Move(1).Accepted);
        Assert.True(game.AwaitingMove);
    }

    [Fact]
    public void TeamLudoCapturesTheOpponentButNotThePartner()
    {
        var saved = new LudoGame(4, new Dice(), true).Save();
        int[] start = [28, 17, 4];
        var game = RaceGame.Restore(saved with
        {
            DieValue = 2, AwaitingMove = true,
            Tokens = saved.Tokens.Select(t => t.Number == 0 && t.Player < 3 ? t with { Progress = start[t.Player] } : t).ToArray()
        });
        Assert.Equal(1, game.Move(0).Captured);
        Assert.Equal([30, -1, 4], game.Tokens.Where(t => t.Number == 0 && t.Player < 3).Select(t => t.Progress));
    }

    [Fact]
    public void BotsPlaySnakesToAWinnerAndPiecesDoNotMoveByHand()
    {
        var game = new SnakesGame(4, new Dice(), 4);
        Assert.False(game.Move(0).Accepted);
        for (var step = 0; game.Winner is null && step < 20000; step++) Assert.True(RaceBot.Step(game).Accepted);
        Assert.Equal(100, game.Tokens[game.Winner!.Value].Progress);
    }

    [Fact]
    public void ResigningLeavesTheLastSeatTheWinner()
    {
        var game = new LudoGame(3, new Dice());
        Assert.True(game.Resign(0));
        Assert.Equal(1, game.CurrentPlayer);
        Assert.True(game.Resign(2));
        Assert.Equal(1, game.Winner);
        Assert.False(game.Resign(1));
    }
}
