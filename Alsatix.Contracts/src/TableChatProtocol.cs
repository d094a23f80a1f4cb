/*
 * Two outcome sets for table chat and reactions; only reactions can fail with VersionConflict.
 */
namespace Alsatix.Contracts;

public enum TableChatOutcome
{
    Accepted,
    Replayed,
    Forbidden,
    InvalidRequest,
    RequestConflict,
    RateLimited,
    Busy
}

public enum TableReactionOutcome
{
    Accepted,
    Replayed,
    Forbidden,
    InvalidRequest,
    RequestConflict,
    VersionConflict,
    RateLimited,
    Busy
}
