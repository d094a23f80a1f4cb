/*
 * Pairs an EstimationView with a version number in one immutable record.
 */
namespace Alsatix.Contracts;

public sealed record EstimationSnapshot(
    long Version,
    EstimationView View);
