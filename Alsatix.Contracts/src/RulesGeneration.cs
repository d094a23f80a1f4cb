/*
 * Maps a room's rules-version string to the lowest device generation able to play it, and checks a
 * device's declared generation against that. FromHeader turns header text into a generation, and
 * Supports compares that generation with Required. An unlisted version needs only generation 1.
 */
namespace Alsatix.Contracts;

/// <summary>Which rule-set generation a device speaks, declared on each connection.
///
/// A rule set that needs more than an older device knows carries a generation the device must
/// have before it may play that set.</summary>
public static class RulesGeneration
{
    /// <summary>
    /// The highest value Required returns, so a device declaring this or more passes Supports for
    /// every listed version.
    /// </summary>
    public const int Current = 14;

    /// <summary>The header that carries a device's generation on every call.</summary>
    public const string Header = "X-Lanromex-Rules";

    /// <summary>
    /// Arms are tried top to bottom and the first match wins, so order matters where a string fits
    /// more than one; the exact FifteenVersion arm sits above the Scopa Supports arm, giving it 11
    /// instead of 10.
    /// </summary>
    public static int Required(string rulesVersion) =>
        rulesVersion switch
        {
            _ when OnlineMilleBornesRules.IsOptioned(rulesVersion) => Current,
            _ when OnlineInvestigationRules.Supports(rulesVersion) => 13,
            _ when OnlineEstimationRules.Supports(rulesVersion) => 12,
            OnlineScopaRules.FifteenVersion => 11,
            _ when OnlineScopaRules.Supports(rulesVersion) => 10,
            _ when OnlineRaceRules.SeatsColours(rulesVersion) => 9,
            _ when OnlineMilleBornesRules.Supports(rulesVersion) => 7,
            _ when OnlineRaceRules.ColourSixPlays(rulesVersion) => 6,
            "snakes-ladders-v4" => 8,
            "snakes-ladders-v3" => 6,
            _ when OnlineRaceRules.ProtectsStacks(rulesVersion) => 5,
            "domino-all-fives-open-draw-v6" or "ludo-roll-first-v4" or "ludo-teams-roll-first-v4"
                or "snakes-ladders-v2" or "ninety-nine-v2"
                => 2,
            _ when OnlineFarkleRules.Reveals(rulesVersion) => 2,
            "backgammon-mahbusa-v1" or "backgammon-31-v1" => 3,
            "ludo-rockets-v1" or "ludo-teams-rockets-v1" => 4,
            _ => 1,
        };

    /// <summary>
    /// A client generation below 1 counts as 1; for example, a client at 11 can play
    /// scopa-fifteen-v1 but not a set needing 12.
    /// </summary>
    public static bool Supports(int clientGeneration, string rulesVersion) =>
        Required(rulesVersion) <= Math.Max(1, clientGeneration);

    /// <summary>
    /// A missing, non-numeric, zero or negative value falls back to 1, while "14" gives 14.
    /// </summary>
    public static int FromHeader(string? value) =>
        int.TryParse(value, out var parsed) && parsed > 0 ? parsed : 1;
}
