using Alsatix.Chess;

namespace Alsatix.Presentation.Services;

/// <summary>
/// One piece type's share of a capture summary.
/// </summary>
public sealed record ChessCaptureGroup(ChessPieceKind Kind, int Count);
