/*
 * Runs the signed-in player's growth screen: it applies command results, accepts invite codes,
 * blocks moment authors, times ad retries and listens for platform updates. Every async operation
 * captures _epoch when it starts and checks Current(epoch) again after its awaits. CloseSnapshots
 * increments the epoch and swaps the lifetime token source when the account, server or login state
 * changes. Any work still running from the old session then drops its result instead of writing
 * into the new one.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using CommunityToolkit.Mvvm.Input;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>Signed-in status, rewards, quests and public ranking.</summary>
public sealed partial class GrowthViewModel : ObservableViewModel
{
    /// <summary>
    /// These are static, so every instance shares one semaphore per key; the concurrent dictionary
    /// lets instances add keys from different threads.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> AdGates = new();
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> CommandGates = new();
    internal static readonly TimeSpan FreshFor = TimeSpan.FromSeconds(60);

    private void CloseSnapshots()
    {
        // While hidden, nothing is compared or reset.
        if (!_visible) return;
        var current = _services.Player?.PlayerId;
        // Any change of player, server or login-expired flag means the current snapshots belong to
        // another session.
        if (_actor != current || _server != _services.Server || _loginExpired != _services.LoginExpired)
        {
            // The epoch is incremented first, so running operations fail their Current checks. The
            // new source then exists before RefreshCoreAsync asks for a token.
            ++_epoch; _lifetime?.Cancel(); _lifetime?.Dispose();
            _lifetime = new(); ClearSnapshots(); _refreshAgain = false;
            ClearConfirmedAppearance(); _busy = false; NotifyAll(); _ = RefreshCoreAsync(); RefreshTask(_epoch);
        }
    }

    /// <summary>Blocks a public player's moments and comments.</summary>
    public async Task BlockMomentAuthorAsync(Guid target)
    {
        // Returns silently when commands are disabled or no actor or server is known.
        if (!CanAct || _actor is not { } self || _server is not { } server) return;
        var epoch = _epoch; _busy = true; NotifyCommandState();
        try
        {
            // The token callback returns null once the epoch has moved on, so a request started in
            // the old session never carries the new session's token.
            using var social = new SocialClient(server, async () => { var token = await _services.AccessTokenAsync(); return Current(epoch) ? token : null; });
            await social.FriendActionAsync(target, SocialAction.Block, _lifetime!.Token);
            // The signal is raised even if the epoch changed, because the server has already
            // applied the block by this point.
            BlockedPlayerSignal.Raise(target);
            // Cleared locally so blocked content disappears before the refresh reloads it.
            if (Current(epoch)) { SocialMoments = []; MomentComments = []; _status = L.Growth_Moments_Blocked; }
        }
        catch (Exception exception) { if (Current(epoch)) _error = OnlineText.Error(exception); }
        finally { if (Current(epoch)) { _busy = false; NotifyCommandState(); } }
        // Runs after the finally block, so a refresh also follows a failed block.
        if (Current(epoch)) await RefreshCoreAsync();
    }

    public async Task<bool> AcceptInviteAsync(string code)
    {
        // _acceptingInvite rejects a second accept while one is running, and returns false for it.
        if (_acceptingInvite || !_visible || !IsAuthenticated || _actor is not { } actor || _server is not { } server) return false;
        // Malformed codes get an invalid_code result without any server call.
        if (!InviteRules.TryParseCode(code, out _)) { ShowInviteResult(InviteText.Accept("invalid_code")); return false; }
        // The token is taken before any await, so a later lifetime swap cannot replace it
        // mid-request.
        var epoch = _epoch; var token = _lifetime!.Token;
        _acceptingInvite = true; _error = ""; NotifyCommandState();
        var accepted = false;
        try
        {
            using var client = CreateClient(actor, server);
            var result = await client.AcceptInviteAsync(code, token);
            // This early return still runs the finally block, which always resets
            // _acceptingInvite.
            if (!Current(epoch)) return false;
            accepted = result.IsAccepted;
            ShowInviteResult(InviteText.Accept(result.Code));
        }
        catch (OperationCanceledException) when (!Current(epoch)) { }
        catch (Exception exception) { if (Current(epoch)) _error = OnlineText.Error(exception); }
        finally { _acceptingInvite = false; if (Current(epoch)) NotifyCommandState(); }
        if (accepted && Current(epoch)) await RefreshAsync();
        return accepted;
    }

    /// <summary>
    /// Returns true once the result is applied. It returns false for Busy, for Conflict, and when
    /// the epoch changed after the store write.
    /// </summary>
    private async Task<bool> ApplyResultAsync(GrowthCommand command, GrowthCommandResult result, Uri server, Guid actor, long epoch, bool retry)
    {
        if (result.RequestId != command.RequestId)
            throw UserFacingError.Mark(new HttpRequestException(L.Growth_Error_WrongRequest));
        // Busy schedules a refresh two seconds later; Conflict leaves _pending and the store
        // untouched.
        if (result.Outcome == GrowthOutcome.Busy) { _status = L.Growth_Status_Busy; ScheduleRefresh(TimeSpan.FromSeconds(2)); return false; }
        if (result.Outcome == GrowthOutcome.Conflict) { _status = L.Growth_Error_Conflict; return false; }
        // The store write happens before the epoch check, so the entry for this server and actor
        // is cleared even for a stale session.
        await _store.WriteAsync(server, actor, null);
        if (!Current(epoch)) return false;
        _pending = null;
        ClientDiagnostics.Record("growth", "command", "result", command.RequestId.ToString("N"), ("outcome", result.Outcome), ("retry", retry));
        if (result.Outcome == GrowthOutcome.CatalogChanged) Catalog = null;
        if (result.Outcome == GrowthOutcome.Applied && command.Kind == GrowthCommandKind.Rename
            && command.DisplayName is { } name && result.Version is { } version)
        {
            // The comparison runs before Observe records the new name, so the public identity is
            // invalidated only on a real change.
            var changed = Identities.Name(server, actor) != name;
            Identities.Observe(server, actor, version, name);
            if (changed) _services.Platform?.InvalidatePublicIdentity(actor);
        }
        if (result.IsSuccess && command.Kind == GrowthCommandKind.Appearance) ConfirmedAppearance = command;
        // For example, an Appearance command with outcome Locked shows the locked-appearance text;
        // other failures go through OutcomeText.
        _status = result.IsSuccess
            ? command.Kind == GrowthCommandKind.Appearance ? L.Growth_Status_AppearanceSaved : L.Growth_Status_Confirmed
            : command.Kind == GrowthCommandKind.Appearance && result.Outcome == GrowthOutcome.Locked
                ? L.Growth_Error_LockedAppearance
                : OutcomeText(result.Outcome, result.ErrorCode);
        AnnouncementRequested?.Invoke(_status);
        // Retried results play no sounds, so a replayed result is not heard twice.
        if (!retry && command.Kind is GrowthCommandKind.Exchange or GrowthCommandKind.Purchase or GrowthCommandKind.WatchAd or GrowthCommandKind.ClaimDaily)
            OperationSoundRequested?.Invoke(result.IsSuccess ? GameSound.OperationSucceeded : GameSound.OperationFailed);
        if (result.Outcome == GrowthOutcome.Applied && !retry)
        {
            GameSoundStep[] steps = command.Kind switch
            {
                GrowthCommandKind.OpenChest => [new GameSoundStep(GameSound.RewardChest, 4000, 1d)],
                GrowthCommandKind.ClaimLevel => [new GameSoundStep(GameSound.RewardLevel, 5500, 1d)],
                GrowthCommandKind.ClaimQuest or GrowthCommandKind.WatchAd or GrowthCommandKind.ClaimInviteReward
                    => [new GameSoundStep(GameSound.RewardClaim, 2250, 1d)],
                _ => [],
            };
            // Kinds with no reward sound produce an empty array and invoke nothing.
            if (steps.Length != 0) SoundRequested?.Invoke(steps);
        }
        return true;
    }

    private async Task WaitForAdRetryAsync(long epoch, long version, CancellationToken token)
    {
        try
        {
            // With a retry time three days ahead, each wait is capped at one day and the loop
            // rechecks the remaining time.
            while (Current(epoch) && version == _adRetryVersion && _adRetryAt > _clock.GetUtcNow())
            {
                var wait = _adRetryAt - _clock.GetUtcNow();
                if (wait <= TimeSpan.Zero) break;
                await Task.Delay(wait > TimeSpan.FromDays(1) ? TimeSpan.FromDays(1) : wait, _clock, token);
            }
            // The check is repeated on the dispatched callback because the epoch or retry version
            // can change while it is queued.
            _dispatch(() =>
            {
                if (Current(epoch) && version == _adRetryVersion)
                {
                    _adRetryTimerEpoch = null;
                    RetryAdNow();
                }
            });
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
    }

    private async Task ListenPlatformAsync(long epoch, bool readAfterConnect)
    {
        // The field is copied so that a later change to _platform does not affect this listen.
        var platform = _platform;
        if (platform is null || !Current(epoch)) return;
        // Every exception from listening is swallowed.
        try
        {
            var listening = platform.ListenAsync(_lifetime!.Token);
            // If ListenAsync finished synchronously and readAfterConnect is false, _growthChanged
            // is not invoked.
            var completedAtOnce = listening.IsCompletedSuccessfully;
            await listening;
            if ((readAfterConnect || !completedAtOnce) && Current(epoch)) _growthChanged?.Invoke();
        }
        catch (Exception) { }
    }
}
