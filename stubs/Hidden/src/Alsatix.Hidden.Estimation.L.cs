// Inert stand-in for the missing hidden-string holder Alsatix.Estimation.L that GameStyle reads (moved to Alsatix.Hidden.Estimation: a class L in Alsatix.Estimation would clash with Alsatix.Localization.L): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Hidden.Estimation;

public static class L
{
    public static string Estimation_HandFormation => "Alsatix.Hidden.Estimation.L.Estimation_HandFormation";
    public static string Estimation_Plays1Card => "Alsatix.Hidden.Estimation.L.Estimation_Plays1Card";
    public static string Estimation_Title => "Alsatix.Hidden.Estimation.L.Estimation_Title";
}
