using System.Text.Json;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Investigation;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.Tests.Presentation.Investigation;

// The offline investigation driven through its view model as its page drives it: the human's legal moves, the bot's answers.
public class InvestigationViewModelTests
{
    sealed class Dialogs : IUserDialogs
    {
        public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel) => Task.FromResult(true);
        public Task<string?> ChooseAsync(string title, string cancel, params string[] choices) => Task.FromResult<string?>(choices[0]);
        public Task AlertAsync(string title, string message, string close) => Task.CompletedTask;
    }

    static Task Step(InvestigationGameViewModel model)
    {
        var view = model.View!;
        if (model.CanAccuse) return model.AccuseAsync(0, 0, 0);
        return view.Phase switch
        {
            InvestigationGame.Draw => Enum.GetValues<InvestigationDeck>().Where(model.CanInvestigate).Select(model.InvestigateAsync).FirstOrDefault() ?? model.EquipAsync(),
            InvestigationGame.Keep => model.KeepAsync(view.Drawn[0].Id),
            InvestigationGame.KeepTool => model.KeepAsync(view.DrawnTools[0].Id),
            InvestigationGame.Discard => model.DiscardAsync(view.Hand[0].Id),
            _ => model.EndTurnAsync(),
        };
    }

    // The app's main thread: a posted continuation waits here until the thread gets to it.
    sealed class MainThread : SynchronizationContext
    {
        readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback Run, object? State)> _posted = new();
        public bool Waiting => !_posted.IsEmpty;
        public override void Post(SendOrPostCallback d, object? state) => _posted.Enqueue((d, state));
        public void RunPosted() { while (_posted.TryDequeue(out var next)) next.Run(next.State); }
    }

    [Fact]
    public void BotsPlayOnWhenTheScreenIsLeftAndEnteredAgainAsABotMoveIsDue()
    {
        var previous = SynchronizationContext.Current;
        var main = new MainThread();
        SynchronizationContext.SetSynchronizationContext(main);
        try
        {
            var model = new InvestigationGameViewModel(new Dialogs(), action => action(), InvestigationGameViewModel.NewPractice(2, OnlineInvestigationRules.Version)) { BotDelay = TimeSpan.FromMilliseconds(10) };
            model.Enter();
            while (model.CanPlay) { var step = Step(model); while (!step.IsCompleted) main.RunPosted(); }
            Assert.True(SpinWait.SpinUntil(() => main.Waiting, 5000));
            model.Leave();
            model.Enter();
            Assert.True(SpinWait.SpinUntil(() => { main.RunPosted(); return model.CanPlay; }, 5000));
        }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
    }

    [Fact]
    public async Task PracticeTurnIsAnsweredByTheBotThenSavedResumedAndPlayedToTheEnd()
    {
        InvestigationLocalSave? saved = null;
        var alerts = new List<string>();
        var model = new InvestigationGameViewModel(new Dialogs(), action => action(), InvestigationGameViewModel.NewPractice(2, OnlineInvestigationRules.Version)) { BotDelay = TimeSpan.Zero };
        model.LocalSaved += save => saved = save;
        model.AlertRequested += alerts.Add;
        model.Enter();
        Assert.True(model.CanPlay);
        do await Step(model); while (model.View!.Turn < 2);
        Assert.True(model.CanPlay);
        Assert.Contains(model.View.RecentActions, action => action.Player == 1);
        Assert.Contains(L.Investigation_KnowFacts(model.View.File.Count, model.View.Notes.Count(note => note.Source != L.Common_UnavailableValue)),
            model.WhatIKnow);
        model.Leave();

        var resumed = new InvestigationGameViewModel(new Dialogs(), action => action(), JsonSerializer.Deserialize<InvestigationLocalSave>(JsonSerializer.Serialize(saved))!) { BotDelay = TimeSpan.Zero };
        resumed.AlertRequested += alerts.Add;
        Assert.Equal(model.View.Turn, resumed.View!.Turn);
        Assert.Equal(model.View.File.Select(card => card.Id), resumed.View.File.Select(card => card.Id));
        resumed.Enter();
        for (var moves = 0; resumed.Result is null && moves < 200; moves++) await Step(resumed);
        Assert.Empty(alerts);
        Assert.Equal(MatchStatus.Completed, resumed.View.Status);
        Assert.Equal(2, resumed.View.Scores.Count);
        Assert.NotNull(resumed.View.Truth);
    }

    // The table's rewarded ad waits while it is the viewer's turn at an online investigation, and is offered once it ends.
    [Fact]
    public async Task NoAdIsOfferedOnTheViewersInvestigationTurn()
    {
        var viewer = Guid.NewGuid();
        var game = new InvestigationGame(2, rulesVersion: OnlineInvestigationRules.Version);
        InvestigationView View(string status) => game.View(Guid.NewGuid(), status, viewer, 0,
            [new InvestigationPlayerView(viewer, 0, false, true, false), new InvestigationPlayerView(Guid.NewGuid(), 1, true, true, false)], viewer, null, null, []);
        await using var session = new PlatformSession(new Uri("http://127.0.0.1:5080/"), () => Task.FromResult<string?>(null));
        var snapshot = typeof(PlatformSession).GetProperty(nameof(PlatformSession.InvestigationSnapshot))!;
        snapshot.SetValue(session, new InvestigationSnapshot(1, View(MatchStatus.Active.ToString())));
        Assert.False(TableAdPolicy.ViewerMayWatch(session));
        snapshot.SetValue(session, new InvestigationSnapshot(2, View(MatchStatus.Completed.ToString())));
        Assert.True(TableAdPolicy.ViewerMayWatch(session));
    }
}
