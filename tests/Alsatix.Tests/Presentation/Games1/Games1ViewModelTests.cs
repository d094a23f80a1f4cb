using Alsatix.Chess;
using Alsatix.Contracts;
using Alsatix.Domino;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Splendor;

namespace Alsatix.Tests.Presentation.Games1;

// Each offline game driven through its view model as its page drives it: the human's legal moves, the bots' answers.
public class Games1ViewModelTests
{
    sealed class Dialogs : IUserDialogs
    {
        public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel) => Task.FromResult(true);
        public Task<string?> ChooseAsync(string title, string cancel, params string[] choices) => Task.FromResult<string?>(choices[0]);
        public Task AlertAsync(string title, string message, string close) => Task.CompletedTask;
    }

    static async Task Until(Func<bool> done, int seconds = 20)
    {
        for (var waited = 0; !done() && waited < seconds * 1000; waited += 20) await Task.Delay(20);
        Assert.True(done());
    }

    [Fact]
    public async Task ChessPracticePlaysAgainstTheBotToAnEnd()
    {
        var session = new ChessTrainingSession(new byte[32]);
        var model = new ChessViewModel(new Dialogs(), session);
        await model.ActivateAsync();
        var random = new Random(1);
        while (!model.Completed)
        {
            var moves = session.Game.LegalMoves();
            var move = moves[random.Next(moves.Count)];
            var plies = session.Game.History.Count;
            await model.SelectAsync(move.From);
            Assert.True(model.Squares[move.To].LegalDestination);
            await model.SelectAsync(move.To);
            await Until(() => session.CanPlay || model.Completed);
            Assert.Equal(move.To, session.Game.History[plies].Move.To);
            Assert.True(model.Completed || session.Game.History.Count == plies + 2);
        }
        Assert.NotNull(model.Result);
    }

    [Fact]
    public async Task SplendorTurnIsAnsweredByTheBotThenSavedAndResumed()
    {
        SplendorSavedState? saved = null;
        var model = new SplendorGameViewModel(2, new Dialogs(), action => action());
        model.LocalSaved += state => saved = state;
        model.Enter();
        await Until(() => model.CanPlay, 10);
        var bot = model.View.Players[1].Tokens!.ToArray();
        foreach (var colour in new[] { 0, 1, 2 }) await model.PressGemAsync(colour);
        Assert.Equal([1, 1, 1, 0, 0, 0], model.View.Players[0].Tokens!);
        await Until(() => model.View.LastAction?.Player == 1 && model.CanPlay && saved?.CurrentPlayer == 0, 10);
        Assert.NotEqual(bot, model.View.Players[1].Tokens!);
        model.Leave();
        var resumed = new SplendorGameViewModel(2, new Dialogs(), action => action(), saved!);
        Assert.Equal(model.View.Bank, resumed.View.Bank);
        Assert.Equal(model.View.Market.Select(card => card.Id), resumed.View.Market.Select(card => card.Id));
        Assert.Equal(model.View.Players[1].Tokens, resumed.View.Players[1].Tokens);
        resumed.Enter();
        Assert.True(resumed.CanPlay);
    }

    [Fact]
    public async Task DominoPracticePlaysAgainstTheBotToTheEndOfTheMatch()
    {
        var model = new DominoViewModel(new Dialogs(), secretFactory: () => new byte[32]);
        var alerts = new List<string>();
        var cues = new HashSet<DominoCue>();
        var described = false;
        model.AlertRequested += alerts.Add;
        model.PlayDominoAsync = (step, _) => { cues.Add(step.Cue); return Task.CompletedTask; };
        model.Activate();
        for (var step = 0; !model.Completed && step < 3000; step++)
        {
            await model.DrawContinuationTask;
            var view = model.View;
            if (model.CanPlay && view.Hand.FirstOrDefault(tile => DominoTable.LegalEnds(view.Board, tile, view.RulesVersion).Count > 0) is { } tile)
            {
                await model.ActivateTileAsync(tile.Id);
                if (model.SelectedTileId == tile.Id) await model.PlayAsync(model.PlayChoices[0].End);
            }
            else if (model.CanDraw) await model.DrawCommand.ExecuteAsync();
            else if (model.CanPass) await model.PassCommand.ExecuteAsync();
            else if (model.CanReady) await model.ReadyCommand.ExecuteAsync();
            Assert.Empty(alerts);
            described |= model.OpponentActionText.Length > 0;
        }
        Assert.True(model.Completed);
        Assert.Equal(DominoStatus.Completed, model.View.Status);
        Assert.Contains(model.View.Players, player => player.Score >= DominoRules.EliminationScore);
        Assert.True(described);
        Assert.Superset(new HashSet<DominoCue> { DominoCue.Deal, DominoCue.Play, DominoCue.OwnTurn }, cues);
    }
}
