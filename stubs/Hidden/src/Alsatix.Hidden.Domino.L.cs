// Inert stand-in for the missing hidden-string holder Alsatix.Domino.L that GameStyle reads (moved to Alsatix.Hidden.Domino: a class L in Alsatix.Domino would clash with Alsatix.Localization.L): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Hidden.Domino;

public static class L
{
    public static string Domino_Lobby => "Alsatix.Hidden.Domino.L.Domino_Lobby";
    public static string Domino_LobbyPlaying => "Alsatix.Hidden.Domino.L.Domino_LobbyPlaying";
    public static string Domino_MultiplayerPlaying => "Alsatix.Hidden.Domino.L.Domino_MultiplayerPlaying";
    public static string Domino_OfflineOpponentStatusConn => "Alsatix.Hidden.Domino.L.Domino_OfflineOpponentStatusConn";
    public static string Domino_Playing => "Alsatix.Hidden.Domino.L.Domino_Playing";
    public static string Domino_Starter => "Alsatix.Hidden.Domino.L.Domino_Starter";
    public static string Domino_Starter2 => "Alsatix.Hidden.Domino.L.Domino_Starter2";
    public static string Domino_Subtitle => "Alsatix.Hidden.Domino.L.Domino_Subtitle";
    public static string Domino_Title => "Alsatix.Hidden.Domino.L.Domino_Title";
    public static string Domino_Victory => "Alsatix.Hidden.Domino.L.Domino_Victory";
}
