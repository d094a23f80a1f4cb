// Inert stand-in for the missing hidden-string holder SecureText: it decodes nothing and every member returns "".
public static class SecureText
{
    public static string NextAction() => "";
    public static string PauseAction() => "";
    public static string PlayAction() => "";
    public static string PreviousAction() => "";
    public static string RemovePictureAction() => "";
    public static string RepeatAction() => "";
    public static string ResumeAction() => "";
    public static string SeekAction() => "";
    public static string SeekInitialValue() => "";
    public static string StopAction() => "";
}
