/*
 * Pairs a domino view and its cue with a duration in milliseconds.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

public sealed record DominoPlaybackStep(DominoView View, DominoCue Cue, int Milliseconds);
