using System.Net.Http.Json;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.Tests.Presentation.Growth;

public class GrowthTests
{
    static readonly Uri Server = new("http://127.0.0.1:5080/");

    sealed class Services : IOnlineServices
    {
        public Uri Server => GrowthTests.Server;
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

    /// <summary>Answers the growth routes the screen calls; every command gets the given outcome.</summary>
    sealed class GrowthServer(Guid player, GrowthOutcome outcome, string? code = null) : HttpMessageHandler
    {
        public List<GrowthCommand> Commands { get; } = [];
        public int InviteCalls;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            var path = request.RequestUri!.AbsolutePath;
            object body;
            if (path.EndsWith("growth/me"))
                body = new GrowthSnapshot(new(1, "p1", true, false, false),
                    new PlayerProfileView(player, "player", "player", "", 1, 1, 0, []), new(1, 0, 0),
                    new(0, 1, 0, 100, 0, 0, DateTimeOffset.UtcNow.AddDays(1), []),
                    new("daily", "Daily", "", new([], []), true, false), [], DateTimeOffset.UtcNow);
            else if (path.EndsWith("growth/commands"))
            {
                var command = (await request.Content!.ReadFromJsonAsync<GrowthCommand>(token))!;
                Commands.Add(command);
                body = new GrowthCommandResult(outcome, command.RequestId, null, code);
            }
            else if (path.EndsWith("invites/accept"))
            {
                InviteCalls++;
                body = new InviteAcceptResult(InviteAcceptCodes.Accepted);
            }
            else return new(System.Net.HttpStatusCode.NotFound);
            return new(System.Net.HttpStatusCode.OK) { Content = JsonContent.Create(body, body.GetType()) };
        }
    }

    static async Task<(GrowthViewModel Model, GrowthServer Server, MemoryGrowthCommandStore Store, List<string> Said)> Enter(
        GrowthOutcome outcome, string? code = null, GrowthCommand? stored = null)
    {
        var services = new Services();
        var player = services.Player!.PlayerId;
        var server = new GrowthServer(player, outcome, code);
        var store = new MemoryGrowthCommandStore();
        if (stored is not null) await store.WriteAsync(Server, player, stored);
        var model = new GrowthViewModel(services, store, clientFactory: (uri, token) => new GrowthClient(uri, token, server))
        {
            IncludeCatalog = false, IncludeInventory = false, IncludeEvents = false, IncludeHistory = false, IncludeLedger = false
        };
        var said = new List<string>();
        model.AnnouncementRequested += said.Add;
        await model.EnterAsync();
        return (model, server, store, said);
    }

    [Fact]
    public async Task ClaimingTheDailyRewardSendsItConfirmsItAndPlaysTheChest()
    {
        var (model, server, _, said) = await Enter(GrowthOutcome.Accepted);
        var sounds = new List<GameSound>();
        model.SoundRequested += steps => sounds.AddRange(steps.Select(step => step.Sound));
        await model.ClaimAsync("daily");
        var sent = Assert.Single(server.Commands);
        Assert.Equal(GrowthCommandKind.DailyReward, sent.Kind);
        Assert.Null(sent.TargetId);
        Assert.Equal([L.Growth_Status_Confirmed], said);
        Assert.False(model.HasPendingCommand);
        Assert.Equal([GameSound.RewardChest], sounds);
    }

    [Fact]
    public async Task AStoredCommandBlocksANewOneUntilItIsRetriedUnderItsOwnRequestId()
    {
        var stored = new GrowthCommand(Guid.NewGuid(), GrowthCommandKind.Equip, "frame");
        var (model, server, store, _) = await Enter(GrowthOutcome.Replayed, stored: stored);
        Assert.True(model.HasPendingCommand);
        await model.EquipAsync("other");
        Assert.Empty(server.Commands);
        Assert.Equal(L.Growth_Status_CheckPrevious, model.Status);
        await model.RetryPendingAsync();
        Assert.Equal(stored.RequestId, Assert.Single(server.Commands).RequestId);
        Assert.False(model.HasPendingCommand);
        Assert.Null(await store.ReadAsync(Server, model.Profile!.PlayerId));
    }

    [Fact]
    public async Task ABusyServerKeepsTheCommandPending()
    {
        var (model, _, store, _) = await Enter(GrowthOutcome.Busy);
        await model.UnequipAsync("frame");
        Assert.Equal(L.Growth_Status_Busy, model.Status);
        Assert.True(model.HasPendingCommand);
        Assert.NotNull(await store.ReadAsync(Server, model.Profile!.PlayerId));
    }

    [Theory]
    [InlineData(GrowthOutcome.NotEligible, null, "Growth_Error_NotEligible")]
    [InlineData(GrowthOutcome.InsufficientFunds, null, "Growth_Error_Insufficient")]
    [InlineData(GrowthOutcome.VersionConflict, null, "Growth_Error_Version")]
    [InlineData(GrowthOutcome.RequestConflict, null, "Growth_Error_Conflict")]
    [InlineData(GrowthOutcome.NotEligible, "device-claimed", "Growth_Error_DeviceClaimed")]
    public async Task RefusedCommandsShowTheirOutcomeOrCode(GrowthOutcome outcome, string? code, string text)
    {
        var (model, _, _, said) = await Enter(outcome, code);
        await model.UnequipAsync("frame");
        Assert.Equal([typeof(L).GetProperty(text)!.GetValue(null)], said);
        Assert.False(model.HasPendingCommand);
    }

    [Fact]
    public async Task OnlyAWellFormedInviteCodeReachesTheServer()
    {
        var (model, server, _, said) = await Enter(GrowthOutcome.Accepted);
        Assert.False(await model.AcceptInviteCodeAsync("12a"));
        Assert.Equal(0, server.InviteCalls);
        Assert.True(await model.AcceptInviteCodeAsync("1234"));
        Assert.Equal(1, server.InviteCalls);
        Assert.Equal(L.Invite_Accepted, said[^1]);
    }

    [Fact]
    public void RewardSectionsSplitDailyWeeklyAndTrailAndPutReadyFirst()
    {
        var now = DateTimeOffset.UtcNow;
        GrowthEventView Event(string id, TimeSpan length, bool eligible, bool claimed, string? group = null, int stage = 0) =>
            new(id, id, "", now, now + length, 0, 1, new([], []), eligible, claimed, "", Group: group, Stage: stage);
        var day = TimeSpan.FromHours(24);
        GrowthEventView[] events =
        [
            Event("claimed", day, true, true), Event("active", day, false, false), Event("ready", day, true, false),
            Event("activity", day, true, false, RewardSections.ActivityGroupPrefix + "1"),
            Event("week", TimeSpan.FromDays(7), true, false),
            Event("trail2", TimeSpan.FromDays(7), false, false, WeeklyChallenge.Group, 2),
            Event("trail1", TimeSpan.FromDays(7), false, false, WeeklyChallenge.Group, 1),
        ];
        Assert.Equal(["ready", "active", "claimed"], RewardSections.DailyMissions(events).Select(e => e.Id));
        Assert.Equal("activity", RewardSections.Activity(events)?.Id);
        Assert.Equal(["week"], RewardSections.WeeklyGoals(events).Select(e => e.Id));
        Assert.Equal(["trail1", "trail2"], RewardSections.Trail(events).Select(e => e.Id));
        Assert.Equal(1, RewardSections.ReadyWeek(events));
    }
}
