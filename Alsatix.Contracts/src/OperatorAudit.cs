/*
 * Immutable record of one operator action on a target, with its reason and time.
 */
namespace Alsatix.Contracts;

public sealed record OperatorAudit(
    long Sequence,
    string OperatorId,
    string OperatorName,
    string Action,
    string Target,
    string Reason,
    DateTimeOffset CreatedAt);
