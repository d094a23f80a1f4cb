// Inert stand-in for the missing hidden-string holder Alsatix.Splendor.L that GameStyle reads (moved to Alsatix.Hidden.Splendor: a class L in Alsatix.Splendor would clash with Alsatix.Localization.L): it decodes nothing and every member returns "".
namespace Alsatix.Hidden.Splendor;

public static class L
{
    public const string Game_ID_Starter = "";
    public static string Splendor_App => "";
    public static string Splendor_Lead => "";
    public static string Splendor_Lead2 => "";
    public static string Splendor_Lobby => "";
    public static string Splendor_Starter => "";
    public static string Splendor_Starter2 => "";
}
