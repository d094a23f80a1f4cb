using System.Text.Json;

namespace Alsatix.Contracts;

/// <summary>
/// A client -> server command envelope.
/// <para>
/// ExpectedVersion is the optimistic-concurrency guard. ProtocolVersion and
/// ConsentPolicyVersion travel on the wire so the server — never the client —
/// decides compatibility.
/// </para>
/// </summary>
public sealed record CommandRequest(
    Guid CommandId,
    Guid AggregateId,
    long ExpectedVersion,
    string CommandType,
    JsonElement Payload)
{
    /// <summary>
    /// Wire protocol version. Bump when the envelope gains a required field.
    /// </summary>
    public int ProtocolVersion { get; init; } = 1;

    /// <summary>
    /// The consent-policy version the client understood when the user
    /// expressed consent. Absent/null = no consent claimed.
    /// </summary>
    public string? ConsentPolicyVersion { get; init; }
}
