/*
 * Moves a session through matchmaking and game commands: watching the match lifecycle, joining a
 * queue, resuming a known match, and sending domino, chess or race actions. Each path awaits
 * EnsureSettledAsync and EnsureConnectedAsync before calling the transport. The queue and resume
 * paths start the lifecycle loop in _polling if it is not already running. A queue join stays in
 * _pendingJoin until the transport call returns. Game actions share one PendingCommand slot: each
 * submit builds a CommandRequest stamped with the snapshot's match id and version, raises a
 * change, and hands sending to InvokePendingAsync.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.SignalR.Client;
using Alsatix.Contracts;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    /// <summary>
    /// When forPlay is true, any active or pending spectating is left first so the session can
    /// play. The method then settles, connects and starts the loop. It always returns true, so
    /// failures show up only as exceptions.
    /// </summary>
    public async Task<bool> ObserveNextAsync(bool forPlay, CancellationToken token = default)
    {
        if (forPlay && (IsSpectating || _pendingSpectating is not null))
        {
            await LeaveSpectatingCoreAsync(token).ConfigureAwait(false);
        }

        await EnsureSettledAsync(token).ConfigureAwait(false);
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        if (_polling == null)
        {
            // Starts the loop only while _polling is null. Once the task is stored, later calls
            // see it and do not start a second loop.
            _polling = RunLifecycleLoopAsync();
        }
        return true;
    }

    public async Task<QueueResult> EnterQueueAsync(
        MatchmakingPreferences preferences,
        bool manualDominoDraw,
        CancellationToken token = default)
    {
        if (IsSpectating || _pendingSpectating is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.SpectateBeforeStartingMatch());
        }

        if (PendingTeam is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.RequestPartyBeforeQueueing());
        }

        if (IsSpectating)
        {
            throw new InvalidOperationException(AlsatixMessages.ObserveBeforeGameCommands());
        }

        await EnsureSettledAsync(token).ConfigureAwait(false);
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        // Clears the eliminated state because the submit methods throw while
        // _eliminatedObservation is set.
        _eliminatedObservation = null;
        _eliminatedRules = null;
        // ??= reuses a join left over from an earlier failed attempt, keeping its TicketId. A new
        // Guid is made only when none is pending. ManualDominoDraw applies only to a newly built
        // request, not to a reused one.
        _pendingJoin ??= new JoinQueueRequest(Guid.NewGuid(), preferences)
        {
            ManualDominoDraw = manualDominoDraw,
        };
        // Example: a first call with preferences A fails after building the request, and a retry
        // passes B. The comparison then throws instead of sending A's ticket with B.
        if (_pendingJoin.Preferences != preferences)
        {
            throw new InvalidOperationException(AlsatixMessages.QueueRetryPreferencesChanged());
        }

        // Publishes the ticket id and raises a change before the server call, so listeners see it
        // while the call is in flight.
        _ticketId = _pendingJoin.TicketId;
        RaiseChanged();
        await EnsureConnectedAsync(token).ConfigureAwait(false);

        var result = await _transport.InvokeAsync<QueueResult>(PlatformEndpointContract.JoinQueue, [_pendingJoin], token).ConfigureAwait(false);

        // Reached only after InvokeAsync returns. If the call throws, _pendingJoin is kept for the
        // next retry.
        _pendingJoin = null;
        ApplyQueue(result);
        await RefreshAsync(token).ConfigureAwait(false);
        if (_polling == null)
        {
            _polling = RunLifecycleLoopAsync();
        }
        return result;
    }

    public async Task<bool> ResumeMatchAsync(Guid expectedMatchId, CancellationToken token = default)
    {
        // Refuses to resume while a queue join is still outstanding.
        if (_pendingJoin is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.QueueRetryPreferencesChanged());
        }

        await EnsureSettledAsync(token).ConfigureAwait(false);
        // Connects here only when a pending command targets a different match than
        // expectedMatchId.
        if (PendingCommand is not null && PendingCommand.AggregateId != expectedMatchId)
        {
            await EnsureConnectedAsync(token).ConfigureAwait(false);
        }

        // Sends a single null argument. A result whose ticket is null, or names another match,
        // throws before ApplyQueue runs, so no session state changes.
        var result = await _transport.InvokeAsync<QueueResult>(PlatformEndpointContract.AcknowledgeQueueCancellation, [null], token).ConfigureAwait(false);
        if (result.Ticket?.MatchId != expectedMatchId)
        {
            throw new InvalidOperationException(AlsatixMessages.UnknownQueueResult());
        }
        ApplyQueue(result);
        await RefreshAsync(token).ConfigureAwait(false);
        if (_polling == null)
        {
            _polling = RunLifecycleLoopAsync();
        }
        return true;
    }

    /// <summary>Submits one domino command against the current domino snapshot and reconciles it.</summary>
    public async Task<CommandResult> SubmitDominoActionAsync(DominoAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.ObserveBeforeGameCommands());
        }

        if (PendingCommand is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.ResolvePendingCommandFirst());
        }

        // The snapshot is read before settling, so the command carries the version seen at this
        // moment.
        var snapshot = Snapshot ?? throw new InvalidOperationException(AlsatixMessages.UnknownQueueResult());
        await EnsureSettledAsync(token).ConfigureAwait(false);
        // ConsentPolicyVersion is set only for Play actions and is null for every other kind.
        PendingCommand = new CommandRequest(
            Guid.NewGuid(),
            snapshot.View.MatchId,
            snapshot.Version,
            CommandTypes.DominoApply,
            JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web))
        {
            ConsentPolicyVersion = action.Kind == DominoActionKind.Play ? ConsentPolicyVersionFor(snapshot.View.MatchId) : null,
        };
        // Raises the change before connecting, so a failed connect leaves PendingCommand set.
        // Later submits then throw ResolvePendingCommandFirst while it stays set.
        RaiseChanged();
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }

    /// <summary>Submits one chess command against the current chess snapshot and reconciles it.</summary>
    public async Task<CommandResult> SubmitChessActionAsync(ChessAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.ObserveBeforeGameCommands());
        }

        if (PendingCommand is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.ResolvePendingCommandFirst());
        }

        var snapshot = ChessSnapshot ?? throw new InvalidOperationException(AlsatixMessages.UnknownQueueResult());
        await EnsureSettledAsync(token).ConfigureAwait(false);
        // Same flow as the domino submit, with consent attached only to Move actions.
        PendingCommand = new CommandRequest(
            Guid.NewGuid(),
            snapshot.View.MatchId,
            snapshot.Version,
            CommandTypes.ChessApply,
            JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web))
        {
            ConsentPolicyVersion = action.Kind == ChessActionKind.Move ? ConsentPolicyVersionFor(snapshot.View.MatchId) : null,
        };
        RaiseChanged();
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }

    public async Task<CommandResult> SubmitRaceActionAsync(RaceAction action, CancellationToken token = default)
    {
        // This variant settles before its guards and reads RaceSnapshot afterwards. It sets no
        // ConsentPolicyVersion.
        await EnsureSettledAsync(token).ConfigureAwait(false);
        if (IsSpectating || _eliminatedObservation is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.ObserveBeforeGameCommands());
        }

        if (PendingCommand is not null)
        {
            throw new InvalidOperationException(AlsatixMessages.ResolvePendingCommandFirst());
        }

        var snapshot = RaceSnapshot ?? throw new InvalidOperationException(AlsatixMessages.ReadRaceSnapshotFirst());
        PendingCommand = new CommandRequest(
            Guid.NewGuid(),
            snapshot.View.MatchId,
            snapshot.Version,
            CommandTypes.RaceApply,
            JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web));
        RaiseChanged();
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }
}
