// Inert stand-in for the missing hidden-string holder Text: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class Text
{
    public static string aT => "Text.aT";
    public static string dP => "Text.dP";
}
