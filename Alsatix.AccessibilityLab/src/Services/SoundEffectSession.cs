/*
 * Loads game sounds once per session and plays them as tracked voices, with a cap on how many play
 * at the same time. Reserve keeps one load task per sound, and both Prepare and Play use it.
 * Prepare preloads a whole bank within a time limit. Play loads a sound, starts a voice and waits
 * for it to finish. Two token sources split the cancellation: _lifetime cancels loads on Dispose,
 * while Stop swaps _playback to cut off running playbacks without touching loads.
 */
using Alsatix.Presentation.Services;
using AccessibilityLabStrings = Alsatix.Localization.AccessibilityLabStrings;

namespace Alsatix.AccessibilityLab.Services;

internal sealed class SoundEffectSession : IDisposable
{
    private readonly Func<GameSound, CancellationToken, Task> _load;
    private readonly Func<GameSound, double, SoundEffectVoice?> _start;
    private readonly Action<string, Exception> _report;
    private readonly TimeSpan? _preloadWait;
    private readonly TimeSpan? _playbackWait;
    private readonly int _capacity;
    private readonly object _gate = new();
    private readonly Dictionary<GameSound, Task> _loads = new();
    private readonly HashSet<SoundEffectVoice> _voices = [];
    private readonly CancellationTokenSource _lifetime = new();
    private CancellationTokenSource _playback = new();
    private bool _disposed;

    public SoundEffectSession(
        Func<GameSound, CancellationToken, Task> load,
        Func<GameSound, double, SoundEffectVoice?> start,
        Action<string, Exception> report,
        TimeSpan? preloadWait = null,
        TimeSpan? playbackWait = default,
        int capacity = 32)
    {
        _load = load;
        _start = start;
        _report = report;
        _preloadWait = preloadWait;
        _playbackWait = playbackWait;
        _capacity = capacity;
    }

    /// <summary>
    /// Returns the cached load task for a sound. A new load starts when none exists or the previous
    /// one faulted or was canceled, so a failed load is tried again on the next request, while a
    /// running or finished load is reused. After Dispose it returns an already canceled task.
    /// </summary>
    private Task Reserve(GameSound sound)
    {
        lock (_gate)
        {
            if (_disposed) return Task.FromCanceled(new CancellationToken(true));
            if (_loads.TryGetValue(sound, out var load) &&
                !load.IsFaulted && !load.IsCanceled) return load;
            var created = Load(sound, _lifetime.Token);
            _loads[sound] = created;
            // Runs only when the load faults, and reads its Exception so the failure counts as
            // observed even if no caller ever awaits the task.
            _ = created.ContinueWith(static task => _ = task.Exception,
                CancellationToken.None, TaskContinuationOptions.NotOnRanToCompletion |
                    TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            return created;
        }
    }

    private async Task Load(GameSound sound, CancellationToken token)
    {
        // Makes at most two attempts. The filter swallows only the first failure that is not a
        // cancellation, so after the 150 ms delay a second failure propagates. Cancellation from
        // either the load or the delay ends the loop.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await _load(sound, token).ConfigureAwait(false); return;
            }
            catch (Exception exception) when (exception is not OperationCanceledException && attempt == 0)
            {
                // The first failure is retried once after a short delay.
            }
            await Task.Delay(150, token).ConfigureAwait(false);
        }
    }

    public async Task Prepare(IEnumerable<GameSound> bank)
    {
        CancellationToken token;
        lock (_gate)
        {
            if (_disposed) return;
            token = _lifetime.Token;
        }
        var task = Task.WhenAll(bank.Select(Reserve));
        try
        {
            // The wait defaults to three seconds. On timeout the loads keep running, and
            // ObserveNonFatal keeps watching them so a later failure is still reported unless the
            // session has been disposed by then.
            await task.WaitAsync(_preloadWait ?? TimeSpan.FromSeconds(3), token);
        }
        catch (TimeoutException)
        {
            ObserveNonFatal(task);
        }
        catch (OperationCanceledException)
        {
            // Reset/disposal intentionally interrupts preparation.
        }
        catch (Exception exception)
        {
            _report(AccessibilityLabStrings.Svc_TableAudioPreloadFailed, exception);
        }
    }

    private async Task ObserveNonFatal(Task pending)
    {
        try { await pending.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            if (!_disposed) _report(AccessibilityLabStrings.Svc_TableAudioPreloadFailed, exception);
        }
    }

    /// <summary>
    /// current is checked before loading and again before starting, so a sound whose context went
    /// stale during the load is dropped. A voice starts only while fewer than _capacity voices are
    /// live; with the default of 32, a 33rd concurrent request returns silently.
    /// </summary>
    public async Task Play(GameSound sound, double volume, Func<bool> current)
    {
        SoundEffectVoice? voice = null;
        CancellationToken token = default;
        try
        {
            lock (_gate)
            {
                if (_disposed || !current()) return;
                token = _playback.Token;
            }
            await Reserve(sound).WaitAsync(_playbackWait ?? TimeSpan.FromSeconds(3), token);
            lock (_gate)
            {
                if (_disposed || token.IsCancellationRequested || !current() || _voices.Count >= _capacity) return;
                voice = _start(sound, volume);
                if (voice is not null) _voices.Add(voice);
            }
            // Waiting on the playback token lets Stop end this wait, and the filtered catch
            // swallows that cancellation. A timeout from the load wait is reported instead, with
            // the sound appended to the message.
            if (voice is not null) await voice.Completion.WaitAsync(token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception exception)
        {
            if (!_disposed) _report($"{AccessibilityLabStrings.Svc_TableAudioPlaybackFailed}{sound}", exception);
        }
        finally
        {
            // Stop may already have removed and released this voice. Removing it again changes
            // nothing, and SoundEffectVoice runs its release action at most once.
            if (voice is not null)
            {
                lock (_gate) _voices.Remove(voice);
                Release(voice);
            }
        }
    }

    private void Release(SoundEffectVoice voice)
    {
        try { voice.Dispose(); }
        catch (Exception exception) { _report(AccessibilityLabStrings.Svc_TableAudioVoiceReleaseFailed, exception); }
    }

    /// <summary>
    /// Swaps in a fresh playback source under the lock so that later Play calls are unaffected. It
    /// then cancels the old source and releases the captured voices outside the lock.
    /// </summary>
    public void Stop()
    {
        SoundEffectVoice[] voices;
        CancellationTokenSource previous;
        lock (_gate)
        {
            if (_disposed) return;
            previous = _playback;
            _playback = new CancellationTokenSource();
            voices = _voices.ToArray();
            _voices.Clear();
        }
        previous.Cancel();
        previous.Dispose();
        foreach (var voice in voices) Release(voice);
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            // _gate is a Monitor lock, so Stop can re-enter it from here. Stop must run before
            // _disposed is set, because it returns early once the flag is true.
            Stop();
            _disposed = true;
            _lifetime.Cancel();
            _lifetime.Dispose();
            _playback.Dispose();
            _loads.Clear();
        }
    }
}

internal sealed class SoundEffectVoice(Task completion, Action release) : IDisposable
{
    private Action? _release = release;
    public Task Completion { get; } = completion;

    public void Dispose()
    {
        // Exchange gives the release action to exactly one caller, so Stop and Play's finally
        // block can both dispose the same voice.
        var release = Interlocked.Exchange(ref _release, null);
        release?.Invoke();
    }
}
