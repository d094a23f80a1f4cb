/*
 * Times UI operations that are in flight, using scopes that remove an entry when they are
 * disposed. All state is guarded by one lock. Operations lasting 100 ms or more are logged to
 * diagnostics and kept in a short recent list that expires after 10 seconds.
 */
namespace Alsatix.Client;

public sealed class UiOperationTracker
{
    private readonly TimeProvider _clock;
    private readonly object _gate = new();
    private readonly Dictionary<long, (string Operation, long Started)> _active = new();
    private readonly Queue<(string Operation, long Ended, long Elapsed)> _recent = new();
    private long _next;
    public UiOperationTracker(TimeProvider? clock = null) => _clock = clock ?? TimeProvider.System;
    public static UiOperationTracker Current { get; } = new();
    public IDisposable Begin(string operation)
    {
        long id;
        lock (_gate)
        {
            // Once 32 operations are active, new ones get a shared no-op scope and are not timed.
            if (_active.Count >= 32) return Empty.Instance;
            id = ++_next;
            _active[id] = (DiagnosticText.Clean(operation, 100), _clock.GetTimestamp());
        }
        return new Scope(this, id);
    }
    public string Active()
    {
        lock (_gate)
            return string.Join(";", _active.Values.Take(8).Select(
                value => $"{value.Operation}:{(long)_clock.GetElapsedTime(value.Started).TotalMilliseconds}ms"));
    }
    public string RecentSlow()
    {
        lock (_gate)
        {
            // Entries that ended more than 10 seconds ago are pruned here on read, not when they
            // are added.
            while (_recent.TryPeek(out var first)
                && _clock.GetElapsedTime(first.Ended) > TimeSpan.FromSeconds(10)) _recent.Dequeue();
            return string.Join(";", _recent.Select(
                value => $"{value.Operation}:{value.Elapsed}ms"));
        }
    }
    private void Remove(long id)
    {
        string operation;
        long elapsed;
        lock (_gate)
        {
            // A scope disposed twice finds no entry the second time and returns without recording.
            if (!_active.Remove(id, out var value)) return;
            operation = value.Operation;
            elapsed = (long)_clock.GetElapsedTime(value.Started).TotalMilliseconds;
            // For example, a 250 ms operation is kept as "name:250ms", while a 99 ms one is
            // dropped.
            if (elapsed < 100) return;
            while (_recent.Count >= 8) _recent.Dequeue();
            _recent.Enqueue((operation, _clock.GetTimestamp(), elapsed));
        }
        // The diagnostic record is written outside the lock, so that call never holds up other
        // tracker users.
        ClientDiagnostics.Record("Performance", "UI_SLOW", "ui-busy", null,
        ("operation", operation), ("ms", elapsed));
    }
    private sealed class Scope(UiOperationTracker owner, long id) : IDisposable
    { public void Dispose() => owner.Remove(id); }
    private sealed class Empty : IDisposable
    { public void Dispose() { } public static readonly Empty Instance = new(); }
}
