/*
 * Lists the Estimation action kinds and the move kinds for bidding, estimating and card play.
 */
namespace Alsatix.Contracts;

public enum EstimationActionKind
{
    Ready,
    Decline,
    Play,
    Resign,
    NextRound
}

public enum EstimationMoveKind
{
    Pass,
    Call,
    Estimate,
    Card
}
