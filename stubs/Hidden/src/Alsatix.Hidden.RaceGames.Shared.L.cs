// Inert stand-in for the missing hidden-string holder Alsatix.RaceGames.Shared.L that GameStyle reads (moved to Alsatix.Hidden.RaceGames.Shared: a class L in Alsatix.RaceGames.Shared would clash with Alsatix.Localization.L): it decodes nothing and every member returns "".
namespace Alsatix.Hidden.RaceGames.Shared;

public static class L
{
    public static string RaceGames_Bottom => "";
    public static string RaceGames_Bottom2 => "";
    public static string RaceGames_LobbyPlaying => "";
    public static string RaceGames_Title => "";
    public static string RaceGames_Top => "";
    public static string RaceGames_Top2 => "";
}
