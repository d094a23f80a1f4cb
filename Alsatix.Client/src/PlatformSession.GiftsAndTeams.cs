/*
 * Sends table gifts, team queue joins, team intents and reaction reads to the hub through the
 * session's transport, connecting first. Gift and team calls record a pending request before
 * invoking the hub, so a different request made meanwhile is refused, and they clear it after the
 * reply and raise change notifications. When a team reply carries a ticket, it is applied as a
 * successful queue result and the session refreshes.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Localization;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    public async Task<TableGiftResult> SendTableGiftAsync(
        TableGiftRequest request,
        CancellationToken token = default)
    {
        // Only one gift may be pending. An equal request passes, so a retry of the pending gift
        // proceeds, but a different gift throws.
        if (PendingTableGift is not null && PendingTableGift != request)
            throw new InvalidOperationException(AlsatixText.Get("points.gift_in_flight"));
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        // Set only after connecting, so a failed connection leaves no pending gift.
        PendingTableGift = request;
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        var result = await _transport.InvokeAsync<TableGiftResult>(
            AlsatixHubContract.SendGiftToTable,
            [request],
            token).ConfigureAwait(false);
        // Cleared only once the hub replied. If the invoke throws, the request stays pending and
        // only that same request can be sent again.
        PendingTableGift = null;
        try
        {
            await AfterAccessCheckpointAsync().ConfigureAwait(false);
        }
        catch
        {
            // If the checkpoint after the reply fails, the gift is marked pending again and
            // listeners are notified before the exception propagates.
            PendingTableGift = request;
            RaiseChanged();
            throw;
        }
        RaiseChanged();
        return result;
    }

    public async Task<LudoTeamResult> JoinQueueAsync(
        Guid? teamId,
        CancellationToken token = default)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        var result = await _transport.InvokeAsync<LudoTeamResult>(
            AlsatixHubContract.JoinTeamQueue,
            [teamId],
            token).ConfigureAwait(false);
        // A reply with a null Team or a null ticket leaves the queue untouched and is returned as
        // is.
        var ticket = result.Team?.Ticket;
        if (ticket is not null)
        {
            ApplyQueue(new QueueResult(QueueOutcome.Succeeded, ticket, null));
            await RefreshAsync(token).ConfigureAwait(false);
        }
        return result;
    }

    public async Task<LudoTeamResult> ResolveLudoTeamAsync(
        LudoTeamIntent intent,
        CancellationToken token = default)
    {
        // Follows the same rule as gifts, and any team intent is also refused while a join is
        // pending.
        if (PendingTeam is not null && PendingTeam != intent)
            throw new InvalidOperationException(AlsatixText.Get("team.pending_intent"));
        if (_pendingJoin is not null)
            throw new InvalidOperationException(AlsatixText.Get("team.pending_join"));
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        // The intent is published to listeners before the hub call is made.
        PendingTeam = intent;
        RaiseChanged();
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        // Each kind requires its own fields: TeamId for create, start and cancel, Code for join,
        // and SearchId and RulesVersion for start. A missing one fails at its ! dereference.
        var result = intent.Kind switch
        {
            LudoTeamIntent.CreateKind =>
                await _transport.InvokeAsync<LudoTeamResult>(AlsatixHubContract.CreateTeam,
                    [new CreateLudoTeamRequest(intent.TeamId!.Value, intent.AllowBots)],
                    token).ConfigureAwait(false),
            LudoTeamIntent.JoinKind =>
                await _transport.InvokeAsync<LudoTeamResult>(AlsatixHubContract.JoinTeam,
                    [new JoinLudoTeamRequest(intent.Code!)],
                    token).ConfigureAwait(false),
            LudoTeamIntent.StartKind =>
                await _transport.InvokeAsync<LudoTeamResult>(AlsatixHubContract.StartTeamSearch,
                    [new StartLudoTeamSearchRequest(
                        intent.TeamId!.Value, intent.SearchId!.Value,
                        intent.RulesVersion!, intent.TimeControl)],
                    token).ConfigureAwait(false),
            LudoTeamIntent.CancelKind =>
                await _transport.InvokeAsync<LudoTeamResult>(AlsatixHubContract.CancelTeamSearch,
                    [intent.TeamId!.Value],
                    token).ConfigureAwait(false),
            _ => throw new ArgumentException(
                AlsatixText.Get("team.intent_invalid"), nameof(intent))
        };
        // A Busy outcome keeps the intent pending, so only that same intent can be resent. Every
        // other outcome clears it.
        if (result.Outcome != LudoTeamOutcome.Busy)
            PendingTeam = null;
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        var ticket = result.Team?.Ticket;
        if (ticket is not null)
        {
            ApplyQueue(new QueueResult(QueueOutcome.Succeeded, ticket, null));
            await RefreshAsync(token).ConfigureAwait(false);
        }
        // TeamChanged fires before the general change notification.
        TeamChanged?.Invoke();
        RaiseChanged();
        return result;
    }

    public async Task<TableReactionSnapshot> GetTableReactionsAsync(
        TableMatchBinding? scope = null,
        long afterSequence = 0,
        CancellationToken token = default)
    {
        var binding = scope ?? TableBinding;
        // A null binding, or a CanCommunicate that is false or null, returns null without
        // connecting, despite the non-nullable return type.
        if (binding?.CanCommunicate != true)
            return null!;
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        // With afterSequence left at 0, the request passes 0 along with the match id.
        return await _transport.InvokeAsync<TableReactionSnapshot>(
            AlsatixHubContract.GetTableReactions,
            [binding.MatchId, afterSequence],
            token).ConfigureAwait(false);
    }
}
