/*
 * Immutable records describe a finished domino round's outcome and the latest action taken, with
 * optional trace data on how the turn moved.
 */
namespace Alsatix.Contracts;

/// <summary>Trace metadata for turn advancement.</summary>
public sealed record DominoTurnTrace(
    Guid? Before,
    Guid? After,
    DominoMoveSource Source,
    string Reason);

/// <summary>
/// ClosedById defaults to null when omitted.
/// </summary>
public sealed record DominoRoundResult(
    bool IsTie,
    Guid? WinnerId,
    IReadOnlyList<DominoRoundStanding> Standings,
    Guid? ClosedById = null);

/// <summary>
/// Only Sequence, Kind and PlayerId are required; an omitted End reads as Right and Points as zero.
/// </summary>
public sealed record DominoLastAction(
    long Sequence,
    DominoActionKind Kind,
    Guid PlayerId,
    PlacedDomino? Placed = null,
    DominoEnd End = DominoEnd.Right,
    DominoTile? DrawnTile = null,
    int Points = 0,
    DominoTurnTrace? TurnTrace = null);
