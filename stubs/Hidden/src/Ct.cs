// Inert stand-in for the missing hidden-string holder Ct: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class Ct
{
    public static string Text(int index) => "Ct.Text";
}
