// Inert stand-in for the missing hidden-string holder Speak: it decodes nothing and every member returns "".
public static class Speak
{
    public static string An => "";
    public static string Fb => "";
    public static string Fc => "";
    public static string Fd => "";
    public static string FE => "";
    public static string Fe => "";
    public static string FF => "";
    public static string Ff => "";
    public static string FG => "";
    public static string Fg => "";
    public static string FH => "";
}
