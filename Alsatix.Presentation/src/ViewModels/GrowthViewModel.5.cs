/*
 * Each pass checks visibility, sign-in, a known player and server, and any retry delay. It then
 * captures the epoch and lifetime token, so every later step stops once a newer pass or teardown
 * has moved the epoch on. The profile snapshot is read first because its policy version decides
 * whether the cached catalog is reused. After that, the optional sections load together and are
 * assigned only after all have settled. The per-pass client is always disposed, errors become
 * display text, and a refresh requested mid-pass runs afterwards, before mission auto-claim.
 */
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed partial class GrowthViewModel : ObservableViewModel
{
    public async Task RefreshNowAsync()
    {
        if (!_visible || !IsAuthenticated) return;
        Guid? player = _actor;
        Uri? server = _server;
        if (!player.HasValue || server is null) return;
        // While a pass runs, extra calls only set a flag, so overlapping calls collapse into one
        // follow-up that is requested at the end of the running pass.
        if (_busy) { _refreshAgain = true; return; }
        // Before the server's retry delay has passed, the call becomes a scheduled request instead
        // of being dropped.
        if (_clock.GetUtcNow() < _readNotBefore) { RequestRefresh(); return; }
        _refreshScheduleVersion++;
        _refreshScheduledEpoch = null;
        // Clearing the flag here means only calls arriving during this pass cause a follow-up.
        _refreshAgain = false;
        // Every await below is followed by Current(epoch), so a stale pass never assigns its
        // results.
        long epoch = _epoch;
        CancellationToken token = _lifetime.Token;
        _busy = true;
        _error = null;
        Changed();
        try
        {
            if (AdPresenter is not null && IncludeEvents) await RecoverPendingAdRewardAsync(epoch, token);
            if (!Current(epoch)) return;
            // The pending purchase is loaded before any reads, so the status set near the end
            // reflects it.
            GrowthCommand? recovered = await _store.ReadAsync(server, player.Value);
            if (!Current(epoch)) return;
            _pending = recovered;
            GrowthClient operation = ClientFor(player.Value, server);
            try
            {
                // The signal count, read shape and start tick are captured before the read and
                // stored together only on success, so the mark describes the state when this read
                // began.
                PlatformSession? platform = _platform is { IsListening: true } listening ? listening : null;
                long signals = platform?.GrowthSignals ?? 0;
                int readShape = ReadShape;
                long readStarted = Environment.TickCount64;
                GrowthSnapshot snapshot = await operation.ReadAsync(token);
                // A snapshot for another account is rejected before anything is stored.
                if (snapshot.Profile.PlayerId != player.Value)
                    throw Alsatix.Localization.UserFacingError.Create(Alsatix.Localization.L.Growth_Error_WrongAccount);
                if (!Current(epoch)) return;
                Snapshot = snapshot;
                Identities.Observe(server, snapshot.Profile);
                Changed();
                // The cached catalog is reused only when auto-recovery is on and its policy
                // version equals the snapshot's; for example, cached 4 against snapshot 5
                // refetches.
                bool catalogMatches = RecoverPendingAutomatically && Catalog?.PolicyVersion == snapshot.Capabilities.PolicyVersion;
                // Disabled sections resolve to empty placeholders, so the wait and assignments
                // below need no branching.
                Task<GrowthCatalog> catalogTask = IncludeCatalog ? catalogMatches ? Task.FromResult(Catalog!) : operation.CatalogAsync(token) :
                    Task.FromResult(new GrowthCatalog(null, [], [], null));
                Task<InventorySnapshot> inventory = IncludeInventory ? operation.InventoryAsync(token) :
                    Task.FromResult(new InventorySnapshot(0, []));
                Task social = IncludeSocialMoments ? LoadSocialMomentsAsync(operation, epoch, token, false) : Task.CompletedTask;
                Task<RocketMomentsPage> momentsPage = IncludeMoments ? operation.MomentsAsync(null, token) :
                    Task.FromResult(new RocketMomentsPage([], null));
                Task<GrowthEvents> eventsPage = IncludeEvents ? operation.EventsAsync(token) :
                    Task.FromResult(new GrowthEvents(null, DateTimeOffset.UtcNow, [], null));
                Task<PlayerMatchHistoryPage> historyPage = IncludeHistory ? operation.HistoryAsync(player.Value, null, token) :
                    Task.FromResult(new PlayerMatchHistoryPage([], null));
                Task<WalletActivityPage> ledgerPage = IncludeLedger ? operation.LedgerAsync(null, token) :
                    Task.FromResult(new WalletActivityPage([], null));
                // When excluded, the leaderboard and invites stay null and their current values
                // are left untouched rather than cleared.
                Task<GrowthLeaderboard>? leaderboardTask = IncludeLeaderboard ? operation.LeaderboardAsync(token) : null;
                Task<InviteSummary>? invites = IncludeInvites ? operation.InvitesAsync(token) : null;
                Task redemptions = RecoverFriendRedemptionsAsync(operation, epoch, token);
                // If any load faults, the wait throws after all settle, and none of the section
                // properties below are assigned.
                await Task.WhenAll(catalogTask, inventory, eventsPage, historyPage, ledgerPage, redemptions, momentsPage, social);
                if (leaderboardTask is not null) await leaderboardTask;
                if (invites is not null) await invites;
                if (!Current(epoch)) return;
                // Awaiting an already-completed task again returns the same result without issuing
                // another request.
                RocketMomentsPage firstMoments = await momentsPage;
                Moments = firstMoments.Items;
                RocketMomentsPage secondMoments = await momentsPage;
                _momentsCursor = secondMoments.Next;
                Catalog = await catalogTask;
                InventorySnapshot firstInventory = await inventory;
                Inventory = firstInventory.Items;
                GrowthEvents firstEvents = await eventsPage;
                Events = firstEvents.Events;
                MissionCompletion = (await eventsPage).Completion;
                _eventsPolicy = (await eventsPage).PolicyVersion;
                PlayerMatchHistoryPage firstHistory = await historyPage;
                History = firstHistory.Matches;
                WalletActivityPage firstLedger = await ledgerPage;
                Ledger = firstLedger.Entries;
                _historyCursor = (await historyPage).NextCursor;
                _ledgerCursor = (await ledgerPage).NextBeforeSequence;
                if (leaderboardTask is not null) Leaderboard = await leaderboardTask;
                if (invites is not null) Invites = await invites;
                _status = _pending is null ? null : L.Growth_Status_Pending;
                _readMark = (platform, signals, readShape, readStarted);
            }
            finally { operation.Dispose(); }
        }
        catch (OperationCanceledException) when (!Current(epoch)) { }
        catch (Exception error) { if (Current(epoch)) { if (error is GrowthRequestException { RetryAfter: { } retrySignalDelay }) _readNotBefore = ReadNotBefore(retrySignalDelay); _error = OnlineText.Error(error); } }
        finally
        {
            // Only the current pass clears the busy flag, so a stale pass cannot release a newer
            // one.
            if (Current(epoch)) { _busy = false; Changed(); }
        }
        if (Current(epoch) && _refreshAgain) RequestRefresh();
        if (Current(epoch)) await MaybeAutoClaimMissionsAsync();
    }
}
