// Inert stand-in for the missing hidden-string holder T: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class T
{
    public static string Ch => "T.Ch";
    public static string Vt => "T.Vt";
    public static string u => "T.u";
    public static string v => "T.v";
    public static string w => "T.w";
    public static string x => "T.x";
    public static string y => "T.y";
    public static string z => "T.z";
    public static string aBb => "T.aBb";
}
