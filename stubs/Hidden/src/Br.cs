// Inert stand-in for the missing hidden-string holder Br: it decodes nothing and every member returns "".
public static class Br
{
    public static string FD() => "";
    public static string FE() => "";
    public static string FF() => "";
    public static string FG() => "";
    public static string FH() => "";
    public static string Fd() => "";
    public static string Fe() => "";
    public static string Ff() => "";
    public static string Fg() => "";
    public static string Fh() => "";
}
