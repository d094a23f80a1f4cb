// Inert stand-in for the missing hidden-string holder qa.aua: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace qa;

public static class aua
{
    public static string @is() => "qa.aua.is";
    public static string Cb() => "qa.aua.Cb";
    public static string Dn() => "qa.aua.Dn";
    public static string Ei() => "qa.aua.Ei";
    public static string HF() => "qa.aua.HF";
    public static string bt() => "qa.aua.bt";
    public static string gP() => "qa.aua.gP";
    public static string iS() => "qa.aua.iS";
    public static string iT() => "qa.aua.iT";
    public static string ic() => "qa.aua.ic";
    public static string k() => "qa.aua.k";
    public static string nO() => "qa.aua.nO";
    public static string nP() => "qa.aua.nP";
    public static string nQ() => "qa.aua.nQ";
    public static string nR() => "qa.aua.nR";
    public static string nS() => "qa.aua.nS";
    public static string nT() => "qa.aua.nT";
    public static string nU() => "qa.aua.nU";
    public static string nV() => "qa.aua.nV";
    public static string no() => "qa.aua.no";
    public static string np() => "qa.aua.np";
    public static string nq() => "qa.aua.nq";
    public static string nr() => "qa.aua.nr";
    public static string ns() => "qa.aua.ns";
    public static string nt() => "qa.aua.nt";
    public static string nu() => "qa.aua.nu";
    public static string ot() => "qa.aua.ot";
    public static string pr() => "qa.aua.pr";
    public static string s() => "qa.aua.s";
}
