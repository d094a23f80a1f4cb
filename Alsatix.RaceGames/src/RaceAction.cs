/*
 * Immutable records carry a token's player, number and progress, and the result of one game step.
 */
using System.Collections.Generic;

namespace Alsatix.RaceGames;

public sealed record RaceToken(int Player, int Number, int Progress);

/// <summary>
/// Only Accepted and Player are required; every other field has a default, and FollowingActions can
/// nest further actions.
/// </summary>
public sealed record RaceAction(
    bool Accepted,
    int Player,
    int Die = 0,
    int? Token = null,
    int From = 0,
    int Landing = 0,
    int To = 0,
    int Captured = 0,
    bool ThirdSix = false,
    bool NoMove = false,
    string? Error = null,
    int? TokenPlayer = null,
    bool AutomaticMove = false,
    bool RollAgain = false,
    IReadOnlyList<RaceAction>? FollowingActions = null,
    bool ColourRoll = false,
    int? ChosenColour = null,
    bool BoardRocket = false);
