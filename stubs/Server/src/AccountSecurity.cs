// Stand-in part: the account's security view (its privacy choices and its sign-in sessions, each one refresh token),
// naming this device and ending another session, as AccountSecurityClient sends them. In memory only.
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>One sign-in session (one refresh token) and the name the player gave its device.</summary>
public sealed class DeviceSession(DateTimeOffset signedIn)
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; set; } = "Unnamed device";
    public DateTimeOffset SignedInAt { get; } = signedIn;
    public DateTimeOffset RefreshedAt { get; set; } = signedIn;
}

public sealed partial class Store
{
    readonly Dictionary<string, DeviceSession> _devices = [];
    readonly Dictionary<string, string> _accessDevice = [];
    readonly Dictionary<Guid, AccountPrivacyPreferences> _privacy = [];

    /// <summary>Notes an issued access token against its session, which starts at its first sign-in.</summary>
    void Seen(string access, string refreshToken, DateTimeOffset now)
    {
        if (_devices.TryGetValue(refreshToken, out var device)) device.RefreshedAt = now;
        else _devices[refreshToken] = new(now);
        _accessDevice[access] = refreshToken;
    }

    string? CurrentSession(HttpContext http) => _accessDevice.GetValueOrDefault(Bearer(http));

    AccountPrivacyPreferences Privacy(Account me) => _privacy.GetValueOrDefault(me.Id) ?? new(1, true, true);

    public AccountSecurityView Security(Account me, HttpContext http)
    {
        var now = DateTimeOffset.UtcNow;
        var current = CurrentSession(http);
        var sessions = _refresh.Where(p => p.Value.Player == me.Id && p.Value.Expires > now && _devices.ContainsKey(p.Key))
            .Select(p => (Token: p.Key, Device: _devices[p.Key])).OrderBy(s => s.Device.SignedInAt)
            .Select(s => new AccountDeviceSession(s.Device.Id, s.Device.Name, s.Device.SignedInAt, s.Device.RefreshedAt, s.Token == current)).ToArray();
        return new(Privacy(me), sessions);
    }

    public IResult NameDevice(HttpContext http, AccountDeviceLabel input)
    {
        if (string.IsNullOrWhiteSpace(input.Name)) return Results.BadRequest();
        if (!_devices.TryGetValue(CurrentSession(http) ?? "", out var device)) return Results.NotFound();
        device.Name = input.Name.Trim();
        return Results.NoContent();
    }

    /// <summary>Saves the privacy choices over the version the player read; an older version is a conflict.</summary>
    public IResult SavePrivacy(Account me, AccountPrivacyUpdate input)
    {
        var known = Privacy(me);
        if (input.ExpectedVersion != known.Version) return Results.Conflict();
        _privacy[me.Id] = new(known.Version + 1, input.ShowPresence, input.AllowCouncilInvites, input.AllowSeatInvites ?? known.AllowSeatInvites);
        return Results.NoContent();
    }

    /// <summary>Ends another of the player's sessions: its refresh token and access tokens stop working.</summary>
    public IResult Revoke(Account me, HttpContext http, Guid id)
    {
        var token = _devices.FirstOrDefault(p => p.Value.Id == id).Key;
        if (token is null || !_refresh.TryGetValue(token, out var refresh) || refresh.Player != me.Id) return Results.NotFound();
        if (token == CurrentSession(http)) return Results.Conflict();
        EndSession(token);
        return Results.NoContent();
    }

    void EndSession(string refreshToken)
    {
        _refresh.Remove(refreshToken);
        _devices.Remove(refreshToken);
        foreach (var access in _accessDevice.Where(p => p.Value == refreshToken).Select(p => p.Key).ToArray())
        {
            _access.Remove(access);
            _accessDevice.Remove(access);
        }
    }
}

public static class AccountSecurityRoutes
{
    const string Account = "api/v1/account";

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet(Account + "/security", (HttpContext http) => store.Serve(http, me => Results.Ok(store.Security(me, http))));
        app.MapPut(Account + "/device", (HttpContext http, AccountDeviceLabel input) => store.Serve(http, _ => store.NameDevice(http, input)));
        app.MapPut(Account + "/privacy", (HttpContext http, AccountPrivacyUpdate input) => store.Serve(http, me => store.SavePrivacy(me, input)));
        app.MapDelete(Account + "/sessions/{id:guid}", (HttpContext http, Guid id) => store.Serve(http, me => store.Revoke(me, http, id)));
    }
}
