using Alsatix.Contracts;
using Alsatix.Estimation;
using Alsatix.MilleBornes;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;

namespace Alsatix.Tests.Presentation.Games2;

// Each offline game driven through its view model as its page drives it: the human's legal moves, the bots' answers.
public class Games2ViewModelTests
{
    sealed class Dialogs : IUserDialogs
    {
        public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel) => Task.FromResult(true);
        public Task<string?> ChooseAsync(string title, string cancel, params string[] choices) => Task.FromResult<string?>(null);
        public Task AlertAsync(string title, string message, string close) => Task.CompletedTask;
    }

    sealed class Die(int seed) : IRaceDie
    {
        readonly Random _random = new(seed);
        public int Roll() => _random.Next(1, 7);
    }

    static async Task Until(Func<bool> done, int seconds = 20)
    {
        for (var waited = 0; !done() && waited < seconds * 1000; waited += 20) await Task.Delay(20);
        Assert.True(done());
    }

    [Theory]
    [InlineData(RaceGameKind.Ludo)]
    [InlineData(RaceGameKind.Snakes)]
    public async Task RacePlaysAgainstBotsToAWinner(RaceGameKind kind)
    {
        var model = new RaceGameViewModel(kind, 2, true, new Dialogs(), () => new Die(3), (_, _) => Task.CompletedTask);
        await model.ActivateAsync();
        for (var step = 0; !model.Completed && step < 5000; step++)
        {
            if (model.CanChooseColour) await model.ChooseColourAsync(model.AvailableColours[0]);
            else if (model.CanRoll) await model.RollCommand.ExecuteAsync();
            else
            {
                var piece = model.Tokens.First(token => token.Legal);
                await model.ChoosePieceAsync(piece.Player, piece.Number, model.PieceActionStamp);
            }
        }
        Assert.True(model.Completed);
        Assert.NotNull(model.Result);
        Assert.All(model.Tokens.Where(token => token.Player == model.Winner),
            token => Assert.Equal(kind == RaceGameKind.Ludo ? LudoGame.Home : 100, token.Progress));
    }

    [Fact]
    public async Task BackgammonBotAnswersThenTheHumanResigns()
    {
        var model = new BackgammonViewModel(true, new byte[32]);
        model.Enter();
        await Until(() => model.CanRoll);
        await model.RollAsync();
        while (model.MyTurn && model.LegalMoves.Count > 0) await model.MoveAsync(model.LegalMoves[0]);
        await Until(() => model.CanRoll);
        Assert.Equal(1, model.View!.LastAction!.Player);
        await model.ResignAsync();
        Assert.Equal(BackgammonState.Completed, model.View!.Status);
        Assert.Equal(TableOutcome.Lost, model.Result!.Outcome);
    }

    [Fact]
    public async Task MilleBornesTurnIsSavedAndResumed()
    {
        MilleBornesSavedState? saved = null;
        var model = new MilleBornesGameViewModel(2, new Dialogs(), action => action()) { AutoDrawDelay = TimeSpan.Zero };
        model.LocalSaved += state => saved = state;
        model.Enter();
        await Until(() => model.CanPlay);
        var discarded = model.Hand[0].Id;
        await model.DiscardAsync(discarded);
        Assert.DoesNotContain(model.Hand, card => card.Id == discarded);
        var played = model.Version;
        await Until(() => model.CanPlay && model.Version >= played + 3);
        model.Leave();
        var resumed = new MilleBornesGameViewModel(2, new Dialogs(), action => action(), saved);
        Assert.Equal(model.Hand.Select(c => c.Id), resumed.Hand.Select(c => c.Id));
        Assert.Equal(model.View!.Players.Select(p => p.Distance), resumed.View!.Players.Select(p => p.Distance));
        Assert.Equal(model.View.DeckCount, resumed.View.DeckCount);
    }

    // As the page drives it: the first bid, Leave and Resume from the saved state, then bids by chip and cards by tap to a winner.
    [Fact]
    public async Task EstimationPlaysFourRoundsToAWinner()
    {
        EstimationSavedState? saved = null;
        EstimationGameViewModel Open(EstimationSavedState? state)
        {
            var opened = new EstimationGameViewModel(new Dialogs(), action => action(), state) { BotDelay = TimeSpan.Zero };
            opened.LocalSaved += next => saved = next;
            opened.Enter();
            return opened;
        }
        var model = Open(null);
        await Until(() => model.CanPlay);
        await model.PlayAsync(model.LegalMoves[0]);
        await Until(() => model.CanPlay);
        Assert.NotEqual(0, model.View!.LastAction.Player);
        model.Leave();
        var (hand, round) = (model.Hand.Select(card => card.Id).ToArray(), model.View.Round);
        model = Open(saved);
        Assert.Equal(hand, model.Hand.Select(card => card.Id));
        Assert.Equal(round, model.View!.Round);
        for (var started = DateTime.UtcNow; model.Result is null && DateTime.UtcNow - started < TimeSpan.FromSeconds(30);)
        {
            if (model.CanRequestNextRound) await model.RequestNextRoundAsync();
            else if (model.CanPlay && model.LegalMoves[0].Kind == EstimationMoveKind.Card) await model.ActivateCardAsync(model.LegalMoves[0].CardId);
            else if (model.CanPlay) await model.PlayAsync(model.LegalMoves[0]);
            await Task.Delay(1);
        }
        Assert.Equal(SessionState.Finished, model.View!.Status);
        Assert.Equal(4, model.View.Round);
        Assert.NotNull(model.View.Winner);
    }
}
