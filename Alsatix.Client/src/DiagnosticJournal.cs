/*
 * Stores diagnostic events as JSON lines through a bounded channel that one background task
 * drains, so writes, flushes and snapshots happen strictly in queue order. Append never waits and
 * counts a full queue as a drop. FlushAsync and SnapshotAsync wait for space and then for their
 * own item to be reached, and by that point everything queued before them has been attempted. A
 * snapshot merges every journal file into one time-ordered list without duplicates, along with the
 * drop and failure counters.
 */
using System.IO;
using System.Threading.Channels;
using System.Text;
using System.Text.Json;
using Localization;

namespace Alsatix.Client;

/// <summary>Writes diagnostic JSON without allowing a diagnostic-store fault to affect the feature.</summary>
public sealed class DiagnosticJournal : IAsyncDisposable
{
    /// <summary>
    /// Each queue item carries an event, a snapshot request or a flush request, and the loop
    /// handles whichever is set.
    /// </summary>
    sealed record Work(DiagnosticEvent? Entry = null, TaskCompletionSource<DiagnosticSnapshot>? Snapshot = null,
      TaskCompletionSource? Flush = null);

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    readonly Channel<Work> _queue;
    readonly Task _writer;
    readonly string _directory;
    readonly long _maximum;
    /// <summary>
    /// Both counters use Interlocked: callers raise _dropped on their own threads, while the loop
    /// raises _failures and reads both.
    /// </summary>
    long _dropped, _failures;

    /// <summary>Creates a bounded queue with one consumer to preserve disk order.</summary>
    public DiagnosticJournal(string directory, long maximumFileBytes = 2 * 1024 * 1024, int capacity = 2048)
    {
        if (maximumFileBytes < 256 || capacity < 1) throw new ArgumentOutOfRangeException(B.A087());
        _directory = directory; _maximum = maximumFileBytes;
        _queue = Channel.CreateBounded<Work>(new BoundedChannelOptions(capacity)
        {
            SingleReader = true,
            // Ordinary progress may be shed, but an exception path or linked snapshot must
            // acknowledge its predecessors before it is read back.
            FullMode = BoundedChannelFullMode.Wait
        });
        _writer = Task.Run(WriteAsync); // Startup must not synchronously touch a slow application-data filesystem.
    }

    /// <summary>Schedules a record; a bounded queue sheds load rather than letting logging block a feature.</summary>
    public void Append(DiagnosticEvent entry)
    {
        // Under FullMode Wait, TryWrite returns false when the queue is full or already completed,
        // so records appended after DisposeAsync are also counted as dropped.
        if (!_queue.Writer.TryWrite(new Work(entry)))
            Interlocked.Increment(ref _dropped);
    }

    /// <summary>Waits until records already queued have been processed.</summary>
    public async Task FlushAsync(CancellationToken ct = default)
    {
        // Continuations run asynchronously, so the writer loop does not run the caller's code when
        // it completes the request. Cancellation stops only the wait, and the queued item is still
        // processed.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        await _queue.Writer.WriteAsync(new Work(Flush: done), ct); await done.Task.WaitAsync(ct);
    }

    /// <summary>Reads the durable journal in chronological order after records already queued have been processed.</summary>
    public async Task<DiagnosticSnapshot> SnapshotAsync(CancellationToken ct = default)
    {
        var done = new TaskCompletionSource<DiagnosticSnapshot>(TaskCreationOptions.RunContinuationsAsynchronously);
        await _queue.Writer.WriteAsync(new Work(Snapshot: done), ct); return await done.Task.WaitAsync(ct);
    }

    async Task WriteAsync()
    {
        await foreach (var work in _queue.Reader.ReadAllAsync())
        {
            try
            {
                if (work.Entry is { } entry)
                {
                    var line = JsonSerializer.Serialize(entry, Json) + B.A088();
                    Append(B.A089(), line, _maximum);
                    // Operational faults have their own rotating history and get a further share of
                    // the export. A chatty routine area cannot erase its earlier error or exception.
                    if (entry.Level == B.A075() || entry.Level == B.A091())
                        Append(B.A092(), line,
                            Math.Max(256L, _maximum / 2));
                }
                if (work.Snapshot is { } done)
                {
                    var byAction = new Dictionary<(string? Session, long Sequence), DiagnosticEvent>();
                    // Records are keyed by session and sequence, so an event present in two files
                    // at a rotation boundary appears once.
                    foreach (var kind in new[]
                    {
                      B.A093(), B.A094(), B.A089(),
                      B.A096(), B.A097(), B.A092()
                    })
                    {
                        var path = Path.Combine(_directory, kind);
                        if (!File.Exists(path)) continue;
                        try
                        {
                            // Lines without Session or Data are skipped and not counted. Malformed
                            // JSON counts as a failure, and an unreadable file counts once. When
                            // two files hold the same key, the later file in the list wins.
                            foreach (var line in File.ReadLines(path))
                                try { if (JsonSerializer.Deserialize<DiagnosticEvent>(line, Json) is { Session: not null, Data: not null } restored) byAction[(restored.Session, restored.Sequence)] = restored; }
                                catch (JsonException) { Interlocked.Increment(ref _failures); }
                        }
                        catch (IOException) { Interlocked.Increment(ref _failures); }
                        catch (UnauthorizedAccessException) { Interlocked.Increment(ref _failures); }
                    }
                    // Records are sorted by time, then by sequence for equal times, and serialized
                    // again, so the output is normalised rather than the raw file text.
                    done.TrySetResult(new DiagnosticSnapshot(
                        [.. byAction.Values.OrderBy(b => b.At).ThenBy(b => b.Sequence)
                          .Select(b => JsonSerializer.Serialize(b, Json))],
                        Interlocked.Read(ref _dropped), Interlocked.Read(ref _failures)));
                }
                work.Flush?.TrySetResult();
            }
            catch (Exception fault)
            {
                Interlocked.Increment(ref _failures);
                // A failed item still completes its waiter: a snapshot faults with an IOException
                // that wraps the cause, and a flush completes normally, so neither caller hangs.
                work.Snapshot?.TrySetException(new IOException(B.A099(), fault));
                work.Flush?.TrySetResult();
            }
        }
    }

    void Append(string name, string line, long maximumLength)
    {
        Directory.CreateDirectory(_directory);
        var path = Path.Combine(_directory, name);
        // The file rotates when the new line would push it past the limit; for example, a 200-byte
        // file plus a 100-byte line exceeds a 256-byte limit. Rotation overwrites the oldest
        // generation, so at most three files remain, and a line longer than the limit is still
        // written whole.
        if (File.Exists(path) && new FileInfo(path).Length + Encoding.UTF8.GetByteCount(line) > maximumLength)
        {
            var old = path + B.A100();
            if (File.Exists(old)) File.Move(old, path + B.A101(), true);
            File.Move(path, old, true);
        }
        File.AppendAllText(path, line, new UTF8Encoding(false));
    }

    /// <summary>Completes the queue and waits for every queued record to be attempted.</summary>
    public async ValueTask DisposeAsync()
    {
        // Once completed, the loop ends after the queued items are processed. FlushAsync and
        // SnapshotAsync then throw from WriteAsync, because the channel is closed.
        _queue.Writer.TryComplete();
        await _writer.ConfigureAwait(false);
    }
}
