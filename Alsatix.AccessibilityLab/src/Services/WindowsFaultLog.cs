/*
 * Records crash-related diagnostics on Windows. WindowsFaultLog runs an external event-log tool
 * and waits up to five seconds for it. It then picks the latest record for this process's
 * executable name from the output and records whether one was found, with its details.
 * WindowsUiFaults hooks first-chance exceptions and records each distinct one raised on a thread
 * that has a dispatcher queue, up to a fixed limit.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.UI.Dispatching;
using Alsatix.Client;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>The Windows event that closed the previous run.</summary>
internal static class WindowsFaultLog
{
    const string Query = "qe Application /c:5 /rd:true /f:xml /q:\"*[System[Provider[@Name='Application Error'] and TimeCreated[timediff(@SystemTime) <= 86400000]]]\"";

    internal static void Record()
    {
        try
        {
            var start = new ProcessStartInfo(ProtectedStrings.EventLogTool(), ProtectedStrings.EventLogArguments())
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = Process.Start(start);
            if (process is null) return;

            // Output is read asynchronously before waiting, so the tool cannot block by filling
            // the redirected pipe while WaitForExit is waiting.
            var output = process.StandardOutput.ReadToEndAsync();
            // On timeout the tool is killed and nothing is recorded.
            if (!process.WaitForExit(5000)) { process.Kill(); return; }

            var record = WindowsFaultRecord.Latest(output.GetAwaiter().GetResult(), Path.GetFileName(Environment.ProcessPath) ?? ProtectedStrings.DefaultProcessName());
            ClientDiagnostics.Record(ProtectedStrings.FaultCategory(), ProtectedStrings.NativeFaultDetected(), ProtectedStrings.DiagnosticsSource(), null, record is null
                ? new (string, object)[] { ("present", false) }
                : new (string, object)[] { ("present", true), ("module", record.Module), ("version", record.ModuleVersion), ("code", record.Code), ("offset", record.Offset), ("at", record.At) });
        }
        catch (Exception ex)
        {
            // Any failure is recorded with only the exception type name, so Record does not throw
            // to its caller.
            ClientDiagnostics.Record(ProtectedStrings.FaultCategory(), ProtectedStrings.NativeFaultDetected(), ProtectedStrings.DiagnosticsSource(), null, ("cannot", ex.GetType().Name));
        }
    }
}

/// <summary>First-chance exceptions raised on UI threads, each distinct one recorded once.</summary>
internal static class WindowsUiFaults
{
    const int Limit = 40;

    internal static bool WindowClosed { get; set; }

    internal static void Attach() =>
        AppDomain.CurrentDomain.FirstChanceException += static (_, e) => Capture(e.Exception);

    static void Capture(Exception exception)
    {
        // Recording is per thread and stops re-entry when recording itself raises exceptions.
        // Exceptions on threads without a dispatcher queue are ignored.
        if (!Recording && Volatile.Read(ref count) < Limit && Trial(exception) && DispatcherQueue.GetForCurrentThread() is not null)
        {
            Recording = true;
            try
            {
                // Skips the innermost frames so the trace starts outside this handler.
                var caller = new StackTrace(2, false).ToString();
                var key = exception.GetType().FullName + ProtectedStrings.KeySeparator() + string.Join('|', caller.Split('\n').Take(4));
                // The key joins the type name with the first four caller lines. Repeats are
                // skipped, and no new entries are recorded once Seen exceeds Limit.
                lock (Seen) if (!Seen.Add(key) || Seen.Count > Limit) return;

                Interlocked.Increment(ref count);
                ClientDiagnostics.Record(ProtectedStrings.FaultCategory(), ProtectedStrings.UiFaultDetected(), ProtectedStrings.DiagnosticsSource(), null,
                    ("error", $"{exception.GetType().FullName}{ProtectedStrings.AfterType()}{exception.HResult}{ProtectedStrings.AfterCode()}{exception.StackTrace}{ProtectedStrings.AfterStackTrace()}{caller}"));
                DeviceDiagnostics.FlushQueued();
            }
            // Must not throw from the handler.
            catch { }
            finally { Recording = false; }
        }
    }

    /// <summary>
    /// Cancellation, timeout, I/O and network exceptions are excluded and never recorded.
    /// </summary>
    static bool Trial(Exception exception) =>
        exception is not OperationCanceledException and not TimeoutException and not IOException and not HttpRequestException
            and not System.Net.Sockets.SocketException;

    [ThreadStatic] static bool Recording;

    static int count;

    readonly static HashSet<string> Seen = [];
}
