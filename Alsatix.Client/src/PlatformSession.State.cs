/*
 * Holds session state for a client of a SignalR hub, covering the current match, spectating,
 * per-game snapshots and connection flags. Helpers that change state update their fields and then
 * call RaiseChanged so listeners read the new state. The public spectating operations pass their
 * core delegates to InvokeSessionOperationAsync. Chat support is checked once after
 * EnsureConnectedAsync and then cached.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Alsatix.Contracts;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    private bool MatchOpen
    {
        get
        {
            // False unless the session is a player (not spectating) with a match id, a Matched
            // queue ticket and a table binding; after that, the binding's status decides.
            if (IsSpectating || _matchId is null || Queue?.Status != QueueTicketStatus.Matched) return false;
            var binding = TableBinding;
            if (binding is null) return false;
            var status = binding.Status;
            return status != "" && status != "";
        }
    }

    private void SetConnectionWeak(bool weak)
    {
        // Returns early when the flag is unchanged or the session is disposed, so listeners get no
        // duplicate change events and none after disposal.
        if (ConnectionWeak == weak || _disposed) return;
        ConnectionWeak = weak;
        RaiseChanged();
    }

    public Guid? SpectatorMatchId => _spectatorMatchId;

    public SpectatingRequest? PendingSpectating => _pendingSpectating;

    public string? SpectatingError { get; private set; }

    public Task<IReadOnlyList<SpectatingTable>> ListSpectatingTablesAsync(CancellationToken ct = default)
        => InvokeSessionOperationAsync<IReadOnlyList<SpectatingTable>>(GetMySpectatingTablesAsync, ct);

    public Task LeaveSpectatingAsync(CancellationToken ct = default)
        => InvokeSessionOperationAsync<bool>(LeaveSpectatingCoreAsync, ct);

    /// <summary>
    /// Sets every per-game snapshot to null so that no stale board remains once the eliminated
    /// observation is cleared.
    /// </summary>
    private void ClearSnapshots()
    {
        Snapshot = null;
        ChessSnapshot = null;
        RaceSnapshot = null;
        JackarooSnapshot = null;
        NinetyNineSnapshot = null;
        ScopaSnapshot = null;
        EstimationSnapshot = null;
        MilleBornesSnapshot = null;
        SplendorSnapshot = null;
        FarkleSnapshot = null;
        BackgammonSnapshot = null;
        InvestigationSnapshot = null;
    }

    public TableGiftRequest? PendingTableGift { get; private set; }

    public event Action? TeamChanged;

    public event Action? GrowthChanged;

    public LudoTeamIntent? PendingTeam { get; private set; }

    private async Task<bool> ChatSupportedAsync(CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        // A HubException is stored as version 0, so the server is not asked again and chat reports
        // false. Only version 1 counts as supported.
        if (_chatVersion is null)
        {
            try
            {
                _chatVersion = await _transport.InvokeAsync<int>(HubMethods.GetCommunicationVersion, Array.Empty<object>(), token).ConfigureAwait(false);
            }
            catch (HubException)
            {
                _chatVersion = 0;
            }
        }
        return _chatVersion.GetValueOrDefault() == 1;
    }

    private bool IsCurrentTeamPublication(long generation, Guid match, Guid team, ref PendingTeamPublication pending)
    {
        // True only when the pending version is newer than generation and match equals both the
        // pending aggregate id and the current _matchId. For example, generation 5 with pending
        // version 5 is rejected.
        if (pending.version <= generation || match != pending.pending.AggregateId) return false;
        var current = _matchId; return current is { } value && match == value;
    }

    internal static bool SameMatchAndTeam(Guid match, Guid team, Guid currentMatch, Guid currentTeam)
        => match == currentMatch && team == currentTeam;

    private Task<bool> ClearEliminatedObservationAsync(CancellationToken token)
    {
        // Clears state and notifies listeners only when an observation exists. The task result is
        // always true.
        if (_eliminatedObservation is not null)
        {
            _eliminatedObservation = null;
            _eliminatedRules = null;
            ClearSnapshots();
            RaiseChanged();
        }
        return Task.FromResult(true);
    }

    private void EndInterruptionRecovery(long generation)
    {
        // A stale recovery returns without clearing the flag. For example, generation 3 after
        // _interruption has moved to 4 leaves the newer interruption's flag in place.
        if (generation != Interlocked.Read(in _interruption)) return;
        IsRecoveringFromInterruption = false;
        RaiseChanged();
    }

    private sealed record EliminatedView(DominoSnapshot? Domino, NinetyNineSnapshot? NinetyNine);
}
