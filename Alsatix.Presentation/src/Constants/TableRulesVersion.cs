using Alsatix.Contracts;

namespace Alsatix.Presentation;

/// <summary>The rules versions a private table offers.</summary>
public static class TableRulesVersion
{
    public const string Chess = OnlineChessRules.Version;
    public const string Domino = DominoRules.Version;
    public const string DominoAllFives = DominoRules.AllFivesVersion;
    public const string DominoTeams = "domino-teams-v1";
    public const string LudoSolo = OnlineRaceRules.CurrentLudo;
    public const string Ludo = OnlineRaceRules.CurrentLudoRockets;
    public const string LudoTeams = OnlineRaceRules.CurrentLudoTeams;
    public const string SnakesLadders = OnlineRaceRules.CurrentSnakes;
    public const string SnakesLaddersTeams = "snakes-ladders-teams-v1";
    public const string Backgammon = BackgammonRules.Version;
    public const string LongNardy = "long-nardy-v1";
    public const string MilleBornese = OnlineMilleBornesRules.TeamsVersion;
    public const string MilleBorneseDuel = OnlineMilleBornesRules.Current;
    public const string Estimation = OnlineEstimationRules.Version;
    public const string EstimationTeams = "estimation-teams-v1";
    public const string NinetyNine = OnlineNinetyNineRules.Version;
    public const string Scopa = OnlineScopaRules.Version;
    public const string Splendor = OnlineSplendorRules.Version;
    public const string Jackaroo = OnlineJackarooRules.BasicVersion;
    public const string JackarooDuel = OnlineJackarooRules.DuelVersion;
    public const string JackarooTeams = "jackaroo-teams-v1";
    public const string JackarooSolo = "jackaroo-solo-v1";
    public const string JackarooClassic = "jackaroo-classic-v1";
}
