// Inert stand-in for the missing hidden-string holder Alsatix.Farkle.L that GameStyle reads (moved to Alsatix.Hidden.Farkle: a class L in Alsatix.Farkle would clash with Alsatix.Localization.L): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Hidden.Farkle;

public static class L
{
    public static string Farkle_Farkled => "Alsatix.Hidden.Farkle.L.Farkle_Farkled";
    public static string Farkle_Heading => "Alsatix.Hidden.Farkle.L.Farkle_Heading";
    public static string Farkle_Lobby => "Alsatix.Hidden.Farkle.L.Farkle_Lobby";
    public static string Farkle_LobbyPlaying => "Alsatix.Hidden.Farkle.L.Farkle_LobbyPlaying";
    public static string Farkle_Title => "Alsatix.Hidden.Farkle.L.Farkle_Title";
}
