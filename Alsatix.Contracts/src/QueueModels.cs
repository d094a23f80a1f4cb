/*
 * Lists matchmaking queue ticket states and the outcome codes of queue requests.
 */
namespace Alsatix.Contracts;

public enum QueueTicketStatus
{
    Waiting,
    Matched,
    Cancelled,
    Expired
}

public enum QueueOutcome
{
    Succeeded,
    AlreadyActive,
    TicketConflict,
    NotFound,
    Busy,
    InvalidRequest,
    NotCompleted
}
