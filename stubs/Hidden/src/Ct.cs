// Inert stand-in for the missing hidden-string holder Ct: it decodes nothing and every member returns "".
public static class Ct
{
    public static string Text(int index) => "";
}
