/*
 * Pairs a sound with a millisecond count and a volume defaulting to 1.
 */
namespace Alsatix.Presentation.Services;

public sealed record GameSoundStep(GameSound Sound, int Milliseconds, double Volume = 1);
