/*
 * Holds immutable request records: one carries a Guid team id and bot flag, the other a code
 * string.
 */
namespace Alsatix.Contracts;

/// <summary>
/// AllowBots is false when the caller leaves it out.
/// </summary>
public sealed record CreateLudoTeamRequest(Guid TeamId, bool AllowBots = false);

public sealed record JoinLudoTeamRequest(string Code);
