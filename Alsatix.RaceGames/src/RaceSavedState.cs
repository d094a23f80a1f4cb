using System.Collections.Generic;

namespace Alsatix.RaceGames;

/// <summary>Complete saved state of a race game, used to restore it later.</summary>
public sealed record RaceSavedState(
    RaceGameKind Kind,
    int PlayerCount,
    int CurrentPlayer,
    int? Winner,
    int DieValue,
    bool AwaitingMove,
    int RollCount,
    IReadOnlyList<RaceToken> Tokens,
    IReadOnlyList<int> Withdrawn,
    int ConsecutiveSixes = 0,
    bool TeamPlay = false,
    bool RollFirst = false,
    IReadOnlyList<int>? PendingDice = null,
    bool CaptureBonus = false,
    int BonusRolls = 0,
    bool HomeBonus = false,
    bool ColourChoice = false,
    IReadOnlyList<int>? Colours = null,
    int? ColourChooser = null,
    int SnakesBoard = 1,
    bool BoardRockets = false,
    bool ProtectedStacks = false,
    bool ColourSixPlays = false,
    bool SeatedColours = false);
