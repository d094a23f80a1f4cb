using System;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// A player inviting friends to spectate a match, either the listed
/// <see cref="Friends"/> or, when <see cref="AllFriends"/> is set, all of them.
/// </summary>
public sealed record SpectatingInvite(Guid MatchId, Guid[] Friends, bool AllFriends = false);

/// <summary>Result envelope for a spectating invitation.</summary>
public sealed record SpectatingInviteResult(bool Success, int Sent = 0, string? ErrorCode = null);
