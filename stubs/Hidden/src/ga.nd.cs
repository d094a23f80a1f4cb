// Inert stand-in for the missing hidden-string holder ga.nd: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace ga;

public static class nd
{
    public static string aN() => "ga.nd.aN";
    public static string Fl() => "ga.nd.Fl";
    public static string Fm() => "ga.nd.Fm";
    public static string FM() => "ga.nd.FM";
    public static string Fn() => "ga.nd.Fn";
    public static string FN() => "ga.nd.FN";
}
