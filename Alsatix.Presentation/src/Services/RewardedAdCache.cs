/*
 * Holds at most one loaded advertisement, produced by the load callback, and hands it out once per
 * take. PrepareAsync calls EnsureAsync in a loop. Under the gate, EnsureAsync drops an expired
 * entry, reuses a ready entry or a load in flight, or starts a single LoadAsync whose completion
 * task becomes the shared pending task. LoadAsync stores its result only when the generation is
 * unchanged, so Clear, by bumping the generation, makes any load in flight stale, and that result
 * is discarded. Discard callbacks run outside the gate, and their failures are recorded rather
 * than thrown.
 */
namespace Alsatix.Presentation.Services;

using Alsatix.Client;

/// <summary>Keeps one loaded advertisement ready, shares an in-flight load, and discards stale or expired entries.</summary>
public sealed class RewardedAdCache<T> where T : class
{
    private readonly TimeProvider _clock;
    /// <summary>Guards the ready entry, the shared load and the generation.</summary>
    private readonly object _gate = new();
    private readonly Func<Task<T>> _load;
    /// <summary>Best-effort disposal used on clear, expiry, and stale loads.</summary>
    private readonly Action<T> _discard;

    /// <summary>Bounds each wait on a pending load.</summary>
    private readonly TimeSpan _wait;
    private T? _ready;
    /// <summary>
    /// Only Clear increments this; a load captures it when it starts and keeps its result only if
    /// it still matches when the load completes.
    /// </summary>
    private long _generation;
    /// <summary>Completed on load, shared by preparations, and observed without breaking its sharers.</summary>
    private Task? _pending;
    /// <summary>
    /// Stamp of the current ready entry, read by EnsureAsync for the 55 minute expiry check.
    /// </summary>
    private DateTimeOffset _loadedAt;

    /// <summary>Creates a cache whose waits on a load time out after the given bound, 45 seconds by default.</summary>
    public RewardedAdCache(
        Func<Task<T>> load,
        Action<T> discard,
        TimeProvider? clock = null,
        TimeSpan? waitTimeout = null)
    {
        _load = load;
        _discard = discard;
        _clock = clock ?? TimeProvider.System;
        _wait = waitTimeout ?? TimeSpan.FromSeconds(45);
    }

    /// <summary>Waits out every load already begun, starting exactly one when the cache is otherwise empty.</summary>
    /// <remarks>
    /// Loops because a clear can leave the cache empty after the awaited load has completed.
    /// </remarks>
    public async Task PrepareAsync(CancellationToken token)
    {
        while (true)
        {
            token.ThrowIfCancellationRequested();
            // Each wait is bounded by _wait, and a timeout or cancellation throws out of the loop
            // while the shared load keeps running; a failed load rethrows its exception here.
            await EnsureAsync().WaitAsync(_wait, token).ConfigureAwait(false);
            lock (_gate)
            {
                // Exits only with an entry present; if Clear ran after the load completed, the
                // next pass starts a fresh load.
                if (_ready is not null) break;
            }
        }
    }

    /// <summary>Removes the taken advertisement under the same gate that restarts loading.</summary>
    public async Task<T> TakeAsync(CancellationToken token)
    {
        await PrepareAsync(token).ConfigureAwait(false);
        lock (_gate)
        {
            // Checked again under the gate so that a canceled caller never removes the entry.
            token.ThrowIfCancellationRequested();
            // Reached when another take or a clear emptied the cache between PrepareAsync
            // returning and this lock.
            if (_ready is not T ad) throw new RewardedAdLoadException(RewardedAdOutcome.Failed);
            // Taking starts no replacement; the next PrepareAsync or TakeAsync begins the next
            // load.
            _ready = null;
            return ad;
        }
    }

    /// <summary>Drops and discards the ready advertisement and invalidates any load in flight.</summary>
    public void Clear()
    {
        T? discarded;
        lock (_gate)
        {
            _generation++;
            discarded = _ready;
            _ready = null;
        }
        // Runs after the gate is released, so a slow discard callback does not hold up callers
        // waiting on the gate.
        if (discarded is not null) Discard(discarded);
    }

    /// <summary>Completes with the present advertisement, with the load already started, or with a new one.</summary>
    private Task EnsureAsync()
    {
        T? expired = null;
        Task pending;
        TaskCompletionSource? started = null;
        long generation = 0;
        lock (_gate)
        {
            // An advertisement older than 55 minutes, or stamped in the future, counts as expired.
            DateTimeOffset now = _clock.GetUtcNow();
            // For an entry loaded at minute 0, a check at minute 55 expires it, and so does a
            // clock that reads earlier than minute 0.
            if (_ready is not null && (now < _loadedAt || now - _loadedAt >= TimeSpan.FromMinutes(55)))
            {
                expired = _ready;
                _ready = null;
            }

            if (_ready is not null) pending = Task.CompletedTask;
            else if (_pending is { } current) pending = current;
            else
            {
                // Created Task only under the gate, so no caller can observe or clear before assignment.
                started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                // Captured under the same lock as the pending assignment, so a Clear either comes
                // before it and is the generation this load keeps, or comes after it and makes the
                // load stale.
                generation = _generation;
                pending = _pending = started.Task;
            }
        }

        if (expired is not null) Discard(expired);
        // Started after the lock is released, so the load callback never runs while the gate is
        // held.
        if (started is not null) _ = LoadAsync(generation, started);
        return pending;
    }

    /// <remarks>
    /// Detaches only its own task, since a replacement may already exist, and discards the ad when
    /// the cache was cleared during the load.
    /// </remarks>
    private async Task LoadAsync(long generation, TaskCompletionSource completion)
    {
        try
        {
            T ad = await _load().ConfigureAwait(false);
            bool stale = false;
            lock (_gate)
            {
                if (generation == _generation)
                {
                    _ready = ad;
                    _loadedAt = _clock.GetUtcNow();
                }
                else
                {
                    stale = true;
                }
                if (ReferenceEquals(_pending, completion.Task)) _pending = null;
            }
            if (stale) Discard(ad);
            // Completed only after _ready is set and the gate is released, so waiters resuming in
            // PrepareAsync find the entry; RunContinuationsAsynchronously keeps their
            // continuations off this thread.
            completion.TrySetResult();
        }
        catch (Exception ex)
        {
            lock (_gate)
            {
                if (ReferenceEquals(_pending, completion.Task)) _pending = null;
            }
            completion.TrySetException(ex);
            // Reading Exception marks the fault as observed, so a load that nobody awaited raises
            // no unobserved task exception.
            _ = completion.Task.Exception;
        }
    }

    /// <summary>Runs the discard callback, recording a diagnostic when it fails.</summary>
    private void Discard(T ad)
    {
        try
        {
            _discard(ad);
        }
        catch (Exception ex)
        {
            // Only the exception's type name is recorded, not its message.
            ClientDiagnostics.Record("rewarded_ad_discard_failed", "Rewarded ad cleanup failed.", "warning", null,
                [("exceptionType", ex.GetType().Name)]);
        }
    }
}
