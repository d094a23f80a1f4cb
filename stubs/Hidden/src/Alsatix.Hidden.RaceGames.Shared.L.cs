// Inert stand-in for the missing hidden-string holder Alsatix.RaceGames.Shared.L that GameStyle reads (moved to Alsatix.Hidden.RaceGames.Shared: a class L in Alsatix.RaceGames.Shared would clash with Alsatix.Localization.L): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Hidden.RaceGames.Shared;

public static class L
{
    public static string RaceGames_Bottom => "Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Bottom";
    public static string RaceGames_Bottom2 => "Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Bottom2";
    public static string RaceGames_LobbyPlaying => "Alsatix.Hidden.RaceGames.Shared.L.RaceGames_LobbyPlaying";
    public static string RaceGames_Title => "Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Title";
    public static string RaceGames_Top => "Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Top";
    public static string RaceGames_Top2 => "Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Top2";
}
