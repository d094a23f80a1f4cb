/*
 * Rate-limits low-memory snapshots: a reading counts as low when free memory is at or below the
 * threshold or load reaches the percentage.
 */
namespace Alsatix.Client;

/// <summary>Low-memory sampler; suppresses repeated snapshots for a quiet interval.</summary>
public sealed class LowMemoryWatch {
    private readonly long _freeMegabytes, _quietMilliseconds;
    private readonly int _loadPercent;
    private long? _last;
    public LowMemoryWatch(long freeMegabytes = 400, int loadPercent = 92, long quietMilliseconds = 300000) {
        _freeMegabytes = freeMegabytes; _loadPercent = loadPercent; _quietMilliseconds = quietMilliseconds;
    }
    public bool ShouldRecord(long free, int load, long now) {
        // A healthy reading clears the timer, so the next low reading records at once.
        if (free > _freeMegabytes && load < _loadPercent) { _last = null; return false; }
        // With the default interval, low readings at 0, 100000 and 300000 give record, skip,
        // record.
        if (_last is { } at && now - at < _quietMilliseconds) return false;
        _last = now; return true;
    }
}
