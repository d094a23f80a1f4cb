/*
 * Immutable records carrying operator-facing data (per-player presence, aggregate counts and
 * council summaries), with OperatorOverview nesting OperatorPlatformCount entries in its optional
 * Platforms array.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Positional with defaults, so callers may omit IsTest, LastActivity and Platforms.
/// </summary>
public sealed record OperatorPresence(
    Guid PlayerId,
    string UserName,
    string DisplayName,
    string Country,
    bool Online,
    Guid? CouncilId,
    string CouncilName,
    Guid? MatchId,
    string Rules,
    DateTimeOffset? LastLogin,
    bool IsTest = false,
    DateTimeOffset? LastActivity = null,
    string[]? Platforms = null);

/// <summary>
/// TestAccounts defaults to zero and Platforms to null when omitted.
/// </summary>
public sealed record OperatorOverview(
    long Players,
    int Online,
    long OpenCouncils,
    long ActiveMatches,
    long PendingReports,
    long TestAccounts = 0,
    OperatorPlatformCount[]? Platforms = null);

public sealed record OperatorPlatformCount(
    string Platform,
    int Players);

/// <summary>
/// Online here is a long count, unlike the bool flag in OperatorPresence.
/// </summary>
public sealed record OperatorCouncil(
    Guid Id,
    string Name,
    string Country,
    bool Private,
    bool Closed,
    string Owner,
    long Online);
