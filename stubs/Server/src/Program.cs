// Stand-in for the Alsatix game server, which is not in this repository: a loopback-only ASP.NET Core host that answers the
// app's online calls from memory. Nothing is persisted (everything is gone when it stops) and no payment is ever granted.
using System.Net;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Server;

public static class Program
{
    public const string DefaultUrl = "http://127.0.0.1:5080/";

    public static async Task Main(string[] args) => await Build(args).RunAsync();

    /// <summary>The stand-in host: <c>--urls</c> or ASPNETCORE_URLS choose the address, which must stay on loopback.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var urls = builder.Configuration["urls"];
        if (string.IsNullOrWhiteSpace(urls)) builder.WebHost.UseUrls(urls = DefaultUrl);
        foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (!Uri.TryCreate(url, UriKind.Absolute, out var address) || !(address.IsLoopback || IPAddress.TryParse(address.Host, out var ip) && IPAddress.IsLoopback(ip)))
                throw new ArgumentException($"The stand-in listens on loopback only: {url}");
        builder.Services.AddSingleton<Store>();
        builder.Services.AddSignalR(options => options.KeepAliveInterval = TimeSpan.FromSeconds(PlatformHub.KeepAliveSeconds));
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();

        app.UseWebSockets();
        // The hub's negotiate and connect requests carry the bearer token (header, or access_token on the WebSocket).
        app.Use(async (http, next) =>
        {
            if (http.Request.Path.StartsWithSegments("/" + AlsatixRoutes.Hub) && store.Locked(() => store.Player(http)) is null)
                http.Response.StatusCode = StatusCodes.Status401Unauthorized;
            else await next(http);
        });
        app.MapHub<PlatformHub>(AlsatixRoutes.Hub);

        app.MapGet(AlsatixRoutes.Ticks, () => Results.Ok(DateTimeOffset.UtcNow.UtcTicks));
        app.MapGet("v1/catalog", () => Results.Ok(Catalog));
        // No language packs: GET /api/languages is left unmapped, and its 404 is the client's "none".
        InboxRoutes.Map(app, store);
        TournamentRoutes.Map(app, store);
        // The adult-eligibility check, at the path the client hides (its placeholder through stubs/Hidden).
        app.MapGet(ProtectedStrings.EligibilityPath(), (HttpContext http) => store.Serve(http, me => Results.Ok(new { adult = me.Adult })));
        app.MapPost(ProtectedStrings.EligibilityPath(), (HttpContext http) => store.Serve(http, me => { me.Adult = true; return Results.Ok(); }));
        AccountRoutes.Map(app, store);
        SocialRoutes.Map(app, store);
        GrowthRoutes.Map(app, store);
        AccountSecurityRoutes.Map(app, store);
        AccountRecoveryRoutes.Map(app, store);
        AccountDeletionRoutes.Map(app, store);
        FriendRoutes.Map(app, store);
        ProfileRoutes.Map(app, store);
        return app;
    }

    /// <summary>The games the app lists, at the rules versions it plays online.</summary>
    internal static readonly GameCatalog Catalog = new(1, "stand-in-1",
    [
        Game("domino", DominoRules.Version, "Domino", [2, 4]),
        Game("chess", OnlineChessRules.Version, "Chess", [2]),
        Game("ludo", OnlineRaceRules.LudoVersion, "Ludo", [2, 4]),
        Game("snakes", OnlineRaceRules.SnakesVersion, "Snakes and Ladders", [2, 4]),
        Game("millebornes", OnlineMilleBornesRules.Version, "Mille Bornes", [2, 3, 4], MilleBornesGuide.Text),
        Game("ninetynine", OnlineNinetyNineRules.Current, "Ninety-Nine", [2, 3, 4], NinetyNineGuide.Text),
        Game("scopa", OnlineScopaRules.Version, "Scopa", [2, 3, 4], ScopaGuide.Text),
        Game("scopa-15", OnlineScopaRules.FifteenVersion, "Scopa Fifteen", [2, 3, 4], ScopaGuide.Fifteen),
        Game("estimation", OnlineEstimationRules.Version, "Estimation", [4], EstimationGuide.Text),
        Game("splendor", OnlineSplendorRules.Version, "Splendor", [2, 3, 4], SplendorGuide.Text),
        Game("farkle", OnlineFarkleRules.Version, "Farkle", [2, 3, 4], FarkleGuide.Text),
        Game("jackaroo", OnlineJackarooRules.BasicVersion, "Jackaroo", [2, 4]),
        Game("backgammon", BackgammonRules.Version, "Backgammon", [2]),
    ]);

    static GameGuide Game(string id, string rules, string title, int[] players, string? instructions = null)
        => new(id, rules, title, instructions ?? title + ": played by its standard rules.", players, true, false);
}
