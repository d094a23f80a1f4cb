/*
 * Records capture a saved Splendor game, with its seats and table arrays, plus whether a submitted
 * move was accepted.
 */
namespace Alsatix.Splendor;

public sealed record SplendorSeat(int[] Tokens, int[] Purchased, int[] Reserved, int[] Nobles, bool Withdrawn = false);
public sealed record SplendorSavedState(
    string RulesVersion, int CurrentPlayer, int FirstPlayer, int Round, bool FinalRound, string Phase,
    int[] Bank, int[][] Decks, int[] Market, int[] Nobles, int[] UnusedNobles, SplendorSeat[] Seats,
    int[] RetiredCards, int[] Winners, int ActionCount = 0)
{
    /// <summary>
    /// Yields null both when no one has won yet and when several seats tie.
    /// </summary>
    public int? Winner => Winners.Length == 1 ? Winners[0] : null;
}
public sealed record SplendorResult(bool Accepted, int Player, Alsatix.Contracts.SplendorMove? Play = null);
