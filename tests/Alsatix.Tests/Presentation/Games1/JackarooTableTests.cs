using System.Net.Http.Json;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.Tests.Presentation.Games1;

// The online Jackaroo table driven through its view model against the stand-in server.
public class JackarooTableTests
{
    sealed class Dialogs : IUserDialogs
    {
        public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel) => Task.FromResult(true);
        public Task<string?> ChooseAsync(string title, string cancel, params string[] choices) => Task.FromResult<string?>(choices[0]);
        public Task AlertAsync(string title, string message, string close) => Task.CompletedTask;
    }

    [Fact]
    public async Task TheBoardComesBackWhenTheAccountSwitchesAwayAndBack()
    {
        await using var app = Alsatix.Server.Program.Build(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        var server = new Uri(app.Urls.First().TrimEnd('/') + "/");
        using var http = new HttpClient { BaseAddress = server };
        async Task<PlatformSession> Queue(string name)
        {
            using var response = await http.PostAsJsonAsync("api/account/register", new AccountCredentials(name, "secret"));
            var account = (await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<AccountSession>())!;
            var session = new PlatformSession(server, () => Task.FromResult<string?>(account.AccessToken));
            await session.EnterQueueAsync(new(2, OnlineJackarooRules.DuelVersion), false);
            return session;
        }
        await using var ana = await Queue("ana");
        await using var ben = await Queue("ben");
        for (var waited = 0; ana.JackarooSnapshot is null && waited < 10000; waited += 20) await Task.Delay(20);
        var current = true;
        var model = new JackarooGameViewModel(ana, new Dialogs(), () => current);
        model.Enter();
        Assert.NotNull(model.View);
        current = false;
        model.AccountChanged();
        Assert.Null(model.View);
        current = true;
        model.AccountChanged();
        Assert.NotNull(model.View);
    }
}
