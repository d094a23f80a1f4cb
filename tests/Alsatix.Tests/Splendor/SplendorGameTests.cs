using Alsatix.Contracts;
using Alsatix.Splendor;

namespace Alsatix.Tests.Splendor;

public class SplendorGameTests
{
    static SplendorPlayerView Seat(int index) => new(new Guid(index, 0, 0, new byte[8]), index, index != 0, true, false);

    // The bot loop of SplendorGameViewModel.RunLocalBots on every seat, resuming from each save.
    [Fact]
    public void BotsPlayToAWinner()
    {
        var game = new SplendorGame(3, new byte[32]);
        var seats = Enumerable.Range(0, 3).Select(Seat).ToArray();
        for (int step = 0; !game.Completed && step < 2000; step++)
        {
            Assert.True(game.Play(SplendorBot.Choose(game.Observe(Guid.Empty, Guid.Empty, seats, game.CurrentPlayer))).Accepted);
            game = SplendorGame.Restore(game.Save());
        }
        Assert.True(game.Completed);
        int best = Enumerable.Range(0, 3).Max(game.Points);
        Assert.True(best >= 15);
        Assert.NotEmpty(game.Winners);
        Assert.All(game.Winners, w => Assert.Equal(best, game.Points(w)));
    }

    [Fact]
    public void RefusesTakingFourColours()
    {
        var game = new SplendorGame(2, new byte[32]);
        int seat = game.CurrentPlayer;
        Assert.False(game.Play(new(SplendorMoveKind.Take, Tokens: [1, 1, 1, 1, 0, 0])).Accepted);
        Assert.Equal(seat, game.CurrentPlayer);
        Assert.Equal(new[] { 4, 4, 4, 4, 4, 5 }, game.Save().Bank);
    }

    [Fact]
    public void EveryCatalogIdNamesItsOwnCard()
    {
        var cards = SplendorCatalog.AllCards;
        Assert.Equal(Enumerable.Range(0, 90), cards.Select(c => c.Id));
        Assert.Equal(90, cards.Select(c => (c.Level, c.Bonus, c.Points, string.Join(',', c.Cost))).Distinct().Count());
        Assert.Equal(new[] { 40, 30, 20 }, cards.GroupBy(c => c.Level).Select(g => g.Count()));
    }
}
