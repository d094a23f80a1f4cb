/*
 * Wraps hub calls for the session; each method first ensures the connection, then invokes a hub
 * method or a local refresh or queue-reconcile step. The server's communication version is fetched
 * once and cached in _communicationVersion. The public send methods require the matching pending
 * command, chat or reaction, and throw InvalidOperationException otherwise. Resuming a match asks
 * the server to replay, reconciles the queue, then clears the pending command if it targets that
 * match.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    private async Task<bool> IsCommunicationVersionSupportedAsync(CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        if (!_communicationVersion.HasValue)
        {
            try
            {
                _communicationVersion = await _transport.InvokeAsync<int>(HubMethods.GetCommunicationVersion, Array.Empty<object>(), token).ConfigureAwait(false);
            }
            catch (HubException)
            {
                // Caching 0 stops a server without this hub method from being asked again, and
                // makes the check below return false.
                _communicationVersion = 0;
            }
        }
        // Only version 1 counts as supported; a server reporting 2, for example, yields false.
        return _communicationVersion.GetValueOrDefault() == 1;
    }

    private async Task<bool> RefreshWithoutPlayAsync(CancellationToken token)
    {
        await RefreshAsync(token).ConfigureAwait(false);
        // Always reports true; a failed refresh surfaces as an exception instead.
        return true;
    }

    public async Task<IReadOnlyList<SpectatingTable>> GetMySpectatingTablesAsync(CancellationToken token = default)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await _transport.InvokeAsync<SpectatingTable[]>(HubMethods.GetMySpectatingTables, Array.Empty<object>(), token).ConfigureAwait(false);
    }

    private async Task<bool> ConnectAndRefreshAsync(CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        await RefreshAsync(token).ConfigureAwait(false);
        // Connects before refreshing; any failure throws rather than returning false.
        return true;
    }

    private async Task<bool> ConnectAndSyncAsync(CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        await ReconcileQueueBackgroundAsync(token).ConfigureAwait(false);
        return true;
    }

    public async Task<CommandResult> SendPendingCommandAsync(CancellationToken token = default)
    {
        if (PendingCommand == null)
        {
            throw new InvalidOperationException(Strings.Get(Strings.NoPendingCommand));
        }
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }

    public async Task<TableChatResult> SendPendingChatAsync(CancellationToken token = default)
    {
        if (PendingChat == null)
        {
            throw new InvalidOperationException(Strings.Get(Strings.NoPendingCommand));
        }
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await ExecutePendingChatAsync(token).ConfigureAwait(false);
    }

    public async Task<TableReactionResult> SendPendingReactionAsync(CancellationToken token = default)
    {
        if (PendingReaction == null)
        {
            throw new InvalidOperationException(Strings.Get(Strings.NoPendingCommand));
        }
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await ExecutePendingReactionAsync(token).ConfigureAwait(false);
    }

    private async Task<bool> ResumeMatchSessionAsync(CancellationToken token)
    {
        // Spectators and sessions with no match get false without contacting the server.
        if (IsSpectating || _matchId == null)
        {
            return false;
        }
        // The id is captured before the awaits, so the later comparison stays tied to the match
        // that was resumed.
        var matchId = _matchId.Value;
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        var replayed = await _transport.InvokeAsync<bool>(HubMethods.ResumeTableMatchSession, new object[] { matchId }, token).ConfigureAwait(false);
        // Reconciles before the check below, so PendingCommandApplied sees the reconciled queue.
        await ReconcileQueueBackgroundAsync(token).ConfigureAwait(false);
        // A pending command for match 7 is dropped if the server replayed, or if it was not
        // replayed but already appears applied; a command for another match is kept.
        if (PendingCommand?.AggregateId == matchId && (replayed || PendingCommandApplied(matchId)))
        {
            PendingCommand = null;
            LastError = null;
            RaiseChanged();
            await AfterAccessCheckpointAsync().ConfigureAwait(false);
        }
        return replayed;
    }
}
