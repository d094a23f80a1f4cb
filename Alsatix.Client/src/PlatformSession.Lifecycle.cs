/*
 * Keeps a live session current in the background. A lifecycle loop waits on a refresh signal or on
 * the nearest of several timed deadlines and then reconciles state. A hub heartbeat marks the
 * connection as weak when pings fail. Helpers keep a spectated match warm, persist checkpoints and
 * refresh the view of an eliminated player. The loops share timestamp fields, atomically swapped
 * request flags and the eliminated-observation fields, and they stop when `_lifetime` is
 * cancelled.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Alsatix.Contracts;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    /// <summary>
    /// Persists only when a handler is set and the captured checkpoint differs from the last one
    /// saved.
    /// </summary>
    private async Task AfterAccessCheckpointAsync()
    {
        var checkpoint = CaptureCheckpoint();
        if (checkpoint != _lastSavedCheckpoint && PersistCheckpointAsync is { } onCommitted)
        {
            try { await onCommitted(checkpoint).ConfigureAwait(false); }
            catch { _checkpointFailed = true; throw; }
            _lastSavedCheckpoint = checkpoint;
        }
    }

    /// <summary>
    /// Keeps a followed read-only view warm by repeating the spectate request for it.
    /// </summary>
    private async Task KeepSpectatingWarmAsync(bool connect, CancellationToken token)
    {
        // An active spectated match takes precedence over a pending one. If there is neither, the
        // method does nothing.
        var match = _spectatorMatchId ?? _pendingSpectating?.MatchId;
        if (match is not null)
        {
            await EnsureConnectedAsync(token).ConfigureAwait(false);
            if (connect)
                await EnsureConnectedAsync(token).ConfigureAwait(false);
            // The request is sent only while the transport reports Connected.
            if (match is { } followed && _transport.State == SessionConnectionState.Connected)
            {
                try
                {
                    using var source = CancellationTokenSource.CreateLinkedTokenSource(token);
                    // This caps the call at three seconds on top of the caller's token.
                    // `WaitAsync` ends the await on that deadline even if the invoke itself does
                    // not stop.
                    source.CancelAfter(TimeSpan.FromSeconds(3));
                    _ = await _transport
                        .InvokeAsync<SpectatingResult>(SessionActionNames.Spectate, [followed], source.Token)
                        .WaitAsync(source.Token)
                        .ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    // Every failure, cancellation included, is logged and swallowed, so a missed
                    // warm-up never breaks the caller.
                    ClientDiagnostics.Fault("spectating", "warm-heartbeat", exception, null);
                }
            }
        }
    }

    private async Task RunLifecycleLoopAsync()
    {
        try
        {
            while (!_lifetime.IsCancellationRequested)
            {
                var waitStartedAt = DateTimeOffset.UtcNow;
                // Each wait is the time left until the next deadline. For example, with a 30 s
                // interval, reconciliation 20 s ago and social 25 s ago, the waits are 10 s and 5
                // s, so the loop waits 5 s.
                var wait = _pollInterval - (waitStartedAt - _lastReconciliation);
                var socialWait = _pollInterval - (waitStartedAt - _lastSocialReconciliation);
                if (socialWait < wait)
                    wait = socialWait;

                var current = Queue;
                if (current?.Status == QueueTicketStatus.Waiting)
                {
                    // While a queue ticket is Waiting, a 10-second heartbeat deadline can shorten
                    // the wait further.
                    var heartbeatWait = TimeSpan.FromSeconds(10) - (waitStartedAt - _lastHeartbeat);
                    if (heartbeatWait < wait)
                        wait = heartbeatWait;
                }
                // An overdue deadline gives a zero or negative wait, which is clamped to 1 ms so
                // the loop proceeds almost at once.
                if (wait <= TimeSpan.Zero)
                    wait = TimeSpan.FromMilliseconds(1);

                // When the wait returns false, the social and communication events fire and the
                // loop always goes on to reconcile.
                var fallback = await _refreshSignal.WaitAsync(wait, _lifetime.Token).ConfigureAwait(false);
                if (IsRecoveringFromInterruption)
                {
                    var recoveredAt = DateTimeOffset.UtcNow;
                    // During recovery all deadlines restart from now instead of firing together
                    // afterwards. Pending request flags are left set for a later pass.
                    _lastReconciliation = _lastSocialReconciliation = _lastHeartbeat = recoveredAt;
                    continue;
                }
                // Each flag is read and cleared atomically, so a request raised concurrently is
                // either handled now or left set for the next pass.
                var changed = Interlocked.Exchange(ref _refreshRequested, 0) != 0;
                var snapshotNeeded = Interlocked.Exchange(ref _snapshotRequested, 0) != 0;
                var socialChanged = Interlocked.Exchange(ref _socialRequested, 0) != 0;
                // A refresh is also forced when the poll interval has elapsed, or when a Waiting
                // ticket has gone 10 s without a heartbeat.
                changed = changed || (DateTimeOffset.UtcNow - _lastReconciliation >= _pollInterval) ||
                    ((Queue?.Status == QueueTicketStatus.Waiting) &&
                    (DateTimeOffset.UtcNow - _lastHeartbeat >= TimeSpan.FromSeconds(10)));
                if (socialChanged || !fallback || DateTimeOffset.UtcNow - _lastSocialReconciliation >= _pollInterval)
                {
                    _lastSocialReconciliation = DateTimeOffset.UtcNow;
                    SocialChanged?.Invoke();
                }
                if (!fallback)
                    CommunicationChanged?.Invoke();
                if (fallback && !changed && !snapshotNeeded)
                    continue;

                try
                {
                    // With no change requested and match-only reading allowed, the lighter refresh
                    // path replaces a full sync plus refresh.
                    if (!changed && CanReadMatchOnly)
                        await ConnectAndRefreshAsync(_lifetime.Token).ConfigureAwait(false);
                    else
                    {
                        await ConnectAndSyncAsync(_lifetime.Token).ConfigureAwait(false);
                        await RefreshAsync(_lifetime.Token).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception)
                {
                    // After a failure both timestamps are reset, so the next attempt waits a full
                    // interval instead of retrying in a tight loop.
                    _lastReconciliation = DateTimeOffset.UtcNow;
                    _lastHeartbeat = DateTimeOffset.UtcNow;
                }
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
        }
    }

    private async Task RunHubHeartbeatAsync(TimeSpan interval)
    {
        // The ping timeout is 80% of the interval, capped at 4 s. An interval of 2 s gives 1.6 s,
        // while 10 s gives 4 s.
        var heartbeatTimeout = TimeSpan.FromMilliseconds(Math.Min(4000d, interval.TotalMilliseconds * 0.8));
        try
        {
            while (!_lifetime.IsCancellationRequested)
            {
                await Task.Delay(interval, _lifetime.Token).ConfigureAwait(false);
                // Pings are skipped when no match is open, the transport is not connected, a send
                // is in progress or recovery is running. In each of these cases the weak flag is
                // cleared.
                if (!MatchOpen || _transport.State != SessionConnectionState.Connected || IsSending || IsRecoveringFromInterruption)
                {
                    SetConnectionWeak(false);
                    continue;
                }

                using var source = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
                source.CancelAfter(heartbeatTimeout);
                bool alive;
                try
                {
                    await _transport.InvokeAsync<int>(AlsatixRoutes.MethodTicks, Array.Empty<object>(), source.Token).ConfigureAwait(false);
                    alive = true;
                }
                catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception)
                {
                    alive = false;
                }
                // The connection is marked weak only when the ping failed while the transport
                // still reports Connected, so an outright disconnect is not reported as weak.
                SetConnectionWeak(!alive && _transport.State == SessionConnectionState.Connected);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Picks the snapshot call by rules. It returns null when the rules are unsupported or when the
    /// snapshot is missing, belongs to another match, viewer (if a binding is given) or rules
    /// version, or does not bind the caller as an eliminated observer. Exactly one of the two views
    /// is set in the result.
    /// </summary>
    private async Task<EliminatedView?> ReadEliminatedObserverSnapshotAsync(Guid match, string? rules, TableMatchBinding? binding, CancellationToken token)
    {
        if (OnlineNinetyNineRules.Supports(rules))
        {
            var snapshot = await _transport
                .InvokeAsync<NinetyNineSnapshot?>(HubMethods.GetNinetyNine, [match], token)
                .ConfigureAwait(false);
            return snapshot is not null && snapshot.View.MatchId == match &&
                (binding is null || snapshot.View.ViewerId == binding.ViewerId) &&
                snapshot.View.RulesVersion == rules &&
                TableMatchBindings.From(snapshot).IsEliminatedObserver
                ? new EliminatedView(null, snapshot)
                : null;
        }
        if (!DominoRules.Supports(rules)) return null;
        var domino = await _transport
            .InvokeAsync<DominoSnapshot?>(HubMethods.GetSnapshot, [match], token)
            .ConfigureAwait(false);
        return domino is not null && domino.View.MatchId == match &&
            (binding is null || domino.View.ViewerId == binding.ViewerId) &&
            domino.View.RulesVersion == rules &&
            TableMatchBindings.From(domino).IsEliminatedObserver
            ? new EliminatedView(domino, null)
            : null;
    }

    private async Task RefreshEliminatedObservationAsync(CancellationToken token)
    {
        var observed = _eliminatedObservation;
        // Runs only while an observation exists and has not yet reached its final view.
        if (observed is { } match && !_eliminatedFinished)
        {
            var view = await ReadEliminatedObserverSnapshotAsync(match, _eliminatedRules, null, token).ConfigureAwait(false);
            if (view is null)
            {
                // A missing or mismatched snapshot ends the observation and clears the weak flag
                // before listeners are notified.
                _eliminatedObservation = null;
                _eliminatedRules = null;
                SetConnectionWeak(false);
                RaiseChanged();
                return;
            }
            // The binding comes from whichever snapshot is present.
            var binding = view.Domino is not null ? TableMatchBindings.From(view.Domino) : TableMatchBindings.From(view.NinetyNine!);
            if (binding.Status == AlsatixCommands.FinishedStatus || binding.Status == AlsatixCommands.AbandonedStatus)
            {
                // Report the single final elimination view only.
                _eliminatedFinished = true;
                ApplyEliminated(view);
                RaiseChanged();
                return;
            }

            var reaction = await _transport
                .InvokeAsync<TableReactionSnapshot?>(AlsatixHubContract.GetTableReactions, [match, 0L], token)
                .ConfigureAwait(false);
            // The observation also ends if the reaction binding is missing, is no longer an
            // eliminated observer, cannot communicate, or points at another match or viewer than
            // the snapshot.
            if (reaction?.Binding is null || !reaction.Binding.IsEliminatedObserver ||
                !reaction.Binding.CanCommunicate || reaction.Binding.MatchId != match ||
                reaction.Binding.ViewerId != binding.ViewerId)
            {
                _eliminatedObservation = null;
                _eliminatedRules = null;
                SetConnectionWeak(false);
                RaiseChanged();
                return;
            }
            // The view is applied only after both the snapshot and the reaction checks pass.
            ApplyEliminated(view);
            RaiseChanged();
        }
    }
}
