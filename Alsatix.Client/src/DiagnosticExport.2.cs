/*
 * Keeps a JSON-lines event journal on disk and turns it, together with older log files, into one
 * text export. DiagnosticJournal puts events, snapshot requests and flush requests on a bounded
 * channel that one background task drains in order, so one journal's file writes and reads never
 * overlap. SnapshotAsync merges the journal files into deduplicated, time-ordered lines. Build
 * writes the tail of each older log first, then those lines and the dropped and failure counters.
 */
using System.Text;
using System.Text.Json;
using Alsatix.Localization;

namespace Alsatix.Client;

public static class DiagnosticExport
{
    /// <summary>
    /// File names of the older logs, read in this order by Build; each is looked up under the
    /// export directory.
    /// </summary>
    static readonly string[] Legacy = [ Strings.Get("file.adminLog"), Strings.Get("file.shareLog"), Strings.Get("file.netLog"), Strings.Get("file.supportLog"), Strings.Get("file.voiceConfig"), Strings.Get("file.clientDebug"), Strings.Get("file.controlError") ];

    public static string Build(string directory, string deviceHeader, DiagnosticSnapshot snapshot)
    {
        var text = new StringBuilder(DiagnosticText.Clean(deviceHeader, 2_048));
        text.AppendLine().AppendLine(Strings.Get("diag.snapshot"));
        text.AppendLine($"{Strings.Get("diag.currentEvents")} {DateTimeOffset.UtcNow:O}; {Strings.Get("diag.dropped")} {snapshot.Dropped}; {Strings.Get("diag.writeFailures")} {snapshot.WriteFailures}");
        text.AppendLine(Strings.Get("diag.events"));
        foreach (var name in Legacy)
        {
            text.AppendLine($"{Strings.Get("diag.legacyRecords")} {name} ---");
            try
            {
                var path = Path.Combine(directory, name);
                if (!File.Exists(path)) { text.AppendLine(Strings.Get("diag.fileMissing")); continue; }
                // Opened with ReadWrite and Delete sharing so that a log another process is still
                // writing or rotating can still be read.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                // Only the last 256 KiB is read: a 1 MiB file is sought to byte 786,432 (1,048,576
                // minus 262,144).
                var truncated = stream.Length > 256 * 1024;
                if (truncated) { stream.Seek(-256 * 1024, SeekOrigin.End); text.AppendLine(Strings.Get("diag.fileTruncated")); }
                using var reader = new StreamReader(stream);
                // After seeking into the middle of a file the first line is likely partial, so it
                // is discarded.
                if (truncated) reader.ReadLine();
                for (string? line; (line = reader.ReadLine()) is not null;)
                    if (name.StartsWith("help", StringComparison.Ordinal))
                    {
                        // For logs whose name starts with help, only three kinds of line are kept:
                        // JSON objects starting with a kind field, lines over 25 characters whose
                        // first space-separated word parses as a date, and bare labels. All other
                        // lines are dropped.
                        if (line.StartsWith("{\"kind\":", StringComparison.Ordinal)) text.AppendLine(DiagnosticText.Clean(line, 2_048));
                        else if (line.Length > 25 && DateTimeOffset.TryParse(line.Split(' ')[0], out _)) text.AppendLine(DiagnosticText.Clean(line, 2_048));
                        else
                        {
                            // The label is the text before the first ASCII colon, or the whole
                            // line when there is none; it is kept only if it ends in a fullwidth
                            // colon and contains no whitespace.
                            var i = line.IndexOf(':');
                            var label = i < 0 ? line : line[..i];
                            if (label.EndsWith("：", StringComparison.Ordinal) && !label.Any(char.IsWhiteSpace)) text.AppendLine(DiagnosticText.Clean(label, 2_048));
                        }
                    }
                    else text.AppendLine(DiagnosticText.Clean(line, 4_096));
            }
            catch (Exception ex)
            {
                // A failure on one log is recorded by exception type name and the loop moves on to
                // the next file.
                text.AppendLine($"({Strings.Get("diag.readFailed", ex.GetType().Name)})");
            }
        }
        text.AppendLine($"JSONL ({Strings.Get("diag.deduplicated")}) ---");
        foreach (var line in snapshot.Lines) text.AppendLine(line);
        return text.ToString();
    }
}

public sealed record DiagnosticSnapshot(string[] Lines, long Dropped, long WriteFailures);

public sealed class DiagnosticJournal : IAsyncDisposable
{
    /// <summary>
    /// Each call site fills a single member, and the writer handles every member that is set.
    /// </summary>
    sealed record Work(DiagnosticEvent? Entry = null, TaskCompletionSource<DiagnosticSnapshot>? Snapshot = null, TaskCompletionSource? Flush = null);

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    readonly System.Threading.Channels.Channel<Work> _queue;
    readonly Task _writer;
    readonly string _directory;
    readonly long _maximum;
    /// <summary>
    /// Updated with Interlocked because Append and the writer task run on different threads;
    /// neither counter is ever reset.
    /// </summary>
    long _dropped, _failures;

