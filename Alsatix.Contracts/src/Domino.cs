/*
 * Carries one viewer's picture of a domino match: players, the viewer's own hand, board, stock
 * count, turn and last round result.
 */
namespace Alsatix.Contracts;

public sealed record DominoView(Guid MatchId, string RulesVersion, string Status, int RoundNumber, Guid ViewerId, Guid? TurnPlayerId, Guid? WinnerId, IReadOnlyList<DominoPlayerView> Players, IReadOnlyList<DominoTile> Hand, IReadOnlyList<PlacedDomino> Board, int StockCount, DominoRoundResult LastRoundResult, bool TeamPlay = false, long ActionSequence = 0, IReadOnlyList<DominoLastAction>? LastActions = null, GameClock? Clock = null, long? NextRoundAtUnixMs = null, int? OpeningTileId = null, bool ManualDraw = false);
/// <summary>
/// Pairs a DominoView with a long Version counter.
/// </summary>
public sealed record DominoSnapshot(long Version, DominoView View);
