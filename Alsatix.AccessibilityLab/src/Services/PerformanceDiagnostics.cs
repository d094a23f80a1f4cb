/*
 * Collects client latency diagnostics: UI-thread responsiveness, platform command timings and
 * connection outages. Attach wires these sources and hooks each window's lifecycle. SetForeground
 * starts or stops a timer whose Probe posts a ProbeSnapshot to the main thread and measures how
 * long it waits to run. Counters and probe state are shared statics guarded by Gate. Going to
 * background, or calling ConsumeSummaryAsync, folds the counters into one summary line and resets
 * them. A marker file keeps the last lifecycle step, so the next launch can tell whether the
 * previous run ended while still in the foreground.
 */
using System.Diagnostics;
using Alsatix.Client;

namespace Alsatix.AccessibilityLab.Services;

// Diagnóstico leve do cliente. Em execução normal faz uma amostra da thread da
// UI a cada 0,5 segundo, apenas enquanto o app está em primeiro plano.
internal static class PerformanceDiagnostics
{
    private const int ProbeMilliseconds = 500;
    /// <summary>
    /// Main-thread lag from 250 ms counts as a stall, and from 700 ms as a major stall that also
    /// emits a UiStall event. For example, 400 ms is only counted, while 900 ms is counted and
    /// reported.
    /// </summary>
    private const int StallMilliseconds = 250;
    private const int SevereMilliseconds = 700;

    private static readonly object Gate = new();
    private static bool _attached;
    private static bool _foreground;
    /// <summary>
    /// -1 means no probe is waiting on the main thread; otherwise this holds the Stopwatch
    /// timestamp of the outstanding post.
    /// </summary>
    private static long _postedAt = -1L;
    private static Timer? _probe;
    /// <summary>
    /// Incremented on every foreground change, so a snapshot posted before the change is ignored by
    /// Finish.
    /// </summary>
    private static long _probeGeneration;
    private static bool _warnedHang;
    private static int _stalls;
    private static int _severe;
    private static int _commands;
    private static int _slowCommands;
    private static int _outages;
    private static double _worstStall;
    private static double _worstCommand;
    private static double _worstOutage;

    private static string Directory => Path.Combine(FileSystem.AppDataDirectory, "Diagnostics");
    public static string LogPath => Path.Combine(Directory, "latency.jsonl");
    private static string MarkerPath => Path.Combine(Directory, "fault-marker.txt");

    public static void Attach(Window window)
    {
        DeviceDiagnostics.Initialize();
        // Event sources and the previous-fault check are wired on the first call only, but
        // lifecycle handlers are added for every window passed in.
        if (!_attached)
        {
            _attached = true;
            RecordPreviousFault();
            PlatformSession.CommandTimed += RecordCommand;
            PlatformSession.ReconnectObserved += RecordOutage;
            SignalRPlatformTransport.Diagnostic += (location, error) =>
            {
                PerformanceDiagnostics.Record("transport " + location + " connected=" + _foreground.ToString());
                if (error is not null)
                    AppFaultLog.Record("transport." + location, error);
            };
            Record($"start platform={DeviceInfo.Platform} os={DeviceInfo.VersionString} model={DeviceInfo.Model} version={AppInfo.VersionString} build={AppInfo.BuildString}");
        }
        window.Activated += delegate
        {
            DeviceDiagnostics.Record("app", "activated");
            SetForeground(true);
        };
        window.Resumed += delegate
        {
            DeviceDiagnostics.Record("app", "resumed");
            SetForeground(true);
        };
        window.Stopped += delegate
        {
            DeviceDiagnostics.Record("app", "stopped");
            SetForeground(false);
        };
        window.Destroying += delegate
        {
            DeviceDiagnostics.Record("app", "destroying");
            SetForeground(false);
            // Replaces the "started" marker, so the next launch does not treat this run as having
            // ended in the foreground.
            Mark("destroying");
        };
        // Treats the window as visible on attach; SetForeground ignores the call when the state
        // already matches.
        SetForeground(true);
    }