    public DiagnosticJournal(string directory, long maximumFileBytes = 2 * 1024 * 1024, int capacity = 2048)
    {
        // The file cap must be at least 256 bytes and the queue must hold at least one item.
        if (maximumFileBytes < 256 || capacity < 1) throw new ArgumentOutOfRangeException(nameof(maximumFileBytes));
        _directory = directory; _maximum = maximumFileBytes;
        // The single reader matches the one writer task; Wait mode makes WriteAsync wait for room,
        // while TryWrite in Append fails instead.
        _queue = System.Threading.Channels.Channel.CreateBounded<Work>(new System.Threading.Channels.BoundedChannelOptions(capacity) { SingleReader = true, FullMode = System.Threading.Channels.BoundedChannelFullMode.Wait });
        _writer = Task.Run(WriterAsync);
    }

    public void Append(DiagnosticEvent entry)
    {
        // Never blocks: when the queue is full, or already completed by DisposeAsync, the event is
        // counted as dropped and discarded.
        if (!_queue.Writer.TryWrite(new(entry))) Interlocked.Increment(ref _dropped);
    }

    public async Task FlushAsync(CancellationToken ct = default)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Because the queue is read in order, the flush marker completes only after every item
        // queued before it has been written.
        await _queue.Writer.WriteAsync(new(Flush: done), ct);
        await done.Task.WaitAsync(ct);
    }

    public async Task<DiagnosticSnapshot> SnapshotAsync(CancellationToken ct = default)
    {
        var done = new TaskCompletionSource<DiagnosticSnapshot>(TaskCreationOptions.RunContinuationsAsynchronously);
        await _queue.Writer.WriteAsync(new(Snapshot: done), ct);
        return await done.Task.WaitAsync(ct);
    }

    async Task WriterAsync()
    {
        await foreach (var work in _queue.Reader.ReadAllAsync())
        {
            try
            {
                if (work.Entry is { } entry)
                {
                    var line = JsonSerializer.Serialize(entry, Json) + Environment.NewLine;
                    Append("events-v1.jsonl", line, _maximum);
                    // Warnings and errors are also copied into a second file with half the cap,
                    // but never below 256 bytes: a 2 MiB cap gives 1 MiB.
                    if (entry.Level is "warning" or "error") Append("errors-v1.jsonl", line, Math.Max(256, _maximum / 2));
                }
                if (work.Snapshot is { } snapshot)
                {
                    // Keyed by session and sequence so an event present in several files appears
                    // once; a later file in the list below overwrites earlier copies.
                    var events = new Dictionary<(string Session, long Seq), DiagnosticEvent>();
                    foreach (var name in new[] { "bootstrap-v1.jsonl", "events-v1.jsonl.1", "events-v1.jsonl", "errors-v1.jsonl.1", "bootstrap-v1.jsonl.1", "errors-v1.jsonl" })
                    {
                        var path = Path.Combine(_directory, name);
                        if (!File.Exists(path)) continue;
                        try
                        {
                            foreach (var line in File.ReadLines(path))
                            {
                                try
                                {
                                    // Lines without a session or data are skipped silently;
                                    // malformed JSON only increments the failure counter.
                                    if (JsonSerializer.Deserialize<DiagnosticEvent>(line, Json) is { Session: not null } parsed && parsed.Data is not null)
                                        events[(parsed.Session, parsed.Sequence)] = parsed;
                                }
                                catch (JsonException) { Interlocked.Increment(ref _failures); }
                            }
                        }
                        catch (IOException) { Interlocked.Increment(ref _failures); } catch (UnauthorizedAccessException) { Interlocked.Increment(ref _failures); }
                    }
                    snapshot.TrySetResult(new(events.Values.OrderBy(v => v.At).ThenBy(v => v.Sequence).Select(v => JsonSerializer.Serialize(v, Json)).ToArray(), Interlocked.Read(ref _dropped), Interlocked.Read(ref _failures)));
                }
                work.Flush?.TrySetResult();
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _failures);
                // A snapshot request fails with a wrapped IOException, but a flush still completes
                // so its caller is not left waiting.
                work.Snapshot?.TrySetException(new IOException($"A diagnostic snapshot failed", ex));
                work.Flush?.TrySetResult();
            }
        }
    }

    void Append(string name, string line, long maximumBytes)
    {
        Directory.CreateDirectory(_directory);
        var path = Path.Combine(_directory, name);
        // Rotates when the new line would push the file past the cap; the previous .1 becomes .2,
        // overwriting it, so this method keeps at most two older generations.
        if (File.Exists(path) && new FileInfo(path).Length + Encoding.UTF8.GetByteCount(line) > maximumBytes)
        {
            if (File.Exists(path + ".1")) File.Move(path + ".1", path + ".2", true);
            File.Move(path, path + ".1", true);
        }
        File.AppendAllText(path, line, new UTF8Encoding(false));
    }

    public async ValueTask DisposeAsync()
    {
        // Completing the queue lets the writer drain the remaining items and then end; awaiting it
        // means disposal returns only after pending writes finish.
        _queue.Writer.TryComplete();
        await _writer.ConfigureAwait(false);
    }
}
