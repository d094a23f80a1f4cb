using System.Net.WebSockets;
using System.Threading.Channels;

namespace Alsatix.Client;

public static class CouncilVoiceRecovery
{
    public static bool CanRetryDisconnect(int? reason) => reason is null or 0
        or (int)CloseReason.LeaveFailed
        or (int)CloseReason.SocketFailed
        or (int)CloseReason.ConnectTimeout
        or (int)CloseReason.KeepaliveTimeout
        or (int)CloseReason.OutputStalled
        or (int)CloseReason.ConnectUdpLocateFailure
        or (int)CloseReason.VoiceDaveEncryptFailure
        or (int)CloseReason.VoiceDaveDecryptFailure;

    public static async Task<bool> RunAsync(
        Func<int, CancellationToken, Task> reconnect, CancellationToken ct,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        delay ??= Task.Delay;
        int[] seconds = [0, 2, 5, 10, 15];
        for (var attempt = 0; attempt < seconds.Length; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            if (seconds[attempt] > 0)
                await delay(TimeSpan.FromSeconds(seconds[attempt]), ct).ConfigureAwait(false);
            try
            {
                using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
                deadline.CancelAfter(TimeSpan.FromSeconds(25));
                await reconnect(attempt + 1, deadline.Token)
                    .WaitAsync(deadline.Token).ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                return true;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch (Exception exception) when (exception is CouncilClientException or AccountSessionExpiredException)
            {
                return false;
            }
            catch (Exception exception) when (
                exception is HttpRequestException or IOException or TimeoutException or OperationCanceledException)
            {
                ClientDiagnostics.Record("council", "voice reconnect attempt failed", "warning", null,
                    ("attempt", attempt + 1), ("failure", NetworkFailure.Classify(exception).Kind));
            }
        }
        return false;
    }
}

public sealed class CouncilVoiceRecoveryWindow
{
    private readonly TimeProvider _clock;
    private readonly Queue<long> _starts;

    public CouncilVoiceRecoveryWindow(TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
        _starts = new Queue<long>();
    }

    public void Reset() => _starts.Clear();

    public bool TryBegin()
    {
        while (_starts.TryPeek(out var started) && _clock.GetElapsedTime(started) >= TimeSpan.FromMinutes(1))
            _starts.Dequeue();
        if (_starts.Count >= 3) return false;
        _starts.Enqueue(_clock.GetTimestamp());
        return true;
    }
}
