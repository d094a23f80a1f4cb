// Inert stand-in for the missing hidden-string holder Alsatix.Splendor.L that GameStyle reads (moved to Alsatix.Hidden.Splendor: a class L in Alsatix.Splendor would clash with Alsatix.Localization.L): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Hidden.Splendor;

public static class L
{
    public const string Game_ID_Starter = "Alsatix.Hidden.Splendor.L.Game_ID_Starter";
    public static string Splendor_App => "Alsatix.Hidden.Splendor.L.Splendor_App";
    public static string Splendor_Lead => "Alsatix.Hidden.Splendor.L.Splendor_Lead";
    public static string Splendor_Lead2 => "Alsatix.Hidden.Splendor.L.Splendor_Lead2";
    public static string Splendor_Lobby => "Alsatix.Hidden.Splendor.L.Splendor_Lobby";
    public static string Splendor_Starter => "Alsatix.Hidden.Splendor.L.Splendor_Starter";
    public static string Splendor_Starter2 => "Alsatix.Hidden.Splendor.L.Splendor_Starter2";
}
