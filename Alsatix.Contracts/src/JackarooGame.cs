/*
 * Names Jackaroo table actions and the kinds of play a move can be.
 */
namespace Alsatix.Contracts;

public enum JackarooActionKind { Ready, Decline, Play, Resign }
public enum JackarooPlayKind { Enter, Move, Split, Swap, Burn, Discard }
