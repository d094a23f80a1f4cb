/*
 * Builds a diagnostics file path under the app data directory and records call events through
 * DeviceDiagnostics, passing the formatted call Guid and the payload as a named field.
 */
namespace Alsatix.AccessibilityLab.Services;

/// <summary>A call-detail wrapper over the generic <see cref="DeviceDiagnostics"/>.</summary>
internal static class CallDiagnostics
{
    internal static string Path => System.IO.Path.Combine(FileSystem.AppDataDirectory, afa.dav.BQ(), afa.dav.Bq());

    public static void Record(Guid call, string message, string payload = "") =>
        DeviceDiagnostics.Record(afa.dav.BR(), message, call.ToString(afa.dav.Bn()), (afa.dav.Br(), payload));
}
