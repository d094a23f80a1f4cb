// Inert stand-in for the missing hidden-string holder Text: it decodes nothing and every member returns "".
public static class Text
{
    public static string aT => "";
    public static string dP => "";
}
