/*
 * Gathers repeated gift presses for one key and passes the counts to the send callback later. Each
 * Press restarts a settle delay. The gathered count is flushed when the delay elapses, when it
 * reaches 99, when the key changes, or on FlushAsync. Each flush chains onto _sending, so batches
 * reach the callback one at a time in flush order. _gate guards the fields.
 */
namespace Alsatix.Presentation.Services;

public sealed record GiftComboKey(string GiftId, Guid Recipient, bool FromBag);

/// <summary>Gathers a run of same-gift presses into batched purchase requests.</summary>
public sealed class GiftCombo
{
    private readonly object _gate = new();
    private readonly Func<GiftComboKey, int, Task<bool>> _send;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly TimeSpan _settle;
    private GiftComboKey? _key;
    private int _gathered;
    private int _streak;
    private CancellationTokenSource? _wait;
    private Task _sending;

    public GiftCombo(
        Func<GiftComboKey, int, Task<bool>> send,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        TimeSpan? settle = null)
    {
        _send = send;
        _delay = delay ?? Task.Delay;
        _settle = settle ?? DefaultSettle;
        _sending = Task.CompletedTask;
    }

    public event Action? Changed;

    public GiftComboKey? Key { get { lock (_gate) return _key; } }
    public int Gathered { get { lock (_gate) return _gathered; } }
    public int Streak { get { lock (_gate) return _streak; } }

    public const int MaximumPerSend = 99;
    public static readonly TimeSpan DefaultSettle = TimeSpan.FromMilliseconds(800);

    public void Press(GiftComboKey key, int count)
    {
        if (count < 1)
        {
            return;
        }
        lock (_gate)
        {
            // A different gift or recipient first sends what was gathered for the old key, then
            // restarts the streak.
            if (_key is not null && _key != key)
            {
                _ = Flush();
                _streak = 0;
            }
            _key = key;
            _gathered += count;
            _streak += count;
            var full = _gathered >= MaximumPerSend;
            _wait?.Cancel();
            _wait?.Dispose();
            _wait = null;
            // Reaching 99 flushes at once instead of waiting: 95 gathered plus a press of 10 sends
            // 105, which Send splits into 99 and 6.
            if (full)
            {
                Flush();
            }
            else
            {
                _wait = new CancellationTokenSource();
                Settle(_wait.Token);
            }
        }
        Changed?.Invoke();
    }

    public void EndRun()
    {
        lock (_gate)
        {
            // A run with a batch still gathered is left intact, and no Changed event is raised.
            if (_gathered > 0)
            {
                return;
            }
            _streak = 0;
            _key = null;
        }
        Changed?.Invoke();
    }

    public Task FlushAsync()
    {
        Task sending;
        lock (_gate)
        {
            _wait?.Cancel();
            _wait?.Dispose();
            _wait = null;
            sending = Flush();
        }
        Changed?.Invoke();
        return sending;
    }

    private async Task Settle(CancellationToken token)
    {
        try
        {
            await _delay(_settle, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        lock (_gate)
        {
            // The delay can finish just as a newer press cancels it. Re-checking under the lock
            // stops that stale timer from flushing the new press early.
            if (token.IsCancellationRequested)
            {
                return;
            }
            Flush();
        }
        Changed?.Invoke();
    }

    private Task Flush()
    {
        var key = _key;
        // Called with _gate held. With nothing gathered it returns the current send chain, so
        // FlushAsync callers can still await sends already under way.
        if (key is null || _gathered == 0)
        {
            return _sending;
        }
        var count = _gathered;
        // Zeroing the count before sending makes any press during a send start a new batch.
        _gathered = 0;
        _sending = Send(_sending, key, count);
        return _sending;
    }

    private async Task Send(Task previous, GiftComboKey key, int count)
    {
        await previous.ConfigureAwait(true);
        while (count > 0)
        {
            var part = Math.Min(count, MaximumPerSend);
            count -= part;
            bool succeeded;
            try
            {
                succeeded = await _send(key, part).ConfigureAwait(true);
            }
            catch
            {
                succeeded = false;
            }
            // A false result or an exception drops the rest of this batch.
            if (!succeeded)
            {
                break;
            }
        }
        Changed?.Invoke();
    }
}
