using Alsatix.Contracts;
using Alsatix.Estimation;

namespace Alsatix.Tests.Estimation;

public class EstimationGameTests
{
    static readonly byte[] Seed = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

    [Fact]
    public void BotsOnEverySeatFinishWithAWinner()
    {
        var game = new EstimationGame(Seed);
        for (var moves = 0; game.Winner is null && moves < 1000; moves++)
        {
            game = EstimationGame.Restore(game.Save());
            if (game.RoundOver) game.StartNextRound();
            else Assert.True(game.Play(EstimationBot.Choose(game)).Accepted);
        }
        Assert.Equal(4, game.Round);
        Assert.NotNull(game.Winner);
        Assert.Equal(Enumerable.Range(0, 4).Max(game.Score), game.Score(game.Winner!.Value));
    }

    [Fact]
    public void CardPlayedWhileCallingIsRefused()
    {
        var game = new EstimationGame(Seed);
        var refused = game.Play(EstimationMove.Card(game.HandIds(game.CurrentPlayer)[0]));
        Assert.False(refused.Accepted);
        Assert.Equal(EstimationGame.Calling, game.Phase);
    }
}
