/*
 * Pairs a long version number with a chess view in one immutable record.
 */
namespace Alsatix.Contracts;

public sealed record ChessSnapshot(long Version, ChessView View);
