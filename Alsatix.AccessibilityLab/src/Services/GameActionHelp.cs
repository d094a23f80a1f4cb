using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Help text for the game actions a player reaches through the platform's own gestures or keys.</summary>
public static class GameActionHelp
{
    public static string Text(string gameId, GameActionPlatform platform)
        => L.GameActions_Title
        + platform switch
        {
            GameActionPlatform.Android => L.GameActions_Android,
            GameActionPlatform.Apple => L.GameActions_Apple,
            _ => string.Empty,
        }
        + L.GameActions_TableOptions
        + Game(gameId);

    public static string Append(string text, string gameId, GameActionPlatform platform)
        => text + Environment.NewLine + Environment.NewLine + Text(gameId, platform);

    private static string Game(string gameId) => gameId switch
    {
        GameIds.Domino39 or GameIds.DominoFives => L.GameActions_Domino + L.GameActions_DominoHand,
        GameIds.Ludo or GameIds.LudoRockets or GameIds.LudoTeams or GameIds.Snakes => L.GameActions_Ludo,
        GameIds.Backgammon or GameIds.BackgammonMahbusa or GameIds.Backgammon31 => L.GameActions_Backgammon,
        GameIds.Jackaroo => L.GameActions_Jackaroo,
        GameIds.NinetyNine => L.GameActions_NinetyNine,
        GameIds.MilleBornes or GameIds.MilleBornesTeams => L.GameActions_MilleBornes,
        GameIds.Farkle => L.GameActions_Farkle,
        GameIds.Scopa or GameIds.ScopaFifteen => L.GameActions_Scopa,
        _ => string.Empty,
    };
}
