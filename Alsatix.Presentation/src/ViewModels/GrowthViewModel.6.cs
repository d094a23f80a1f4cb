/*
 * Checks whether a started rewarded ad was credited, keeps the saved attempt record in step with
 * the result, throttles those checks, and decides whether a new ad may be shown given the server's
 * hourly status. Every async step carries an epoch and calls IsCurrent after each await, so work
 * from an older epoch stops before it changes more view state. RecoverAdAsync builds a client and
 * calls CheckAdTicketAsync, and the finally block of that method schedules the next recovery pass.
 * Attaching the platform session subscribes growth and identity handlers tied to an epoch, and
 * each one requests a refresh.
 */
using System.Net.Http;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using static Alsatix.Localization.L;
namespace Alsatix.Presentation.ViewModels;

public sealed partial class GrowthViewModel : ObservableViewModel
{
    private async Task CheckAdTicketAsync(GrowthClient client, long epoch,
        CancellationToken token)
    {
        if (_adBusy) return;
        // The actor and server are read once, so the gate, store and client calls below use the
        // same pair even if the fields change during an await.
        var id = _actor;
        var server = _server;
        if (id is null || server is null) return;

        SemaphoreSlim gate = AdGate(server, id.Value);
        // The gate is taken without waiting, so a call that finds the same server and actor
        // already being checked backs off instead of queuing.
        if (!await gate.WaitAsync(0, token))
        {
            // Only one WaitForAdGate is started per epoch, so repeated checks while the gate is
            // held don't pile up waiters.
            if (_adGateWaitEpoch != epoch)
            {
                _adGateWaitEpoch = epoch;
                WaitForAdGate(gate, epoch, token);
            }
            return;
        }

        try
        {
            try
            {
                RewardedAdAttempt? attempt =
                    await _adAttemptStore.ReadAsync(server, id.Value);
                if (!IsCurrent(epoch)) return;
                _adAttempt = attempt;
                _adAttemptLoaded = true;
                // Recovery needs a saved ticket whose show really started, and it is held back
                // until _adRecoveryNotBefore has passed.
                if (attempt?.TicketId is not Guid ticket || !attempt.ShowStarted
                    || _clock.GetUtcNow() < _adRecoveryNotBefore)
                    return;

                // The 30-second backoff is set before the request, so a failure that brings no
                // RetryAfter still waits 30 s before the next status check.
                _adRecoveryNotBefore = After(TimeSpan.FromSeconds(30));
                RewardedAdStatus status =
                    await client.AdTicketStatusAsync(ticket, token);
                if (!IsCurrent(epoch)) return;
                RecordAd(Codes.Unity.Reward, attempt,
                    (Diagnostics.Credited, status.Credited),
                    (Diagnostics.Ticket, status.TicketState));
                AdStatus = status;
                if (status.Credited)
                {
                    // A credited ticket clears the stored attempt by saving null, then a refresh
                    // is requested.
                    await SaveAdAttemptAsync(server, id.Value, null, epoch);
                    if (!IsCurrent(epoch)) return;
                    ShowAdMessage(Growth_Ads_Credited(GrowthAmountText
                        .AdCredited(status.CreditedDiamonds)));
                    RequestRefresh();
                }
                else if (AdPresenter is { TestUnit: true })
                {
                    await SaveAdAttemptAsync(server, id.Value, null, epoch);
                    RecordAd(Codes.Unity.TestUnit, attempt);
                }
                else if (status.TicketState is
                             Domain.RewardedAdTicketStates.Revoked
                             or Domain.RewardedAdTicketStates.Abandoned
                         || status.TicketState is null
                             && attempt.ShowStartedAt is { } shown
                             && _clock.GetUtcNow() - shown >= TimeSpan.FromHours(3))
                {
                    // Revoked or Abandoned tickets fail, and so does a ticket with no reported
                    // state whose show started at least 3 hours ago. For example, a show started 2
                    // h ago with no state still counts as pending.
                    await SaveAdAttemptAsync(server, id.Value, null, epoch);
                    if (!IsCurrent(epoch)) return;
                    ShowAdMessage(Growth_Ads_Failed);
                }
                else if (_adMessage != Growth_Ads_Pending)
                {
                    // The pending message is set only when it isn't already shown.
                    ShowAdMessage(Growth_Ads_Pending);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { }
            catch (Exception ex)
            {
                if (!IsCurrent(epoch)) return;
                // RetryAfter has a floor of 30 s: a 10 s hint waits 30 s, and a 90 s hint waits 90
                // s.
                if (ex is GrowthRequestException { RetryAfter: TimeSpan retryAfter })
                    _adRecoveryNotBefore = After(retryAfter > TimeSpan.FromSeconds(30)
                        ? retryAfter
                        : TimeSpan.FromSeconds(30));
                ClientDiagnostics.Record(ClientDiagnostics.GrowthModule, ClientDiagnostics.AdRecoveryOperation, "message", null,
                    ("exception", ex.GetType().Name),
                    ("status", (ex as HttpRequestException)?.StatusCode));
                // A started show keeps the pending message. If no attempt has been loaded yet, the
                // error is shown as a failure.
                if (_adAttempt is { ShowStarted: true })
                    ShowAdMessage(Growth_Ads_Pending);
                else if (!_adAttemptLoaded)
                    ShowAdMessage(Growth_Ads_Failed);
            }
        }
        finally
        {
            // The gate is released on every path, including early returns and caught errors. Only
            // a current epoch schedules the next recovery, so recovery loops from older epochs end
            // here.
            gate.Release();
            if (IsCurrent(epoch))
            {
                NotifyAdStateChanged();
                ScheduleAdRecovery(epoch, token);
            }
        }
    }

    private async Task RecoverAdAsync(long epoch, CancellationToken token)
    {
        if (!IsCurrent(epoch)) return;
        Uri? server = _server;
        Guid? id = _actor;
        if (server is null || id is null)
            return;
        try
        {
            using GrowthClient client = CreateClient(id.Value, server);
            await CheckAdTicketAsync(client, epoch, token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex)
        {
            if (!IsCurrent(epoch)) return;
            ClientDiagnostics.Record(ClientDiagnostics.GrowthModule, ClientDiagnostics.AdRecoveryOperation, "message", input: new("exception", ex.GetType().Name));
            // Rescheduling here keeps recovery going when client creation, or anything that
            // CheckAdTicketAsync does not handle itself, throws.
            ScheduleAdRecovery(epoch, token);
        }
    }

    private async Task SaveAdAttemptAsync(Uri server, Guid id,
        RewardedAdAttempt? attempt, long epoch)
    {
        // The store write runs even for a stale epoch, and only the in-memory copy is guarded.
        // Passing null clears the saved attempt.
        await _adAttemptStore.WriteAsync(server, id, attempt);
        if (IsCurrent(epoch)) _adAttempt = attempt;
    }

    private async Task AttachAndRefreshAsync(long epoch)
    {
        if (await AttachPlatformAsync(epoch)) await RefreshAsync(epoch, true);
    }

    private async Task<bool> AttachPlatformAsync(long epoch)
    {
        // The handlers capture the epoch, so events raised after a newer epoch starts cause no
        // refresh.
        Action grow = () => { if (IsCurrent(epoch)) RequestRefresh(); };
        Action<Guid> identity = id => { if (IsCurrent(epoch)) RequestRefresh(); };
        if (!IsCurrent(epoch) || !IsAuthenticated) return false;
        // Any failure while getting the session returns false, so AttachAndRefreshAsync skips its
        // refresh.
        try
        {
            PlatformSession session = await _services.GetPlatformAsync();
            // The state is checked again because sign-out or a new epoch can happen while the
            // session is being fetched.
            if (!IsCurrent(epoch) || !IsAuthenticated) return false;

            // DetachPlatform runs before the new session and handlers replace the stored fields.
            DetachPlatform();
            _platform = session;
            _growthChanged = grow;
            _identityChanged = identity;
            session.GrowthChanged += grow;
            session.PublicIdentityChanged += identity;
            return true;
        }
        catch (Exception) { return false; }
    }

    private async Task<bool> CanShowAdAsync(long epoch, GrowthClient client,
        CancellationToken token)
    {
        if (!IsCurrent(epoch) || _clock.GetUtcNow() < _adRetryAt
            || _clock.GetUtcNow() < _adStatusRetryAt)
            return false;

        if (_adStatusUnconfirmed)
        {
            // Each read bumps the version, so the result or error of a read that a newer read has
            // overtaken is dropped.
            long readVersion = ++_adStatusReadVersion;
            RewardedAdStatus status;
            // Errors from a read that is current and not overtaken aren't caught here, so they
            // reach the caller.
            try
            {
                status = await client.AdStatusAsync(token);
            }
            catch (Exception) when (!IsCurrent(epoch) || readVersion != _adStatusReadVersion)
            {
                return false;
            }
            if (!IsCurrent(epoch) || readVersion != _adStatusReadVersion)
                return false;
            AdStatus = status;
            _adStatusUnconfirmed = false;
            _adStatusRetryAt = default;
        }

        // _adRetryAt is checked again because time has passed during the status read.
        if (!IsCurrent(epoch) || _clock.GetUtcNow() < _adRetryAt)
            return false;
        RewardedAdStatus? current = AdStatus;
        if (current is null || !current.Available)
        {
            ShowAdMessage(Growth_Ads_Unavailable);
            return false;
        }
        // An Unlimited status skips the hourly cap. Otherwise zero or fewer remaining shows the
        // limit message with the next available time.
        if (!current.Unlimited && current.RemainingThisHour <= 0)
        {
            ShowAdMessage(Growth_Ads_Limit(AvailableText(current.NextAvailableAt)));
            return false;
        }
        return true;
    }
}
