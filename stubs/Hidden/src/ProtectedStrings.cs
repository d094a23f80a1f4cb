// Inert stand-in for the missing hidden-string holder ProtectedStrings: it decodes nothing and every member returns "".
public static class ProtectedStrings
{
    public static string EligibilityPath() => "";
}
