using System.Collections.Concurrent;

namespace Alsatix.LabHost;

/// <summary>The host's one UI thread: work posted by the app (dispatcher, main thread, await continuations) runs here in order.</summary>
public sealed class HostLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _work = new();
    private readonly Thread _thread = Thread.CurrentThread;

    public event Action<Exception>? Faulted;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        _work.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new HostTimer(this);

    public IDispatcher? GetForCurrentThread() => this;

    public override void Post(SendOrPostCallback callback, object? state) => Dispatch(() => callback(state));

    public override void Send(SendOrPostCallback callback, object? state)
    {
        if (!IsDispatchRequired) { callback(state); return; }
        using var done = new ManualResetEventSlim();
        Dispatch(() => { try { callback(state); } finally { done.Set(); } });
        done.Wait();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs one piece of posted work, waiting up to <paramref name="wait"/> for it; false when none came.</summary>
    public bool RunOne(TimeSpan wait)
    {
        if (!_work.TryTake(out var action, wait)) return false;
        try { action(); }
        catch (Exception error) { Faulted?.Invoke(error); }
        return true;
    }

    private sealed class HostTimer(HostLoop loop) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            _timer = new Timer(_ => loop.Dispatch(Fire), null, period, IsRepeating ? period : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Fire()
        {
            if (!IsRunning) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
