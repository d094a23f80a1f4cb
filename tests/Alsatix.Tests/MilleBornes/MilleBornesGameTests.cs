using Alsatix.Contracts;
using Alsatix.MilleBornes;

namespace Alsatix.Tests.MilleBornes;

public class MilleBornesGameTests
{
    static readonly byte[] Seed = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

    static MilleBornesView View(MilleBornesGame game, int seat)
    {
        var players = Enumerable.Range(0, game.PlayerCount)
            .Select(i => new MilleBornesPlayerView(new Guid(i + 1, 0, 0, new byte[8]), i, true, true, game.Withdrawn(i))).ToArray();
        return game.Observe(Guid.Empty, players[seat].ParticipantId, players, seat);
    }

    [Theory]
    [InlineData(3, "mille-bornes-v1")]
    [InlineData(4, "mille-bornes-teams-2000-counterflow-v2")]
    public void BotsOnEverySeatFinishWithAWinner(int players, string rules)
    {
        var game = new MilleBornesGame(players, Seed, rules);
        for (var moves = 0; !game.Completed && moves < 5000; moves++)
        {
            var driver = game.Phase == "Reaction" ? game.Responders().First(p => !game.Reaction!.Passed.Contains(p)) : game.CurrentPlayer;
            Assert.True(game.Apply(driver, MilleBornesBot.Choose(View(game, driver))).Accepted);
        }
        Assert.True(game.Completed);
        Assert.NotEmpty(game.Winners);
        Assert.True(game.Board(game.Winners[0]).Distance > 0);
    }

    [Fact]
    public void MileageBeforeRollIsRefused()
    {
        var game = new MilleBornesGame(2, Seed);
        var seat = game.CurrentPlayer;
        var draw = new MilleBornesAction(MilleBornesActionKind.Draw);
        Assert.Equal("NotYourTurn", game.Apply(1 - seat, draw).Error);
        Assert.True(game.Apply(seat, draw).Accepted);
        var mileage = game.Hand(seat).First(c => c.Distance > 0);
        var refused = game.Apply(seat, new MilleBornesAction(MilleBornesActionKind.Play, new MilleBornesPlay(mileage.Id)));
        Assert.Equal((false, "NeedsRoll"), (refused.Accepted, refused.Error));
        Assert.Contains(game.Hand(seat), c => c.Id == mileage.Id);
    }
}
