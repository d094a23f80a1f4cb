// Inert stand-in for the missing hidden-string holder Alsatix.Scopa.L that GameStyle reads (moved to Alsatix.Hidden.Scopa: a class L in Alsatix.Scopa would clash with Alsatix.Localization.L): it decodes nothing and every member returns "".
namespace Alsatix.Hidden.Scopa;

public static class L
{
    public static string Scopa_Reveal => "";
    public static string Scopa_Starter => "";
    public static string Scopa_Starter2 => "";
    public static string Scopa_TheScopa => "";
    public static string Scopa_Title => "";
}
