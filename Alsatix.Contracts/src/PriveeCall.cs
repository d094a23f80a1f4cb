/*
 * Immutable records describing a call command, a call, and state that wraps one call.
 */
namespace Alsatix.Contracts;

public sealed record PrivateCallCommand(Guid RequestId, string Action, Guid Target);

public sealed record PrivateCall(Guid Id, Guid Caller, Guid Callee, string PeerName, string Status, DateTimeOffset ExpiresAt);

public sealed record PrivateCallState(PrivateCall Call);
