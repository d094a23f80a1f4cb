/*
 * Plays lists of sound steps through a GameSoundEffects built from the given bank, in one of two
 * modes fixed at construction. By default, each call cancels the previous list's token and walks
 * its own steps with cancellable delays. With confirmed events preserved, steps are instead queued
 * on a lazily created ConfirmedSoundSequence that is tied to the effects' PlaybackStopped event.
 * Stop cancels the running list and stops the effects, and Dispose also unhooks and disposes the
 * sequence.
 */
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Plays a <see cref="GameSoundStep"/> list on its bank with cancellable delays, so a new list silences the one still playing.</summary>
public sealed class TableSoundPlayer : IDisposable
{
    private readonly bool joinConfirmedEvents;
    private ConfirmedSoundSequence? _confirmed;
    private CancellationTokenSource? _pending;
    private bool _disposed;

    public TableSoundPlayer(IEnumerable<GameSound> bank, bool preserveConfirmedEvents = false)
    {
        joinConfirmedEvents = preserveConfirmedEvents;
        Sounds = new(bank, null);
    }

    public GameSoundEffects Sounds { get; }

    /// <summary>Plays the steps in order, each followed by its delay, cancelling any list still running. With confirmed events preserved, the steps are queued on the confirmed sequence instead.</summary>
    public async void Play(IReadOnlyList<GameSoundStep> steps)
    {
        if (_disposed || steps.Count == 0)
            return;
        if (joinConfirmedEvents)
        {
            if (!Sounds.Enabled)
                return;
            if (_confirmed is null)
            {
                _confirmed = new ConfirmedSoundSequence(
                    Sounds.PrepareAsync,
                    (step, canPlay) => Sounds.Play(step.Sound, step.Volume, canPlay),
                    fault => AppFaultLog.Record("TableSoundPlayer.ConfirmedSequence", fault),
                    null);
                // Subscribed once, when the sequence is created, and removed in Dispose, so the
                // sequence halts whenever the effects raise PlaybackStopped.
                Sounds.PlaybackStopped += _confirmed.Stop;
            }
            _confirmed.Enqueue(steps);
            return;
        }

        // Cancelling the previous turn makes its pending delay throw, which ends that loop, and
        // its canPlay callback turns false.
        _pending?.Cancel();
        _pending = null;
        var turn = new CancellationTokenSource();
        _pending = turn;
        var token = turn.Token;
        try
        {
            try
            {
                await Sounds.PrepareAsync();
                foreach (var step in steps)
                {
                    token.ThrowIfCancellationRequested();
                    // The callback lets the effects re-check, when they actually play, that this
                    // turn is still current and the player is not disposed.
                    Sounds.Play(step.Sound, step.Volume, () => !_disposed && !token.IsCancellationRequested);
                    await Task.Delay(step.Milliseconds, token);
                }
            }
            catch (OperationCanceledException) when (turn.IsCancellationRequested) { }
            catch (Exception fault) { AppFaultLog.Record("TableSoundPlayer.Play", fault); }
        }
        finally
        {
            // A newer call may already have replaced _pending, so it is cleared only if it still
            // holds this turn, which keeps the newer list's source intact.
            if (ReferenceEquals(_pending, turn))
                _pending = null;
            turn.Dispose();
        }
    }

    public void Stop()
    {
        _pending?.Cancel();
        _pending = null;
        Sounds.Stop();
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        Stop();
        // Set after Stop, so any later Play call returns early.
        _disposed = true;
        if (_confirmed is not null)
        {
            Sounds.PlaybackStopped -= _confirmed.Stop;
            _confirmed.Dispose();
        }
        Sounds.Dispose();
    }
}
