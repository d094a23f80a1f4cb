// Inert stand-in for the missing hidden-string holder afa.dav: it decodes nothing and every member returns "".
namespace afa;

public static class dav
{
    public static string BN() => "";
    public static string BO() => "";
    public static string BP() => "";
    public static string BQ() => "";
    public static string BR() => "";
    public static string BS() => "";
    public static string Bm() => "";
    public static string Bn() => "";
    public static string Bp() => "";
    public static string Bq() => "";
    public static string Br() => "";
    public static string QA() => "";
    public static string QI() => "";
    public static string QJ() => "";
    public static string Qh() => "";
    public static string Qi() => "";
    public static string Qj() => "";
    public static string aO() => "";
    public static string pz() => "";
    public static string Cn() => "";
    public static string Ir() => "";
    public static string Wm() => "";
    public static string XJ() => "";
    public static string XT() => "";
    public static string Xk() => "";
    public static string Xt() => "";
    public static string aDM() => "";
    public static string aDN() => "";
    public static string aDm() => "";
    public static string BD() => "";
    public static string Bd() => "";
    public static string Bo() => "";
}
