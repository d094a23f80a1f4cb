// Inert stand-in for the missing hidden-string holder ProtectedStrings: it decodes nothing and every member returns "".
public static class ProtectedStrings
{
    public static string EligibilityPath() => "";
    public static string EventLogTool() => "";
    public static string EventLogArguments() => "";
    public static string DefaultProcessName() => "";
    public static string FaultCategory() => "";
    public static string NativeFaultDetected() => "";
    public static string DiagnosticsSource() => "";
    public static string KeySeparator() => "";
    public static string UiFaultDetected() => "";
    public static string AfterType() => "";
    public static string AfterCode() => "";
    public static string AfterStackTrace() => "";
}
