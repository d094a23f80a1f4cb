using System;

namespace Alsatix.Contracts;

/// <summary>
/// The generation of the rules a build plays and a room negotiates.
/// </summary>
public static class RulesGeneration
{
    /// <summary>The generation a current client plays.</summary>
    public const int Current = 12;

    /// <summary>The request header that carries a client's generation.</summary>
    public const string Header = "X-Lanromex-Rules";

    /// <summary>The generation a variant string names, or 1 for one that names none.</summary>
    public static int Required(string? rulesVersion) => rulesVersion switch
    {
        var v when OnlineEstimationRules.Supports(v) => Current,
        OnlineScopaRules.FifteenVersion => 11,
        var v when OnlineScopaRules.Supports(v) => 10,
        var v when OnlineRaceRules.SeatsColours(v) => 9,
        var v when OnlineMilleBornesRules.Supports(v) => 7,
        var v when OnlineRaceRules.ColourSixPlays(v) => 6,
        "snakes-ladders-v4" => 8,
        "snakes-ladders-v3" => 6,
        var v when OnlineRaceRules.ProtectsStacks(v) => 5,
        "domino-all-fives-open-draw-v6" or "ludo-roll-first-v4" or "ludo-teams-roll-first-v4"
            or "snakes-ladders-v2" or "ninety-nine-v2" => 2,
        var v when OnlineFarkleRules.Reveals(v) => 2,
        "backgammon-mahbusa-v1" or "backgammon-31-v1" => 3,
        "ludo-rockets-v1" or "ludo-teams-rockets-v1" => 4,
        _ => 1
    };

    /// <summary>Whether a client of <paramref name="clientGeneration"/> plays a room of this variant.</summary>
    public static bool Supports(int clientGeneration, string? rulesVersion) =>
        Required(rulesVersion) <= Math.Max(1, clientGeneration);

    /// <summary>The generation this header value names, or 1 when it is absent or unreadable.</summary>
    public static int FromHeader(string? value) =>
        int.TryParse(value, out var g) && g > 0 ? g : 1;
}
