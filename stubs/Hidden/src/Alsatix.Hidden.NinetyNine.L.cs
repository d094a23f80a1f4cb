// Inert stand-in for the missing hidden-string holder Alsatix.NinetyNine.L that GameStyle reads (moved to Alsatix.Hidden.NinetyNine: a class L in Alsatix.NinetyNine would clash with Alsatix.Localization.L): it decodes nothing and every member returns "".
namespace Alsatix.Hidden.NinetyNine;

public static class L
{
    public static string NinetyNine_Heading => "";
    public static string NinetyNine_LobbyPlaying => "";
    public static string NinetyNine_Subtitle => "";
    public static string NinetyNine_Title => "";
}
