using System.Net;
using System.Net.Http.Json;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Microsoft.AspNetCore.SignalR.Client;

namespace Alsatix.Tests.Client;

public class ClientTests
{
    [Theory]
    [InlineData("http://127.0.0.1:5080/", true, "http://127.0.0.1:5080/")]
    [InlineData("http://example.com/", true, null)]
    [InlineData("", false, null)]
    public void ServerSettingTakesOnlyLoopbackHttp(string value, bool set, string? expected) =>
        Assert.Equal(expected is null ? ServiceEndpoint.Production : new Uri(expected), ServiceEndpoint.Resolve(value, set));

    [Fact]
    public void ReconnectStopsOnceTheSessionHasExpired()
    {
        var policy = new SignalRPlatformTransport.ReconnectUntilSignedOut();
        Assert.Null(policy.NextRetryDelay(new RetryContext { RetryReason = new IOException("closed", new AccountSessionExpiredException()) }));
        Assert.Equal(TimeSpan.Zero, policy.NextRetryDelay(new RetryContext { RetryReason = new IOException("closed") }));
    }

    [Fact]
    public async Task ConcurrentCallersShareOneRefresh()
    {
        var recovery = new AccountAccessRecovery();
        var calls = 0;
        var refreshed = new TaskCompletionSource<string>();
        Task<string> Acquire(CancellationToken _) { Interlocked.Increment(ref calls); return refreshed.Task; }
        var first = recovery.AcquireAsync(1, Acquire);
        var second = recovery.AcquireAsync(1, Acquire);
        refreshed.SetResult("token");
        Assert.Equal(["token", "token"], await Task.WhenAll(first, second));
        Assert.Equal(1, calls);
    }

    [Fact]
    public async Task AnExpiredSessionIsNotRefreshedAgain()
    {
        var recovery = new AccountAccessRecovery();
        var calls = 0;
        Task<string> Acquire(CancellationToken _) { calls++; return Task.FromException<string>(new AccountSessionExpiredException()); }
        await Assert.ThrowsAsync<AccountSessionExpiredException>(() => recovery.AcquireAsync(1, Acquire));
        await Assert.ThrowsAsync<AccountSessionExpiredException>(() => recovery.AcquireAsync(1, Acquire));
        Assert.Equal(1, calls);
    }

    [Fact]
    public async Task ARefusedRefreshShowsItsKnownError()
    {
        var refused = new HttpResponseMessage(HttpStatusCode.BadRequest)
        { Content = JsonContent.Create(new AccountError(AccountErrorCodes.InvalidCredentials, "server text")) };
        using var client = new AccountClient(new Uri("http://127.0.0.1:5080/"), () => Task.FromResult<string?>(null), new Reply(refused));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => client.RefreshAsync(new RefreshAccountSession("refresh")));
        Assert.Equal(L.Account_Error_InvalidCredentials, error.Message);
        Assert.True(UserFacingError.IsKnown(error));
    }

    [Fact]
    public async Task MatchHistoryIsReadAtTheProfilesMatches()
    {
        var reply = new Reply(new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(new PlayerMatchHistoryPage([], null)) });
        using var client = new GrowthClient(new Uri("http://127.0.0.1:5080/"), () => Task.FromResult<string?>("token"), reply);
        var id = Guid.NewGuid();
        Assert.Empty((await client.HistoryAsync(id)).Matches);
        Assert.Equal($"/v1/growth/profiles/{id}/matches", reply.Asked?.AbsolutePath);
    }

    [Theory]
    [InlineData("start")]
    [InlineData("start-bots")]
    public async Task APrivateTableStartIsSent(string action)
    {
        var reply = new Reply(new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(new SocialSnapshot([], [], [], [], [])) });
        using var client = new SocialClient(new Uri("http://127.0.0.1:5080/"), () => Task.FromResult("token"), reply);
        var table = Guid.NewGuid();
        await client.TableActionAsync(table, action);
        Assert.Equal($"/api/account/social/tables/{table}/{action}", reply.Asked?.AbsolutePath);
    }

    [Fact]
    public void InvalidScoresAreNotShownAsTheAttendanceWindow() =>
        Assert.Equal(L.TournamentError_InvalidRequest, TournamentErrorText.Message("The selected scores are invalid."));

    [Fact]
    public void AnEmptyCachedLanguagePackReadsAsMissing()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var origin = new Uri("http://127.0.0.1:5080/");
        var folder = Path.Combine(root, LanguagePack.Hash(System.Text.Encoding.UTF8.GetBytes(origin.GetLeftPart(UriPartial.Authority))), "languages");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "fr.langpack.zip"), []);
        Assert.Null(new LanguagePackStore(root, origin).Read("fr"));
        Directory.Delete(root, true);
    }

    sealed class Reply(HttpResponseMessage response) : HttpMessageHandler
    {
        public Uri? Asked { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Asked = request.RequestUri;
            return Task.FromResult(response);
        }
    }
}
