/*
 * Reports a move's outcome, and Rejected builds a refusal that carries the seat, the reason and an
 * empty action list.
 */
using Alsatix.Contracts;

namespace Alsatix.Investigation;

public sealed record InvestigationResult(bool Accepted, int Seat, IReadOnlyList<InvestigationLastActionView> Actions, string? Reason = null)
{
    public static InvestigationResult Rejected(int seat, string reason)
        => new(false, seat, Array.Empty<InvestigationLastActionView>(), reason);
}
