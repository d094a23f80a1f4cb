using Alsatix.Contracts;

namespace Alsatix.Scopa;

/// <summary>Outcome of applying a play or a skip.</summary>
public sealed record ScopaResult(bool Accepted, int Player, ScopaPlay? Play = null, bool Sweep = false, bool RoundEnded = false, int Round = 1, long Leftover = 0, int? LeftoverSide = null);
