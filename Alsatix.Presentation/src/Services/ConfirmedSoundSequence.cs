/*
 * Plays queued sound steps one at a time in a single async run, waiting after each step for its
 * milliseconds. Enqueue adds steps and starts a run only if none is active, so later steps join
 * the running queue. Stop raises the epoch, clears the queue and cancels the run. Each play
 * callback gets a check that says whether its run is still current. Completion holds the task of
 * the latest run.
 */
namespace Alsatix.Presentation.Services;

public sealed class ConfirmedSoundSequence : IDisposable
{
    private sealed class RunState(ConfirmedSoundSequence owner, long epoch, CancellationToken token)
    {
        public CancellationToken Token => token;

        public bool Current()
        {
            // Stop raises the epoch, so an older run reads as stale even before it sees the
            // cancellation.
            lock (owner._gate) return !owner._disposed && epoch == owner._epoch && !token.IsCancellationRequested;
        }
    }

    private readonly Func<Task> _prepare;
    private readonly Action<GameSoundStep, Func<bool>> _play;
    private readonly Action<Exception> _report;
    private readonly Func<int, CancellationToken, Task> _delay;
    private readonly object _gate = new();
    private readonly Queue<GameSoundStep> _steps = new();
    private CancellationTokenSource? _running;
    private long _epoch;
    private bool _disposed;

    public ConfirmedSoundSequence(Func<Task> prepare, Action<GameSoundStep, Func<bool>> play,
        Action<Exception> report, Func<int, CancellationToken, Task>? delay = null)
    {
        _prepare = prepare;
        _play = play;
        _report = report;
        _delay = delay ?? Task.Delay;
        Completion = Task.CompletedTask;
    }

    public Task Completion { get; private set; }

    public void Enqueue(IReadOnlyList<GameSoundStep> steps)
    {
        lock (_gate)
        {
            if (_disposed || steps.Count == 0) return;
            foreach (var step in steps) _steps.Enqueue(step);
            if (_running != null) return;
            var source = _running = new CancellationTokenSource();
            // Run executes inside this lock up to its first await. Monitor locks are reentrant, so
            // the run's own lock does not block.
            Completion = Run(source, _epoch);
        }
    }

    private async Task Run(CancellationTokenSource owner, long epoch)
    {
        var run = new RunState(this, epoch, owner.Token);
        try
        {
            await _prepare().WaitAsync(run.Token);
            while (true)
            {
                GameSoundStep step;
                int pause;
                lock (_gate)
                {
                    run.Token.ThrowIfCancellationRequested();
                    if (_steps.Count == 0)
                    {
                        // A run replaced after Stop must not clear a newer run's slot.
                        if (ReferenceEquals(_running, owner)) _running = null;
                        return;
                    }
                    step = _steps.Dequeue();
                    // With more than 8 steps still waiting, a 710 ms step pauses only 120 ms, so a
                    // backlog drains quickly.
                    pause = _steps.Count > 8 ? Math.Min(step.Milliseconds, 120) : step.Milliseconds;
                }
                // A failed play is reported and the sequence moves on.
                try { _play(step, run.Current); } catch (Exception exception) { _report(exception); }
                await _delay(Math.Max(0, pause), run.Token);
            }
        }
        catch (OperationCanceledException) when (run.Token.IsCancellationRequested) { }
        catch (Exception exception) { _report(exception); }
        finally
        {
            lock (_gate)
                if (ReferenceEquals(_running, owner))
                {
                    _running = null;
                    _steps.Clear();
                }
            owner.Dispose();
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            _epoch++;
            _steps.Clear();
            var source = _running;
            _running = null;
            source?.Cancel();
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            Stop();
        }
    }
}
