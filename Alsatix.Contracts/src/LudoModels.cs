/*
 * Lists the lifecycle states of a Ludo team and the outcome codes of its team actions.
 */
namespace Alsatix.Contracts;

public enum LudoTeamStatus
{
    Open,
    Searching,
    Matched,
    Closed,
    Expired
}

public enum LudoTeamOutcome
{
    Succeeded,
    NotFound,
    InvalidRequest,
    AlreadyActive,
    Conflict,
    Full,
    LeaderRequired,
    NotReady,
    MatchStarted,
    Busy
}
