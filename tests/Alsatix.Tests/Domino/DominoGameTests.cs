using Alsatix.Contracts;
using Alsatix.Domino;

namespace Alsatix.Tests.Domino;

public class DominoGameTests
{
    static readonly Guid Me = new(1, 0, 0, new byte[8]);

    // DominoViewModel's practice table: seat 0 draws by hand, the bot picks its every move, rounds restart on Ready.
    static DominoState Start(string rules) => DominoEngine.Apply(DominoEngine.Create(new Guid(9, 0, 0, new byte[8]),
        [new(Me, 0, false, true), new(new Guid(2, 0, 0, new byte[8]), 1, true)], new byte[32], rules), Me, new(DominoActionKind.Ready));

    [Theory]
    [InlineData(DominoRules.Version)]
    [InlineData(DominoRules.AllFivesVersion)]
    public void BotsPlayToAWinner(string rules)
    {
        var state = Start(rules);
        for (int step = 0; !DominoEngine.IsCompleted(state) && step < 2000; step++)
            state = DominoEngine.Apply(state, Me, state.Status == "roundEnded" ? new(DominoActionKind.Ready) : DominoBot.Choose(DominoEngine.View(state, Me)));
        Assert.Equal("completed", state.Status);
        var winner = state.Players.Single(p => p.ParticipantId == state.WinnerId);
        var loser = state.Players.Single(p => p != winner);
        if (DominoRules.IsAllFives(rules)) Assert.True(winner.Score >= DominoRules.TargetScore && winner.Score > loser.Score);
        else Assert.True(winner.Score < DominoRules.EliminationScore && loser.Eliminated && loser.Score >= DominoRules.EliminationScore);
    }

    [Fact]
    public void RefusesAPassWhileATileFits()
    {
        var state = Start(DominoRules.Version);
        Assert.Equal(Me, state.TurnPlayerId);
        Assert.Equal("MoveAvailable", Assert.Throws<DominoRuleException>(() => DominoEngine.Apply(state, Me, new(DominoActionKind.Pass))).ErrorCode);
    }
}
