using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Alsatix.Contracts;

namespace Alsatix.Client;

public sealed partial class PlatformSession : IAsyncDisposable
{
    // Sends the pending command over the hub and records its timing.
    private async Task<CommandResult> InvokePendingAsync(CancellationToken token)
    {
        CommandRequest request = PendingCommand!;
        IsSending = true;
        B();
        Stopwatch total = Stopwatch.StartNew();
        TimeSpan persist = default;
        TimeSpan hub = default;
        string outcome = ga.nd.Fl();
        try
        {
            await b().ConfigureAwait(false);
            persist = total.Elapsed;
            CommandResult settlement = await _transport.InvokeAsync<CommandResult>(ga.nd.FM(),
                    new object[] { request }, token)
                .ConfigureAwait(false);
            hub = total.Elapsed;
            outcome = settlement.Outcome.ToString();
            // WrongVersion is retryable, not settlement.
            if (settlement.Outcome != CommandOutcome.WrongVersion)
            {
                PendingCommand = null;
            }

            LastError = settlement.ErrorCode;
            bool redrawn = A(request, settlement);
            B();
            await b().ConfigureAwait(false);
            if (!redrawn)
            {
                await EnsureSettledAsync(token).ConfigureAwait(false);
            }

            return settlement;
        }
        catch (HubException)
        {
            // Round-trip died mid-flight: settle it, never leave it wedged.
            outcome = ga.nd.Fm();
            if (ReferenceEquals(PendingCommand, request))
            {
                PendingCommand = null;
            }

            LastError = ga.nd.FN();
            B();
            await b().ConfigureAwait(false);
            await EnsureSettledAsync(token).ConfigureAwait(false);
            return new CommandResult(CommandOutcome.TransportError, request.CommandId,
                request.AggregateId, null, null, ga.nd.Fn());
        }
        finally
        {
            IsSending = false;
            B();
            // Must not throw into the action's own exception path.
            try
            {
                CommandTimed?.Invoke(new CommandTiming(
                    request.CommandType, persist, hub == default ? default : hub - persist,
                    total.Elapsed, outcome));
            }
            catch
            {
            }
        }
    }

    private async Task EnsureSettledAsync(CancellationToken token)
    {
        if (PendingCommand is null)
        {
            return;
        }

        // Don't queue a second invocation while one is in flight.
        if (!IsSending)
        {
            CommandResult settlement = await InvokePendingAsync(token).ConfigureAwait(false);
            LastSettlement = settlement;
        }

        if (PendingCommand is not null)
        {
            throw new InvalidOperationException(ga.nd.aN());
        }
    }

    /// <summary>Sends the pending table chat request; it stays pending only on a version mismatch.</summary>
    public async Task<TableChatResult> SendTableChatAsync(CancellationToken ct = default)
    {
        await b().ConfigureAwait(false);
        TableChatResult result = await _transport.InvokeAsync<TableChatResult>(
                ga.nd.FO(), new object[] { PendingChat }, ct)
            .ConfigureAwait(false);
        if (result.Outcome != TableChatOutcome.WrongVersion)
        {
            PendingChat = null;
        }

        await b().ConfigureAwait(false);
        return result;
    }

    /// <summary>Sends the pending reaction request; it stays pending only on a version mismatch.</summary>
    public async Task<TableReactionResult> SendTableReactionAsync(CancellationToken token = default)
    {
        await b().ConfigureAwait(false);
        TableReactionResult result = await _transport.InvokeAsync<TableReactionResult>(
                ga.nd.Fo(), new object[] { PendingReaction }, token)
            .ConfigureAwait(false);
        if (result.Outcome != TableReactionOutcome.WrongVersion)
        {
            PendingReaction = null;
        }

        await b().ConfigureAwait(false);
        return result;
    }
}

/// <summary>
/// Per-command timing record.
/// </summary>
/// <param name="CommandType">Registered command-type name.</param>
/// <param name="Persist">Time from the start of the action to the transport invoke.</param>
/// <param name="RoundTrip">Transport invoke — the serving machine + wire.</param>
/// <param name="Total">Whole action.</param>
/// <param name="Outcome"><see cref="CommandOutcome"/> or the transport-error marker.</param>
public sealed record CommandTiming(
    string CommandType, TimeSpan Persist, TimeSpan RoundTrip, TimeSpan Total, string Outcome);
