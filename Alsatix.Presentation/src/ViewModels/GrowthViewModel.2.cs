/*
 * Drives the player progression screen: it reads a server snapshot plus optional sections, sends
 * player commands, and turns the outcomes into status and error text for binding. RefreshCoreAsync
 * is the main read. It first resends any pending command, then loads the economy snapshot and each
 * section that an Include flag selects, then subscribes to live signals and stamps _readMark so
 * that Fresh can skip repeat reads. Every network method captures _epoch and the actor before
 * awaiting, and drops its results if either has changed in the meantime. A shared _busy flag lets
 * only one read or command run at a time, and Announce must follow each state change because
 * fields are written directly.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Alsatix.Localization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed partial class GrowthViewModel : ObservableViewModel
{
    /// <summary>
    /// True only when a complete, error-free snapshot exists, nothing is pending or being
    /// presented, and no follow-up refresh is queued. The live session must also be the one the
    /// last read was stamped with, no growth signal may have arrived since, the requested sections
    /// (ReadShape) must be unchanged, and FreshFor must not yet have elapsed on the monotonic tick
    /// clock.
    /// </summary>
    private bool Fresh() => Snapshot is not null && _pending is null && AdPresenter is null && Error.Length == 0 &&
                            !_refreshAgain && _platform is { IsListening: true } session && ReferenceEquals(_readMark.Session, session) &&
                            _readMark.Signal == session.GrowthSignals && _readMark.Shape == ReadShape &&
                            Environment.TickCount64 - _readMark.Time < (long)FreshFor.TotalMilliseconds;

    /// <summary>
    /// Returns the view model to a signed-out baseline. It clears every loaded section, cursor,
    /// pending command and timer, and re-reads the player, server and login expiry from the
    /// services so the next refresh starts from the current identity.
    /// </summary>
    private void Reset()
    {
        _readMark = default;
        _retryNotBefore = default;
        _readNotBefore = default;
        _actor = _services.Player?.PlayerId;
        _server = _services.Server;
        _loginExpired = _services.LoginExpired;
        Snapshot = null;
        Catalog = null;
        History = [];
        Ledger = [];
        Inventory = [];
        Events = [];
        MissionCompletion = null;
        _eventsPolicy = null;
        _pending = null;
        ConfirmedAppearance = null;
        _historyCursor = null;
        _ledgerCursor = null;
        Moments = [];
        _momentsCursor = null;
        ClearSocialMoments();
        Leaderboard = null;
        Invites = null;
        DiscardInvite();
        _error = string.Empty;
        // A signed-out player gets the sign-in prompt as status; otherwise the status is left
        // blank.
        _status = IsAuthenticated ? string.Empty : Alsatix.Localization.L.Growth_Status_SignIn;
        Announce();
    }

    /// <summary>
    /// Builds a new client for each operation. The access token is fetched through a delegate on
    /// each request, so a session renewed between calls is picked up.
    /// </summary>
    private GrowthClient Client(Guid actor, Uri server) =>
        _clientFactory(server, async () => (await _services.CurrentSessionAsync()).AccessToken);

    /// <summary>
    /// Packs the Include flags and RecoverPendingAutomatically into a bit mask. For example,
    /// catalogue plus history gives 1 | 8 = 9, so changing any flag makes the mask differ from the
    /// one saved in _readMark and forces a reread.
    /// </summary>
    private int ReadShape => (IncludeCatalog ? 1 : 0) | (IncludeInventory ? 2 : 0) | (IncludeEvents ? 4 : 0) |
                             (IncludeHistory ? 8 : 0) | (IncludeLedger ? 16 : 0) |
                             (IncludeLeaderboard ? 32 : 0) | (IncludeMoments ? 64 : 0) | (IncludeSocialMoments ? 128 : 0) |
                             (RecoverPendingAutomatically ? 256 : 0) | (IncludeInvites ? 512 : 0);

    public Task RefreshAsync()
    {
        // The recovery attempt counter restarts only once the retry delay has passed and no
        // recovery is running in the current epoch. A recovery already in progress keeps its
        // count.
        if (_clock.GetUtcNow() >= _retryNotBefore && _recoveringEpoch != _epoch) _recoveryAttempts = 0;
        return RefreshCoreAsync();
    }

    private async Task RefreshCoreAsync()
    {
        // When the screen is hidden, only the session token is renewed and identity fields are
        // refreshed, with no data reads. A failed renewal is swallowed and shows the sign-in
        // prompt. Visibility is checked again after the await because it may have changed
        // meanwhile.
        if (!_visible)
        {
            bool refreshed = false;
            try
            {
                var session = await _services.CurrentSessionAsync().ConfigureAwait(false);
                refreshed = await session.RefreshAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException) { }
            if (!_visible) return;
            (_actor, _server, _loginExpired) = (_services.Player?.PlayerId, _services.Server, _services.LoginExpired);
            _error = refreshed && IsAuthenticated ? string.Empty : L.Growth_Status_SignIn;
            _status = string.Empty;
            return;
        }
        var epoch = _epoch;
        // Fresh is checked before any other work, so a repeated call on an up-to-date screen costs
        // nothing.
        if (Fresh()) return;
        if (!IsAuthenticated)
        {
            Reset();
            return;
        }

        // Returns silently when identity is incomplete or another operation holds _busy. Callers
        // use RequestRefresh to queue a later pass instead.
        if (_actor is not { } actor || _server is not { } server || _busy) return;
        // A pending command takes priority: DispatchAsync resends it and then refreshes itself
        // after applying the receipt.
        if (_pending is { } pending)
        {
            await DispatchAsync(pending, true).ConfigureAwait(false);
            return;
        }
        var token = _lifetime!.Token;
        _busy = true;
        // The open mission quote and its policy are captured before the read so they can be kept
        // if the new snapshot reports the same events policy.
        var pendingMission = MissionCompletion;
        var pendingMissionPolicy = _eventsPolicy;
        Raise(nameof(CanAct));
        try
        {
            using var client = Client(actor, server);
            // Stored in _platform before the read, so Fresh and the load-more guards see this
            // session. The signal value and shape are taken at the same moment.
            _platform = await client.PlatformSessionAsync(token).ConfigureAwait(false);
            var readSignal = _platform.GrowthSignals;
            var readShape = ReadShape;
            if (_pending is { } retryableCommand) await DispatchAsync(retryableCommand, true).ConfigureAwait(false);
            // The second argument is true only when no history cursor exists yet, which asks for a
            // first page. Later pages come through LoadMoreHistoryAsync.
            var read = await client.EconomyAsync(new(), _historyCursor is null, token, pageSize: 30).ConfigureAwait(false);
            // Drops the whole read if the screen was reset or the player changed during the await,
            // so one player's data never lands on another's screen.
            if (epoch != _epoch || actor != _actor) return;
            Snapshot = read;
            Catalog = IncludeCatalog ? read.Catalog : null;
            _historyCursor = IncludeHistory ? read.History?.Next : null;
            Inventory = IncludeInventory ? read.Inventory ?? [] : [];
            if (IncludeEvents)
            {
                Events = read.Events?.Quests ?? [];
                // A quote survives only under an unlocked audited or enforced attestation. If the
                // policy version matches the captured one, both are kept; otherwise the quote is
                // dropped and the new version adopted. Any other attestation clears both.
                if (read.Events is { Attestation.Mode: "audited" or "enforced", Attestation.Locked: false } attested)
                {
                    MissionCompletion = pendingMissionPolicy == attested.PolicyVersion ? pendingMission : null;
                    _eventsPolicy = pendingMissionPolicy == attested.PolicyVersion ? pendingMissionPolicy : attested.PolicyVersion;
                }
                else (MissionCompletion, _eventsPolicy) = (null, null);
            }
            // The confirmed appearance is exposed only while the server enables profile
            // appearance; otherwise it is null.
            ConfirmedAppearance = Snapshot?.Capabilities.ProfileAppearanceEnabled == true ? Profile?.Appearance : null;
            // Prefers a paged item list, falls back to the recent list, and then to empty.
            History = IncludeHistory ? read.History?.Items ?? read.History?.Recent ?? [] : [];
            // Without the match-history capability, both history and ledger lists and cursors are
            // emptied.
            if ((IncludeHistory || IncludeLedger) && !_platform.MatchHistory)
            {
                _historyCursor = null;
                _ledgerCursor = null;
                History = [];
                Ledger = [];
            }
            if (IncludeMoments)
            {
                var moments = await client.MomentsAsync(token: token).ConfigureAwait(false);
                if (epoch != _epoch || actor != _actor) return;
                Moments = moments.Items;
                _momentsCursor = moments.Next;
            }
            if (IncludeSocialMoments)
            {
                // Comments are cleared only when no social moments are loaded yet, so an existing
                // list keeps its comments across refreshes.
                if (SocialMoments.Count == 0) MomentComments = [];
                await LoadSocialMomentsAsync(client, epoch, token).ConfigureAwait(false);
            }
            if (IncludeLeaderboard)
            {
                var board = await client.LeaderboardAsync(token).ConfigureAwait(false);
                if (epoch != _epoch || actor != _actor) return;
                Leaderboard = board;
            }
            if (IncludeInvites)
            {
                var invites = await client.InvitesAsync(cancellationToken: token).ConfigureAwait(false);
                if (epoch != _epoch || actor != _actor) return;
                Invites = invites;
            }
            ClearLedgerIfUnavailable();
            // Subscribes to live signals for the chosen capabilities. The read is stamped as fresh
            // only when listening succeeds; otherwise _readMark is cleared so the next
            // RefreshAsync reads again.
            if (_platform.Listen(actor, (PlatformCapabilities.GrowthEvents, IncludeEvents), (PlatformCapabilities.Inventory, IncludeInventory),
                (PlatformCapabilities.Economy, IncludeCatalog), (PlatformCapabilities.Ledger, IncludeLedger), (PlatformCapabilities.MatchHistory, IncludeHistory), (PlatformCapabilities.Leaderboards, IncludeLeaderboard), (PlatformCapabilities.Moments, IncludeMoments),
                (PlatformCapabilities.Friends, IncludeInvites)))
            {
                _readMark = (_platform, readSignal, readShape, Environment.TickCount64);
                MarkRead();
            }
            else _readMark = default;
            // A snapshot whose capabilities say the service is unavailable shows a disabled
            // message instead of an empty error.
            _error = Snapshot?.Capabilities.Available == false ? Alsatix.Localization.L.Growth_Service_Disabled : string.Empty;
            _refreshAgain = false;
            ClearRecovery();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { _refreshAgain = false; }
        catch (Exception ex) when (AlsatixError.IsTransient(ex))
        {
            // A transient failure records any server Retry-After as the earliest retry time and
            // shows the error only if still in the same epoch.
            Schedule(ex);
            if (epoch == _epoch) _error = OnlineText.Error(ex);
        }
        catch (Exception ex) when (epoch != _epoch) { _refreshAgain = false; }
        catch (Exception ex) { _refreshAgain = false; _error = OnlineText.Error(ex); }
        finally
        {
            // A change of epoch during the read forces another pass. Only a run that is still
            // current releases _busy and starts the queued refresh; a stale run leaves both to the
            // newer epoch.
            _refreshAgain |= epoch != _epoch;
            if (epoch == _epoch)
            {
                _busy = false;
                Announce();
                if (_refreshAgain)
                {
                    RequestRefresh();
                    _refreshAgain = false;
                }
            }
        }
    }

    /// <summary>
    /// The name is normalised before sending. Gender and its visibility are sent only when their
    /// capabilities are enabled and are nulled otherwise. The profile version travels with the
    /// command.
    /// </summary>
    public Task UpdateProfileAsync(string? displayName, string? avatarId, string? countryCode = null,
        string? bio = null, long? confirmedNameChangeDiamonds = null, string? gender = null,
        bool? showGender = null) => DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.UpdateProfile, null, Profile?.Version,
            ProfileNameRules.Normalize(displayName), avatarId, null, countryCode, bio,
            null, confirmedNameChangeDiamonds,
            (Snapshot?.Capabilities.ProfileGenderEnabled == true ? gender : null),
            (Snapshot?.Capabilities.ProfileGenderVisibilityEnabled == true ? showGender : null)));

    /// <summary>Gender may be changed without touching the user's first or display name.</summary>
    public Task SetGenderAsync(string? gender, bool showGender) => !ProfileGender.IsSelected(gender) ||
        Snapshot?.Capabilities.ProfileGenderVisibilityEnabled != true ? Task.CompletedTask :
        DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.UpdateProfile, null, Profile?.Version,
            null, null, null, null, null, null, null, gender, showGender));

    /// <summary>
    /// The catalogue's policy version travels with the purchase; it is null when no catalogue is
    /// loaded.
    /// </summary>
    public Task BuyAsync(string productId) => DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.Purchase, productId,
        null, null, null, Catalog?.PolicyVersion));

    public Task RedeemFragmentsAsync(string productId) => DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.RedeemFragments,
        productId, null, null, null, Catalog?.PolicyVersion));

    public Task UpgradeCosmeticAsync(string id) => DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.UpgradeCosmetic,
        id, null, null, null, Catalog?.PolicyVersion));

    public Task UnequipAsync(string itemId) => DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.Unequip, itemId));

    /// <summary>
    /// Proceeds only for the quote currently on offer, while an events policy is set, and sends the
    /// quote id with that policy.
    /// </summary>
    public Task CompleteMissionsAsync(DailyMissionCompletion? quote) =>
        quote is null || quote != MissionCompletion || _eventsPolicy is null ? Task.CompletedTask :
        DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.CompleteMissions, quote!.QuoteId, null,
            null, null, _eventsPolicy));

    public Task EquipAsync(string itemId) => DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.Equip, itemId));

    public Task ClaimInviteAsync(Guid friend) => DispatchAsync(new(Guid.NewGuid(), GrowthCommandKind.ClaimInvite,
        friend.ToString()));

    /// <summary>
    /// Does nothing unless the server enables profile appearance. The caller supplies the expected
    /// version.
    /// </summary>
    public Task SaveAppearanceAsync(ProfileAppearance appearance, long expectedVersion) =>
        Snapshot?.Capabilities.ProfileAppearanceEnabled != true ? Task.CompletedTask :
        DispatchAsync(new(Guid.NewGuid(),
            GrowthCommandKind.SaveProfileAppearance, null, expectedVersion, null, null, null, null, null, appearance));

    public Task ClaimAsync(string rewardId)
    {
        // The reward kind is chosen by lookup. An id equal to today's daily reward id gives
        // ClaimDailyReward and sends no target id; an id found in LevelRewards gives ClaimLevel;
        // anything else is treated as a quest claim.
        var kind = rewardId == Snapshot?.DailyReward.Id ? GrowthCommandKind.ClaimDailyReward :
            LevelRewards.Any(r => r.Id == rewardId) ? GrowthCommandKind.ClaimLevel : GrowthCommandKind.ClaimQuest;
        // When command recovery is enabled, a daily claim also carries the server time as a
        // round-trip "O" string at a fixed three-hour offset. That non-null value makes
        // RequiresPolicyAdmission demand an integrity check.
        return DispatchAsync(new(Guid.NewGuid(), kind, kind == GrowthCommandKind.ClaimDailyReward ? null : rewardId,
            null, null, null, null, null, null, null, null, null, null,
            kind == GrowthCommandKind.ClaimDailyReward && Snapshot?.Capabilities.CommandRecoveryEnabled == true
                ? Snapshot.ServerTime.ToOffset(TimeSpan.FromHours(3)).ToString("O", System.Globalization.CultureInfo.InvariantCulture) : null));
    }

    public Task LoadMoreHistoryAsync() => LoadMoreAsync(true);

    public Task LoadMoreLedgerAsync() => LoadMoreAsync(false);

    private async Task LoadMoreAsync(bool history)
    {
        // Paging requires a visible, idle, signed-in screen with a listening platform session, the
        // section included and supported, and a cursor to continue from. A null cursor means the
        // last page was reached.
        if (!_visible || _busy || !IsAuthenticated || _actor is not { } actor || _server is not { } server || _platform is not { IsListening: true } platform ||
            (history && (!IncludeHistory || !platform.MatchHistory || _historyCursor is null)) ||
            (!history && (!IncludeLedger || !platform.Ledger || _ledgerCursor is null))) return;
        var epoch = _epoch;
        var token = _lifetime!.Token;
        _busy = true;
        _error = string.Empty;
        Announce();
        try
        {
            using var client = Client(actor, server);
            if (history)
            {
                var page = await client.HistoryAsync(_historyCursor!, token).ConfigureAwait(false);
                if (epoch != _epoch) return;
                // Appends the page and removes duplicates by match id. DistinctBy keeps the first
                // occurrence, so an entry already shown wins over a repeated one in the new page.
                History = [.. History.Concat(page.Items).DistinctBy(entry => entry.MatchId)];
                _historyCursor = page.Next;
            }
            else
            {
                var page = await client.LedgerAsync(_ledgerCursor!.Value, token).ConfigureAwait(false);
                if (epoch != _epoch) return;
                // The ledger dedupes by sequence number in the same way, so overlapping pages do
                // not double any entries.
                Ledger = [.. Ledger.Concat(page.Items).DistinctBy(entry => entry.Sequence)];
                _ledgerCursor = page.Next;
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex) { if (epoch == _epoch) _error = OnlineText.Error(ex); }
        finally { if (epoch == _epoch) { _busy = false; Announce(); } }
    }

    /// <summary>
    /// Resends the stored command object unchanged, so its request id and any attached ad proof are
    /// reused.
    /// </summary>
    public Task RetryPendingAsync() => _pending is not { } command ? Task.CompletedTask : DispatchAsync(command, true);

    private async Task DispatchAsync(GrowthCommand command, bool retry = false)
    {
        // One command at a time. A new command is refused while another is pending unless this
        // call is a retry of it.
        if (_busy || !CanAct || _actor is not { } actor || _server is not { } server || (!retry && _pending is not null)) return;
        var epoch = _epoch;
        _busy = true;
        _error = string.Empty;
        // Stored as pending before any network call, so a failure leaves it available to
        // RetryPendingAsync and the next refresh.
        _pending = command;
        Announce();
        AdWatch? watch = null;
        bool refresh = false, resend = false;
        try
        {
            using var client = Client(actor, server);
            // Level, quest and invite claims, and daily claims that carry a reward day, first pass
            // an integrity check when recovery is enabled.
            if (RequiresPolicyAdmission(command) && Snapshot?.Capabilities.CommandRecoveryEnabled == true)
                _ = await client.IntegrityAdmissionAsync(_lifetime!.Token).ConfigureAwait(false);
            if (RequiresAdmission(command))
            {
                var policy = Snapshot?.Capabilities.AdmissionPolicyVersion;
                // Purchases and invite rewards need an admission policy from the snapshot; without
                // one the command fails as ineligible before anything is sent.
                if (policy is null) throw new AlsatixRequestException(GrowthOutcome.Ineligible, "admission-missing");
                watch = await client.AdmitAsync(command.Kind == GrowthCommandKind.ClaimInvite ? GrowthActivity.InviteReward : GrowthActivity.Purchase,
                    policy, _lifetime!.Token).ConfigureAwait(false);
                // The admission proof is attached and the pending copy replaced, so a retry sends
                // the same proof rather than admitting again.
                command = command with { Ad = watch.Proof };
                _pending = command;
            }
            else if (command.Kind == GrowthCommandKind.ClaimDailyReward)
            {
                _ = await client.IntegrityAdmissionAsync(_lifetime!.Token).ConfigureAwait(false);
                // The daily ad is admitted only when the snapshot says it is available right now;
                // otherwise the daily claim goes out without a proof.
                if (Snapshot?.DailyReward.Ad?.AvailableNow == true)
                {
                    watch = await client.AdmitAsync(GrowthActivity.DailyAdReward, Snapshot.DailyReward.Ad.PolicyVersion,
                        _lifetime!.Token).ConfigureAwait(false);
                    command = command with { Ad = watch.Proof };
                    _pending = command;
                }
            }
            var result = await client.SendAsync(command, _lifetime!.Token).ConfigureAwait(false);
            // A stale epoch keeps the command pending, and the result is ignored.
            if (epoch != _epoch) return;
            _pending = null;
            // A receipt that was fully applied ends here. Otherwise a full refresh reloads the
            // state the command changed.
            if (await ApplyReceiptAsync(result, command, actor, server, epoch, retry).ConfigureAwait(false)) return;
            refresh = true;
        }
        catch (Exception ex) when (watch is not null && ex is not OperationCanceledException &&
                                   ex is not AlsatixRequestException { Outcome: GrowthOutcome.Conflict })
        {
            require(_lifetime!.Token).Cancel();
            try { await watch.DiscardAsync().ConfigureAwait(false); } catch (Exception discard) { Debug.WriteLine(discard); }
            if (epoch == _epoch) _error = PresentationError(ex);
        }
        catch (Exception ex) when (watch is not null)
        {
            // A conflict is taken to mean the reward was already credited, so the admission proof
            // is consumed for the current scope rather than discarded. Every other case discards
            // it.
            var credited = ex is AlsatixRequestException conflict && conflict.Outcome == GrowthOutcome.Conflict;
            if (!credited) require(_lifetime!.Token).Cancel();
            try
            {
                if (credited) await watch.ConsumeForCurrentScopeAsync().ConfigureAwait(false);
                else await watch.DiscardAsync().ConfigureAwait(false);
            }
            catch (Exception discard) { Debug.WriteLine(discard); }
            // Replaced and conflict outcomes show no error text; other failures do.
            if (epoch == _epoch && !(ex is AlsatixRequestException recoverable &&
                                     recoverable.Outcome is GrowthOutcome.Replaced
                                         or GrowthOutcome.Conflict))
                _error = OnlineText.Error(ex);
        }
        catch (Exception ex) when (ex is AlsatixRequestException replaced && replaced.Outcome == GrowthOutcome.Replaced)
        {
            if (epoch == _epoch) NoteStandalonePowerPlayDeferral();
            resend = true;
        }
        catch (Exception ex) when (AlsatixError.IsTransient(ex))
        {
            // Transient send failures keep the command pending and move the earliest retry time to
            // any server Retry-After.
            Schedule(ex);
            if (epoch == _epoch) _error = OnlineText.Error(ex);
        }
        catch (Exception ex) { if (epoch == _epoch) _error = OnlineText.Error(ex); }
        finally { if (epoch == _epoch) { _busy = false; Announce(); } }
        if (refresh) await RefreshAsync().ConfigureAwait(false);
        if (resend) await DispatchAsync(command, true).ConfigureAwait(false);
    }

    /// <summary>
    /// Known server error codes map to their own messages first. Any other code, or null, falls
    /// back to the message for the outcome.
    /// </summary>
    private static string Message(GrowthOutcome outcome, string? code) => code switch
    {
        "device-claimed" => L.Growth_Error_DeviceClaimed,
        "device-integrity-failed" => L.Growth_Error_Integrity,
        "gift-credit-locked" => L.Growth_Error_GiftLocked,
        "gift-credits-frozen" => L.Growth_Error_GiftsFrozen,
        KnownErrorCodes.GiftDeviceRefused => L.Invite_Error_DeviceRefused,
        KnownErrorCodes.GiftMonthlyLimit => L.Invite_Error_MonthlyLimit,
        KnownErrorCodes.ContentRejected => L.Safety_ContentRejected,
        _ => Message(outcome)
    };

    /// <summary>
    /// Each outcome with its own text maps to it; any other outcome shows the generic failure
    /// message.
    /// </summary>
    private static string Message(GrowthOutcome outcome) => outcome switch
    {
        GrowthOutcome.Insufficient => L.Growth_Error_Insufficient,
        GrowthOutcome.Ineligible => L.Growth_Error_NotEligible,
        GrowthOutcome.NotOwned => L.Growth_Error_NotOwned,
        GrowthOutcome.Version => L.Growth_Error_Version,
        GrowthOutcome.AdScope => L.Growth_Error_Mode,
        GrowthOutcome.Conflict => L.Growth_Error_Conflict,
        _ => L.Growth_Error_Failed
    };

    /// <summary>
    /// Raises change notifications for every bound property in one sweep, because methods write
    /// backing fields directly instead of through setters. It then refreshes the summary.
    /// </summary>
    private void Announce()
    {
        foreach (var property in new[] { nameof(Snapshot), nameof(Catalog), nameof(History), nameof(Ledger), nameof(Inventory), nameof(Events),
                 nameof(MissionCompletion), nameof(Moments), nameof(SocialMoments), nameof(MomentComments), nameof(HasMoreSocialMoments), nameof(MomentPost), nameof(HasPendingMoment), nameof(LiveLeaderboard),
            nameof(Leaderboard), nameof(Invites), nameof(LevelRewards), nameof(Profile), nameof(AdPresenter),
            nameof(IsAuthenticated), nameof(CanAct), nameof(Error), nameof(Status), nameof(HasMoreHistory),
            nameof(HasMoreLedger), nameof(HasMoreMoments), nameof(PendingCommandExpired), nameof(ConfirmedAppearance) })
            Raise(property);
        RefreshSummary();
    }

    public bool IsAcceptingInvite => _acceptingInvite;

    public async Task<bool> AcceptInviteCodeAsync(string? code)
    {
        // Trims and upper-cases the code for validation, and formatting is stripped only after the
        // code is accepted.
        var normalized = (code ?? string.Empty).Trim().ToUpperInvariant();
        // A second acceptance is refused once any invite outcome has been recorded, and while any
        // other operation is running.
        if (_busy || _acceptingInvite || !IsAuthenticated || !CanAct || InviteAccepted ||
            !OnlineText.IsInviteCode(normalized) || _actor is not { } actor || _server is not { } server)
            return false;
        normalized = OnlineText.RemoveFormatting(normalized);
        var epoch = _epoch;
        var token = _lifetime!.Token;
        _acceptingInvite = true;
        Announce();
        try
        {
            using var client = Client(actor, server);
            var result = await client.AcceptInviteAsync(normalized, token).ConfigureAwait(false);
            if (epoch != _epoch) return false;
            // Every answered outcome, including refusals, marks the invite as handled. The list is
            // nulled so stale invite data is not shown.
            InviteAccepted = true;
            _status = result.Outcome switch
            {
                InviteOutcome.Accepted => Alsatix.Localization.L.Invite_Status_Accepted,
                InviteOutcome.AlreadyAccepted => Alsatix.Localization.L.Invite_Status_AlreadyAccepted,
                InviteOutcome.SelfInvite => Alsatix.Localization.L.Invite_Status_Self,
                InviteOutcome.Unavailable => Alsatix.Localization.L.Invite_Status_Unavailable,
                InviteOutcome.Forbidden => Alsatix.Localization.L.Invite_Status_Forbidden,
                InviteOutcome.IpLimited => Alsatix.Localization.L.Invite_Status_IpSharing,
                InviteOutcome.DeviceLimited => Alsatix.Localization.L.Invite_Status_Device,
                InviteOutcome.RewardRejected => Alsatix.Localization.L.Invite_Status_Rejected,
                _ => Alsatix.Localization.L.Invite_Status_RateLimited,
            };
            Invites = null;
            return true;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex) when (ex is AlsatixRequestException conflict && conflict.Outcome == GrowthOutcome.Conflict)
        {
            InviteAccepted = true;
            _status = Alsatix.Localization.L.Invite_Status_RequestChanged;
            Invites = null;
        }
        catch (Exception ex) { if (epoch == _epoch) _status = OnlineText.Error(ex); }
        finally { if (epoch == _epoch) { _acceptingInvite = false; Announce(); } }
        return false;
    }

    /// <summary>
    /// Sets the status, raises AnnouncementRequested with it, and then notifies bindings.
    /// </summary>
    private void Announce(string value)
    {
        _status = value;
        AnnouncementRequested?.Invoke(value);
        Announce();
    }

    public async Task LoadMoreMomentsAsync()
    {
        // Paging stops when HasMoreMoments is false, which is also the guard against a missing
        // cursor.
        if (!_visible || _busy || !IsAuthenticated || _actor is not { } actor || _server is not { } server || !HasMoreMoments) return;
        var epoch = _epoch;
        var token = _lifetime!.Token;
        _busy = true;
        _error = string.Empty;
        Announce();
        try
        {
            using var client = Client(actor, server);
            var page = await client.MomentsAsync(_momentsCursor, token);
            if (!IsCurrent(epoch)) return;
            // Merged and deduplicated by moment id, keeping the copy already shown.
            Moments = [.. Moments.Concat(page.Items).DistinctBy(moment => moment.Id)];
            _momentsCursor = page.Next;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex) { if (IsCurrent(epoch)) _error = OnlineText.Error(ex); }
        finally { if (IsCurrent(epoch)) { _busy = false; Announce(); } }
    }

    public bool RecoverPendingAutomatically { get; set; }

    private void ClearRecovery()
    {
        _recoveryRequest = null;
        _recoveryAttempts = 0;
        _recoveringEpoch = null;
    }

    /// <summary>
    /// The retry time only ever moves later. For example, with a limit at 10:00:30, a new 10-second
    /// delay computed at 10:00:15 gives 10:00:25 and is ignored.
    /// </summary>
    private void DelayRetry(TimeSpan delay)
    {
        var notBefore = RetryAt(delay);
        if (notBefore > _retryNotBefore) _retryNotBefore = notBefore;
    }

    private DateTimeOffset RetryAt(TimeSpan delay)
    {
        var now = _clock.GetUtcNow();
        // Saturates at DateTimeOffset.MaxValue instead of overflowing when the delay is larger
        // than the time left before the maximum.
        return delay >= DateTimeOffset.MaxValue - now ? DateTimeOffset.MaxValue : now + delay;
    }

    private void Schedule(Exception error)
    {
        // Only a growth request error that carries a Retry-After value delays retries; other
        // errors leave the limit unchanged.
        if (error is GrowthRequestException { RetryAfter: { } retryAfter }) DelayRetry(retryAfter);
    }

    private static bool RequiresPolicyAdmission(GrowthCommand command) =>
        command.Kind is GrowthCommandKind.ClaimLevel or GrowthCommandKind.ClaimQuest or GrowthCommandKind.ClaimInvite ||
        (command.Kind == GrowthCommandKind.ClaimDailyReward && command.ExpectedRewardDay is not null);

    public void RequestRefresh()
    {
        if (!_visible || !IsAuthenticated) return;
        // The flag is set even when nothing is scheduled, so a refresh already running repeats
        // itself when it finishes.
        _refreshAgain = true;
        // At most one delayed refresh is scheduled per epoch. The version counter distinguishes
        // successive schedules.
        if (_busy || _refreshScheduledEpoch == _epoch) return;
        var epoch = _epoch;
        var version = ++_refreshScheduleVersion;
        _refreshScheduledEpoch = epoch;
        // Waits until the read limit, clamped between 350 ms and one day. A limit 2 s ahead gives
        // 2 s; a past limit gives 350 ms.
        var delay = _readNotBefore - _clock.GetUtcNow();
        if (delay < TimeSpan.FromMilliseconds(350)) delay = TimeSpan.FromMilliseconds(350);
        if (delay > TimeSpan.FromDays(1)) delay = TimeSpan.FromDays(1);
        _ = RefreshLaterAsync(epoch, version, delay, _lifetime!.Token);
    }

    public bool IncludeSocialMoments { get; set; }

    public long? MomentPost { get; set; }

    public bool HasPendingMoment => _pendingMoment is not null;

    private void ClearSocialMoments()
    {
        SocialMoments = [];
        MomentComments = [];
        _socialMomentCursor = null;
        // Pending image bytes are zeroed before the reference is dropped.
        if (_pendingMoment?.Image is { } pendingImage) Array.Clear(pendingImage);
        _pendingMoment = null;
    }

    private async Task LoadSocialMomentsAsync(GrowthClient client, long epoch, CancellationToken token, bool more = false)
    {
        // The first page is anchored on the opened post, and later pages continue from the cursor.
        var page = await client.SocialMomentsAsync(more ? _socialMomentCursor : MomentPost, token: token).ConfigureAwait(false);
        if (!IsCurrent(epoch)) return;
        // The opened post is released once it appears in a page, so later first-page loads are no
        // longer anchored to it.
        if (MomentPost is { } opened && page.Items.Any(m => m.Post == opened)) MomentPost = null;
        if (!more) SocialMoments = [];
        SocialMoments = [.. SocialMoments.Concat(page.Items).DistinctBy(m => m.Post)];
        _socialMomentCursor = page.Next;
    }

    public async Task MoreSocialMomentsAsync()
    {
        // Reuses the shared _busy flag, and is refused while HasMoreSocialMoments is false.
        if (!CanAct || !HasMoreSocialMoments || _actor is not { } actor || _server is not { } server) return;
        var epoch = _epoch;
        _busy = true;
        Announce();
        try
        {
            using var client = Client(actor, server);
            await LoadSocialMomentsAsync(client, epoch, _lifetime!.Token, true);
        }
        catch (Exception ex) { if (IsCurrent(epoch)) _error = OnlineText.Error(ex); }
        finally { if (IsCurrent(epoch)) { _busy = false; Announce(); } }
    }

    public async Task<byte[]?> MomentImageAsync(long post)
    {
        if (!_visible || !IsAuthenticated || _actor is not { } actor || _server is not { } server) return null;
        var epoch = _epoch;
        try
        {
            using var client = Client(actor, server);
            var bytes = await client.MomentImageAsync(post, _lifetime!.Token);
            // Image bytes that arrive after a reset are zeroed and discarded, and null is
            // returned.
            if (IsCurrent(epoch)) return bytes;
            Array.Clear(bytes);
        }
        catch (Exception ex) { if (IsCurrent(epoch)) { _error = OnlineText.Error(ex); Announce(); } }
        return null;
    }

    public Task<bool> RetryMomentAsync() => _pendingMoment is not { } command ? Task.FromResult(false) : SendMomentAsync(command, true);

    public async Task<bool> SendMomentAsync(MomentCommand command, bool retry = false)
    {
        // Only one moment may be pending; only a retry may replace it.
        if (!CanAct || (!retry && HasPendingMoment) || _actor is not { } actor || _server is not { } server) return false;
        var epoch = _epoch;
        _busy = true;
        _error = string.Empty;
        _pendingMoment = command;
        Announce();
        var success = false;
        try
        {
            using var client = Client(actor, server);
            var result = await client.MomentAsync(command, _lifetime!.Token);
            if (!IsCurrent(epoch)) return false;
            // A receipt for a different request id is treated as unconfirmed. The moment stays
            // pending, so RetryMomentAsync resends the same request.
            if (result.RequestId != command.RequestId)
                throw UserFacingError.Mark(new HttpRequestException(L.Growth_Moments_Unconfirmed));
            // A busy server keeps the moment pending and shows the busy message.
            if (result.Outcome == MomentCommand.Busy)
            {
                _error = L.Growth_Moments_Busy;
                return false;
            }
            _pendingMoment = null;
            success = result.Success;
            // Once the server has answered, the image bytes are zeroed because the command is no
            // longer kept.
            if (command.Image is { } image) Array.Clear(image);
            // A pending review takes precedence over success. A failed moment maps its outcome to
            // specific text, with generic failure as the fallback.
            _status = result.PendingReview
                ? L.Safety_ImagePending
                : result.Success ? L.Growth_Status_Confirmed : result.Outcome switch
                {
                    MomentCommand.Rejected => L.Safety_ContentRejected,
                    MomentCommand.Limit => L.Growth_Moments_Limit,
                    MomentCommand.ImageRejected => L.Growth_Moments_ImageRejected,
                    MomentCommand.NotFound => L.Growth_Moments_NotFound,
                    MomentCommand.Forbidden => L.Growth_Moments_Forbidden,
                    _ => L.Growth_Moments_Failed,
                };
            AnnouncementRequested?.Invoke(_status);
        }
        catch (Exception ex) { if (IsCurrent(epoch)) _error = L.Growth_Moments_RetrySame(OnlineText.Error(ex)); }
        finally { if (IsCurrent(epoch)) { _busy = false; Announce(); } }
        // A refresh follows only when the moment is settled, so a still-pending moment leaves the
        // screen unchanged.
        if (IsCurrent(epoch) && !HasPendingMoment) await RefreshCoreAsync();
        return success;
    }
}
