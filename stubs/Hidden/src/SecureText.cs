// Inert stand-in for the missing hidden-string holder SecureText: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class SecureText
{
    public static string NextAction() => "SecureText.NextAction";
    public static string PauseAction() => "SecureText.PauseAction";
    public static string PlayAction() => "SecureText.PlayAction";
    public static string PreviousAction() => "SecureText.PreviousAction";
    public static string RemovePictureAction() => "SecureText.RemovePictureAction";
    public static string RepeatAction() => "SecureText.RepeatAction";
    public static string ResumeAction() => "SecureText.ResumeAction";
    public static string SeekAction() => "SecureText.SeekAction";
    public static string SeekInitialValue() => "SecureText.SeekInitialValue";
    public static string StopAction() => "SecureText.StopAction";
}
