// Inert stand-in for the missing hidden-string holder Alsatix.NinetyNine.L that GameStyle reads (moved to Alsatix.Hidden.NinetyNine: a class L in Alsatix.NinetyNine would clash with Alsatix.Localization.L): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Hidden.NinetyNine;

public static class L
{
    public static string NinetyNine_Heading => "Alsatix.Hidden.NinetyNine.L.NinetyNine_Heading";
    public static string NinetyNine_LobbyPlaying => "Alsatix.Hidden.NinetyNine.L.NinetyNine_LobbyPlaying";
    public static string NinetyNine_Subtitle => "Alsatix.Hidden.NinetyNine.L.NinetyNine_Subtitle";
    public static string NinetyNine_Title => "Alsatix.Hidden.NinetyNine.L.NinetyNine_Title";
}
