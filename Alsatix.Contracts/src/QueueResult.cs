/*
 * Pairs a queue outcome with an optional ticket snapshot and error code.
 */
namespace Alsatix.Contracts;

public sealed record QueueResult(QueueOutcome Outcome, QueueTicketSnapshot? Ticket, string? ErrorCode);
