using Alsatix.Contracts;
using Alsatix.Jackaroo;

namespace Alsatix.Tests.Jackaroo;

public class JackarooGameTests
{
    static readonly byte[] Seed = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

    [Theory]
    [InlineData(OnlineJackarooRules.BasicQuickVersion)]
    [InlineData(OnlineJackarooRules.DuelVersion)]
    public void BotsOnEverySeatFinishWithAWinner(string rules)
    {
        var game = new JackarooGame(rules, Seed);
        for (var moves = 0; game.WinnerTeam is null && moves < 5000; moves++)
            Assert.True(game.Play(JackarooBot.Choose(game)).Accepted);
        Assert.NotNull(game.WinnerTeam);
        Assert.Empty(game.LegalPlays());
    }

    [Fact]
    public void EnteringWithoutAnAceOrKingIsRefused()
    {
        var game = new JackarooGame(OnlineJackarooRules.BasicVersion, Seed);
        var card = game.Hand(game.CurrentPlayer).First(c => c.Rank is not (1 or 13));
        var refused = game.Play(new JackarooPlay(card.Id, JackarooPlayKind.Enter, game.CurrentPlayer * 4));
        Assert.False(refused.Accepted);
        Assert.Equal(0, game.ActionCount);
    }
}
