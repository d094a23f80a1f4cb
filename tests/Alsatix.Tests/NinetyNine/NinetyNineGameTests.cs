using Alsatix.Contracts;
using Alsatix.NinetyNine;

namespace Alsatix.Tests.NinetyNine;

public class NinetyNineGameTests
{
    static readonly byte[] Seed = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

    [Fact]
    public void BotsOnEverySeatFinishWithAWinner()
    {
        var game = new NinetyNineGame(3, Seed);
        var lost = new int[3];
        for (var moves = 0; game.Winner is null && moves < 5000; moves++)
        {
            var result = game.Play(NinetyNineBot.Choose(game));
            Assert.True(result.Accepted);
            for (var seat = 0; seat < 3; seat++) lost[seat] += result.Losses![seat];
            game = NinetyNineGame.Restore(game.Save());
        }
        var winner = game.Winner!.Value;
        Assert.All(Enumerable.Range(0, 3), seat => Assert.Equal(seat == winner ? 10 - lost[seat] : 0, game.Lives(seat)));
        Assert.True(game.Lives(winner) > 0);
        Assert.Empty(game.LegalPlays());
    }

    [Fact]
    public void PlayingAnotherSeatsCardIsRefused()
    {
        var game = new NinetyNineGame(2, Seed);
        var other = game.Hand(1 - game.CurrentPlayer)[0];
        var refused = game.Play(new NinetyNinePlay(other.Id));
        Assert.False(refused.Accepted);
        Assert.Equal(0, game.Total);
        Assert.Contains(other, game.Hand(1 - game.CurrentPlayer));
    }
}
