/*
 * Builds a log path under app data and records call events through DeviceDiagnostics, tagging each
 * with the user's formatted Guid and descriptions.
 */
namespace Alsatix.AccessibilityLab.Services;

/// Trace of calls, written through the device diagnostics log.
internal static class CallDiagnostics
{
    internal static string Path => System.IO.Path.Combine(
        Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Text.cP, Text.cd);

    public static void Record(System.Guid user, string identity, string descriptions = "") =>
        DeviceDiagnostics.A(Text.cQ, identity, user.ToString(Text.cj),
            (Text.cR, (object)descriptions));
}
