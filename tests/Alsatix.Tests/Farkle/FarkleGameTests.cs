using Alsatix.Contracts;
using Alsatix.Farkle;

namespace Alsatix.Tests.Farkle;

public class FarkleGameTests
{
    static readonly byte[] Seed = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

    static FarkleView View(FarkleGame game) => game.Observe(Guid.Empty, Guid.Empty,
        Enumerable.Range(0, game.PlayerCount).Select(seat => new FarklePlayerView(new Guid(seat + 1, 0, 0, new byte[8]), seat, true, true, false)).ToArray(),
        game.CurrentPlayer);

    [Theory]
    [InlineData(OnlineFarkleRules.Version)]
    [InlineData(OnlineFarkleRules.RevealVersion)]
    public void BotsOnEverySeatFinishWithAWinner(string rules)
    {
        var game = new FarkleGame(3, Seed, rules);
        var banked = new int[3];
        for (var moves = 0; !game.Completed && moves < 5000; moves++)
        {
            game.RevealAll();
            var result = game.Play(FarkleBot.Choose(View(game)));
            Assert.True(result.Accepted);
            if (result.Play!.Kind == FarkleMoveKind.Bank) banked[result.Player] += result.Points;
            game = FarkleGame.Restore(game.Save());
        }
        var view = View(game);
        Assert.True(game.Completed);
        Assert.All(view.Players, p => Assert.Equal(banked[p.SeatIndex], p.Points));
        Assert.All(view.Players, p => Assert.Equal(p.SeatIndex == view.Winner, p.Points >= view.Target));
        Assert.Empty(view.LegalPlays);
    }

    [Fact]
    public void BankingBeforeRollingIsRefused()
    {
        var game = new FarkleGame(2, Seed);
        Assert.False(game.Play(new FarkleMove(FarkleMoveKind.Bank)).Accepted);
        Assert.Equal([new FarkleMove(FarkleMoveKind.Roll)], View(game).LegalPlays);
    }

    [Theory]
    [InlineData("select", new[] { 2, 3, 4, 6, 6, 1 }, 0, true)]
    [InlineData("select", new[] { 2, 3, 4, 6, 6, 2 }, 0, false)]
    [InlineData("decision", new[] { 5, 5, 5, 2, 3, 4 }, 7, true)]
    [InlineData("decision", new[] { 2, 2, 3, 4, 6, 6 }, 3, false)]
    public void RestoreAcceptsOnlyScoringDice(string phase, int[] dice, int held, bool valid)
    {
        var state = new FarkleGame(2, Seed).Save() with { Phase = phase, Dice = dice, HeldMask = held, TurnPoints = held == 0 ? 0 : 50, RollNumber = 1 };
        if (valid) FarkleGame.Restore(state);
        else Assert.Throws<ArgumentException>(() => FarkleGame.Restore(state));
    }
}
