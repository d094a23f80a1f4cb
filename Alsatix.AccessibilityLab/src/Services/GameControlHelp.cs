/*
 * Builds localized help text for game screens by joining fragments chosen by the running platform
 * and, for dominoes, by rule version. Control fragments differ between Windows and touch, and some
 * appear only on Android. Each game's controls end with the action list for the detected platform.
 */
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

public static class GameControlHelp
{
    /// <summary>
    /// Mac Catalyst counts as Apple along with iOS. Anything that is not Android, Apple or Windows
    /// falls to the generic desktop value.
    /// </summary>
    public static GameActionPlatform ActionPlatform
        => OperatingSystem.IsAndroid() ? GameActionPlatform.Android
            : OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst() ? GameActionPlatform.Apple
            : OperatingSystem.IsWindows() ? GameActionPlatform.Windows
            : GameActionPlatform.Desktop;

    public static string Actions(string gameId) => GameActionHelp.Text(gameId, ActionPlatform);

    public static string TurnGesture
        => OperatingSystem.IsAndroid()
        ? L.GameHelp_TurnGesture
        : string.Empty;

    public static string LudoActions
        => OperatingSystem.IsAndroid() || OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst()
        ? L.GameHelp_LudoActions
        : string.Empty;

    private static string DominoControls
        => L.GameHelp_DominoChoose
        + (OperatingSystem.IsWindows() ? L.GameHelp_DominoWindows : L.GameHelp_DominoTouch)
        + TurnGesture
        + (OperatingSystem.IsAndroid() ? L.GameHelp_DominoGesture : string.Empty)
        + L.GameHelp_Back
        + Actions("domino");

    public static string Domino => DominoControls + L.GameHelp_DominoDrawRules + L.GameHelp_DominoTeamRules;

    /// <summary>
    /// Round-31 versions are checked first, then All-Fives. Any other version gets the standard
    /// controls plus draw and team rules.
    /// </summary>
    public static string ForDomino(string version)
    {
        if (DominoRules.RoundThirtyOne(version))
            return DominoControls
                + L.GameHelp_MultiplesOpening
                + (DominoRules.OpeningDraws(version) ? L.GameHelp_OpeningDraws : L.GameHelp_OpeningPasses)
                + L.GameHelp_MultiplesRules;
        // For All-Fives, the four-rule fragments follow the version's flags. Only the exact base
        // version gets the legacy scoring text, and every other All-Fives version gets the newer
        // scoring fragment.
        if (DominoRules.IsAllFives(version))
            return DominoControls
                + L.GameHelp_FivesSetup
                + (DominoRules.FourFirst(version) ? L.GameHelp_FourFirst : L.GameHelp_FourLater)
                + (DominoRules.FourOpen(version) ? L.GameHelp_FourAutomatic : string.Empty)
                + L.GameHelp_DoubleEnds
                + (version != DominoRules.AllFivesVersion ? L.GameHelp_FivesScoring : L.GameHelp_FivesLegacy)
                + L.GameHelp_FivesBlocked;
        return Domino;
    }

    public static string Chess
        => (OperatingSystem.IsWindows() ? L.GameHelp_ChessWindows : L.GameHelp_ChessTouch)
        + L.GameHelp_ChessBoard
        + TurnGesture
        + L.GameHelp_ChessMoves
        + L.GameHelp_ChessDraws
        + L.GameHelp_Back
        + Actions("chess");
}
