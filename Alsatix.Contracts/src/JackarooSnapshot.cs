/*
 * Holds an immutable record that pairs a JackarooView with a long version number.
 */
namespace Alsatix.Contracts;

public sealed record JackarooSnapshot(long Version, JackarooView View);
