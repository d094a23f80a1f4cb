namespace Alsatix.Client;

// Login client transport (see docs/external_login.md). It owns the client side of
// the external login and knows nothing of the business flow above it, so every
// client sets one to suit its own constraints - a desktop client opens the system
// browser and waits on a loopback; the Android client uses a Custom Tab plus the
// app-link return. The transport never names a phase, and `begin` never names a
// port. Bearer / Machine-Key clients never reach the launcher.
public interface IExternalLoginLauncher
{
    // `begin` is the login client's own call - POST /Accounts/External/Begin - and
    // the launcher calls it with its redirect URI, then opens the URL it returns
    // and hands back the query the callback brought home.
    Task<IReadOnlyDictionary<string, string>> LaunchAsync(
        Func<string, Task<string>> begin, string state, CancellationToken ct);
}
