using Alsatix.Contracts;

namespace Alsatix.Server;

public sealed partial class Store
{
    public const string PolicyVersion = "stand-in-1";
    const string DailyRewardId = "daily", Gold = "gold";
    const long DailyGold = 100;
    public static readonly GrowthCapabilities Capabilities = new(1, PolicyVersion, true, false, false, ProfileAppearanceEnabled: true,
        ProfileGenderEnabled: true, ProfileGenderVisibilityEnabled: true);

    PlayerProfileView ProfileView(Account account) => Kept(new(account.Id, account.UserName, account.UserName, "", 0, 1, 0, [],
        PublicNumber: account.PublicNumber));

    public GrowthSnapshot Growth(Account me)
    {
        var now = DateTimeOffset.UtcNow;
        var claimed = me.DailyClaimed == DateOnly.FromDateTime(now.UtcDateTime);
        var tomorrow = new DateTimeOffset(now.UtcDateTime.Date.AddDays(1), TimeSpan.Zero);
        return new(Capabilities, ProfileView(me), new(me.WalletVersion, me.Gold, 0), new(0, 1, 0, 100, 0, 0, tomorrow, []),
            new(DailyRewardId, "Daily reward", "Gold for today's visit.", new([new(Gold, DailyGold)], []), !claimed, claimed),
            [], now);
    }

    public IResult Profile(Guid id) => Find(id) is { } account ? Results.Ok(ProfileView(account)) : Results.NotFound();

    public WalletActivityPage Ledger(Account me, long? before)
    {
        var page = me.Ledger.Where(e => before is null || e.Sequence < before).OrderByDescending(e => e.Sequence).Take(50).ToArray();
        return new(page, page.Length == 50 && page[^1].Sequence > 1 ? page[^1].Sequence : null);
    }

    public GrowthLeaderboard Leaderboard(Account me)
    {
        var today = DateTimeOffset.UtcNow.UtcDateTime.Date;
        var starts = new DateTimeOffset(today.AddDays(-(((int)today.DayOfWeek + 6) % 7)), TimeSpan.Zero);
        var entries = _accounts.Values.OrderBy(a => a.PublicNumber)
            .Select((a, index) => new GrowthLeaderboardEntry(index + 1, a.Id, a.UserName, "", 1, 0)).ToArray();
        return new(starts, starts.AddDays(7), entries.Take(50).ToArray(), entries.First(e => e.PlayerId == me.Id));
    }

    /// <summary>Claims the daily reward and keeps profile edits; a purchase is never paid for here, and other commands are not held.</summary>
    public GrowthCommandResult Command(Account me, GrowthCommand command)
    {
        switch (command.Kind)
        {
            case GrowthCommandKind.DailyReward:
                var today = DateOnly.FromDateTime(DateTime.UtcNow);
                if (me.DailyClaimed == today) return new(GrowthOutcome.NotEligible, command.RequestId, me.WalletVersion, "already_claimed");
                me.DailyClaimed = today;
                me.Gold += DailyGold;
                me.WalletVersion++;
                me.Ledger.Add(new(me.Ledger.Count + 1, command.RequestId, "daily_reward", "Daily reward", Gold, DailyGold,
                    me.Gold, DateTimeOffset.UtcNow, DailyRewardId));
                return new(GrowthOutcome.Accepted, command.RequestId, me.WalletVersion);
            case GrowthCommandKind.UpdateProfile or GrowthCommandKind.UpdateAppearance:
                return UpdateProfile(me, command);
            case GrowthCommandKind.Purchase:
                return new(GrowthOutcome.InsufficientFunds, command.RequestId, me.WalletVersion, "unpaid");
            default:
                return new(GrowthOutcome.Unsupported, command.RequestId, me.WalletVersion, "unsupported");
        }
    }
}

public static class GrowthRoutes
{
    const string Growth = "v1/growth";

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet(Growth + "/me", (HttpContext http) => store.Serve(http, me => Results.Ok(store.Growth(me))));
        app.MapGet(Growth + "/capabilities", (HttpContext http) => store.Serve(http, _ => Results.Ok(Store.Capabilities)));
        app.MapGet(Growth + "/profiles/{id:guid}", (HttpContext http, Guid id) => store.Serve(http, _ => store.Profile(id)));
        app.MapGet(Growth + "/me/ledger", (HttpContext http, long? before) => store.Serve(http, me => Results.Ok(store.Ledger(me, before))));
        app.MapGet(Growth + "/me/inventory", (HttpContext http) => store.Serve(http, _ => Results.Ok(new InventorySnapshot(0, []))));
        app.MapGet(Growth + "/catalog", (HttpContext http) => store.Serve(http, _ => Results.Ok(Store.Shop)));
        app.MapGet(Growth + "/leaderboard", (HttpContext http) => store.Serve(http, me => Results.Ok(store.Leaderboard(me))));
        app.MapGet(Growth + "/events", (HttpContext http) => store.Serve(http, _ => Results.Ok(new GrowthEvents(Store.PolicyVersion, DateTimeOffset.UtcNow, []))));
        app.MapGet(Growth + "/me/progress-moments", (HttpContext http) => store.Serve(http, _ => Results.Ok(new RocketMomentsPage([], null))));
        app.MapGet(Growth + "/feed", (HttpContext http, long? before) => store.Serve(http, me => Results.Ok(store.Feed(me, before))));
        app.MapGet(Growth + "/ads/status", (HttpContext http) => store.Serve(http, _ => Results.Ok(new RewardedAdStatus(false, false, 0, 0, null))));
        app.MapPost(Growth + "/commands", (HttpContext http, GrowthCommand command) => store.Serve(http, me => Results.Ok(store.Command(me, command))));
    }
}
