/*
 * Records for an issued session with separate access and refresh expiries, an error code with its
 * message, and an account's sign-in methods.
 */
namespace Alsatix.Contracts;

public sealed record AccountSession(
    AccountProfile Player,
    string AccessToken,
    string RefreshToken,
    DateTimeOffset AccessTokenExpiresAt,
    DateTimeOffset RefreshTokenExpiresAt);

public sealed record AccountError(
    string Code,
    string Message);

/// <summary>
/// When the flags are omitted, a provider defaults to not linked and available.
/// </summary>
public sealed record ExternalLoginProvider(
    string Id,
    string DisplayName,
    bool Linked = false,
    bool Available = true);

public sealed record ExternalAccountMethods(
    bool HasPassword,
    IReadOnlyList<ExternalLoginProvider> Providers);
