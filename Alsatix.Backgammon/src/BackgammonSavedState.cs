using System.Security.Cryptography;

namespace Alsatix.Backgammon;

/// <summary>Persisted board state.</summary>
public sealed record BackgammonSavedState(
    int[] Points,
    int[] Bar,
    int[] Off,
    int CurrentPlayer,
    int[] Dice,
    int[] RemainingDice,
    bool Opening,
    int? Winner,
    int WinPoints,
    byte[] Seed,
    long RollCounter,
    int TurnNumber,
    string? RulesVersion = null,
    int[]? Locked = null,
    int[]? Scores = null,
    int Round = 0);
