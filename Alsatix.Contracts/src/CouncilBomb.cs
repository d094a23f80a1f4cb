/*
 * Immutable state snapshot of a bomb activity: registration, players, current holder, pass timing,
 * and the final loser and outcome.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Record equality compares the Registered and Players arrays by reference, so snapshots with equal
/// contents in separate arrays are unequal.
/// </summary>
public sealed record CouncilBomb(
    Guid Id,
    long Revision,
    string RulesVersion,
    string Phase,
    CouncilActivityPerson Organizer,
    CouncilActivityPerson[] Registered,
    CouncilBombPlayer[] Players,
    int Step,
    Guid? Holder,
    DateTimeOffset? RegistrationEndsAt,
    DateTimeOffset? PassAvailableAt,
    CouncilBombPass LastPass,
    Guid? Loser,
    string Outcome);
