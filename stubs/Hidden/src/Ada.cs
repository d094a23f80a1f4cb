// Inert stand-in for the missing hidden-string holder Ada: it decodes nothing and every member returns "".
public static class Ada
{
    public static string CY8bKbty => "";
    public static string CY8bKbu2 => "";
    public static string CY8bKbu5 => "";
    public static string CY8bKbu6 => "";
    public static string CY8bKbu7 => "";
    public static string CY8bKbu9 => "";
    public static string CY8bKbuD => "";
    public static string CY8bKbuG => "";
    public static string CY8bKbuJ => "";
    public static string CY8bKbuL => "";
    public static string CY8bKbuM => "";
    public static string CY8bKbuN => "";
    public static string CY8bKbub => "";
    public static string CY8bKbud => "";
    public static string CY8bKbue => "";
    public static string CY8bKbuf => "";
    public static string CY8bKbuh => "";
    public static string CY8bKbui => "";
    public static string CY8bKbuk => "";
}
