using Alsatix.Contracts;
using Alsatix.Scopa;

namespace Alsatix.Tests.Scopa;

public class ScopaGameTests
{
    static readonly byte[] Seed = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

    [Theory]
    [InlineData(2)]
    [InlineData(4)]
    public void BotsOnEverySeatFinishWithAWinner(int players)
    {
        var game = new ScopaGame(players, Seed);
        for (var moves = 0; game.Winner is null && moves < 5000; moves++)
        {
            if (game.RoundOver) game.StartNextRound();
            else Assert.True(game.Play(ScopaBot.Choose(game)).Accepted);
            game = ScopaGame.Restore(game.Save());
        }
        var winner = game.Side(game.Winner!.Value);
        var sides = Enumerable.Range(0, game.SideCount).ToArray();
        Assert.All(sides, side => Assert.Equal(game.Score(side), game.LastRound!.Sides.Single(s => s.Side == side).Total));
        Assert.True(game.Score(winner) >= OnlineScopaRules.TargetPoints);
        Assert.All(sides.Where(side => side != winner), side => Assert.True(game.Score(winner) - game.Score(side) >= OnlineScopaRules.MinimumLead));
        Assert.Empty(game.LegalPlays());
    }

    [Fact]
    public void DroppingACardThatCanCaptureIsRefused()
    {
        var game = new ScopaGame(2, Seed);
        ScopaPlay? capture;
        while ((capture = game.LegalPlays().FirstOrDefault(p => p.Capture != 0)) is null)
            game.Play(ScopaBot.Choose(game));
        var seat = game.CurrentPlayer;
        var refused = game.Play(capture with { Capture = 0 });
        Assert.False(refused.Accepted);
        Assert.Equal(seat, game.CurrentPlayer);
        Assert.Contains(game.Hand(seat), card => card.Id == capture.CardId);
    }
}
