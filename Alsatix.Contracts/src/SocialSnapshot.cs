/*
 * Two immutable records carry social state, with table snapshots nested in the social snapshot's
 * Tables list.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Callers giving only the first seven values get the default rules version, revision zero, and
/// null time control, options and runtime.
/// </summary>
public sealed record PrivateTableSnapshot(
    Guid TableId,
    AccountProfile Host,
    int PlayerCount,
    string Status,
    DateTimeOffset ExpiresAt,
    Guid? MatchId,
    IReadOnlyList<PrivateTableMember> Members,
    string RulesVersion = "domino-double6-loss100-v1",
    string? TimeControl = null,
    long Revision = 0,
    PrivateTableOptions? Options = null,
    PrivateTableRuntime? Runtime = null);

/// <summary>
/// Community defaults to null and CanReviewReports to false when omitted.
/// </summary>
public sealed record SocialSnapshot(
    IReadOnlyList<AccountProfile> Friends,
    IReadOnlyList<AccountProfile> IncomingRequests,
    IReadOnlyList<AccountProfile> OutgoingRequests,
    IReadOnlyList<AccountProfile> BlockedPlayers,
    IReadOnlyList<PrivateTableSnapshot> Tables,
    CommunitySnapshot? Community = null,
    bool CanReviewReports = false);
