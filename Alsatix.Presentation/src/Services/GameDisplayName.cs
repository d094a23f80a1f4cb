/*
 * Maps room codes and rules strings to localized game names, and maps rules back to stable codes.
 * ForCode ignores case and returns an unknown code unchanged. ForRules and KeyForRules test the
 * rules predicates in order and the first match wins. The two orders differ: KeyForRules checks
 * snakes before rockets. Backgammon names two specific Backgammon variants and falls back to the
 * general Backgammon name.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Stable room codes versus player-visible names: lobbies may group several rulesets under one mechanic.
/// </summary>
public static class GameDisplayName
{
    /// <summary>
    /// Lowercases with the invariant culture before matching, so "Chess" and "CHESS" both give the
    /// chess name. Both snakes aliases share the snakes name, and ninetynine yields the literal
    /// "99".
    /// </summary>
    public static string ForCode(string code) => code.ToLowerInvariant() switch
    {
        "domino" => L.Games_Domino,
        "chess" => L.Games_Chess,
        "ludo" => L.Games_Ludo,
        "snakes" => L.Games_Snakes,
        "snakes-alias-1" => L.Games_Snakes,
        "snakes-alias-2" => L.Games_Snakes,
        "millebornes" => L.Games_MilleBornes,
        "ninetynine" => "99",
        "scopa" => L.Games_Scopa,
        "estimation" => L.Games_Estimation,
        "splendor" => L.Games_Splendor,
        "farkle" => L.Games_Farkle,
        "jackaroo" => L.Games_Jackaroo,
        "backgammon" => L.Games_Backgammon,
        _ => code
    };

    /// <summary>
    /// Matching is case-sensitive and depends on order. Board rockets are tested before the Ludo
    /// teams and solo checks, and the rocket name is then split by IsTeams. The literal "scopa-15"
    /// comes before the general Scopa check so it keeps its own name. All-Fives comes before the
    /// general domino check. The five exact Jackaroo versions come before Jackaroo Supports. The
    /// Farkle name carries the target read from the rules. Anything unmatched returns fallback, or
    /// the unsupported name when fallback is null.
    /// </summary>
    public static string ForRules(string rules, string? fallback = null) => rules switch
    {
        var r when Alsatix.Contracts.OnlineRaceRules.HasBoardRockets(r) =>
            Alsatix.Contracts.OnlineRaceRules.IsTeams(r) ? L.Games_LudoRocketsTeams : L.Games_LudoRockets,
        var r when Alsatix.Contracts.OnlineRaceRules.IsLudoTeams(r) => L.Games_LudoTeams,
        var r when Alsatix.Contracts.OnlineRaceRules.IsLudoSolo(r) => L.Games_Ludo,
        var r when Alsatix.Contracts.OnlineRaceRules.IsSnakes(r) => L.Games_Snakes,
        Alsatix.Contracts.OnlineChessRules.Version => L.Games_Chess,
        var r when Alsatix.Contracts.BackgammonRules.Supports(r) => Backgammon(r),
        var r when Alsatix.Contracts.OnlineMilleBornesRules.Supports(r) =>
            r == Alsatix.Contracts.OnlineMilleBornesRules.TeamsVersion ? L.Games_MilleTeams : L.Games_MilleBornes,
        var r when Alsatix.Contracts.OnlineNinetyNineRules.Supports(r) => "99",
        "scopa-15" => L.Games_ScopaFifteen,
        var r when Alsatix.Contracts.OnlineScopaRules.Supports(r) => L.Games_Scopa,
        var r when Alsatix.Contracts.OnlineEstimationRules.Supports(r) => L.Games_Estimation,
        var r when Alsatix.Contracts.OnlineSplendorRules.Supports(r) => L.Games_Splendor,
        var r when Alsatix.Contracts.OnlineFarkleRules.Supports(r) => L.Games_FarkleTarget(Alsatix.Contracts.OnlineFarkleRules.Target(r)),
        var r when Alsatix.Contracts.DominoRules.IsAllFives(r) => L.Games_DominoFives,
        var r when Alsatix.Contracts.DominoRules.Supports(r) => L.Games_Domino,
        Alsatix.Contracts.OnlineJackarooRules.BasicVersion => L.Games_JackarooBasic,
        Alsatix.Contracts.OnlineJackarooRules.BasicQuickVersion => L.Games_JackarooQuick,
        Alsatix.Contracts.OnlineJackarooRules.ComplexVersion => L.Games_JackarooComplex,
        Alsatix.Contracts.OnlineJackarooRules.ComplexQuickVersion => L.Games_JackarooComplexQuick,
        Alsatix.Contracts.OnlineJackarooRules.DuelVersion => L.Games_JackarooDuel,
        _ when Alsatix.Contracts.OnlineJackarooRules.Supports(rules) => L.Games_Jackaroo,
        _ => fallback ?? L.Games_Unsupported
    };

    // Stable game code for the rules, as accepted by ForCode.
    public static string KeyForRules(string rules) => rules switch
    {
        var r when Alsatix.Contracts.OnlineRaceRules.IsSnakes(r) => "snakes",
        var r when Alsatix.Contracts.OnlineRaceRules.HasBoardRockets(r)
            || Alsatix.Contracts.OnlineRaceRules.IsLudoTeams(r)
            || Alsatix.Contracts.OnlineRaceRules.IsLudoSolo(r) => "ludo",
        Alsatix.Contracts.OnlineChessRules.Version => "chess",
        var r when Alsatix.Contracts.BackgammonRules.Supports(r) => "backgammon",
        var r when Alsatix.Contracts.OnlineMilleBornesRules.Supports(r) => "millebornes",
        var r when Alsatix.Contracts.OnlineNinetyNineRules.Supports(r) => "ninetynine",
        var r when Alsatix.Contracts.OnlineScopaRules.Supports(r) => "scopa",
        var r when Alsatix.Contracts.OnlineEstimationRules.Supports(r) => "estimation",
        var r when Alsatix.Contracts.OnlineSplendorRules.Supports(r) => "splendor",
        var r when Alsatix.Contracts.OnlineFarkleRules.Supports(r) => "farkle",
        var r when Alsatix.Contracts.DominoRules.Supports(r) => "domino",
        var r when Alsatix.Contracts.OnlineJackarooRules.Supports(r) => "jackaroo",
        _ => "generic"
    };

    /// <summary>Codes stay stable; visible names may disambiguate Backgammon rule variants.</summary>
    public static string Backgammon(string rules) => rules switch
    {
        BackgammonRules.ThirtyOneVersion => L.Games_BackgammonThirtyOne,
        BackgammonRules.MahbusaVersion => L.Games_BackgammonMahbusa,
        _ => L.Games_Backgammon
    };
}
