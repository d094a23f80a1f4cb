// Inert stand-in for the missing hidden-string holder ProtectedStrings: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class ProtectedStrings
{
    public static string EligibilityPath() => "ProtectedStrings.EligibilityPath";
    public static string EventLogTool() => "ProtectedStrings.EventLogTool";
    public static string EventLogArguments() => "ProtectedStrings.EventLogArguments";
    public static string DefaultProcessName() => "ProtectedStrings.DefaultProcessName";
    public static string FaultCategory() => "ProtectedStrings.FaultCategory";
    public static string NativeFaultDetected() => "ProtectedStrings.NativeFaultDetected";
    public static string DiagnosticsSource() => "ProtectedStrings.DiagnosticsSource";
    public static string KeySeparator() => "ProtectedStrings.KeySeparator";
    public static string UiFaultDetected() => "ProtectedStrings.UiFaultDetected";
    public static string AfterType() => "ProtectedStrings.AfterType";
    public static string AfterCode() => "ProtectedStrings.AfterCode";
    public static string AfterStackTrace() => "ProtectedStrings.AfterStackTrace";
}
