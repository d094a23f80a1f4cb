/*
 * Names the outcomes of Ludo team requests and the states a team moves through.
 */
namespace Alsatix.Contracts;

public enum LudoTeamOutcome
{
    Succeeded, NotFound, InvalidRequest, AlreadyActive, Conflict, Full, LeaderRequired, NotReady, MatchStarted, Busy
}

public enum LudoTeamStatus { Open, Searching, Matched, Closed, Expired }
