// Inert stand-in for the missing hidden-string holder afa.dav: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty (Bn, which a line uses as a format, keeps "": the name would throw or garble there).
namespace afa;

public static class dav
{
    public static string BN() => "afa.dav.BN";
    public static string BO() => "afa.dav.BO";
    public static string BP() => "afa.dav.BP";
    public static string BQ() => "afa.dav.BQ";
    public static string BR() => "afa.dav.BR";
    public static string BS() => "afa.dav.BS";
    public static string Bm() => "afa.dav.Bm";
    public static string Bn() => "";
    public static string Bp() => "afa.dav.Bp";
    public static string Bq() => "afa.dav.Bq";
    public static string Br() => "afa.dav.Br";
    public static string QA() => "afa.dav.QA";
    public static string QI() => "afa.dav.QI";
    public static string QJ() => "afa.dav.QJ";
    public static string Qh() => "afa.dav.Qh";
    public static string Qi() => "afa.dav.Qi";
    public static string Qj() => "afa.dav.Qj";
    public static string aO() => "afa.dav.aO";
    public static string pz() => "afa.dav.pz";
    public static string Cn() => "afa.dav.Cn";
    public static string Ir() => "afa.dav.Ir";
    public static string Wm() => "afa.dav.Wm";
    public static string XJ() => "afa.dav.XJ";
    public static string XT() => "afa.dav.XT";
    public static string Xk() => "afa.dav.Xk";
    public static string Xt() => "afa.dav.Xt";
    public static string aDM() => "afa.dav.aDM";
    public static string aDN() => "afa.dav.aDN";
    public static string aDm() => "afa.dav.aDm";
    public static string BD() => "afa.dav.BD";
    public static string Bd() => "afa.dav.Bd";
    public static string Bo() => "afa.dav.Bo";
}
