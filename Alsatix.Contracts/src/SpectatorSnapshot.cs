/*
 * Bundles what a spectator receives: the table-match binding plus one optional snapshot slot per
 * game kind.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Every game snapshot defaults to null.
/// </summary>
public sealed record SpectatorSnapshot(TableMatchBinding Binding, DominoSnapshot? Domino = null, ChessSnapshot? Chess = null, RaceSnapshot? Race = null, JackarooSnapshot? Jackaroo = null, BackgammonSnapshot? Backgammon = null, NinetyNineSnapshot? NinetyNine = null, SplendorSnapshot? Splendor = null, FarkleSnapshot? Farkle = null, MilleBornesSnapshot? MilleBornes = null, ScopaSnapshot? Scopa = null, EstimationSnapshot? Estimation = null);
