// Inert stand-in for the missing hidden-string holder qa.aua: it decodes nothing and every member returns "".
namespace qa;

public static class aua
{
    public static string @is() => "";
    public static string Cb() => "";
    public static string Dn() => "";
    public static string Ei() => "";
    public static string HF() => "";
    public static string bt() => "";
    public static string gP() => "";
    public static string iS() => "";
    public static string iT() => "";
    public static string ic() => "";
    public static string k() => "";
    public static string nO() => "";
    public static string nP() => "";
    public static string nQ() => "";
    public static string nR() => "";
    public static string nS() => "";
    public static string nT() => "";
    public static string nU() => "";
    public static string nV() => "";
    public static string no() => "";
    public static string np() => "";
    public static string nq() => "";
    public static string nr() => "";
    public static string ns() => "";
    public static string nt() => "";
    public static string nu() => "";
    public static string ot() => "";
    public static string pr() => "";
    public static string s() => "";
}
