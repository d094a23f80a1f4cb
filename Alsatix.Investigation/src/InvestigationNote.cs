/*
 * A player's note holds the turn, a source, a fact, and a seat that defaults to -1.
 */
using Alsatix.Contracts;

namespace Alsatix.Investigation;

public sealed record InvestigationNote(int Turn, string Source, InvestigationFact Fact, int Seat = -1);
