/*
 * Lists the Jackaroo action kinds and the six play kinds.
 */
namespace Alsatix.Contracts;

public enum JackarooActionKind
{
    Ready,
    Decline,
    Play,
    Resign
}

public enum JackarooPlayKind
{
    Enter,
    Move,
    Split,
    Swap,
    Burn,
    Discard
}
