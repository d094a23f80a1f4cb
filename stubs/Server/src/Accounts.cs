using System.Security.Cryptography;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>One registered player and what the stand-in keeps for them.</summary>
public sealed class Account(Guid id, string userName, string password, long publicNumber)
{
    public Guid Id { get; } = id;
    public string UserName { get; } = userName;
    public string Password { get; set; } = password;
    public long PublicNumber { get; } = publicNumber;
    public HashSet<Guid> Friends { get; } = [];
    public HashSet<Guid> Incoming { get; } = [];
    public HashSet<Guid> Outgoing { get; } = [];
    public HashSet<Guid> Blocked { get; } = [];
    public List<PlayerInvitation> Invitations { get; } = [];
    public Dictionary<string, bool> Notifications { get; } = [];
    public List<WalletActivityEntry> Ledger { get; } = [];
    /// <summary>Set once the player has sent the app's adult declaration.</summary>
    public bool Adult { get; set; }
    public long Gold { get; set; }
    public long WalletVersion { get; set; }
    public DateOnly? DailyClaimed { get; set; }
    public AccountProfile Profile => new(Id, UserName);
}

/// <summary>Everything the stand-in holds, in memory, behind one lock.</summary>
public sealed partial class Store
{
    static readonly TimeSpan AccessLifetime = TimeSpan.FromHours(1), RefreshLifetime = TimeSpan.FromDays(30);
    readonly Lock _gate = new();
    readonly Dictionary<Guid, Account> _accounts = [];
    readonly Dictionary<string, Account> _names = new(StringComparer.OrdinalIgnoreCase);
    // Public numbers count registrations, so a deleted account's number is never given again.
    long _registered;
    readonly Dictionary<string, (Guid Player, DateTimeOffset Expires)> _access = [], _refresh = [];

    public T Locked<T>(Func<T> read) { lock (_gate) return read(); }

    /// <summary>Runs a signed-in request under the lock; a missing or unknown bearer token is a 401.</summary>
    public IResult Serve(HttpContext http, Func<Account, IResult> handle)
    {
        lock (_gate) return Player(http) is { } me ? handle(me) : Results.Unauthorized();
    }

    public Account? Find(Guid id) => _accounts.GetValueOrDefault(id);

    /// <summary>The account of the request's bearer token, from the Authorization header or the hub's access_token query.</summary>
    public Account? Player(HttpContext http) =>
        _access.TryGetValue(Bearer(http), out var access) && access.Expires > DateTimeOffset.UtcNow ? Find(access.Player) : null;

    static string Bearer(HttpContext http)
    {
        var header = http.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : http.Request.Query["access_token"].ToString();
    }

    public IResult Register(AccountCredentials input)
    {
        if (string.IsNullOrWhiteSpace(input.UserName) || string.IsNullOrEmpty(input.Password))
            return Results.BadRequest(new AccountError(AccountErrorCodes.InvalidCredentials, "A name and a password are required."));
        if (_names.ContainsKey(input.UserName.Trim()))
            return Results.Conflict(new AccountError(AccountErrorCodes.UserNameUnavailable, "That name is taken."));
        var account = new Account(Guid.NewGuid(), input.UserName.Trim(), input.Password, ++_registered);
        _accounts[account.Id] = account;
        _names[account.UserName] = account;
        return Results.Ok(Issue(account, NewToken()));
    }

    public IResult SignIn(AccountCredentials input) =>
        _names.TryGetValue(input.UserName.Trim(), out var account) && account.Password == input.Password
            ? Results.Ok(Issue(account, NewToken()))
            : Results.Json(new AccountError(AccountErrorCodes.InvalidCredentials, "Wrong name or password."), statusCode: StatusCodes.Status401Unauthorized);

    // The refresh token stays the same, so a retried refresh after a lost answer still succeeds.
    public IResult Refresh(RefreshAccountSession input) =>
        _refresh.TryGetValue(input.RefreshToken, out var refresh) && refresh.Expires > DateTimeOffset.UtcNow && Find(refresh.Player) is { } account
            ? Results.Ok(Issue(account, input.RefreshToken))
            : Results.Unauthorized();

    public IResult SignOut(Account me, RefreshAccountSession input)
    {
        if (_refresh.TryGetValue(input.RefreshToken, out var refresh) && refresh.Player == me.Id) _refresh.Remove(input.RefreshToken);
        foreach (var token in _access.Where(pair => pair.Value.Player == me.Id).Select(pair => pair.Key).ToArray()) _access.Remove(token);
        return Results.NoContent();
    }

    AccountSession Issue(Account account, string refreshToken)
    {
        var now = DateTimeOffset.UtcNow;
        var access = NewToken();
        _access[access] = (account.Id, now + AccessLifetime);
        Seen(access, refreshToken, now);
        if (!_refresh.ContainsKey(refreshToken)) _refresh[refreshToken] = (account.Id, now + RefreshLifetime);
        return new(account.Profile, access, refreshToken, now + AccessLifetime, _refresh[refreshToken].Expires);
    }

    static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

}

public static class AccountRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapPost("api/account/register", (AccountCredentials input) => store.Locked(() => store.Register(input)));
        app.MapPost("api/account/sign-in", (AccountCredentials input) => store.Locked(() => store.SignIn(input)));
        app.MapPost("v4/account/session/refresh", (RefreshAccountSession input) => store.Locked(() => store.Refresh(input)));
        // Sign-out: the app posts its refresh token here with its bearer token, and both are revoked.
        app.MapPost("api/account/refresh", (HttpContext http, RefreshAccountSession input) => store.Serve(http, me => store.SignOut(me, input)));
        app.MapGet("v4/account/external-login/providers", () => Results.Ok(Array.Empty<ExternalLoginProvider>()));
    }
}
