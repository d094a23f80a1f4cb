/*
 * Lists the results shared by game commands, including CommandIdConflict and a generic Rejected.
 */
namespace Alsatix.Contracts;

public enum CommandOutcome
{
    Accepted, Replayed, Forbidden, NotFound, VersionConflict, CommandIdConflict, Busy, InvalidRequest, Rejected, TransportError
}
