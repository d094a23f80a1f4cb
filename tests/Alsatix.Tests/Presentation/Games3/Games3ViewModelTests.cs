using Alsatix.Contracts;
using Alsatix.Farkle;
using Alsatix.NinetyNine;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Scopa;

namespace Alsatix.Tests.Presentation.Games3;

// Scopa, Ninety-Nine and Farkle on this device, driven through their view models as their pages drive them.
public class Games3ViewModelTests
{
    sealed class Dialogs : IUserDialogs
    {
        public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel) => Task.FromResult(true);
        public Task<string?> ChooseAsync(string title, string cancel, params string[] choices) => Task.FromResult<string?>(null);
        public Task AlertAsync(string title, string message, string close) => Task.CompletedTask;
    }

    // One thread at a time, as on the app's main thread: the bots' awaits resume on this scheduler.
    static Task OnMainThread(Func<Task> body) => Task.Factory.StartNew(body, CancellationToken.None,
        TaskCreationOptions.None, new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler).Unwrap();

    static async Task Until(Func<bool> done, int seconds = 20)
    {
        for (var waited = 0; !done() && waited < seconds * 1000; waited += 20) await Task.Delay(20);
        Assert.True(done());
    }

    [Fact]
    public Task ScopaPlaysAgainstABotToAWinner() => OnMainThread(async () =>
    {
        ScopaSavedState? saved = null;
        var model = new ScopaGameViewModel(2, new Dialogs(), action => action(), new ScopaGame(2, new byte[32]).Save())
            { BotDelay = TimeSpan.Zero };
        model.LocalSaved += state => saved = state;
        model.Enter();
        for (var started = DateTime.UtcNow; model.Result is null && DateTime.UtcNow - started < TimeSpan.FromSeconds(30);)
        {
            if (model.CanRequestNextRound) await model.RequestNextRoundAsync();
            else if (model.CanPlay)
            {
                var choices = await model.ActivateCardAsync(model.View!.LegalPlays[0].CardId);
                if (choices.Count > 0) await model.PlayAsync(choices[0]);
            }
            await Task.Delay(1);
        }
        Assert.Equal(ScopaStatus.Complete, model.View!.Status);
        Assert.Contains(model.View.Players, player => player.Points >= OnlineScopaRules.TargetPoints);
        Assert.Equal(model.View.Winner, ScopaGame.Restore(saved!).Winner);
    });

    [Fact]
    public Task NinetyNineTurnIsSavedAndResumed() => OnMainThread(async () =>
    {
        NinetyNineSavedState? saved = null;
        var model = new NinetyNineGameViewModel(2, new Dialogs(), action => action(), new NinetyNineGame(2, new byte[32]).Save());
        model.LocalSaved += state => saved = state;
        model.Enter();
        var played = false;
        for (var started = DateTime.UtcNow; !(played && model.CanPlay && model.View!.LastAction!.Player == 1); await Task.Delay(20))
        {
            if (model.CanPlay)
            {
                var choices = await model.ActivateCardAsync(model.View!.LegalPlays[0].CardId);
                if (choices.Count > 0) await model.PlayAsync(choices[0]);
                Assert.Equal(0, model.View!.LastAction!.Player);
                played = true;
            }
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(20));
        }
        model.Leave();
        var resumed = new NinetyNineGameViewModel(2, new Dialogs(), action => action(), saved);
        resumed.Enter();
        Assert.True(resumed.CanPlay);
        Assert.Equal(model.Hand.Select(card => card.Id), resumed.Hand.Select(card => card.Id));
        Assert.Equal(model.View!.Total, resumed.View!.Total);
        Assert.Equal(model.View.Players.Select(player => player.Lives), resumed.View.Players.Select(player => player.Lives));
    });

    [Fact]
    public Task FarkleTurnIsSavedAndResumed() => OnMainThread(async () =>
    {
        FarkleSavedState? saved = null;
        var seed = new byte[32];
        seed[0] = 2; // seat 0, the human, opens
        var model = new FarkleGameViewModel(2, new Dialogs(), action => action(), new FarkleGame(2, seed).Save());
        model.LocalSaved += state => saved = state;
        model.Enter();
        while (model.CanPlay)
        {
            var legal = model.View!.LegalPlays;
            if (legal.FirstOrDefault(move => move.Kind == FarkleMoveKind.Bank) is { } bank) await model.PlayAsync(bank);
            else if (legal.FirstOrDefault(move => move.Kind == FarkleMoveKind.Select) is { } group)
            {
                for (var die = 0; die < 6; die++) if ((group.Mask & 1 << die) != 0) model.SelectDie(die);
                await model.PlayAsync(new FarkleMove(FarkleMoveKind.Select, model.SelectedMask));
            }
            else await model.PlayAsync(new FarkleMove(FarkleMoveKind.Roll));
        }
        Assert.Equal(0, model.View!.LastAction.Player);
        Assert.Equal(1, model.View.CurrentPlayer);
        await Until(() => model.View!.LastAction.Player == 1);
        model.Leave();
        var resumed = new FarkleGameViewModel(2, new Dialogs(), action => action(), saved);
        Assert.Equal(model.View!.Dice, resumed.View!.Dice);
        Assert.Equal(model.View.TurnPoints, resumed.View.TurnPoints);
        Assert.Equal(model.View.Players.Select(player => player.Points), resumed.View.Players.Select(player => player.Points));
        Assert.Equal(1, resumed.View.CurrentPlayer);
    });
}
