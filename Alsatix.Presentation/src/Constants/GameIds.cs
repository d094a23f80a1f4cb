namespace Alsatix.Presentation;

/// <summary>The game ids of the game catalogue (GameGuide.GameId).</summary>
public static class GameIds
{
    public const string Backgammon = "backgammon";
    public const string BackgammonMahbusa = "backgammon-mahbusa";
    public const string Backgammon31 = "backgammon-31";
    public const string Domino39 = "domino";
    public const string DominoFives = "domino-fives";
    public const string Chess = "chess";
    public const string Ludo = "ludo";
    public const string LudoRockets = "ludo-rockets";
    public const string LudoTeams = "ludo-teams";
    public const string Snakes = "snakes";
    public const string Jackaroo = "jackaroo";
    public const string NinetyNine = "ninetynine";
    public const string Scopa = "scopa";
    public const string ScopaFifteen = "scopa-15";
    public const string Estimation = "estimation";
    public const string MilleBornes = "millebornes";
    public const string MilleBornesTeams = "millebornes-teams";
    public const string Splendor = "splendor";
    public const string Farkle = "farkle";
    public const string Investigation = "investigation";
}
