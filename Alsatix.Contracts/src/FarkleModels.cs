/*
 * Lists the Farkle action kinds and the roll, select and bank move kinds.
 */
namespace Alsatix.Contracts;

public enum FarkleActionKind
{
    Ready,
    Decline,
    Play,
    Resign
}

public enum FarkleMoveKind
{
    Roll,
    Select,
    Bank
}
