// Inert stand-in for the missing hidden-string holder S: it decodes nothing and every member returns "".
public static class S
{
    public static string Ir() => "";
    public static string Is() => "";
    public static string JJ() => "";
    public static string Jc() => "";
    public static string Jh() => "";
    public static string LW() => "";
    public static string MG() => "";
    public static string NW() => "";
    public static string NX() => "";
    public static string NY() => "";
    public static string NZ() => "";
    public static string Nw() => "";
    public static string Nx() => "";
    public static string Ny() => "";
    public static string Nz() => "";
    public static string Q() => "";
    public static string bh() => "";
    public static string dk() => "";
    public static string gs() => "";
    public static string gv() => "";
    public static string k() => "";
    public static string nA() => "";
    public static string nB() => "";
    public static string nC() => "";
    public static string nD() => "";
    public static string nE() => "";
    public static string nF() => "";
    public static string nG() => "";
    public static string nH() => "";
    public static string na() => "";
    public static string nb() => "";
    public static string nc() => "";
    public static string oE() => "";
    public static string oF() => "";
    public static string od() => "";
    public static string oe() => "";
    public static string of() => "";
}
