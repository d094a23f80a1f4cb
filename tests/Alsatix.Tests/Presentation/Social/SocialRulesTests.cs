using System.Net.Http.Json;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Xunit;

namespace Alsatix.Tests.Presentation.Social;

public class SocialRulesTests
{
    [Fact]
    public void PrivateEstimationTablesOfferOnlyFourPlayers() =>
        Assert.Equal([4], PrivateTableViewModel.Counts(OnlineEstimationRules.Version));

    [Fact]
    public void ConnectionCuesSoundOnlyForALostConnectionAndItsReturn()
    {
        var cues = new SocialConnectionCues();
        Assert.Empty(cues.Observe(SessionConnectionState.Connecting));
        Assert.Empty(cues.Observe(SessionConnectionState.Connected));
        Assert.Equal([GameSound.SocialDisconnected, GameSound.SocialReconnecting], cues.Observe(SessionConnectionState.Reconnecting));
        Assert.Equal([GameSound.SocialReconnecting], cues.Observe(SessionConnectionState.Connecting));
        Assert.Empty(cues.Observe(SessionConnectionState.Connecting));
        Assert.Equal([GameSound.SocialReconnected], cues.Observe(SessionConnectionState.Connected));
        Assert.Equal([GameSound.SocialDisconnected], cues.Observe(SessionConnectionState.Disconnected));
    }

    [Fact]
    public void EveryTableReactionChoiceIsACodeTheClientSends() =>
        Assert.All(TableCommunicationViewModel.Choices, choice => Assert.True(TableReactions.Supports(choice.Code), choice.Code));

    [Fact]
    public void InvitationAlertsClaimEachIdOnceAndForgetTheOldestAfter1000()
    {
        var first = Guid.NewGuid();
        var history = new InvitationAlertHistory([first, first]);
        Assert.False(history.Claim(first));
        Assert.False(history.Claim(Guid.Empty));
        for (var i = 0; i < 1000; i++) Assert.True(history.Claim(Guid.NewGuid()));
        Assert.Equal(1000, history.Export().Length);
        Assert.True(history.Claim(first));
    }

    [Fact]
    public void RecordedVoiceIsRejectedWhenMalformedAndCappedToTheAllowedLength()
    {
        static byte[] Wave(int bytes) => BotVoiceProtocol.Wave(new byte[bytes], 16000);
        var foreign = Wave(3200);
        foreign[0] = (byte)'X';
        Assert.Throws<InvalidDataException>(() => RecordedVoiceWave.Normalize(foreign, 1));
        Assert.Throws<InvalidDataException>(() => RecordedVoiceWave.Normalize(Wave(100), 1));
        Assert.Equal(44 + 32000, RecordedVoiceWave.Normalize(Wave(40000), 1).Length);
    }

    [Fact]
    public void FailedSpectatingLoadsShowTheErrorAndRetryWithGrowingWaits()
    {
        var waits = new List<TimeSpan>();
        var directory = new SpectatingDirectoryViewModel(
            () => Task.FromException<PlatformSession>(new HttpRequestException()), _ => true,
            delay: wait => { waits.Add(wait); return waits.Count < 5 ? Task.CompletedTask : new TaskCompletionSource().Task; });
        directory.Enter();
        _ = directory.RefreshAsync();
        Assert.Equal([2, 4, 8, 15, 15], waits.Select(wait => wait.TotalSeconds));
        Assert.Equal(L.Errors_Network, directory.Status);
        Assert.Equal(L.Spectating_Unavailable, SpectatingDirectoryViewModel.Error(null));
    }

    [Fact]
    public void SeatLeftSoundsForAnUnseatedMemberButNotForOneHiddenByTruncation()
    {
        static CouncilSnapshot Room(bool truncated, params CouncilMember[] members) => new(
            new CouncilCard(Guid.Empty, 1, Guid.Empty, "Room", "IQ", "moon", "", false, 1, 0, false, true, 1),
            Guid.Empty, members, [], [], [], [], [], false, false, false, null, MembersTruncated: truncated);
        var sam = new CouncilMember(Guid.NewGuid(), "Sam", "", "member", 0, false, false, true);
        Assert.Contains(GameSound.SocialSeatLeft, SocialSoundCues.CouncilChanges(Room(false, sam), Room(false, sam with { Seat = null })));
        Assert.DoesNotContain(GameSound.SocialSeatLeft, SocialSoundCues.CouncilChanges(Room(false, sam), Room(true)));
    }

    sealed class Online : IOnlineServices
    {
        public Uri Server { get; } = new("http://127.0.0.1:5080/");
        public AccountProfile? Player { get; } = new(Guid.NewGuid(), "player");
        public PlatformSession? Platform => null;
        public bool LoginExpired => false;
        public string? StorageNotice => null;
        public event Action? Changed { add { } remove { } }
        public Task InitializeAsync() => Task.CompletedTask;
        public Task SetServerAsync(string address) => Task.CompletedTask;
        public Task SignInAsync(string name, string password, bool register) => Task.CompletedTask;
        public Task<string?> SignOutAsync() => Task.FromResult<string?>(null);
        public Task<string?> AccessTokenAsync() => Task.FromResult<string?>("token");
        public Task<PlatformSession?> GetPlatformAsync() => Task.FromResult<PlatformSession?>(null);
        public SocialClient? GetSocialClient() => null;
    }

    sealed class Answer(object body) : HttpMessageHandler
    {
        public string? Path;
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            Path = request.RequestUri!.AbsolutePath;
            return Task.FromResult(new HttpResponseMessage { Content = JsonContent.Create(body) });
        }
    }

    [Fact]
    public async Task LoadedAccountSecurityNoLongerSaysLoading()
    {
        var view = new AccountSecurityView(new(1, true, true), []);
        var answer = new Answer(view);
        var model = new AccountSecurityViewModel(new Online(), factory: (server, token) => new AccountSecurityClient(server, token, answer));
        await model.EnterAsync();
        Assert.Equal("/api/v1/account/security", answer.Path);
        Assert.NotNull(model.View);
        Assert.Equal("", model.Status);
    }
}
