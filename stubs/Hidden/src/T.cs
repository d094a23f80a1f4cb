// Inert stand-in for the missing hidden-string holder T: it decodes nothing and every member returns "".
public static class T
{
    public static string Ch => "";
    public static string Vt => "";
    public static string u => "";
    public static string v => "";
    public static string w => "";
    public static string x => "";
    public static string y => "";
    public static string z => "";
    public static string aBb => "";
}
