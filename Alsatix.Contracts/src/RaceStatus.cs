/*
 * Defines immutable positional records with value equality, describing each token's progress and
 * the most recent action.
 */
namespace Alsatix.Contracts;

public sealed record RaceTokenView(
    int Player,
    int Number,
    int Progress);

/// <summary>
/// Every parameter after Player has a default, so callers supply only the fields that apply.
/// </summary>
public sealed record RaceLastActionView(
    string Kind,
    int Player,
    int Die = 0,
    int? Token = null,
    int From = 0,
    int Landing = 0,
    int To = 0,
    int Captured = 0,
    bool ThirdSix = false,
    bool NoMove = false,
    long Sequence = 0,
    int? TokenPlayer = null,
    bool RollAgain = false,
    bool AutomaticMove = false,
    bool ColourRoll = false,
    int? ChosenColour = null);
