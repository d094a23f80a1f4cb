// Inert stand-in for the missing hidden-string holder Speak: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class Speak
{
    public static string An => "Speak.An";
    public static string Fb => "Speak.Fb";
    public static string Fc => "Speak.Fc";
    public static string Fd => "Speak.Fd";
    public static string FE => "Speak.FE";
    public static string Fe => "Speak.Fe";
    public static string FF => "Speak.FF";
    public static string Ff => "Speak.Ff";
    public static string FG => "Speak.FG";
    public static string Fg => "Speak.Fg";
    public static string FH => "Speak.FH";
}
