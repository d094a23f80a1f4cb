/*
 * Sends table reactions and chat messages over a hub transport and reads chat snapshots; each
 * request needs a table binding that allows communication, and a new send is refused while one of
 * the same kind is pending. Every hub call first goes through EnsureConnectedAsync, which runs a
 * requested recovery, waits out a reconnect, starts the transport if needed, and checks the
 * protocol version once before reading the server keep-alive interval. The pending request is
 * stored before the hub call, so it stays set if that call throws. Reconnect grace expiry and
 * spectating teardown update the shared session state and raise change notifications.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Threading.Channels;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    public async Task<TableReactionResult> SendReactionAsync(string code, TableMatchBinding? scope = null, CancellationToken cancellationToken = default)
    {
        // A reaction left pending by a version conflict also blocks new ones until something
        // clears it, such as EndSpectatingAsync.
        if (PendingReaction is not null)
        {
            throw new InvalidOperationException(PlatformClientText.ReactionPending);
        }

        if (!TableReactions.Supports(code))
        {
            throw new ArgumentException(PlatformClientText.ReactionUnsupported, nameof(code));
        }

        // An explicit scope overrides the session's table binding, and a missing or closed binding
        // is rejected before any network work.
        var binding = scope ?? TableBinding;
        if (binding is null || !binding.CanCommunicate)
        {
            throw new InvalidOperationException(PlatformClientText.TableClosed);
        }
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        // The request captures the binding's current version under a fresh id, and the checkpoint
        // then runs with it already set.
        PendingReaction = new TableReactionRequest(Guid.NewGuid(), binding.MatchId, binding.RulesVersion, binding.Version, code);
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        return await ExecutePendingReactionAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<TableChatResult> SendChatAsync(string text, TableMatchBinding? scope = null, CancellationToken cancellationToken = default)
    {
        if (PendingChat is not null)
        {
            throw new InvalidOperationException(PlatformClientText.ChatPending);
        }

        if (!TableChatRules.ValidText(text))
        {
            throw new ArgumentException(PlatformClientText.ChatInvalid, nameof(text));
        }

        var binding = scope ?? TableBinding;
        if (binding is null || !binding.CanCommunicate)
        {
            throw new InvalidOperationException(PlatformClientText.TableClosed);
        }
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        PendingChat = new TableChatRequest(Guid.NewGuid(), binding.MatchId, binding.RulesVersion, text);
        return await ExecutePendingChatAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<TableChatSnapshot?> GetChatSnapshotAsync(TableMatchBinding? scope = null, long after = 0, CancellationToken cancellationToken = default)
    {
        // Unlike the send methods, a missing or closed binding returns null here instead of
        // throwing.
        var binding = scope ?? TableBinding;
        if (binding is null || !binding.CanCommunicate)
        {
            return null;
        }
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _transport.InvokeAsync<TableChatSnapshot?>(
            PlatformHubMethods.GetTableChatSnapshot,
            [binding.MatchId, after],
            cancellationToken).ConfigureAwait(false);
    }

    private async Task<TableReactionResult> ExecutePendingReactionAsync(CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        var result = await _transport.InvokeAsync<TableReactionResult>(
            PlatformHubMethods.SendTableReaction,
            [PendingReaction!],
            cancellationToken).ConfigureAwait(false);
        // A VersionConflict keeps the request pending, so the next SendReactionAsync throws
        // ReactionPending; every other returned outcome clears it.
        if (result.Outcome != TableReactionOutcome.VersionConflict)
        {
            PendingReaction = null;
        }

        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        return result;
    }

    private async Task<TableChatResult> ExecutePendingChatAsync(CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        var result = await _transport.InvokeAsync<TableChatResult>(
            PlatformHubMethods.SendTableChat,
            [PendingChat!],
            cancellationToken).ConfigureAwait(false);
        // Cleared after any returned result, whatever its outcome; an exception from InvokeAsync
        // leaves it set.
        PendingChat = null;
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        return result;
    }

    private async Task ConfigureServerKeepAliveAsync(CancellationToken token)
    {
        if (_transport is not IPlatformKeepAlive keepAlive)
        {
            return;
        }

        try
        {
            var seconds = await _transport.InvokeAsync<int>(
                PlatformHubMethods.GetKeepAliveInterval,
                [],
                token).ConfigureAwait(false);
            // Intervals outside 2 to 15 seconds, such as 30, are ignored and the transport keeps
            // its own setting.
            if (seconds >= 2 && seconds <= 15)
            {
                keepAlive.UseServerKeepAlive(TimeSpan.FromSeconds(seconds));
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation always propagates; other failures are swallowed only while the
            // transport still reports Connected, otherwise they reach the caller.
            throw;
        }
        catch (Exception) when (_transport.State == SessionConnectionState.Connected)
        {
        }
    }

    private async Task ExpireReconnectGraceAsync(long generation)
    {
        try
        {
            await Task.Delay(_reconnectGrace, _lifetime.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // A newer reconnect generation or a finished reconnect makes this timer stale, so a short
        // outage never surfaces Reconnecting publicly.
        if (_disposed
            || generation != Interlocked.Read(ref _reconnectGeneration)
            || _transport.State != SessionConnectionState.Reconnecting)
        {
            return;
        }

        ConnectionState = SessionConnectionState.Reconnecting;
        RaiseChanged();
    }

    private async Task EndSpectatingAsync(string? error)
    {
        _spectatorMatchId = null;
        _pendingSpectating = null;
        _spectatorBinding = null;
        SpectatingError = error;
        // Ending spectating also drops any pending reaction, which unblocks SendReactionAsync.
        PendingReaction = null;
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        RaiseChanged();
        ClientDiagnostics.Record(
            "platform",
            "spectating_ended",
            "warning",
            null,
            new (string, object)[] { ("reason", error ?? "none") });
    }

    private async Task EnsureConnectedAsync(CancellationToken token)
    {
        // Exchange reads and clears the flag in one step, so only one caller runs the requested
        // recovery.
        if (Interlocked.Exchange(ref _connectionCheckRequested, 0) != 0
            && _transport is IPlatformConnectionRecovery recovery)
        {
            try
            {
                await recovery.RecoverAsync(true, token).ConfigureAwait(false);
            }
            catch
            {
                // Restoring the flag on failure makes the next call retry the recovery.
                Interlocked.Exchange(ref _connectionCheckRequested, 1);
                throw;
            }
        }

        if (_transport.State == SessionConnectionState.Reconnecting)
        {
            // Polls every 100 ms until _reconnectWait is used up; a 3 second wait gives at most 30
            // polls.
            var waited = TimeSpan.Zero;
            while (waited < _reconnectWait && _transport.State == SessionConnectionState.Reconnecting)
            {
                await Task.Delay(100, token).ConfigureAwait(false);
                waited += TimeSpan.FromMilliseconds(100);
            }

            // If reconnecting has lasted at least _reconnectResetAfter since _reconnectingSince,
            // recovery is forced with false before giving up.
            if (_transport.State == SessionConnectionState.Reconnecting
                && _transport is IPlatformConnectionRecovery stalled
                && _reconnectingSince is long since
                && Stopwatch.GetElapsedTime(since) >= _reconnectResetAfter)
            {
                await stalled.RecoverAsync(false, token).ConfigureAwait(false);
            }

            if (_transport.State == SessionConnectionState.Reconnecting)
            {
                throw new InvalidOperationException(PlatformClientText.StillReconnecting);
            }
        }

        if (_transport.State != SessionConnectionState.Connected)
        {
            // State is published as Connecting before the start and as the transport's actual
            // state after it, each with a change notification.
            ConnectionState = SessionConnectionState.Connecting;
            RaiseChanged();
            await _transport.StartAsync(token).ConfigureAwait(false);
            ConnectionState = _transport.State;
            RaiseChanged();
        }

        if (!_protocolValidated)
        {
            // The flag is set only after a successful check, so a failed or mismatched version is
            // asked again on the next call.
            var protocol = await _transport.InvokeAsync<int>(
                PlatformHubMethods.GetProtocolVersion,
                [],
                token).ConfigureAwait(false);
            if (protocol != 1)
            {
                throw new InvalidOperationException(PlatformClientText.ProtocolUnsupported);
            }

            _protocolValidated = true;
            await ConfigureServerKeepAliveAsync(token).ConfigureAwait(false);
        }

        // Keeps the public state in step with the transport without raising a change event.
        ConnectionState = _transport.State;
    }
}
