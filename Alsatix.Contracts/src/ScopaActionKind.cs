/*
 * Lists the Scopa action kinds, including the step to the next round.
 */
namespace Alsatix.Contracts;

public enum ScopaActionKind
{
    Ready,
    Decline,
    Play,
    Resign,
    NextRound
}
