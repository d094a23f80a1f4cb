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
    public async Task<CommandResult> SendRaceActionAsync(RaceAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = RaceSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await RefreshConsentAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, Phrases.RequestRaceAction, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == RaceActionKind.BuyPosition ? ServerHasPolicy(snapshot.View.MatchId) : null };
        OnStateChanged();
        await SendCommandAsync().ConfigureAwait(false);
        return await WaitForCommandCompletionAsync(token).ConfigureAwait(false);
    }

    public async Task<CommandResult> SendNinetyNineActionAsync(NinetyNineAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = NinetyNineSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await RefreshConsentAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, Phrases.RequestNinetyNineAction, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == NinetyNineActionKind.BuyPosition ? ServerHasPolicy(snapshot.View.MatchId) : null };
        OnStateChanged();
        await SendCommandAsync().ConfigureAwait(false);
        return await WaitForCommandCompletionAsync(token).ConfigureAwait(false);
    }

    public async Task<CommandResult> SendScopaActionAsync(ScopaAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = ScopaSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await RefreshConsentAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, Phrases.RequestScopaAction, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == ScopaActionKind.BuyPosition ? ServerHasPolicy(snapshot.View.MatchId) : null };
        OnStateChanged();
        await SendCommandAsync().ConfigureAwait(false);
        return await WaitForCommandCompletionAsync(token).ConfigureAwait(false);
    }

    public async Task<CommandResult> SendEstimationActionAsync(EstimationAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = EstimationSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await RefreshConsentAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, Phrases.RequestEstimationAction, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == EstimationActionKind.BuyPosition ? ServerHasPolicy(snapshot.View.MatchId) : null };
        OnStateChanged();
        await SendCommandAsync().ConfigureAwait(false);
        return await WaitForCommandCompletionAsync(token).ConfigureAwait(false);
    }

    public async Task<CommandResult> SendMilleBornesActionAsync(MilleBornesAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = MilleBornesSnapshot ?? throw new InvalidOperationException(Phrases.ActionsRequireStateSnapshot);
        await RefreshConsentAsync(token).ConfigureAwait(false);
        PendingCommand = new CommandRequest(Guid.NewGuid(), snapshot.View.MatchId, snapshot.Version, Phrases.RequestMilleBornesAction, JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == MilleBornesActionKind.BuyPosition ? ServerHasPolicy(snapshot.View.MatchId) : null };
        OnStateChanged();
        await SendCommandAsync().ConfigureAwait(false);
        return await WaitForCommandCompletionAsync(token).ConfigureAwait(false);
    }

    public async Task<CommandResult> SendFarkleActionAsync(FarkleAction action, CancellationToken token = default)
    {
        if (IsSpectating || _eliminatedObservation.HasValue) throw new InvalidOperationException(Phrases.PlayerIsEliminated);
        if (PendingCommand is not null) throw new InvalidOperationException(Phrases.PendingCommandExists);
        var snapshot = FarkleSnapshot ?? throw new InvalidOperationException(Phrases.FarkleActionsRequireStateSnapshot);
        await RefreshConsentAsync(token).ConfigureAwait(false);
        {
            PendingCommand = new CommandRequest(
                Guid.NewGuid(),
                snapshot.View.MatchId,
                snapshot.Version,
                Phrases.RequestFarkleAction,
                JsonSerializer.SerializeToElement(action, JsonSerializerOptions.Web)) { ConsentPolicyVersion = action.Kind == FarkleActionKind.BuyPosition ? ServerHasPolicy(snapshot.View.MatchId) : null };
            OnStateChanged();
            await SendCommandAsync().ConfigureAwait(false);
            return await WaitForCommandCompletionAsync(token).ConfigureAwait(false);
        }
    }
}
