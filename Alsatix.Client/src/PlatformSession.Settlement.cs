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
        RaiseChanged();
        Stopwatch total = Stopwatch.StartNew();
        TimeSpan persist = default;
        TimeSpan hub = default;
        string outcome = ga.nd.Fl();
        try
        {
            await AfterAccessCheckpointAsync().ConfigureAwait(false);
            persist = total.Elapsed;
            CommandResult settlement = await _transport.InvokeAsync<CommandResult>(ga.nd.FM(),
                    new object[] { request }, token)
                .ConfigureAwait(false);
            hub = total.Elapsed;
            outcome = settlement.Outcome.ToString();
            // VersionConflict is retryable, not settlement.
            if (settlement.Outcome != CommandOutcome.VersionConflict)
            {
                PendingCommand = null;
            }

            LastError = settlement.ErrorCode;
            bool redrawn = TryApplyReply(request, settlement);
            RaiseChanged();
            await AfterAccessCheckpointAsync().ConfigureAwait(false);
            if (!redrawn && settlement.Outcome != CommandOutcome.VersionConflict)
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
            RaiseChanged();
            await AfterAccessCheckpointAsync().ConfigureAwait(false);
            await EnsureSettledAsync(token).ConfigureAwait(false);
            return new CommandResult(CommandOutcome.TransportError, request.CommandId,
                request.AggregateId, null, null, ga.nd.Fn());
        }
        finally
        {
            IsSending = false;
            RaiseChanged();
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