    // Faz um probe a cada meio segundo apenas enquanto o app está em primeiro
    // plano.
    private static void SetForeground(bool foreground)
    {
        lock (Gate)
        {
            if (foreground == _foreground) return;
            _foreground = foreground;
            ClientDiagnostics.Activity.SetForeground(foreground);
            _probeGeneration++;
            DeviceDiagnostics.Record("app", foreground ? "started" : "stopped");
            DeviceDiagnostics.RecordDeviceResources(foreground ? "started" : "stopped");
            if (foreground)
            {
                _postedAt = -1L;
                // The first tick comes after 500 ms, then one every 500 ms on a pool thread.
                _probe ??= new Timer(delegate { Probe(); }, null, ProbeMilliseconds, ProbeMilliseconds);
                Mark("started");
            }
            else
            {
                _probe?.Dispose();
                _probe = null;
                Mark("stopped");
                FlushSummary();
            }
        }
    }

    private static void Probe()
    {
        var snapshot = new ProbeSnapshot();
        DeviceMemory.Sample();
        lock (Gate)
        {
            if (!_foreground) return;
            // Only one post is outstanding at a time. Until the main thread runs it, ticks just
            // measure its age.
            if (_postedAt >= 0)
            {
                double waiting = Stopwatch.GetElapsedTime(_postedAt).TotalMilliseconds;
                // Warns once per outstanding post after 5 s of waiting; a 6 s block crosses 5000
                // ms around the tenth tick and logs a single UiHang.
                if (waiting >= 5000 && !_warnedHang)
                {
                    _warnedHang = true;
                    ClientDiagnostics.Record("warning", "UiHang", "mainThread", null,
                        ("ageMilliseconds", (long)waiting),
                        ("operation", UiOperationTracker.Current.Active()),
                        ("recentSlowOperation", UiOperationTracker.Current.RecentSlow()));
                };
                return;
            }
            // Reached only after the previous post has finished, so the hang warning is re-armed
            // for the new post.
            _warnedHang = false;
            snapshot.posted = _postedAt = Stopwatch.GetTimestamp();
            snapshot.generation = _probeGeneration;
        }
        MainThread.BeginInvokeOnMainThread(snapshot.Finish);
    }

    private static void RecordCommand(CommandTiming measurement)
    {
        lock (Gate)
        {
            _commands++;
            _worstCommand = Math.Max(_worstCommand, measurement.Total.TotalMilliseconds);
            if (measurement.Total.TotalMilliseconds >= 1200) _slowCommands++;
        }
        // Any outcome other than Success or Cancelled is logged at any duration. Successful or
        // cancelled commands are logged from 600 ms; for example, an 800 ms success is logged but
        // stays below the 1200 ms slow count.
        if (measurement.Total.TotalMilliseconds < 600 && measurement.Outcome is "Success" or "Cancelled") return;
        Record($"command type={measurement.CommandType} outcome={measurement.Outcome} persistMilliseconds={measurement.Persist.TotalMilliseconds:0} roundTripMilliseconds={measurement.RoundTrip.TotalMilliseconds:0} totalMilliseconds={measurement.Total.TotalMilliseconds:0}");
    }

    private static void RecordOutage(ConnectionOutageMeasurement measurement)
    {
        lock (Gate)
        {
            _outages++;
            // The worst outage counts only the foreground part of each outage.
            _worstOutage = Math.Max(_worstOutage, measurement.Foreground.TotalMilliseconds);
        }
        ClientDiagnostics.Record("network", "Outage", "platformSession", measurement.Id,
            ("totalMilliseconds", (long)measurement.Total.TotalMilliseconds),
            ("foregroundMilliseconds", (long)measurement.Foreground.TotalMilliseconds),
            ("backgroundMilliseconds", (long)measurement.Background.TotalMilliseconds),
            ("sinceLastResumeMilliseconds", measurement.SinceLastResume is { } lastResume ? (long)lastResume.TotalMilliseconds : null),
            ("resumes", measurement.Resumes),
            ("restored", measurement.Restored),
            ("foregroundAtEnd", measurement.ForegroundAtEnd));
    }

