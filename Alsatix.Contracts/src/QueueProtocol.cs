/*
 * Names the states of a matchmaking queue ticket and the outcomes of queue requests.
 */
namespace Alsatix.Contracts;

public enum QueueTicketStatus { Waiting, Matched, Cancelled, Expired }
public enum QueueOutcome { Succeeded, AlreadyActive, TicketConflict, NotFound, Busy, InvalidRequest, NotCompleted }
