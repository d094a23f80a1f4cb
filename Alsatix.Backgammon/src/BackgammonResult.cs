using Alsatix.Contracts;

namespace Alsatix.Backgammon;

/// <summary>Outcome of a player's action.</summary>
public sealed record BackgammonResult(
    bool Accepted,
    int Player,
    string Kind,
    int[]? Dice = null,
    BackgammonMove? Move = null,
    bool Hit = false,
    bool Golden = false,
    bool Locked = false,
    int? RoundPoints = null);
