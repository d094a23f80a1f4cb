/*
 * Immutable record pairing a RaceView with a long version; equality compares both values.
 */
namespace Alsatix.Contracts;

public sealed record RaceSnapshot(
    long Version,
    RaceView View);
