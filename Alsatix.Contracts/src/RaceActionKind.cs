/*
 * Lists race game actions, from rolling and moving to choosing a colour.
 */
namespace Alsatix.Contracts;

public enum RaceActionKind
{
    Ready,
    Decline,
    Roll,
    Move,
    Resign,
    GoldenRoll,
    Rocket,
    ChooseColour,
    ColourRoll,
    RocketMove
}
