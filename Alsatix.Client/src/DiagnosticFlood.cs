/*
 * Limits diagnostic events per one-minute window and turns the events it holds back into summary
 * records. Accept counts each event in a bucket keyed by area, action and level. A fault is also
 * counted in a second bucket keyed by a hash of its reason and two more data values, and it passes
 * only if every bucket it touches is under its limit. Held events are remembered only on the
 * action bucket. A summary comes out when that window lapses on a later call, when a full key
 * table is drained, or from Drain.
 */
using System.Globalization;

namespace Alsatix.Client;

/// <summary>Limits diagnostic work while preserving the bounds of repeated bursts.</summary>
public sealed class DiagnosticFlood
{
    /// <summary>
    /// Started is the timestamp at which the window opened, Count counts every event in the window,
    /// and Held, First and Last describe the events that were withheld.
    /// </summary>
    sealed class Bucket
    {
        public long Started;
        public int Count;
        public long Held;
        public DiagnosticEvent? First;
        public DiagnosticEvent? Last;
    }

    /// <summary>One minute is the unit over which repetition is judged.</summary>
    public static readonly TimeSpan Window = TimeSpan.FromMinutes(1);
    /// <summary>The allowance for user and state records.</summary>
    public const int PerAction = 600;
    /// <summary>The allowance for exception and request failures.</summary>
    public const int PerFault = 60;
    /// <summary>The allowance for one exception, request, rule and reason.</summary>
    public const int PerSameFault = 5;
    private const int MaximumKeys = 512;

    private readonly object _gate = new();
    private readonly TimeProvider _clock;
    private readonly Dictionary<(string Area, string Action, string Level), Bucket> _actions = [];
    private readonly Dictionary<(string Area, string Action, int Identity), Bucket> _faults = [];

    /// <summary>Uses production time; tests may supply a deterministic clock.</summary>
    public DiagnosticFlood(TimeProvider? clock = null) => _clock = clock ?? TimeProvider.System;

    /// <summary>Returns records to record; suppression is summarised when the window ends.</summary>
    public IReadOnlyList<DiagnosticEvent> Accept(DiagnosticEvent entry)
    {
        lock (_gate)
        {
            var now = _clock.GetTimestamp();
            var output = new List<DiagnosticEvent>();
            // Both tables are bounded before lookup. Expired keys are summarised and removed, and
            // a table that is still full is summarised and emptied.
            if (_actions.Count >= MaximumKeys) Drain(_actions, now, output);
            if (_faults.Count >= MaximumKeys) Drain(_faults, now, output);
            // An event counts as a fault only when Data has a non-empty value under B.A075().
            var fault = entry.Data.TryGetValue(B.A075(), out var reason) && reason.Length > 0;
            var action = Find(_actions, (entry.Area, entry.Action, entry.Level), now, output);
            // The action count rises even for events the fault bucket later rejects. With six
            // identical faults in one minute, the sixth passes 6 <= 60 here but fails 6 <= 5
            // below, so it is held.
            var accepted = ++action.Count <= (fault ? PerFault : PerAction);
            if (fault)
            {
                var repeated = Find(_faults, (entry.Area, entry.Action,
                    HashCode.Combine(reason, entry.Data.GetValueOrDefault(B.A076()), entry.Data.GetValueOrDefault(B.A077()))), now, output);
                accepted &= ++repeated.Count <= PerSameFault;
            }
            if (accepted) output.Add(entry);
            else { action.First ??= entry; action.Last = entry; action.Held++; }
            return output;
        }
    }

    /// <summary>Returns the summaries of records held in every active window.</summary>
    public IReadOnlyList<DiagnosticEvent> Drain()
    {
        lock (_gate)
        {
            var output = new List<DiagnosticEvent>();
            // Fault buckets are skipped because they never hold events. Windows and counts are
            // left as they are.
            foreach (var bucket in _actions.Values) Emit(bucket, output);
            return output;
        }
    }

    Bucket Find<TKey>(Dictionary<TKey, Bucket> buckets, TKey key, long now, List<DiagnosticEvent> output) where TKey : notnull
    {
        if (!buckets.TryGetValue(key, out var bucket))
            return buckets[key] = new Bucket { Started = now };
        // A lapsed window is summarised before its count resets, so the summary goes out just
        // ahead of the first event of the new window.
        if (_clock.GetElapsedTime(bucket.Started, now) >= Window)
        {
            Emit(bucket, output);
            bucket.Started = now;
            bucket.Count = 0;
        }
        return bucket;
    }

    void Drain<TKey>(Dictionary<TKey, Bucket> buckets, long now, List<DiagnosticEvent> output) where TKey : notnull
    {
        foreach (var (key, bucket) in buckets.ToArray())
            if (_clock.GetElapsedTime(bucket.Started, now) >= Window)
            {
                Emit(bucket, output);
                buckets.Remove(key);
            }
        // If removing expired keys did not free a slot, every remaining bucket is summarised
        // before the table is cleared.
        if (buckets.Count < MaximumKeys) return;
        foreach (var bucket in buckets.Values) Emit(bucket, output);
        // The number of producers is user-controlled, so the detector state is bounded.
        // Clearing after an atomic drain also caps the number of spent summaries.
        buckets.Clear();
    }

    static void Emit(Bucket bucket, List<DiagnosticEvent> output)
    {
        // The summary copies the first held event, so it keeps that event's time, session and
        // sequence. Its Data names the original area, action and level, the held count and the
        // last held event's time. Held is reset in every case.
        if (bucket.Held > 0 && bucket.First is { } first && bucket.Last is { } last)
            output.Add(first with
            {
                Area = B.A078(),
                Action = B.A079(),
                Level = B.A080(),
                Data = new Dictionary<string, string>
                {
                    [B.A081()] = first.Area,
                    [B.A082()] = first.Action,
                    [B.A083()] = first.Level,
                    [B.A084()] = bucket.Held.ToString(CultureInfo.InvariantCulture),
                    [B.A085()] = last.At.ToString(B.A086(), CultureInfo.InvariantCulture)
                }
            });
        bucket.Held = 0;
        bucket.First = bucket.Last = null;
    }
}
