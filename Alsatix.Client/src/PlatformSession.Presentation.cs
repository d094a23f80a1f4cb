using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>The session operations the table, queue and team screens call.</summary>
public sealed partial class PlatformSession
{
    public InvestigationSnapshot? InvestigationSnapshot { get; private set; }

    /// <summary>Connects the realtime session when it is not connected yet.</summary>
    public Task ConnectAsync(CancellationToken token = default) => EnsureConnectedAsync(token);

    /// <summary>The private table the current match is played at, once known.</summary>
    public Guid? CurrentPrivateTableId => TableBinding is { } binding
        ? binding.PrivateTableId ?? (_privateTables.TryGetValue(binding.MatchId, out var table) ? table : null)
        : null;

    /// <summary>True while the private table of the current match is paused.</summary>
    public bool PrivatePlaySuspended => (TableBinding?.PrivateRuntime ?? PrivateRuntime) is { Paused: true } runtime
        && (runtime.MatchId == TableBinding?.MatchId || runtime.MatchId == CurrentPrivateTableId);

    /// <summary>Cancels the waiting queue ticket.</summary>
    public async Task<QueueResult> CancelAsync(CancellationToken token = default)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        var result = await _transport.InvokeAsync<QueueResult>(PlatformEndpointContract.Cancel, [_ticketId], token).ConfigureAwait(false);
        _pendingJoin = null;
        ApplyQueue(result);
        return result;
    }

    /// <summary>Gives up the viewer's seat in the current match, then reads the table again.</summary>
    public async Task WithdrawAsync(CancellationToken token = default)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        var result = await _transport.InvokeAsync<QueueResult>(PlatformEndpointContract.Withdraw, [_matchId], token).ConfigureAwait(false);
        ApplyQueue(result);
        await RefreshAsync(token).ConfigureAwait(false);
    }

    /// <summary>Reads the viewer's Ludo team and follows its queue ticket.</summary>
    public async Task<LudoTeamResult> ReadTeamAsync(CancellationToken token = default)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        var result = await _transport.InvokeAsync<LudoTeamResult>(AlsatixHubContract.ReadTeam, [], token).ConfigureAwait(false);
        if (result.Team?.Ticket is { } ticket)
        {
            ApplyQueue(new QueueResult(QueueOutcome.Succeeded, ticket, null));
            await RefreshAsync(token).ConfigureAwait(false);
        }
        return result;
    }

    /// <summary>Submits one investigation command against the current investigation snapshot and reconciles it.</summary>
    public async Task<CommandResult> SubmitInvestigationAsync(InvestigationAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation is not null) throw new InvalidOperationException(L.Client_Session_SpectatorCommands);
        if (PendingCommand is not null) throw new InvalidOperationException(L.Errors_PendingMove);
        var snapshot = InvestigationSnapshot ?? throw new InvalidOperationException(L.Errors_MatchViewMissing);
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, CommandTypes.InvestigationApply, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == InvestigationActionKind.Play ? ConsentPolicyVersionFor(snapshot.View.MatchId) : null };
        RaiseChanged();
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }

    private static TableMatchBinding InvestigationBinding(InvestigationSnapshot value) => new(
        value.View.MatchId,
        value.View.RulesVersion,
        value.Version,
        value.View.ViewerId,
        value.View.Status,
        value.View.Players.Select(p => new TableParticipantView(
            p.ParticipantId, p.SeatIndex, p.IsBot, p.Ready, p.Withdrawn, false, p.DisplayName)).ToArray());
}
