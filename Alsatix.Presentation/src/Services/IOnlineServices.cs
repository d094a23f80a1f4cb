/*
 * Declares the shared online contract that view models use for the server address, the signed-in
 * player, the platform session and its tokens, storage notices and social access. Changed tells
 * listeners to re-read those properties. Default members give implementations without external
 * sign-in a fixed account-methods result and unsupported link calls.
 */
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Owns the online platform connection for every view model.</summary>
public interface IOnlineServices
{
    Uri Server { get; }
    AccountProfile? Player { get; }
    PlatformSession? Platform { get; }
    bool LoginExpired { get; }
    /// <summary>The file paths device-local assets actually live at — the writable
    /// location when the application directory refused a write, and null when both did.</summary>
    string? StorageNotice { get; }

    /// <summary>Raised when the player, the reachable platform, or the session changes.</summary>
    event Action? Changed;

    /// <summary>Discovers a server (configured, OS, loopback, Tailscale) and validates the saved session.</summary>
    Task InitializeAsync();
    /// <summary>Switches servers and re-validates the saved session on the new one.</summary>
    Task SetServerAsync(string address);
    Task SignInAsync(string name, string password, bool register);
    /// <summary>Signs out; returns a human message only when the server could not be told.</summary>
    Task<string?> SignOutAsync();
    Task<string?> AccessTokenAsync();
    /// <summary>The live platform for the current address, discovering one when this is the
    /// first reachable server — lounges, challenges and admin all call this.</summary>
    Task<PlatformSession?> GetPlatformAsync();
    SocialClient? GetSocialClient();

    /// <summary>
    /// Unless overridden, returns an already-completed result built from true and an empty provider
    /// list.
    /// </summary>
    public Task<ExternalAccountMethods> GetAccountMethodsAsync(CancellationToken ct = default) =>
        Task.FromResult(new ExternalAccountMethods(true, Array.Empty<ExternalLoginProvider>()));

    /// <summary>
    /// Because this member is not async, the NotSupportedException is thrown at the call itself
    /// rather than from the returned task; UnlinkExternalAsync behaves the same way.
    /// </summary>
    public Task SignInExternalAsync(string provider, bool link, string? password, CancellationToken ct) =>
        throw new NotSupportedException();

    public Task UnlinkExternalAsync(string provider, string? password, CancellationToken ct) =>
        throw new NotSupportedException();
}
