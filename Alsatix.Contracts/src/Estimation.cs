/*
 * Fixes the constants and card arithmetic for a four-player, 52-card trick game, and defines the
 * moves a player sends: call, pass, estimate or card.
 */
namespace Alsatix.Contracts;

public static class OnlineEstimationRules
{
    public const string Version = "estimation-v1";
    public const int Players = 4, DeckSize = 52, HandSize = 13, Rounds = 4, MinimumCall = 4, NoTrump = 4, MadeBonus = 10, CallerBonus = 20, AloneBonus = 10, NextRoundDelaySeconds = 10;
    public static readonly string[] Suits = ["Clubs", "Diamonds", "Hearts", "Spades"];
    public static bool Supports(string version) => version == Version;
    // Strength zero is the 2; the ACE is highest at strength twelve.
    public static int Suit(int card) => card / HandSize;
    public static int Strength(int card) => card % HandSize;
    /// <summary>
    /// Strength 12 maps to face rank 1, and every other strength adds 2, so strength 0 gives 2 and
    /// 11 gives 13.
    /// </summary>
    public static int FaceRank(int card) => Strength(card) == 12 ? 1 : Strength(card) + 2;
    public static NinetyNineCardView Card(int id)
    {
        // Rejects ids outside 0 to 51 before they index Suits.
        if (id is < 0 or >= DeckSize) throw new ArgumentOutOfRangeException(nameof(id));
        return new(id, FaceRank(id), Suits[Suit(id)]);
    }
    /// <summary>
    /// Folds a call into one number, so 5 tricks with trump 4 gives 29.
    /// </summary>
    public static int CallValue(int tricks, int trump) => tricks * 5 + trump;
}
public sealed record EstimationMove(EstimationMoveKind Kind, int Tricks = 0, int Trump = 0, int CardId = 0)
{ public static EstimationMove Call(int tricks, int trump) => new(EstimationMoveKind.Call, tricks, trump);
  public static EstimationMove Pass { get; } = new(EstimationMoveKind.Pass);
  public static EstimationMove Estimate(int tricks) => new(EstimationMoveKind.Estimate, Tricks: tricks);
  public static EstimationMove Card(int id) => new(EstimationMoveKind.Card, CardId: id); }
public sealed record EstimationAction(EstimationActionKind Kind, EstimationMove? Play = null);
