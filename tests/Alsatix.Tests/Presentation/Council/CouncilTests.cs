using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.Tests.Presentation.Council;

public class CouncilTests
{
    static readonly DateTimeOffset Start = new(2025, 1, 1, 12, 0, 0, TimeSpan.Zero);

    static CouncilSnapshot Room(string phase, long elapsed, int seconds, CouncilShare? share = null) => new(
        new CouncilCard(Guid.Empty, 1, Guid.Empty, "Room", "IQ", "moon", "", false, 1, 0, false, true, 1),
        Guid.Empty, [], [], [], [], [], [], false, false, false, null,
        Activities: new CouncilActivitiesSnapshot("v1", Start.AddSeconds(seconds), null!,
            new CouncilClock(Guid.Empty, 1, CouncilClockModes.Timer, phase, elapsed, 60, Start.AddSeconds(seconds)), null!, 0, null!, Share: share));

    // CouncilViewModel raises a snapshot change only when this fingerprint changes.
    [Fact]
    public void FingerprintIgnoresARunningClockButSeesItStop()
    {
        var running = CouncilSnapshotFingerprint.Of(Room(CouncilActivityPhases.Running, 1_000, 0));
        Assert.Equal(running, CouncilSnapshotFingerprint.Of(Room(CouncilActivityPhases.Running, 5_000, 4)));
        Assert.NotEqual(running, CouncilSnapshotFingerprint.Of(Room(CouncilActivityPhases.Stopped, 5_000, 4)));
    }

    [Theory]
    [InlineData(CouncilAction.Enter, CouncilSavedRequestStep.Replace)]
    [InlineData(CouncilAction.ImposterDescribe, CouncilSavedRequestStep.Replace)]
    [InlineData(CouncilAction.MediaPause, CouncilSavedRequestStep.Resend)]
    [InlineData(CouncilAction.Create, CouncilSavedRequestStep.Check)]
    public void SavedRequestReopensByActionKind(CouncilAction saved, CouncilSavedRequestStep step)
        => Assert.Equal(step, CouncilSavedRequest.BeforeEntry(saved));

    [Fact]
    public void AReplacedShareAnnouncesTheEndBeforeTheStart()
    {
        CouncilShare Share(Guid id) => new(id, 1, new CouncilActivityPerson(Guid.NewGuid(), "Sam"), Start);
        var first = Room(CouncilActivityPhases.Stopped, 0, 0, Share(Guid.NewGuid()));
        Assert.Empty(CouncilShareText.Changes(first, first with { }));
        Assert.Equal([L.LoungeShare_Ended, L.LoungeShare_Started("Sam")],
            CouncilShareText.Changes(first, Room(CouncilActivityPhases.Stopped, 0, 0, Share(Guid.NewGuid()))));
    }

    [Fact]
    public void APlainTicTacToeWinIsNotCalledATimeout()
    {
        var sam = new CouncilActivityPerson(Guid.NewGuid(), "Sam");
        var game = new CouncilTicTacToe(Guid.Empty, 1, "", CouncilTicTacToePhases.Won, sam, [], [sam, new(Guid.NewGuid(), "Omar")],
            new int[9], 0, null, sam.PlayerId, Wire.Won, [0, 1, 2], 2);
        Assert.Equal(L.LoungeTicTacToe_Won("Sam"), CouncilTicTacToeText.Status(game, Guid.Empty));
    }

    [Fact]
    public void AFruitPlayerLeavingWithAHiddenFruitIsNoCrash()
    {
        var sam = new CouncilActivityPerson(Guid.NewGuid(), "Sam");
        CouncilSnapshot Fruit(string status)
        {
            var room = Room(CouncilActivityPhases.Stopped, 0, 0);
            return room with { Activities = room.Activities! with { Fruit = new(Guid.Empty, 1, "", OpenCouncil.PhaseWriting, sam, [sam],
                [new(sam.PlayerId, "Sam", status), new(Guid.NewGuid(), "Omar", OpenCouncil.PhaseWriting)], [new(0, "Apple", false, null)],
                1, sam.PlayerId, null, null, null, null, null, null) } };
        }
        Assert.Empty(CouncilFruitText.Changes(Fruit(OpenCouncil.PhaseWriting), Fruit(OpenCouncil.StatusLeft)));
    }
}
