/*
 * Immutable positional records carry the state of a crocodile game and the players and passes of a
 * bomb game; record equality compares their array fields by reference, not by contents.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Current, EndsAt, GameEndsAt, LastMove, Loser and Outcome are nullable, so readers must handle
/// them being absent.
/// </summary>
public sealed record CouncilCrocodile(
    Guid Id,
    long Revision,
    string RulesVersion,
    string Phase,
    CouncilActivityPerson Organizer,
    CouncilActivityPerson[] Registered,
    CouncilCrocodilePlayer[] Players,
    int Step,
    Guid? Current,
    DateTimeOffset? EndsAt,
    DateTimeOffset? GameEndsAt,
    int[] Pressed,
    CouncilCrocodileMove? LastMove,
    Guid? Loser,
    string? Outcome);

public sealed record CouncilBombPlayer(
    Guid PlayerId,
    string Name,
    int Seat,
    bool Active);

public sealed record CouncilBombPass(
    int Step,
    Guid From,
    Guid To,
    bool Departure);