    /// <summary>
    /// Callers must hold Gate. Nothing is written if no stalls, commands or outages were counted.
    /// The first worstMilliseconds is the stall maximum and the second the command maximum; all
    /// counters then return to zero.
    /// </summary>
    private static void FlushSummary()
    {
        if (_stalls == 0 && _commands == 0 && _outages == 0) return;
        Record($"probeStallSummary stalls={_stalls} majorStallMilliseconds={SevereMilliseconds} majorStalls={_severe} worstMilliseconds={_worstStall:0} commands={_commands} slowCommands={_slowCommands} worstMilliseconds={_worstCommand:0} outages={_outages} worstOutageMilliseconds={_worstOutage:0}");
        (_stalls, _severe, _worstStall, _commands, _slowCommands, _worstCommand, _outages, _worstOutage) = (0, 0, 0, 0, 0, 0, 0, 0);
    }

    private static void RecordPreviousFault()
    {
        try
        {
            // A marker starting with "started" means the previous run ended while in the
            // foreground. "stopped" or "destroying" markers log nothing, and file errors are
            // ignored.
            if (File.Exists(MarkerPath) && File.ReadAllText(MarkerPath).StartsWith("started", StringComparison.Ordinal))
            {
                Record("previous AbnormalExit");
                // Fault collection runs on the thread pool and is not awaited.
                _ = Task.Run(WindowsFaultLog.Record);
            }
            else if (File.Exists(MarkerPath) && File.ReadAllText(MarkerPath).StartsWith("time=", StringComparison.Ordinal))
                Record("previous ServiceHang");
        }
        catch { }
    }

    private static void Mark(string text)
    {
        try
        {
            System.IO.Directory.CreateDirectory(Directory);
            // Replaces the marker with the step name followed by a UTC ISO 8601 timestamp; write
            // failures are ignored.
            File.WriteAllText(MarkerPath, $"{text} time={DateTimeOffset.UtcNow:O}");
        }
        catch { }
    }

    private static void Record(string text)
        => DeviceDiagnostics.Record("warning", "ClientLog", null, ("text", text));

    public static Task<string?> ConsumeSummaryAsync()
    {
        // Writes and resets the current counters before exporting.
        lock (Gate) FlushSummary();
        return DeviceDiagnostics.ExportAsync();
    }

    private sealed class ProbeSnapshot
    {
        public long posted;
        public long generation;

        public void Finish()
        {
            // Lag is measured before waiting on Gate, so time spent on the lock is not counted.
            var lag = Stopwatch.GetElapsedTime(posted);
            var milliseconds = lag.TotalMilliseconds;
            lock (Gate)
            {
                // Drops the result if the app is in background, the foreground state changed since
                // posting, or this probe is no longer the outstanding one.
                if (!_foreground || generation != _probeGeneration || _postedAt != posted) return;
                _postedAt = -1;
            }
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            // The screen name prefers the top modal page, then the Shell page, then the window's
            // root page.
            var screen = page?.Navigation.ModalStack.LastOrDefault()?.GetType().Name
                ?? Shell.Current?.CurrentPage?.GetType().Name
                ?? page?.GetType().Name
                ?? "unknown";
            DeviceDiagnostics.Note(screen);
            if (milliseconds < StallMilliseconds) return;
            lock (Gate)
            {
                _stalls++;
                if (milliseconds >= SevereMilliseconds) _severe++;
                _worstStall = Math.Max(_worstStall, milliseconds);
            }
            // Only major stalls emit an event, with GC counts and device memory values attached.
            if (milliseconds >= SevereMilliseconds)
            {
                var values = new List<(string Name, object? Value)>
                {
                    ("ageMilliseconds", (long)milliseconds),
                    ("screen", screen),
                    ("recentSlowOperation", UiOperationTracker.Current.RecentSlow()),
                    ("totalMemoryBytes", GC.GetTotalMemory(false)),
                    ("gen0", GC.CollectionCount(0)),
                    ("gen2", GC.CollectionCount(2)),
                };
                values.AddRange(DeviceMemory.Capture());
                ClientDiagnostics.Record("warning", "UiStall", "uiProbe", null, values.ToArray());
            }
        }
    }
}
