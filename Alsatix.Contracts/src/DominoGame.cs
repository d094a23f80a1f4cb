/*
 * Names the actions a domino player sends, the board end a tile is placed on, and what kind of
 * actor made a move.
 */
namespace Alsatix.Contracts;

public enum DominoActionKind { Ready, Play, Draw, Pass, CancelBeforeStart, VoteToEnd, WithdrawEndVote, Resign }
public enum DominoEnd { Left, Right, Up, Down }
public enum DominoMoveSource { Player, Bot, Forced, Clock, TemporaryBot }
