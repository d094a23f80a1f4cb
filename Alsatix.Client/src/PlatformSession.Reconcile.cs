/*
 * Keeps the client session in step with the server through two paths: a background reconcile pass
 * and a wrapper for user operations. The background pass takes one branch per call: it refreshes
 * an eliminated-player view, or polls the spectator snapshot, or checks queue status, sends a
 * heartbeat and resends any pending command. Both paths write the same shared state, which
 * includes the snapshot properties, `LastError`, `SpectatingError` and `_lastReconciliation`. The
 * wrapper holds `_gate` for the whole operation and the sync that follows it, so these operations
 * never overlap.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http.Json;
using System.Security.Cryptography;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    #region PollSpectatorSnapshotAsync
    private async Task PollSpectatorSnapshotAsync(CancellationToken token)
    {
        // The field is copied once, so the whole poll works on one match id even if
        // `_spectatorMatchId` changes during the awaits.
        var spectatingTarget = _spectatorMatchId;

        if (spectatingTarget is { } matchId)
        {
            var polledSnapshot = await _transport.InvokeAsync<SpectatorSnapshot>(
                SessionActionNames.GetSpectatorSnapshot,
                [matchId],
                token).ConfigureAwait(false);
            // A null snapshot causes one `Spectate` request with fixed options, then one more
            // snapshot fetch if that request succeeds.
            if (polledSnapshot is null)
            {
                var polledSpectating = await _transport.InvokeAsync<SpectatingResult>(
                    SessionActionNames.Spectate,
                    [new SpectatingRequest(matchId, 200, true, true, true, true, true, 12)],
                    token).ConfigureAwait(false);
                if (polledSpectating.Success)
                {
                    polledSnapshot = await _transport.InvokeAsync<SpectatorSnapshot>(
                        SessionActionNames.GetSpectatorSnapshot,
                        [matchId],
                        token).ConfigureAwait(false);
                }
                else
                {
                    // The error is stored before branching. Recoverable errors end spectating and
                    // stop here. Other errors fall through to the null-snapshot branch, which
                    // keeps this error because `??=` only fills an empty value.
                    SpectatingError = polledSpectating.ErrorCode;

                    if (IsRecoverableSpectatingError(polledSpectating.ErrorCode))
                    {
                        await EndSpectatingAsync(polledSpectating.ErrorCode).ConfigureAwait(false);
                        return;
                    }
                }
            }

            if (polledSnapshot is null)
            {
                // The binding and every snapshot are dropped, so stale boards are not shown as
                // current.
                _spectatorBinding = null;
                ClearSnapshots();
                SpectatingError ??= SpectatorSnapshotUnavailable;
                RaiseChanged();
            }
            else if (polledSnapshot.Binding.MatchId == matchId &&
                     polledSnapshot.Binding.IsSpectator &&
                     (_spectatorBinding is null ||
                      (_spectatorBinding.ViewerId == polledSnapshot.Binding.ViewerId &&
                       _spectatorBinding.Version <= polledSnapshot.Binding.Version)))
            {
                // A snapshot is accepted only for the same match, with a spectator binding, and
                // either no binding yet or the same viewer at a version that is not older. Equal
                // versions are accepted. If the stored version is 5, an incoming 4 is ignored and
                // nothing is raised.
                _spectatorBinding = polledSnapshot.Binding;
                SpectatingError = null;
                Snapshot = polledSnapshot.Domino; ChessSnapshot = polledSnapshot.Chess; RaceSnapshot = polledSnapshot.Race; JackarooSnapshot = polledSnapshot.Jackaroo; NinetyNineSnapshot = polledSnapshot.NinetyNine; ScopaSnapshot = polledSnapshot.Scopa; EstimationSnapshot = polledSnapshot.Estimation; MilleBornesSnapshot = polledSnapshot.MilleBornes; SplendorSnapshot = polledSnapshot.Splendor; FarkleSnapshot = polledSnapshot.Farkle; BackgammonSnapshot = polledSnapshot.Backgammon;
                RaiseChanged();
            }
        }
    }
    #endregion
    #region BackgroundReconcileAsync
    private async Task ReconcileQueueBackgroundAsync(CancellationToken token)
    {
        // An eliminated observation takes precedence over spectating and the queue, which are
        // skipped on this pass.
        if (_eliminatedObservation is not null)
        {
            await RefreshEliminatedObservationAsync(token).ConfigureAwait(false);
            _lastReconciliation = DateTimeOffset.UtcNow;
            return;
        }

        if (IsSpectating)
        {
            await PollSpectatorSnapshotAsync(token).ConfigureAwait(false);
            // Polling may have ended spectating. In that case this same pass goes on to reconcile
            // the queue.
            if (IsSpectating)
            {
                _lastReconciliation = DateTimeOffset.UtcNow; return;
            }
        }

        var queueResult = await _transport.InvokeAsync<QueueResult>(SessionActionNames.GetQueueStatus, [_ticketId], token).ConfigureAwait(false);
        // When the stored ticket is unknown and no join is in flight, the status is queried again
        // without a ticket.
        if (queueResult.Outcome == QueueOutcome.NotFound && _ticketId is not null && _pendingJoin is null)
        {
            queueResult = await _transport.InvokeAsync<QueueResult>(SessionActionNames.GetQueueStatus, [null], token).ConfigureAwait(false);
            if (queueResult.Outcome == QueueOutcome.NotFound && PendingCommand is null)
            {
                // Session state is wiped only when both lookups fail and no command is pending.
                Queue = null; _matchId = _ticketId = null; Snapshot = null; ChessSnapshot = null; RaceSnapshot = null; FarkleSnapshot = null; SplendorSnapshot = null; NinetyNineSnapshot = null; ScopaSnapshot = null; EstimationSnapshot = null; MilleBornesSnapshot = null; JackarooSnapshot = null; BackgammonSnapshot = null; InvestigationSnapshot = null; RaiseChanged();
            }
        }
        // `ApplyQueue` receives the result even when it is `NotFound`.
        ApplyQueue(queueResult);

        // A waiting ticket is heartbeated at most every 10 seconds. If the last heartbeat was 7
        // seconds ago it is skipped; at 12 seconds one is sent and the timer resets.
        if (Queue is { Status: QueueTicketStatus.Waiting } && DateTimeOffset.UtcNow - _lastHeartbeat >= TimeSpan.FromSeconds(10))
        {
            var heartbeat = await _transport.InvokeAsync<QueueResult>(SessionActionNames.Heartbeat, [Queue.TicketId], token).ConfigureAwait(false);
            ApplyQueue(heartbeat);
            _lastHeartbeat = DateTimeOffset.UtcNow;
        }

        // A pending command is resent only when no send is already in progress.
        if (PendingCommand is not null && !IsSending)
        {
            var settlement = await SendPendingCommandAsync(token).ConfigureAwait(false);
            LastSettlement = settlement;
        }

        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        // The timestamp is set only when the pass completes. An exception leaves it unchanged.
        _lastReconciliation = DateTimeOffset.UtcNow;
    }
    #endregion
    #region SessionOperationAsync
    /// <summary>
    /// Runs one operation under the session gate, followed by a connect-and-sync. It converts
    /// timeouts and connection failures into `LastError` values and change notifications.
    /// </summary>
    private async Task<T> InvokeSessionOperationAsync<T>(
        Func<CancellationToken, Task<T>> operation,
        CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // This token is cancelled by the caller, by the session lifetime, or by the timeout set
        // below.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetime.Token);

        await _gate.WaitAsync(timeout.Token).ConfigureAwait(false);
        // The timeout starts after the gate is acquired, so time spent waiting for the gate does
        // not count against it.
        timeout.CancelAfter(_operationTimeout);
        // The flag is cleared so that only a checkpoint failure during this operation selects
        // `CheckpointSyncRequired`.
        _checkpointFailed = false;
        try
        {
            var result = await operation(timeout.Token).ConfigureAwait(false);
            await ConnectAndSyncAsync(timeout.Token).ConfigureAwait(false);

            var lastError = LastError;
            // A success clears only connection-related errors. Other errors stay visible.
            if (lastError == DestinationChanged
                || lastError == OperationTimedOut
                || lastError == ConnectionInterrupted
                || lastError == CheckpointSyncRequired
                || lastError == ConnectionLost)
            {
                LastError = null;
                RaiseChanged();
            }

            return result;
        }
        catch (OperationCanceledException)
            when (!cancellationToken.IsCancellationRequested && !_lifetime.IsCancellationRequested)
        {
            // The caller and the lifetime were not cancelled, so the cancellation came from the
            // operation timeout.
            LastError = OperationTimedOut;
            RaiseChanged();
            throw new TimeoutException(SessionStrings.OperationTimedOut);
        }
        catch (Exception exception) when (!timeout.IsCancellationRequested)
        {
            // Checks run in this order: reconnecting, then checkpoint failure, then HTTP or IO
            // errors while connected, then anything else counts as `ConnectionLost`.
            var message = _transport.State == SessionConnectionState.Reconnecting
                ? ConnectionInterrupted
                : _checkpointFailed
                    ? CheckpointSyncRequired
                    : _transport.State == SessionConnectionState.Connected
                      && (exception is HttpRequestException or IOException)
                        ? DestinationChanged
                        : ConnectionLost;
            LastError = message;
            ConnectionState = _transport.State;
            // An `InvalidOperationException` whose message equals `ConnectionInterrupted` is not
            // reported. Handler exceptions are swallowed so the original exception is still
            // rethrown.
            if (exception is not InvalidOperationException ||
                exception.Message != ConnectionInterrupted)
            {
                try
                {
                    OperationFailed?.Invoke(exception);
                }
                catch
                {
                }
            }
            RaiseChanged();
            throw;
        }
        finally
        {
            // Reached only after the gate was acquired, because the gate wait happens before the
            // `try`.
            _gate.Release();
        }
    }
    #endregion
}
