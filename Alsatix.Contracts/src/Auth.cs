/*
 * Immutable request and response records for external login, unlinking and account deletion; the
 * AttemptId returned in ExternalLoginAttempt is what ExchangeExternalLogin sends back.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Link defaults to false and Password to null, so callers can omit both.
/// </summary>
public sealed record StartExternalLogin(
    string Provider,
    string ReturnUri,
    string CodeChallenge,
    string State,
    bool Link = false,
    string? Password = null);

public sealed record ExternalLoginAttempt(
    string AttemptId,
    string AuthorizationUri,
    DateTimeOffset ExpiresAt);

public sealed record ExchangeExternalLogin(
    string AttemptId,
    string Code,
    string CodeVerifier,
    string State,
    string? DeviceName = null);

public sealed record ExternalLoginResult(AccountSession Session, bool Linked);

public sealed record UnlinkExternalLogin(string Provider, string? Password = null);

public sealed record DeleteAccountRequest(Guid RequestId, string ReceiptSecret);

public sealed record DeletionStatusRequest(Guid RequestId, string ReceiptSecret);
