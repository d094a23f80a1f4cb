using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Investigation;

namespace Alsatix.Tests.Investigation;

public class InvestigationGameTests
{
    static readonly byte[] Seed = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

    static InvestigationView View(InvestigationGame game, Guid viewer)
    {
        var players = Enumerable.Range(0, game.PlayerCount).Select(seat => game.Project(new InvestigationPlayerView(
            seat == 0 ? viewer : new Guid(seat, 0, 0, new byte[8]), seat, seat != 0, true, game.IsOut(seat)))).ToArray();
        var status = game.Finished ? "finished" : game.IsAccusing ? "accusing" : "playing";
        return game.View(Guid.Empty, status, viewer, 0, players, null, null, null, []);
    }

    [Fact]
    public void BotsOnEverySeatFinishWithAWinner()
    {
        var game = InvestigationGame.Restore(new InvestigationGame(4, Seed, OnlineInvestigationRules.Version).Save());
        var viewer = Guid.NewGuid();
        for (var moves = 0; !game.Finished && moves < 2000; moves++)
        {
            var seat = game.IsAccusing ? Enumerable.Range(0, game.PlayerCount).First(p => !game.HasAccused(p)) : game.CurrentPlayer;
            var result = game.Play(seat, InvestigationBot.Choose(game, seat));
            Assert.True(result.Accepted, result.Reason);
            game = InvestigationGame.Restore(game.Save());
            View(game, viewer);
        }
        Assert.True(game.Finished);
        var view = View(game, viewer);
        Assert.NotEmpty(view.Winners);
        Assert.Equal(game.Case.Culprit, view.Truth.Culprit);
    }

    [Fact]
    public void MoveOutOfTurnIsRefusedAndChangesNothing()
    {
        var game = new InvestigationGame(2, Seed);
        var before = JsonSerializer.Serialize(game.Save());
        var result = game.Play(1, new InvestigationMove(InvestigationMoveKind.Investigate, InvestigationDeck.Scene));
        Assert.Equal((false, "NotYourTurn"), (result.Accepted, result.Reason));
        Assert.Equal(before, JsonSerializer.Serialize(game.Save()));
    }

    [Theory]
    [InlineData(InvestigationFactKind.At, InvestigationDeck.Where)]
    [InlineData(InvestigationFactKind.Apart, InvestigationDeck.Where)]
    [InlineData(InvestigationFactKind.Trait, InvestigationDeck.Scene)]
    [InlineData(InvestigationFactKind.NotMethod, InvestigationDeck.Scene)]
    [InlineData(InvestigationFactKind.MotiveNot, InvestigationDeck.Motive)]
    [InlineData(InvestigationFactKind.MotiveSecret, InvestigationDeck.Motive)]
    public void FactsSortIntoTheirDecks(InvestigationFactKind kind, InvestigationDeck deck)
        => Assert.Equal(deck, new InvestigationFact(kind).Deck);

    [Fact]
    public void LastActionEnumsRoundTripByName()
    {
        var action = new InvestigationLastActionView(1, "tool", 0, Deck: InvestigationDeck.Scene, Tool: InvestigationToolKind.Search, Event: InvestigationEventKind.Blackout);
        var json = JsonSerializer.Serialize(action);
        Assert.Contains("\"Scene\"", json);
        Assert.Equal(action, JsonSerializer.Deserialize<InvestigationLastActionView>(json));
        var empty = new InvestigationLastActionView(2, "resign", 1);
        Assert.Equal(empty, JsonSerializer.Deserialize<InvestigationLastActionView>(JsonSerializer.Serialize(empty)));
    }
}
