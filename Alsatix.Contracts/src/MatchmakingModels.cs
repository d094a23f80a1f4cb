using System;
using System.Collections.Generic;

namespace Alsatix.Contracts;

/// <summary>
/// A request to queue a premade team as one unit.
/// </summary>
/// <param name="TeamId">The stable team identifier.</param>
/// <param name="SearchId">The new or retried search identifier.</param>
/// <param name="RulesVersion">The rules version required for the ticket.</param>
/// <param name="TimeControl">The optional time-control tier.</param>
public sealed record StartLudoTeamSearchRequest(
    Guid TeamId,
    Guid SearchId,
    string RulesVersion = "ludo-classic-teams-v1",
    string? TimeControl = null);

/// <summary>
/// One player in a premade team.
/// </summary>
/// <param name="PlayerId">The member player id.</param>
/// <param name="IsLeader">Whether the player is the leader.</param>
/// <param name="DisplayName">The optional display name.</param>
public sealed record LudoTeamMember(
    Guid PlayerId,
    bool IsLeader,
    string? DisplayName = null);

/// <summary>
/// A projection of all mutable premade-team state.
/// </summary>
public sealed record LudoTeamSnapshot(
    Guid TeamId,
    string Code,
    Guid LeaderId,
    LudoTeamStatus Status,
    bool AllowBots,
    long Revision,
    DateTimeOffset ExpiresAt,
    IReadOnlyList<LudoTeamMember> Members,
    Guid? SearchId,
    QueueTicketSnapshot? Ticket);

/// <summary>
/// The result of a premade-team mutation.
/// </summary>
public sealed record LudoTeamResult(
    LudoTeamOutcome Outcome,
    LudoTeamSnapshot? Team,
    string? ErrorCode);

/// <summary>
/// The tuple that scopes matchmaking compatibility.
/// </summary>
public sealed record MatchmakingPreferences(
    int PlayerCount,
    string RulesVersion,
    bool AllowBots = false,
    string? TimeControl = null);

/// <summary>
/// A request to queue a single player.
/// </summary>
public sealed record JoinQueueRequest(
    Guid TicketId,
    MatchmakingPreferences Preferences)
{
    /// <summary>
    /// Gets the supported matchmaking protocol version.
    /// </summary>
    public int ProtocolVersion { get; init; } = 1;

    /// <summary>
    /// Gets a value indicating whether a manual domino draw is requested by this queue entry.
    /// </summary>
    public bool ManualDominoDraw { get; init; }
}
