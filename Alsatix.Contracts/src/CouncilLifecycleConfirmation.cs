/*
 * Declares a record pairing a policy string with a room number.
 */
namespace Alsatix.Contracts;

public sealed record CouncilLifecycleConfirmation(string Policy, long RoomNumber);
