/*
 * Names Splendor table actions and the kinds of move a turn can make.
 */
namespace Alsatix.Contracts;

public enum SplendorActionKind { Ready, Decline, Play, Resign }
public enum SplendorMoveKind { Take, Reserve, Buy, Return, Noble, Pass }
