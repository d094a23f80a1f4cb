// Inert stand-in for the missing hidden-string holder B: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty (A086, which a line uses as a format, keeps "": the name would throw or garble there).
public static class B
{
    public static string A075() => "B.A075";
    public static string A076() => "B.A076";
    public static string A077() => "B.A077";
    public static string A078() => "B.A078";
    public static string A079() => "B.A079";
    public static string A080() => "B.A080";
    public static string A081() => "B.A081";
    public static string A082() => "B.A082";
    public static string A083() => "B.A083";
    public static string A084() => "B.A084";
    public static string A085() => "B.A085";
    public static string A086() => "";
}
