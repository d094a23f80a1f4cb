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
}
