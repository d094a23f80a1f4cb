using System.Collections.Generic;

namespace Alsatix.Chess;

/// <summary>
/// Snapshot passed to an opponent, with the repetition counts of the position.
/// </summary>
public sealed record ChessSearchPosition(string Fen, IReadOnlyDictionary<string, int> Repetitions);
