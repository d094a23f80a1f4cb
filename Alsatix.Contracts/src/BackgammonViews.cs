/*
 * Immutable data records that carry a backgammon match's state as seen by one viewer: a versioned
 * snapshot wraps the view, and the view nests player entries, legal moves and action records.
 */
namespace Alsatix.Contracts;

public sealed record BackgammonSnapshot(long Version, BackgammonView View);

/// <summary>
/// Parameters after LegalMoves are optional and default to null, except Round, which defaults to
/// zero.
/// </summary>
public sealed record BackgammonView(
    Guid MatchId, string RulesVersion, string Status, Guid ViewerId,
    IReadOnlyList<BackgammonPlayerView> Players,
    int[] Points, int[] Bar, int[] Off,
    int CurrentPlayer, Guid? TurnPlayerId, int[] Dice, int[] RemainingDice,
    bool Opening, int? Winner, int WinPoints,
    IReadOnlyList<BackgammonMove> LegalMoves,
    BackgammonLastAction? LastAction = null,
    IReadOnlyList<BackgammonLastAction>? RecentActions = null, GameClock? Clock = null,
    int[]? Locked = null, int[]? Scores = null, int Round = 0);

/// <summary>
/// Optional fields default to null or false, so a caller sets only those it needs.
/// </summary>
public sealed record BackgammonLastAction(
    long Sequence, string Kind, int Player,
    int[]? Dice = null, BackgammonMove? Move = null, bool Hit = false,
    int? Winner = null, bool Golden = false, bool Locked = false,
    int? RoundPoints = null);
