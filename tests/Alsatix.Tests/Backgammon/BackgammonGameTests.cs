using Alsatix.Backgammon;
using Alsatix.Contracts;

namespace Alsatix.Tests.Backgammon;

public class BackgammonGameTests
{
    // The bot loop of BackgammonViewModel.RunBotAsync on both seats.
    [Theory]
    [InlineData(BackgammonRules.Version)]
    [InlineData(BackgammonRules.MahbusaVersion)]
    [InlineData(BackgammonRules.ThirtyOneVersion)]
    public void BotsPlayToAWinner(string rules)
    {
        var game = new BackgammonGame(new byte[32], rules);
        for (var step = 0; game.Winner is null && step < 5000; step++)
            Assert.True(game.RemainingDice.Length == 0 ? game.Roll().Accepted : game.Move(BackgammonGame.Restore(game.Save()).ChooseBotMove()).Accepted);
        Assert.NotNull(game.Winner);
        Assert.True(game.WinPoints > 0);
    }

    [Fact]
    public void RefusesAMoveOffTheBoardBeforeHome()
    {
        var game = new BackgammonGame(new byte[32]);
        game.Roll();
        var points = game.Points.ToArray();
        Assert.False(game.Move(new(BackgammonGame.StartPoint(game.CurrentPlayer), 25, game.RemainingDice[0])).Accepted);
        Assert.Equal(points, game.Points);
    }

    [Fact]
    public void ResigningGivesTheOtherSideTheGame()
    {
        var game = new BackgammonGame(new byte[32]);
        Assert.True(game.Resign(0));
        Assert.Equal(1, game.Winner);
        Assert.False(game.Resign(1));
        Assert.False(game.Roll().Accepted);
        Assert.Equal(1, BackgammonGame.Restore(game.Save()).Winner);
    }
}
