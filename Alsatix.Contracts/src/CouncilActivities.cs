/*
 * Immutable positional records that hold council activity state, namely a tic-tac-toe snapshot and
 * a spy game's players, clues, vote tallies and round results, with no behaviour of their own.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Record equality compares array members such as Board by reference, so two snapshots whose arrays
/// hold equal contents are still unequal unless they share the same arrays.
/// </summary>
public sealed record CouncilTicTacToe(
    Guid Id,
    long Revision,
    string RulesVersion,
    string Phase,
    CouncilActivityPerson Organizer,
    CouncilActivityPerson[] Registered,
    CouncilActivityPerson[] Players,
    int[] Board,
    int Turn,
    DateTimeOffset? TurnEndsAt,
    Guid? Winner,
    string Outcome,
    int[] WinningCells,
    int? LastMove);

public sealed record CouncilSpyPlayer(Guid PlayerId, string Name, int Seat, bool Alive, string Role);

public sealed record CouncilSpyClue(int Step, int Round, bool Runoff, Guid PlayerId, string Text);

public sealed record CouncilSpyTally(Guid PlayerId, int Votes);

public sealed record CouncilSpyResult(
    int Round,
    bool Runoff,
    CouncilSpyTally[] Tallies,
    Guid? Eliminated,
    bool Tied);
