// Inert stand-in for the missing hidden-string holder Alsatix.Farkle.L that GameStyle reads (moved to Alsatix.Hidden.Farkle: a class L in Alsatix.Farkle would clash with Alsatix.Localization.L): it decodes nothing and every member returns "".
namespace Alsatix.Hidden.Farkle;

public static class L
{
    public static string Farkle_Farkled => "";
    public static string Farkle_Heading => "";
    public static string Farkle_Lobby => "";
    public static string Farkle_LobbyPlaying => "";
    public static string Farkle_Title => "";
}
