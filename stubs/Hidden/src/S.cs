// Inert stand-in for the missing hidden-string holder S: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class S
{
    public static string Ir() => "S.Ir";
    public static string Is() => "S.Is";
    public static string JJ() => "S.JJ";
    public static string Jc() => "S.Jc";
    public static string Jh() => "S.Jh";
    public static string LW() => "S.LW";
    public static string MG() => "S.MG";
    public static string NW() => "S.NW";
    public static string NX() => "S.NX";
    public static string NY() => "S.NY";
    public static string NZ() => "S.NZ";
    public static string Nw() => "S.Nw";
    public static string Nx() => "S.Nx";
    public static string Ny() => "S.Ny";
    public static string Nz() => "S.Nz";
    public static string Q() => "S.Q";
    public static string bh() => "S.bh";
    public static string dk() => "S.dk";
    public static string gs() => "S.gs";
    public static string gv() => "S.gv";
    public static string k() => "S.k";
    public static string nA() => "S.nA";
    public static string nB() => "S.nB";
    public static string nC() => "S.nC";
    public static string nD() => "S.nD";
    public static string nE() => "S.nE";
    public static string nF() => "S.nF";
    public static string nG() => "S.nG";
    public static string nH() => "S.nH";
    public static string na() => "S.na";
    public static string nb() => "S.nb";
    public static string nc() => "S.nc";
    public static string oE() => "S.oE";
    public static string oF() => "S.oF";
    public static string od() => "S.od";
    public static string oe() => "S.oe";
    public static string of() => "S.of";
}
