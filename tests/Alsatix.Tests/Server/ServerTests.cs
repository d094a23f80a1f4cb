using System.Net;
using System.Net.Http.Json;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Tests.Server;

public class ServerTests
{
    [Fact]
    public async Task TwoAccountsBefriendTalkAndAreMatchedFromTheQueue()
    {
        await using var app = Alsatix.Server.Program.Build(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        var server = new Uri(app.Urls.First().TrimEnd('/') + "/");
        using var http = new HttpClient { BaseAddress = server };
        async Task<AccountSession> Register(string name)
        {
            using var response = await http.PostAsJsonAsync("api/account/register", new AccountCredentials(name, "secret"));
            return (await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<AccountSession>())!;
        }
        var ana = await Register("ana");
        var ben = await Register("ben");
        using (var wrong = await http.PostAsJsonAsync("api/account/sign-in", new AccountCredentials("ana", "wrong")))
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);

        using var anaSocial = new SocialClient(server, () => Task.FromResult(ana.AccessToken));
        using var benSocial = new SocialClient(server, () => Task.FromResult(ben.AccessToken));
        await anaSocial.RequestFriendAsync("ben");
        var accepted = await benSocial.FriendActionAsync(ana.Player.PlayerId, "accept");
        Assert.Equal(ana.Player.PlayerId, Assert.Single(accepted.Friends).PlayerId);
        await anaSocial.CommunityAsync(new(Guid.NewGuid(), CommunityAction.Message, ben.Player.PlayerId, "hello"));
        Assert.Equal("hello", Assert.Single((await benSocial.MessagesAsync(ana.Player.PlayerId)).Messages).Text);

        var preferences = new MatchmakingPreferences(2, DominoRules.Version);
        await using var first = new PlatformSession(server, () => Task.FromResult<string?>(ana.AccessToken));
        await using var second = new PlatformSession(server, () => Task.FromResult<string?>(ben.AccessToken));
        var matched = new TaskCompletionSource();
        first.Changed += () => { if (first.Queue?.Status == QueueTicketStatus.Matched) matched.TrySetResult(); };
        Assert.Equal(QueueTicketStatus.Waiting, (await first.EnterQueueAsync(preferences, false)).Ticket!.Status);
        var paired = await second.EnterQueueAsync(preferences, false);
        await matched.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(paired.Ticket!.MatchId, first.Queue!.MatchId);
    }

    // A refused lounge command comes back as a result carrying the refusal code, which the app shows and does not keep
    // as an unconfirmed command; the same create with a name then goes through.
    [Fact]
    public async Task RefusedLoungeCommandsAnswerTheirCode()
    {
        await using var app = Alsatix.Server.Program.Build(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        var server = new Uri(app.Urls.First().TrimEnd('/') + "/");
        using var http = new HttpClient { BaseAddress = server };
        async Task<CouncilClient> Register(string name)
        {
            using var response = await http.PostAsJsonAsync("api/account/register", new AccountCredentials(name, "secret"));
            var session = (await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<AccountSession>())!;
            return new CouncilClient(server, () => Task.FromResult<string?>(session.AccessToken));
        }
        using var owner = await Register("ana");
        using var guest = await Register("ben");
        var room = Guid.NewGuid();
        CouncilCommand Create(string name) => new(Guid.NewGuid(), CouncilAction.Create, room, Settings: new(name, "IQ", "garden", "", false, null));

        var empty = await owner.CommandAsync(Create(""));
        Assert.Equal(("forbidden", false), (empty.Outcome, empty.Success));
        Assert.True((await owner.CommandAsync(Create("Ours"))).Success);
        Assert.Equal("forbidden", (await guest.CommandAsync(Create("Theirs"))).Outcome);
        Assert.Equal("forbidden", (await guest.CommandAsync(Create("Ours") with { Action = CouncilAction.Update })).Outcome);
        Assert.Equal("not_present", (await guest.CommandAsync(new(Guid.NewGuid(), CouncilAction.Message, room, Text: "hi"))).Outcome);
        Assert.Equal("not_found", (await guest.CommandAsync(new(Guid.NewGuid(), CouncilAction.Enter, Guid.NewGuid()))).Outcome);
    }
}
