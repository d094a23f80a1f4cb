// Inert stand-in for the missing hidden-string holder Ada: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty (CY8bKbty, which a line uses as a format, keeps "": the name would throw or garble there).
public static class Ada
{
    public static string CY8bKbty => "";
    public static string CY8bKbu2 => "Ada.CY8bKbu2";
    public static string CY8bKbu5 => "Ada.CY8bKbu5";
    public static string CY8bKbu6 => "Ada.CY8bKbu6";
    public static string CY8bKbu7 => "Ada.CY8bKbu7";
    public static string CY8bKbu9 => "Ada.CY8bKbu9";
    public static string CY8bKbuD => "Ada.CY8bKbuD";
    public static string CY8bKbuG => "Ada.CY8bKbuG";
    public static string CY8bKbuJ => "Ada.CY8bKbuJ";
    public static string CY8bKbuL => "Ada.CY8bKbuL";
    public static string CY8bKbuM => "Ada.CY8bKbuM";
    public static string CY8bKbuN => "Ada.CY8bKbuN";
    public static string CY8bKbub => "Ada.CY8bKbub";
    public static string CY8bKbud => "Ada.CY8bKbud";
    public static string CY8bKbue => "Ada.CY8bKbue";
    public static string CY8bKbuf => "Ada.CY8bKbuf";
    public static string CY8bKbuh => "Ada.CY8bKbuh";
    public static string CY8bKbui => "Ada.CY8bKbui";
    public static string CY8bKbuk => "Ada.CY8bKbuk";
}
