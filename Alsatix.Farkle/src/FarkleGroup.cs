/*
 * Scoring group: die bit mask, reveal stage and points.
 */
using Alsatix.Contracts;

namespace Alsatix.Farkle;

public sealed record FarkleGroup(int Mask, int Stage, int Points);
