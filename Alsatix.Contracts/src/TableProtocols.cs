/*
 * Lists the results a table chat message or a table reaction can return; only reactions include
 * VersionConflict.
 */
namespace Alsatix.Contracts;

public enum TableChatOutcome
{
    Accepted, Replayed, Forbidden, InvalidRequest, RequestConflict, RateLimited, Busy
}

public enum TableReactionOutcome
{
    Accepted, Replayed, Forbidden, InvalidRequest, RequestConflict, VersionConflict, RateLimited, Busy
}
