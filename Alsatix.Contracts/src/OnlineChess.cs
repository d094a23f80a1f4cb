/*
 * Names chess table actions, including draw offers and claims, and the rules version string.
 */
namespace Alsatix.Contracts;

public enum ChessActionKind
{
    Ready, Decline, Move, Resign, ClaimDraw, OfferDraw, AcceptDraw, DeclineDraw
}

public static class OnlineChessRules
{
    public const string Version = "chess-standard-v1";
}
