// Inert stand-in for the missing hidden-string holder Alsatix.Scopa.L that GameStyle reads (moved to Alsatix.Hidden.Scopa: a class L in Alsatix.Scopa would clash with Alsatix.Localization.L): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Hidden.Scopa;

public static class L
{
    public static string Scopa_Reveal => "Alsatix.Hidden.Scopa.L.Scopa_Reveal";
    public static string Scopa_Starter => "Alsatix.Hidden.Scopa.L.Scopa_Starter";
    public static string Scopa_Starter2 => "Alsatix.Hidden.Scopa.L.Scopa_Starter2";
    public static string Scopa_TheScopa => "Alsatix.Hidden.Scopa.L.Scopa_TheScopa";
    public static string Scopa_Title => "Alsatix.Hidden.Scopa.L.Scopa_Title";
}
