/*
 * Recovers a pending command and schedules delayed callbacks, using an epoch counter so that work
 * started for an older state stops touching fields. Recovery first checks settings, visibility,
 * sign-in, capabilities and a pending command. It then loops for at most two attempts within an
 * eight-second budget: wait out _retryNotBefore, take a semaphore keyed by server and actor,
 * reread the stored command, ask for a receipt, and resend only when CanResend allows it. The
 * three wait helpers sleep and then hand a callback, tagged with the epoch, to _dispatch.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed partial class GrowthViewModel : ObservableViewModel
{
    /// <summary>
    /// Acquires the gate and releases it at once, so it only waits until the gate is free and never
    /// holds it. Cancellation through the token ends quietly without a callback.
    /// </summary>
    private async Task WaitForGateAsync(long epoch, CancellationToken token, SemaphoreSlim gate)
    {
        try
        {
            await gate.WaitAsync(token);
            gate.Release();
            _dispatch(() => OnGateAvailable(epoch, token));
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
    }

    private async Task RecoverPendingAsync()
    {
        // Comparing _recoveringEpoch with _epoch stops a second run from starting while one is
        // already active for the same epoch.
        if (!RecoverPendingAutomatically || _recoveringEpoch == _epoch || _busy || !_visible || !IsAuthenticated)
        {
            return;
        }

        GrowthCapabilities? capabilities = Snapshot?.Capabilities;
        if (capabilities is null || !capabilities.Enabled || !capabilities.CommandRecoveryEnabled)
        {
            return;
        }

        GrowthCommand? pending = _pending;
        if (pending is null || _actor is not Guid actor || _server is not Uri server)
        {
            return;
        }

        // Each IsCurrent(epoch) check after an await compares against this captured value, so a
        // run that has been superseded stops touching shared state.
        long epoch = _epoch;
        using CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(8), _clock);
        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token, timeout.Token);
        // Cancels when the lifetime ends or eight seconds pass on _clock, whichever comes first.
        CancellationToken token = linked.Token;
        // Resets the counter only when the pending request id changes, so repeated runs for the
        // same request share the two-attempt limit.
        if (_recoveryRequest != pending.RequestId)
        {
            _recoveryRequest = pending.RequestId;
            _recoveryAttempts = 0;
        }

        DateTimeOffset started = _clock.GetUtcNow();
        _recoveringEpoch = epoch;
        bool refresh = false;
        try
        {
            while (IsCurrent(epoch) && _pending is not null && _recoveryAttempts < 2)
            {
                TimeSpan wait = _retryNotBefore - _clock.GetUtcNow();
                if (wait > TimeSpan.Zero)
                {
                    // With 3 seconds already used and a 6-second wait, 3 + 6 = 9 exceeds 8, so the
                    // loop stops instead of sleeping past its budget.
                    if (_clock.GetUtcNow() - started + wait > TimeSpan.FromSeconds(8))
                    {
                        break;
                    }

                    await Task.Delay(wait, _clock, token);
                }

                if (!IsCurrent(epoch))
                {
                    break;
                }

                _busy = true;
                _status = L.Growth_Status_Pending;
                NotifyStateChanged();
                // Both parts of the key are fixed per server and actor, so every caller using the
                // same pair gets the same single-slot semaphore.
                SemaphoreSlim gate = CommandGates.GetOrAdd(string.Concat(server.AbsoluteUri, "", actor.ToString("")), static _ => new SemaphoreSlim(1, 1));
                // Records whether a Release is owed, so the finally block does not release after a
                // cancelled WaitAsync.
                bool entered = false;
                try
                {
                    await gate.WaitAsync(token);
                    entered = true;
                    if (!IsCurrent(epoch))
                    {
                        break;
                    }

                    GrowthCommand? command = await _store.ReadAsync(server, actor);
                    if (!IsCurrent(epoch))
                    {
                        break;
                    }

                    // The stored copy replaces _pending. A null result means the command is gone,
                    // so the state is refreshed.
                    _pending = command;
                    if (command is null)
                    {
                        refresh = true;
                        break;
                    }

                    // A different request id means the stored command has changed, and this run
                    // leaves it alone.
                    if (command.RequestId != pending.RequestId)
                    {
                        break;
                    }

                    // Counted before any network call, so a request that throws still uses up an
                    // attempt.
                    _recoveryAttempts++;
                    ClientDiagnostics.Record("", "", "", command.RequestId.ToString(""), ("", (object)_recoveryAttempts), ("", (object)command.Kind));
                    using (GrowthClient client = CreateClient(actor, server))
                    {
                        GrowthReceiptStatus receipt = await client.ReceiptAsync(command, token);
                        if (!IsCurrent(epoch))
                        {
                            break;
                        }

                        // A found receipt means the command already has a result, which is applied
                        // without resending.
                        if (receipt.Found)
                        {
                            refresh = await ApplyResultAsync(receipt.Result, command, actor, server, epoch, notifyOwner: true);
                            break;
                        }

                        if (!CanResend(command))
                        {
                            break;
                        }

                        GrowthCommandResult result = await client.CommandAsync(command, token);
                        if (!IsCurrent(epoch))
                        {
                            break;
                        }

                        refresh = await ApplyResultAsync(result, command, actor, server, epoch, notifyOwner: true);
                        // Only RetryLater loops again, still limited by the attempt count and
                        // _retryNotBefore.
                        if (result.Outcome != GrowthOutcome.RetryLater)
                        {
                            break;
                        }
                    }
                }
                catch (OperationCanceledException) when (!IsCurrent(epoch) || timeout.IsCancellationRequested)
                {
                    // Other cancellations fall through to the general catch below and are reported
                    // as failures.
                    break;
                }
                catch (Exception ex)
                {
                    if (!IsCurrent(epoch))
                    {
                        break;
                    }

                    ReportFailure(ex);
                    _error = OnlineText.Error(ex);
                    // Only failures that are not GrowthRequestException set a two-second retry
                    // delay before the next attempt.
                    if (ex is not GrowthRequestException)
                    {
                        DeferRetry(TimeSpan.FromSeconds(2));
                    }
                }
                finally
                {
                    if (entered)
                    {
                        gate.Release();
                    }

                    if (IsCurrent(epoch))
                    {
                        _busy = false;
                        NotifyStateChanged();
                    }
                }
            }

            if (refresh && IsCurrent(epoch))
            {
                // Cleared before refreshing, so only requests that arrive during this refresh
                // trigger another one afterwards.
                _refreshAgain = false;
                await RefreshCoreAsync();
            }
        }
        catch (OperationCanceledException) when (!IsCurrent(epoch) || timeout.IsCancellationRequested)
        {
        }
        finally
        {
            // Clears the marker only if it still belongs to this run.
            if (_recoveringEpoch == epoch)
            {
                _recoveringEpoch = null;
            }

            if (IsCurrent(epoch))
            {
                _busy = false;
                NotifyStateChanged();
                if (_refreshAgain)
                {
                    RequestRefresh();
                }
            }
        }
    }

    private async Task WaitForAdWindowAsync(long epoch, DateTimeOffset next, CancellationToken token)
    {
        try
        {
            TimeSpan window = next - DateTimeOffset.UtcNow;
            // Clamps the wait to between one second and one hour: a time already past waits one
            // second, and one two hours away waits one hour. It reads DateTimeOffset.UtcNow, not
            // _clock.
            await AdWindowDelay(window < TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : window > TimeSpan.FromHours(1) ? TimeSpan.FromHours(1) : window, token);
            _dispatch(() => OnAdWindowElapsed(epoch, next));
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
    }

    private async Task WaitForRetryAsync(long epoch, long version, TimeSpan delay, CancellationToken token)
    {
        try
        {
            // Delays on _clock and passes epoch and version to the callback unchanged.
            await Task.Delay(delay, _clock, token);
            _dispatch(() => OnRetryElapsed(epoch, version));
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
    }
}
