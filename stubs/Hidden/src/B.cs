// Inert stand-in for the missing hidden-string holder B: it decodes nothing and every member returns "".
public static class B
{
    public static string A075() => "";
    public static string A076() => "";
    public static string A077() => "";
    public static string A078() => "";
    public static string A079() => "";
    public static string A080() => "";
    public static string A081() => "";
    public static string A082() => "";
    public static string A083() => "";
    public static string A084() => "";
    public static string A085() => "";
    public static string A086() => "";
}
