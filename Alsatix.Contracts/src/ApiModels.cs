/*
 * Immutable positional records carrying the state of a council guessing game and a council spy
 * game; they hold only data and compare by value.
 */
namespace Alsatix.Contracts;

public sealed record CouncilGuessPlayer(Guid PlayerId, string Name, int Seat, bool Active, int Points, bool Solved);
public sealed record CouncilGuessClue(int Step, string Text);
public sealed record CouncilGuessAttempt(int Step, int Number, string Text, bool Correct, int Points);
/// <summary>
/// Speaker, EndsAt and Selected are nullable, so readers must handle their absence.
/// </summary>
public sealed record CouncilSpy(
    Guid Id,
    long Revision,
    string RulesVersion,
    string Phase,
    CouncilActivityPerson Organizer,
    CouncilActivityPerson[] Registered,
    CouncilSpyPlayer[] Players,
    int Round,
    int Step,
    bool Runoff,
    Guid? Speaker,
    DateTimeOffset? EndsAt,
    Guid[] VoteTargets,
    string Word,
    Guid? Selected,
    CouncilSpyClue[] Clues,
    CouncilSpyResult LastResult,
    string Outcome);
