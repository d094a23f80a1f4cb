// Inert stand-in for the missing hidden-string holder ga.nd: it decodes nothing and every member returns "".
namespace ga;

public static class nd
{
    public static string aN() => "";
    public static string Fl() => "";
    public static string Fm() => "";
    public static string FM() => "";
    public static string Fn() => "";
    public static string FN() => "";
}
