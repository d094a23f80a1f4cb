/*
 * Immutable records carrying the data of each account recovery step; they hold values only and do
 * no checking.
 */
using System;

namespace Alsatix.Contracts;

public sealed record AccountRecoveryAvailability(
    bool Available);

public sealed record AccountRecoveryEmail(
    bool Available,
    string? MaskedEmail,
    bool HasPassword);

public sealed record RequestPasswordRecovery(
    string Email);

public sealed record RequestRecoveryEmail(
    string Email,
    string Password);

public sealed record AccountRecoveryChallenge(
    Guid ChallengeId,
    int ExpiresInSeconds,
    int RetryAfterSeconds);

/// <summary>
/// ChallengeId shares name and type with the field in AccountRecoveryChallenge.
/// </summary>
public sealed record VerifyRecoveryCode(
    Guid ChallengeId,
    string Code);

public sealed record AccountRecoveryGrant(
    string ResetToken,
    int ExpiresInSeconds);

/// <summary>
/// ResetToken shares name and type with the field in AccountRecoveryGrant.
/// </summary>
public sealed record CompletePasswordRecovery(
    string ResetToken,
    string Password);
