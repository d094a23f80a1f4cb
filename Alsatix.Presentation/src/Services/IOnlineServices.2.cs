namespace Alsatix.Presentation.Services;

using Alsatix.Client;
using Alsatix.Contracts;

/// <summary>
/// Services needed by the online screens.  One implementation per platform.
/// </summary>
public interface IOnlineServices
{
    Uri Server { get; }
    AccountProfile? Player { get; }
    PlatformSession? Platform { get; }
    bool LoginExpired { get; }
    string? StorageNotice { get; }
    event Action? Changed;
    Task InitializeAsync();
    Task SetServerAsync(string address);
    Task SignInAsync(string name, string password, bool register);
    Task<string?> SignOutAsync();
    Task<string?> AccessTokenAsync();
    Task<PlatformSession?> GetPlatformAsync();
    SocialClient GetSocialClient();

    /// <summary>Server-advertised external login methods and requirements.</summary>
    Task<ExternalAccountMethods> GetAccountMethodsAsync(CancellationToken ct = default) =>
        Task.FromResult(new ExternalAccountMethods(
            true,
            []));

    /// <summary>Opens the platform browser with a provider-supplied OAuth
    /// destination and receives the bounded server result. Linking is for an
    /// already-authenticated account; signing in never invents an account.</summary>
    Task SignInExternalAsync(string provider, bool link, string? password, CancellationToken ct) =>
        throw new NotSupportedException();

    /// <summary>Verifies the current account password and removes the exact
    /// verified link.</summary>
    Task UnlinkExternalAsync(string provider, string password, CancellationToken ct) =>
        throw new NotSupportedException();
}
