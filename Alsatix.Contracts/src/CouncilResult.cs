/*
 * Reports how a command ended, echoing its request and council ids.
 */
using System;

namespace Alsatix.Contracts;

/// <summary>
/// Outcome of a <see cref="CouncilCommand"/>.
/// </summary>
public sealed record CouncilResult(
    Guid RequestId,
    string Outcome,
    Guid CouncilId,
    long Version = 0,
    CouncilVoiceTicket? Voice = null,
    CouncilSeatInvite? SeatInvite = null,
    bool SeatInviteEnded = false
)
{
    /// <summary>
    /// Accepted and Replayed both count as success; any other Outcome string does not.
    /// </summary>
    public bool Success => Outcome is "Accepted" or "Replayed";
}
