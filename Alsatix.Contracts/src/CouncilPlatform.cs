/*
 * Declares immutable positional records, compared by value, that carry game state: a guessing-game
 * snapshot with a revision number, plus crocodile-game players and moves.
 */
namespace Alsatix.Contracts;

public sealed record CouncilGuess(
    Guid Id,
    long Revision,
    string RulesVersion,
    string Phase,
    CouncilActivityPerson Organizer,
    CouncilActivityPerson[] Registered,
    CouncilGuessPlayer[] Players,
    int Step,
    int Turn,
    Guid? Describer,
    DateTimeOffset? EndsAt,
    string Word,
    CouncilGuessClue[] Clues,
    CouncilGuessAttempt Attempt,
    Guid[] Winners,
    string Outcome);

public sealed record CouncilCrocodilePlayer(Guid PlayerId, string Name, bool Active);

/// <summary>
/// Tooth is nullable, so a move can be built without a tooth value.
/// </summary>
public sealed record CouncilCrocodileMove(int Step, Guid PlayerId, int? Tooth, string Result);
