/*
 * Sealed record bundling a FEN string, repetition counts, ply history and outcome.
 */
using System.Collections.Generic;

namespace Alsatix.Chess;

public sealed record ChessSavedPosition(
    string Fen,
    IReadOnlyDictionary<string, int> Repetitions,
    IReadOnlyList<ChessPly> History,
    ChessOutcome Outcome);
