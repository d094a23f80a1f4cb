/*
 * Turns a player's game action into a server command for one of five games. Every method runs the
 * same steps. It rejects spectators, eliminated players and calls made while PendingCommand is
 * already set, then takes the game's current snapshot and makes sure the connection is up. It then
 * builds a CommandRequest and stores it in PendingCommand, raises a change notification, awaits
 * the access checkpoint, and finally hands off to InvokePendingAsync. PendingCommand is state that
 * all five methods share.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
namespace Alsatix.Client;
public sealed partial class PlatformSession : IAsyncDisposable
{
    /// <summary>
    /// Submits a Ninety-Nine action built from the latest Ninety-Nine snapshot and returns whatever
    /// InvokePendingAsync yields.
    /// </summary>
    public async Task<CommandResult> SendNinetyNineActionAsync(NinetyNineAction action, CancellationToken token = default)
    {
        // These checks run before any await, so a rejected call fails at once without touching the
        // connection.
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        // The snapshot supplies both the match id and the version, so without one there is nothing
        // to address the command to.
        var snapshot = NinetyNineSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        // Each call gets a fresh Guid as its command id. snapshot.Version records which state the
        // action was chosen against: if the last snapshot was version 7, the request carries 7.
        // The action is serialized with the web defaults, which use camelCase names.
        // ConsentPolicyVersion is looked up only when Kind is Play, and any other kind sends null.
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, CommandTypes.NinetyNineApply, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == NinetyNineActionKind.Play ? ConsentPolicyVersionFor(snapshot.View.MatchId) : null };
        // This is raised after PendingCommand is assigned, so listeners already see the in-flight
        // command before the send begins.
        RaiseChanged();
        // The checkpoint is awaited before invoking, so PendingCommand is set for its whole
        // duration.
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }

    /// <summary>
    /// Follows the same steps as the Ninety-Nine method, using the Scopa snapshot and ScopaApply.
    /// </summary>
    public async Task<CommandResult> SendScopaActionAsync(ScopaAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = ScopaSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, CommandTypes.ScopaApply, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == ScopaActionKind.Play ? ConsentPolicyVersionFor(snapshot.View.MatchId) : null };
        RaiseChanged();
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }

    /// <summary>
    /// Follows the same steps, using the Estimation snapshot and EstimationApply.
    /// </summary>
    public async Task<CommandResult> SendEstimationActionAsync(EstimationAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = EstimationSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, CommandTypes.EstimationApply, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == EstimationActionKind.Play ? ConsentPolicyVersionFor(snapshot.View.MatchId) : null };
        RaiseChanged();
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }

    /// <summary>
    /// Follows the same steps, using the Mille Bornes snapshot and MilleBornesApply.
    /// </summary>
    public async Task<CommandResult> SendMilleBornesActionAsync(MilleBornesAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = MilleBornesSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, CommandTypes.MilleBornesApply, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == MilleBornesActionKind.Play ? ConsentPolicyVersionFor(snapshot.View.MatchId) : null };
        RaiseChanged();
        await AfterAccessCheckpointAsync().ConfigureAwait(false);
        return await InvokePendingAsync(token).ConfigureAwait(false);
    }

    /// <summary>
    /// Follows the same steps, using FarkleApply.
    /// </summary>
    public async Task<CommandResult> SendFarkleActionAsync(FarkleAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        // Unlike the other four games, a missing Farkle snapshot raises a Farkle-specific message.
        var snapshot = FarkleSnapshot ?? throw new InvalidOperationException(Phrases.FarkleActionsRequireStateSnapshot);
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        {
            PendingCommand = new CommandRequest(
                Guid.NewGuid(),
                snapshot.View.MatchId,
                snapshot.Version,
                CommandTypes.FarkleApply,
                JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == FarkleActionKind.Play ? ConsentPolicyVersionFor(snapshot.View.MatchId) : null };
            RaiseChanged();
            await AfterAccessCheckpointAsync().ConfigureAwait(false);
            return await InvokePendingAsync(token).ConfigureAwait(false);
        }
    }
}
