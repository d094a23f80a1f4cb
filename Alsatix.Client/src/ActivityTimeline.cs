namespace Alsatix.Client;

/// <summary>Point-in-time view of an <see cref="ActivityTimeline"/>.</summary>
/// <param name="Foreground">Accumulated time while active, including the current period.</param>
/// <param name="Background">Accumulated time while away, including the current period.</param>
/// <param name="IsForeground">Whether the client is currently active.</param>
/// <param name="ResumeCount">Number of background-to-foreground transitions since start.</param>
/// <param name="SinceResume">How long the client has been active this time; <see langword="null"/> while away.</param>
public readonly record struct ActivitySnapshot(
    TimeSpan Foreground, TimeSpan Background, bool IsForeground, long ResumeCount, TimeSpan? SinceResume);

/// <summary>Pure foreground/background clock. The platform decides when the window is active; this only measures.</summary>
public sealed class ActivityTimeline
{
    private readonly TimeProvider _clock;
    private readonly object _gate;
    private long _changedAt;
    private TimeSpan _foreground, _background;
    private bool _active;
    private long _resumes;

    public ActivityTimeline(TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
        _gate = new();
        _changedAt = (clock ?? TimeProvider.System).GetTimestamp();
    }

    public void SetForeground(bool active)
    {
        lock (_gate)
        {
            if (_active == active) return;
            var now = _clock.GetTimestamp();
            var elapsed = _clock.GetElapsedTime(_changedAt, now);
            if (_active) _foreground += elapsed; else _background += elapsed;
            _active = active;
            _changedAt = now;
            if (active) _resumes++;
        }
    }

    public ActivitySnapshot Snapshot()
    {
        lock (_gate)
        {
            var current = _clock.GetElapsedTime(_changedAt);
            return new(_foreground + (_active ? current : TimeSpan.Zero),
                _background + (_active ? TimeSpan.Zero : current), _active, _resumes, _active ? current : null);
        }
    }
}
