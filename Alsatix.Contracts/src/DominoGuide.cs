/*
 * Lists domino action kinds, the four end directions, and the sources a move can come from.
 */
namespace Alsatix.Contracts;

public enum DominoActionKind
{
    Ready,
    Play,
    Draw,
    Pass,
    CancelBeforeStart,
    VoteToEnd,
    WithdrawEndVote,
    Resign
}

public enum DominoEnd
{
    Left,
    Right,
    Up,
    Down
}

public enum DominoMoveSource
{
    Player,
    Bot,
    Forced,
    Clock,
    TemporaryBot
}
