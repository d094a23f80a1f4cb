// Inert stand-in for the missing hidden-string holder Br: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class Br
{
    public static string FD() => "Br.FD";
    public static string FE() => "Br.FE";
    public static string FF() => "Br.FF";
    public static string FG() => "Br.FG";
    public static string FH() => "Br.FH";
    public static string Fd() => "Br.Fd";
    public static string Fe() => "Br.Fe";
    public static string Ff() => "Br.Ff";
    public static string Fg() => "Br.Fg";
    public static string Fh() => "Br.Fh";
}
