using System.Diagnostics;

namespace Alsatix.Presentation.Services;

/// <summary>The traced action a mark belongs to: its area, its name and when it began.</summary>
public readonly record struct GameActionStamp(string Area, string Name, long Started);

/// <summary>Diagnostic marks of a game action, written to the trace listeners while the action is traced.</summary>
public static class GameActionTrace
{
    private static readonly AsyncLocal<GameActionStamp?> Current = new();

    /// <summary>Traces the marks made until the result is disposed, when enabled.</summary>
    public static IDisposable Begin(string area, string name, bool enabled)
    {
        var previous = Current.Value;
        if (enabled) Current.Value = new GameActionStamp(area, name, Stopwatch.GetTimestamp());
        return new Scope(() => Current.Value = previous);
    }

    /// <summary>The action being traced, to record marks for it later.</summary>
    public static GameActionStamp Capture() => Current.Value ?? default;

    public static void Mark(string name, params (string Name, object? Value)[] fields) => Record(Capture(), name, fields);

    public static void Reject(string reason) => Mark("rejected", ("reason", reason));

    public static void Record(GameActionStamp stamp, string name, params (string Name, object? Value)[] fields)
    {
        if (stamp.Name is null) return;
        var elapsed = Stopwatch.GetElapsedTime(stamp.Started).TotalMilliseconds;
        Trace.WriteLine($"{stamp.Area}/{stamp.Name} +{elapsed:0}ms {name} " + string.Join(" ", fields.Select(field => $"{field.Name}={field.Value}")));
    }

    private sealed class Scope(Action end) : IDisposable
    {
        public void Dispose() => end();
    }
}
