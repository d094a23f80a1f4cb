/*
 * Client-side spectating calls for a session. Each public method makes sure the connection is up,
 * then invokes a named server call on `_transport` and returns its typed result.
 * `RequestSpectatingAsync` is the only one that changes session state. It refuses to run during a
 * pending join or a request for another match, and it builds or reuses a pending request and sends
 * it. On success it switches to the new match, clears snapshots, polls once and starts the
 * lifecycle loop. On failure it only records the error code and notifies listeners.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Alsatix.Contracts;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    public async Task<IReadOnlyList<SpectatingTable>> RefreshSpectatableTablesAsync(
        Guid match, CancellationToken ct = default)
    {
        await EnsureConnectedAsync(ct).ConfigureAwait(false);
        return await _transport.InvokeAsync<SpectatingTable[]>(
            ClientEvents.GetSpectatableTables, [match], ct).ConfigureAwait(false);
    }

    public async Task<SpectatingResult> RequestSpectatingAsync(
        Guid match, CancellationToken ct = default)
    {
        // Spectating and joining a match can't overlap, so any pending join blocks this call.
        if (_pendingJoin is not null)
            throw new InvalidOperationException("Finish or cancel joining a match before spectating another table.");
        // A repeat call for the same match gets past this check and reuses the request built
        // below. Only a different match is rejected.
        if (_pendingSpectating is not null && _pendingSpectating.MatchId != match)
            throw new InvalidOperationException("A spectating request for another table is already in flight.");

        await EnsureConnectedAsync(ct).ConfigureAwait(false);
        await AfterAccessCheckpointAsync().ConfigureAwait(false);

        // `??=` keeps an existing request. If the invoke below throws, the field stays set, so a
        // retry for this match sends the same request and other matches stay blocked.
        _pendingSpectating ??= new SpectatingRequest(
            match,
            AcceptedFee: 200,
            ResumeOnly: false,
            SupportsNinetyNine: true,
            SupportsSplendor: true,
            SupportsFarkle: true,
            SupportsClocks: true,
            12);
        await AfterAccessCheckpointAsync().ConfigureAwait(false);

        var result = await _transport.InvokeAsync<SpectatingResult>(
            SessionActionNames.Spectate,
            [_pendingSpectating],
            ct).ConfigureAwait(false);

        // Cleared once the server answers, whether it succeeded or not, so the next call can
        // target another match.
        _pendingSpectating = null;
        // On failure the current spectator match, binding and snapshots are left as they were.
        // Only the error code changes.
        if (!result.Success)
        {
            SpectatingError = result.ErrorCode;
            await AfterAccessCheckpointAsync().ConfigureAwait(false);
            RaiseChanged();
            return result;
        }

        // The binding is reset and the snapshots cleared so that no state from a previously
        // watched table carries over to this match.
        _spectatorMatchId = match;
        _spectatorBinding = null;
        ClearSnapshots();
        SpectatingError = null;
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        // One immediate poll fills the snapshots. `??=` then starts the lifecycle loop only if no
        // loop is running yet.
        await PollSpectatorSnapshotAsync(ct).ConfigureAwait(false);
        _polling ??= RunLifecycleLoopAsync();
        RaiseChanged();
        return result;
    }

    public async Task<SpectatingResult> ManageSpectatingAsync(
        SpectatingManagement request, CancellationToken ct = default)
    {
        await EnsureConnectedAsync(ct).ConfigureAwait(false);
        return await _transport.InvokeAsync<SpectatingResult>(
            ClientEvents.ManageSpectating, [request], ct).ConfigureAwait(false);
    }

    public async Task<SpectatingInviteResult> InviteSpectatingAsync(
        SpectatingInvite request, CancellationToken ct = default)
    {
        await EnsureConnectedAsync(ct).ConfigureAwait(false);
        return await _transport.InvokeAsync<SpectatingInviteResult>(
            ClientEvents.InviteSpectating, [request], ct).ConfigureAwait(false);
    }

    public async Task<AccountProfile[]> GetSpectatingListAsync(
        Guid match, CancellationToken ct = default)
    {
        await EnsureConnectedAsync(ct).ConfigureAwait(false);
        return await _transport.InvokeAsync<AccountProfile[]>(
            ClientEvents.GetSpectatingList, [match], ct).ConfigureAwait(false);
    }

    public async Task<TableGiftEntry[]> GetTableGiftsAsync(
        Guid match, CancellationToken ct = default)
    {
        await EnsureConnectedAsync(ct).ConfigureAwait(false);
        return await _transport.InvokeAsync<TableGiftEntry[]>(
            ClientEvents.GetTableGifts, [match], ct).ConfigureAwait(false);
    }
}
