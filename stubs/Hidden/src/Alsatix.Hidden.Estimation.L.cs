// Inert stand-in for the missing hidden-string holder Alsatix.Estimation.L that GameStyle reads (moved to Alsatix.Hidden.Estimation: a class L in Alsatix.Estimation would clash with Alsatix.Localization.L): it decodes nothing and every member returns "".
namespace Alsatix.Hidden.Estimation;

public static class L
{
    public static string Estimation_HandFormation => "";
    public static string Estimation_Plays1Card => "";
    public static string Estimation_Title => "";
}
