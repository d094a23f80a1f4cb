// Inert stand-in for the missing hidden-string holder Alsatix.Domino.L that GameStyle reads (moved to Alsatix.Hidden.Domino: a class L in Alsatix.Domino would clash with Alsatix.Localization.L): it decodes nothing and every member returns "".
namespace Alsatix.Hidden.Domino;

public static class L
{
    public static string Domino_Lobby => "";
    public static string Domino_LobbyPlaying => "";
    public static string Domino_MultiplayerPlaying => "";
    public static string Domino_OfflineOpponentStatusConn => "";
    public static string Domino_Playing => "";
    public static string Domino_Starter => "";
    public static string Domino_Starter2 => "";
    public static string Domino_Subtitle => "";
    public static string Domino_Title => "";
    public static string Domino_Victory => "";
}
