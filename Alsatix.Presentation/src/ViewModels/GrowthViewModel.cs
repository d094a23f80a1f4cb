/*
 * Runs the player growth screen and its rewarded-ad flow. EnterAsync subscribes to service and
 * identity events, then loads a new snapshot or reuses the one it has, then starts platform
 * reading. Leave bumps _epoch and cancels _lifetime, so async work that captured an older epoch
 * stops writing state. Ad state changes go through UpdateAdState, which arms retry and
 * hourly-window timers, starts a single ad preparation and raises the ad properties. An
 * interrupted attempt is recovered under a per-server, per-actor semaphore, and the server's
 * attempt ledger decides whether the reward is credited.
 */
using System.Collections.Concurrent;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
namespace Alsatix.Presentation.ViewModels;

public sealed partial class GrowthViewModel : ObservableViewModel
{
    /// <summary>
    /// Keyed by the server's absolute URI and the actor's dashed Guid, with one slot created on
    /// first use. Because the method is static, recoveries for the same account on the same server
    /// run one at a time even across view model instances.
    /// </summary>
    private static SemaphoreSlim AdGate(Uri server, Guid actor) => AdGates.GetOrAdd(server.AbsoluteUri+"|"+actor.ToString("D"), _ => new(1,1));
    private readonly IRewardedAdAttemptStore _adAttemptStore;
    private RewardedAdAttempt? _adAttempt;
    /// <summary>
    /// CanWatchAd requires this flag, and DiscardAdPreparation clears it, so an attempt must be
    /// loaded again before another ad can be watched.
    /// </summary>
    private bool _adAttemptLoaded;
    /// <summary>
    /// Holds the epoch in which recovery was last started, so BeginAdRecovery starts at most one
    /// recovery per visit.
    /// </summary>
    private long? _adRecoveryEpoch;
    private long? _adGateWaitEpoch;
    private DateTimeOffset _adRecoveryNotBefore;
    private bool _adBusy;
    private DateTimeOffset? _adWindowRefreshAt;
    /// <summary>
    /// The earliest time a new ad may be watched. ScheduleAdRetry only moves it later, and while it
    /// lies in the future AdMessage shows a countdown.
    /// </summary>
    private DateTimeOffset _adRetryAt;
    private int _adFailures;
    /// <summary>
    /// Bumped on every schedule or reset, so retry timers armed earlier see a mismatch and skip
    /// their update.
    /// </summary>
    private long _adRetryVersion;
    /// <summary>
    /// Together with _adRetryTimerVersion, records which epoch and version already have a running
    /// retry timer, so repeated UpdateAdState calls do not start duplicates.
    /// </summary>
    private long? _adRetryTimerEpoch;
    private long _adRetryTimerVersion;
    private long _adStatusReadVersion;
    private DateTimeOffset _adStatusRetryAt;
    /// <summary>
    /// When true, AdOffered and CanWatchAd treat ads as available without a confirmed status, but
    /// UpdateAdState will not prepare an ad.
    /// </summary>
    private bool _adStatusUnconfirmed;
    private bool _adPrepareAttempted;
    private Task<bool>? _adPreparation;
    private readonly IOnlineServices _services;
    private readonly IGrowthCommandStore _store;
    private readonly Action<Action> _dispatch;
    private readonly Func<Uri, Func<Task<string>>, GrowthClient> _clientFactory;
    private bool _visible;
    private bool _busy;
    private bool _loginExpired;
    /// <summary>
    /// Incremented on every Leave. Async methods capture it and compare after each await, so they
    /// drop work from a visit that has ended.
    /// </summary>
    private long _epoch;
    private Guid? _actor;
    private Uri? _server;
    private CancellationTokenSource? _lifetime;
    private PlatformSession? _platform;
    private Action? _growthChanged;
    private Action<Guid>? _identityChanged;
    private bool _refreshAgain;
    private GrowthCommand? _pending;
    private string? _historyCursor;
    private long? _ledgerCursor;
    private string? _eventsPolicy;
    private long? _momentsCursor;
    private (PlatformSession?, long, int, long) _readMark;
    private bool _acceptingInvite;
    private readonly TimeProvider _clock;
    private DateTimeOffset _retryNotBefore;
    private Guid? _recoveryRequest;
    private int _recoveryAttempts;
    private long? _recoveringEpoch;
    private DateTimeOffset _readNotBefore;
    private long? _refreshScheduledEpoch;
    private long _refreshScheduleVersion;
    private long? _socialMomentCursor;
    private MomentCommand? _pendingMoment;
    /// <summary>
    /// Every dependency except services has a default: the system clock, in-memory stores, inline
    /// dispatch and a plain GrowthClient. Tests can inject any of them.
    /// </summary>
    public GrowthViewModel(IOnlineServices services, IGrowthCommandStore? store = null, Action<Action>? dispatch = null,
        Func<Uri, Func<Task<string>>, GrowthClient>? clientFactory = null, TimeProvider? timeProvider = null,
        IRewardedAdAttemptStore? adAttemptStore = null)
    {
        _clock = timeProvider ?? TimeProvider.System;
        _adAttemptStore = adAttemptStore ?? new MemoryRewardedAdAttemptStore();
        _services = services;
        _store = store ?? new MemoryGrowthCommandStore();
        _dispatch = dispatch ?? (action => action());
        _clientFactory = clientFactory ?? ((server, accessToken) => new GrowthClient(server, accessToken));
    }
    public async Task EnterAsync()
    {
        // Calling Leave first keeps a repeated enter from subscribing twice. The epoch is captured
        // after Leave's increment.
        Leave();
        _visible = true;
        _lifetime = new CancellationTokenSource();
        _services.Changed += OnServicesChanged;
        Identities.Changed += OnIdentityChanged;
        var epoch = _epoch;
        try
        {
            await _services.InitializeAsync();
            if (!_visible || epoch != _epoch)
                return;
            // A different player, a different server or an expired login makes any cached state
            // invalid.
            if (_actor != _services.Player?.PlayerId || _server != _services.Server || _services.LoginExpired)
                ResetForAccount();
            var listening = await ConnectPlatformAsync(epoch);
            if (!IsCurrent(epoch))
                return;
            if (!HasCurrentSnapshot())
                await RefreshAsync();
            else
                RaiseAll();
            // Platform reading runs without being awaited, and only when ConnectPlatformAsync
            // reported that it is listening.
            if (listening && IsCurrent(epoch))
                _ = ReadPlatformAsync(epoch, false);
        }
        catch (Exception ex)
        {
            // An error from a visit that has already been superseded is dropped rather than shown.
            if (IsCurrent(epoch))
            {
                _error = OnlineText.Error(ex);
                RaiseAll();
            }
        }
    }
    /// <summary>
    /// Leave does not clear Snapshot or _adAttempt, so the next EnterAsync can reuse them. Only the
    /// visit-scoped flags, subscriptions and timers are reset.
    /// </summary>
    public void Leave()
    {
        _visible = false;
        _epoch++;
        _lifetime?.Cancel();
        DiscardAdPreparation();
        _services.Changed -= OnServicesChanged;
        Identities.Changed -= OnIdentityChanged;
        DetachPlatform();
        _refreshAgain = false;
        ClearScheduledRefresh();
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        _busy = false;
        _adBusy = false;
        _adWindowRefreshAt = null;
    }
    private bool IsCurrent(long epoch)
    {
        // An account or server switch counts as stale even when no new epoch has begun.
        return _visible && epoch == _epoch && _actor == _services.Player?.PlayerId && _server == _services.Server;
    }
    private void DetachPlatform()
    {
        if (_platform is not null)
        {
            // Unsubscribes the exact delegate instances that were stored when attaching, so those
            // fields must always match what was subscribed.
            _platform.GrowthChanged -= _growthChanged;
            _platform.PublicIdentityChanged -= _identityChanged;
        }
        _platform = null;
        _growthChanged = null;
        _identityChanged = null;
    }
    /// <summary>
    /// Runs ApplyServicesChange through _dispatch, which by default calls it inline.
    /// </summary>
    private void OnServicesChanged() => _dispatch(ApplyServicesChange);
    /// <summary>
    /// The ledger is read only after the recovery delay and while the gate is held. A grant the
    /// server has not verified resets the stored attempt without any reward. A verified grant is
    /// saved and then completed with the attempt marked as already recorded.
    /// </summary>
    private async Task RecoverAdAttemptAsync(Uri server,Guid actor,RewardedAdAttempt attempt,long epoch)
    {
        SemaphoreSlim? gate=null;
        var ownsGate=false;
        try
        {
            gate=AdGate(server,actor);
            await gate.WaitAsync();ownsGate=true;
            // Waits until CreatedAt plus RecoveryAfter has passed. The default token means Leave
            // does not cut this wait short.
            var delay=attempt.CreatedAt+RewardedAdAttempt.RecoveryAfter-_clock.GetUtcNow();
            if(delay>TimeSpan.Zero)await AdDelay(delay,default);
            var client=_clientFactory(server,_services.GetAccessTokenAsync);
            var status=await client.RewardedAdStatusAsync();
            // Checked after the network call. Recovery is abandoned if the account changed or if
            // the gate for this key is no longer the one held.
            if(server!=_services.Server||actor!=_services.Player?.PlayerId||AdGates.TryGetValue(server.AbsoluteUri+"|"+actor.ToString("D"),out var current)&&!ReferenceEquals(current,gate))return;
            var remote=status.AttemptLedger.FirstOrDefault(l=>l.AttemptId==attempt.AttemptId);
            if(remote is not{GrantVerified:true})
            {
                TraceAd("ad_grant_not_verified",attempt);
                await _adAttemptStore.ResetAsync(server,actor,attempt,default);
                return;
            }
            // Rebuilds the attempt with the server's ticket and the current time, and saves it
            // before completing, so a crash during completion still leaves a record.
            var recorded=new RewardedAdAttempt(remote.AttemptId,remote.TicketId,attempt.CreatedAt,_clock.GetUtcNow(),true);
            await _adAttemptStore.SaveAsync(server,actor,recorded,default);
            // Animation length is 1100 plus 350 per nugget, with the count clamped to 0..20. For
            // example, 3 nuggets give 2150, and 50 nuggets clamp to 20 and give 8100.
            var animation=1100+350*Math.Max(0,Math.Min(20,remote.GrantedNuggets));
            TraceAd("ad_show_recovered",attempt,("granted_nuggets",remote.GrantedNuggets));
            SoundRequested?.Invoke([new GameSoundStep(GameSound.WalletReward,0)]);
            await CompleteAdRewardAsync(status,new AdPaymentResult(remote.TicketId,connected:true,RewardedAdOutcome.Granted),
                server,actor,animation,epoch,attemptAlreadyRecorded:true);
            if(epoch==_epoch&&_adAttempt?.AttemptId==attempt.AttemptId&&_adBusy)await _adAttemptStore.ResetAsync(server,actor,recorded,default);
            return;
        }
        catch(OperationCanceledException)
        {return;}
        catch(Exception ex)
        {
            TraceAd("ad_recovery_failed",attempt,("failure",ex.GetType().Name),("error",ex.Message));
        }
        finally
        {if(ownsGate)gate!.Release();}
        // Reached only after a logged failure. If this attempt is still current, the UI is
        // unlocked and the next recovery is pushed back by RecoveryAfter.
        if(epoch==_epoch&&_adAttempt?.AttemptId==attempt.AttemptId){_adBusy=false;_adGateWaitEpoch=null;_adRecoveryNotBefore=_clock.GetUtcNow()+RewardedAdAttempt.RecoveryAfter;SetAdMessage(L.Growth_Ads_NeedsNetwork);}
    }
    /// <summary>
    /// Records the stage under the attempt id, together with the ticket id, the elapsed
    /// milliseconds since creation clamped at zero, and any extra fields.
    /// </summary>
    private void TraceAd(string stage, RewardedAdAttempt attempt, params (string,object)[] fields)=>ClientDiagnostics.Record("ad-trace",stage,"iThousandsWilliam.CoreAndEstimation.cs",attempt.AttemptId.ToString("D"),[("ticket_id",attempt.TicketId),("lifecycle_ms",Math.Max(0,(_clock.GetUtcNow()-attempt.CreatedAt).TotalMilliseconds)),..fields]);
    /// <summary>
    /// Checks the presenter every 50 ms while a started attempt remains. NotOpen keeps polling,
    /// Granted claims the reward, and any other outcome clears local ad state and falls back to
    /// recovery.
    /// </summary>
    private async Task PollAdCloseAsync(GrowthClient client, long epoch, CancellationToken token)
    {
        while(true)
        {
            await Task.Delay(50,token);
            if(token.IsCancellationRequested||!_adBusy||_adAttempt is not{ShowStarted:true}||!IsCurrent(client))return;
            switch(await AdPresenter!.ReadAndCloseAsync())
            {
                case RewardedAdOutcome.NotOpen:continue;
                case RewardedAdOutcome.Granted:await ClaimAdRewardAsync(client,epoch,token);return;
                case var o:
                    // After a page change the attempt is kept for recovery rather than cleared.
                    if(epoch!=_epoch){AdAttemptContinuity.RetainForRecovery(_adAttempt);return;}
                    _adBusy=false;_adAttempt=null;_adAttemptLoaded=false;_adRecoveryEpoch=null;_adGateWaitEpoch=null;_adRecoveryNotBefore=default;AdStatus=null;SetAdMessage(L.Growth_Ads_LoadChecking);ReportOperation(Alsatix.Client.GrowthOperation.AdPaymentReview,rocket_message_id:"local:v3-ad:close-guard");
                    await RecoverAdAsync(epoch,token);
                    // Stops if recovery restored a started attempt or if the visit has changed.
                    if(epoch!=_epoch || !IsCurrent(client) || _adAttempt?.ShowStarted==true)return;
                    // A new version makes earlier retry timers stale before this one is armed.
                    long version=++_adRetryVersion;
                    _adMessage=L.Growth_Ads_NeedsNetwork;
                    UpdateAdState();
                    AnnouncementRequested?.Invoke(AdMessage);
                    _=RefreshAfterAdRetryAsync(version,epoch,token);
                    return;
            }
        }
    }
    /// <summary>
    /// Saturates instead of overflowing. A non-positive delay returns now, and a delay past
    /// MaxValue minus now returns MaxValue.
    /// </summary>
    private DateTimeOffset AfterDelay(TimeSpan delay)
    {
        var now = _clock.GetUtcNow();
        if (delay <= TimeSpan.Zero)
            return now;
        return delay >= DateTimeOffset.MaxValue - now ? DateTimeOffset.MaxValue : now + delay;
    }
    private void NoteAdStatusRetry(Exception error)
    {
        // Only a retry hint that moves the retry time later is applied.
        if (error is GrowthRequestException { RetryAfter: { } retry })
        {
            var retryAt = AfterDelay(retry);
            if (retryAt > _adStatusRetryAt)
                _adStatusRetryAt = retryAt;
        }
    }
    private static string AdOutcomeMessage(RewardedAdOutcome outcome)=>outcome switch
    {
        RewardedAdOutcome.NoFill => L.Growth_Ads_NoFill,
        RewardedAdOutcome.TimedOut => L.Growth_Ads_TimedOut,
        RewardedAdOutcome.ConsentRequired => L.Growth_Ads_ConsentRequired,
        RewardedAdOutcome.NetworkError => L.Growth_Ads_ConnectionFailed,
        _ => L.Growth_Ads_Failed
    };
    /// <summary>
    /// Re-checks cancellation, busy state and epoch after a 50 ms pause before asking the presenter
    /// to prepare. Most failure paths clear _adPreparation and _adPrepareAttempted so a later
    /// UpdateAdState can try again.
    /// </summary>
    private async Task<bool> PrepareAdAsync(long epoch,CancellationToken token)
    {
        try
        {
            await Task.Delay(50,token);
            // Returns without clearing the preparation flags, so no new preparation starts until
            // DiscardAdPreparation runs.
            if (token.IsCancellationRequested)
                return false;
            else if (!_adBusy)
            {
                _adPreparation = null;
                _adPrepareAttempted = false;
                return false;
            }
            else if (epoch != _epoch)
            {
                // Clearing the epoch markers lets the current visit arm its retry timer and
                // recovery again.
                _adRetryTimerEpoch = null;
                _adRecoveryEpoch = null;
                _adGateWaitEpoch = null;
                return false;
            }
            else if (AdPresenter is IPreparedRewardedAdPresenter prepared &&
                await prepared.PrepareAsync(8000) && epoch == _epoch && _adBusy)
            {                        
                SetAdMessage(L.Growth_Ads_Ready(AdLimitSummary));
                return true;
            }
            else
            {
                _adPreparation = null;
                _adPrepareAttempted = false;
                return false;
            }            
        }
        catch (OperationCanceledException)
        {
            _adPreparation = null;
            _adPrepareAttempted = false;
        }
        catch (Exception)
        {
            _adPreparation = null;
            _adPrepareAttempted = false;
            if (epoch == _epoch && _adBusy)
            {
                SetAdMessage(L.Growth_Ads_Declined);
                return true;
            }
        }

        return false;
    }
    private void ScheduleAdRetry(string message, TimeSpan? retryAfter = null)
    {
        // Backoff is 15, 30, 60 and then 120 seconds for failure counts 0, 1, 2 and 3 or more. The
        // count is incremented after it is read.
        int seconds = Math.Min(120, 15 * (1 << Math.Min(_adFailures++, 3)));
        // A server retryAfter wins only when it is longer. For example, on the third failure (60
        // s) with retryAfter 90 s, the delay is 90 s.
        var delay = retryAfter is { } retry && retry > TimeSpan.FromSeconds(seconds) ? retry : TimeSpan.FromSeconds(seconds);
        var retryAt = AfterDelay(delay);
        if (retryAt > _adRetryAt)
            _adRetryAt = retryAt;
        _adRetryVersion++;
        _adMessage = message;
        UpdateAdState();
        if (_adBusy)
            AnnouncementRequested?.Invoke(AdMessage);
    }
    private async Task RefreshAfterAdRetryAsync(long version, long epoch, CancellationToken token)
    {
        try
        {
            // Reads _adRetryAt once. If the time moves later, the version check below discards
            // this wake-up.
            var delay = _adRetryAt - _clock.GetUtcNow();
            if (delay > TimeSpan.Zero)
                await AdDelay(delay, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        // Only the newest schedule within the same visit triggers a refresh.
        if (!token.IsCancellationRequested && version == _adRetryVersion && epoch == _epoch)
            UpdateAdState();
    }
    /// <summary>
    /// Clears the epoch markers so recovery and the retry timer can re-arm, and forces the attempt
    /// to load again before watching.
    /// </summary>
    private void DiscardAdPreparation()
    {
        if (AdPresenter is IPreparedRewardedAdPresenter prepared)
            prepared.DiscardPreparedAd();
        _adPreparation = null;
        _adPrepareAttempted = false;
        _adRetryTimerEpoch = null;
        _adRecoveryEpoch = null;
        _adGateWaitEpoch = null;
        _adAttemptLoaded = false;
    }

    /// <summary>
    /// A full reset for an account change. Bumping both versions makes pending retry timers and
    /// status reads ignore their results.
    /// </summary>
    private void ResetAds()
    {
        DiscardAdPreparation();
        _adAttempt = null;
        _adRecoveryNotBefore = default;
        _adWindowRefreshAt = null;
        AdStatus = null;
        _adMessage = "";
        _adBusy = false;
        _adRetryAt = default;
        _adFailures = 0;
        _adRetryVersion++;
        _adStatusUnconfirmed = false;
        _adStatusRetryAt = default;
        _adStatusReadVersion++;
    }

    private void UpdateAdState()
    {
        // Starts at most one retry timer per epoch and retry version, and only while the retry
        // time is still ahead.
        if (_visible && _lifetime is { } retryLifetime && _adRetryAt > _clock.GetUtcNow() &&
            (_adRetryTimerEpoch != _epoch || _adRetryTimerVersion != _adRetryVersion))
        {
            _adRetryTimerEpoch = _epoch;
            _adRetryTimerVersion = _adRetryVersion;
            _ = RefreshAfterAdRetryAsync(_adRetryVersion, _epoch, retryLifetime.Token);
        }
        // Preparation starts once, and only for a presenter that supports it and while an ad can
        // be watched.
        if (_visible && !_adBusy && !_adPrepareAttempted &&
            !_adStatusUnconfirmed && CanWatchAd && AdPresenter is IPreparedRewardedAdPresenter &&
            _lifetime is { } lifetime)
        {
            _adPrepareAttempted = true;
            _adPreparation = PrepareAdAsync(_epoch, lifetime.Token);
        }
        // When the hourly limit is used up, one refresh is armed for each distinct
        // NextAvailableAt.
        if (_visible && _lifetime is { } nextAvailableLifetime &&
            AdStatus is { Unlimited: false, RemainingThisHour: 0, NextAvailableAt: { } nextAvailable } &&
            nextAvailable != _adWindowRefreshAt)
        {
            _adWindowRefreshAt = nextAvailable;
            _ = RefreshAfterAdWindowAsync(nextAvailable, _epoch, nextAvailableLifetime.Token);
        }
        foreach (var name in new[] { nameof(AdMessage), nameof(AdOffered), nameof(CanWatchAd),
            nameof(AdLimitSummary), nameof(AdSummary), nameof(IsWatchingAd) })
            Raise(name);
    }

    private async Task RefreshAfterAdWindowAsync(DateTimeOffset next, long epoch, CancellationToken token)
    {
        try
        {
            var delay = next - _clock.GetUtcNow();
            if (delay > TimeSpan.Zero)
                await AdWindowDelay(delay, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // A newer NextAvailableAt replaces _adWindowRefreshAt, so an older timer does nothing.
        if (!token.IsCancellationRequested && epoch == _epoch &&
            _adWindowRefreshAt == next)
            UpdateAdState();
    }

    internal static string AdCountText(int count)
    {
        return L.Growth_Ads_Count(count);
    }

    internal static string AdAvailabilityText(DateTimeOffset? next, DateTimeOffset? now = null)
    {
        if (!next.HasValue)
            return L.Growth_Ads_Soon;

        // Rounds up to whole minutes. For example, 61 s left gives 2, and a time already past
        // gives Now.
        var min = (int)Math.Ceiling((next.GetValueOrDefault() - (now ?? DateTimeOffset.UtcNow))
            .TotalMinutes);
        return min > 0 ? L.Growth_Ads_InMinutes(min) : L.Growth_Ads_Now;
    }
    private PublicIdentityState Identities => PublicIdentityState.For(_services);
    public IRewardedAdPresenter? AdPresenter { get; set; }
    public RewardedAdStatus? AdStatus { get; private set; }
    public Func<TimeSpan, CancellationToken, Task> AdDelay { get; set; } = Task.Delay;
    public Func<TimeSpan, CancellationToken, Task> AdWindowDelay { get; set; } = Task.Delay;
    private string _adMessage="";
    private string _status="";
    private string _error="";
    public bool IsWatchingAd => _adBusy;
    /// <summary>
    /// The countdown rounds seconds up. For example, 14.2 s left shows 15.
    /// </summary>
    public string AdMessage => _adRetryAt > _clock.GetUtcNow()
        ? _adMessage + " " + L.Growth_Ads_RetryIn((int)Math.Ceiling((_adRetryAt - _clock.GetUtcNow()).TotalSeconds))
        : _adMessage;
    public bool AdOffered => AdPresenter is not null && (AdStatus?.Available == true || _adStatusUnconfirmed);
    /// <summary>
    /// Also requires a loaded attempt that has not started showing, the retry time to have passed,
    /// and either an unconfirmed status, an unlimited status or hourly slots left.
    /// </summary>
    public bool CanWatchAd => _visible && IsAuthenticated && !_adBusy && _adAttemptLoaded &&
        _adAttempt is not {ShowStarted:true} && _clock.GetUtcNow() >= _adRetryAt && AdOffered &&
        (_adStatusUnconfirmed || AdStatus is { Unlimited: true } or { RemainingThisHour: > 0 });
    /// <summary>
    /// Unlimited status shows diamond progress, an exhausted hour shows when ads return, and
    /// otherwise the remaining count is shown against 10.
    /// </summary>
    private string AdLimitSummary => AdStatus is { Available: true } status
        ? status.Unlimited
            ? L.Growth_Ads_DiamondProgress(status.TowardDiamond, status.DiamondEvery)
            : status.RemainingThisHour <= 0
                ? L.Growth_Ads_Limit(AdAvailabilityText(status.NextAvailableAt))
                : L.Growth_Ads_Remaining(status.RemainingThisHour, 10)
        : "";
    /// <summary>
    /// Diamond progress is appended only for limited status, because the unlimited case already
    /// shows it.
    /// </summary>
    public string AdSummary => AdStatus is { Unlimited: false, DiamondEvery: > 0 } status
        ? AdLimitSummary + " " + L.Growth_Ads_DiamondProgress(status.TowardDiamond, status.DiamondEvery)
        : AdLimitSummary;
    private async Task PresentAdAsync(GrowthClient client,long epoch,CancellationToken token)
    {
        // Waits for any pending preparation before starting completion without awaiting it.
        var prepared=_adPreparation;
        if(prepared is not null)await prepared;
        _ = CompleteAdRewardSafelyAsync(token);
    }
    private void BeginAdRecovery(long epoch,CancellationToken token)
    {
        // Skips recovery when a loaded attempt has not started showing, or when recovery already
        // began in this epoch.
        if((_adAttemptLoaded&&_adAttempt is not {ShowStarted:true})||_adRecoveryEpoch==epoch)return;
        _adRecoveryEpoch=epoch;
        _ = RecoverAdAsync(epoch,token);
    }
    private void SetAdMessage(string message) { _adMessage = message; UpdateAdState(); AnnouncementRequested?.Invoke(AdMessage); }
    public GrowthSnapshot? Snapshot { get; private set; }
    public PlayerProfileView? Profile
    {
        get
        {
            var p = Snapshot?.Profile;
            // Replaces the display name with the public identity name when one is known for this
            // server and player.
            return p is null || Identities.Name(_server,p.PlayerId) is not { } n ? Snapshot?.Profile : p with { DisplayName=n };
        }
    }
    public WalletView? Wallet => Snapshot?.Wallet;
    public ProgressView? Progress => Snapshot?.Progress;
    public XpBoostView? XpBoost => Snapshot?.XpBoost;
    public IReadOnlyList<PlayerGameStats> Stats => Profile?.Stats ?? Array.Empty<PlayerGameStats>();
    public IReadOnlyList<PlayerMatchHistoryEntry> History { get; private set; } = Array.Empty<PlayerMatchHistoryEntry>();
    public IReadOnlyList<WalletActivityEntry> Ledger { get; private set; } = Array.Empty<WalletActivityEntry>();
    public IReadOnlyList<GrowthRewardView> LevelRewards => Snapshot?.LevelRewards ?? Array.Empty<GrowthRewardView>();
    public bool HasMoreHistory => _historyCursor is not null;
    public GrowthCatalog? Catalog { get; private set; }
    public IReadOnlyList<InventoryItemView> Inventory { get; private set; } = Array.Empty<InventoryItemView>();
    public IReadOnlyList<GrowthEventView> Events { get; private set; } = Array.Empty<GrowthEventView>();
    public IReadOnlyList<RocketMoment> Moments { get; private set; } = Array.Empty<RocketMoment>();
    public DailyMissionCompletion? MissionCompletion { get; private set; }
    public bool IncludeCatalog { get; set; } = true;
    public bool IncludeInventory { get; set; } = true;
    public bool IncludeEvents { get; set; } = true;
    public bool IncludeHistory { get; set; } = true;
    public bool IncludeLedger { get; set; } = true;
    public bool IncludeMoments { get; set; } = false;
    public bool IncludeLeaderboard { get; set; } = false;
    public bool IncludeInvites { get; set; } = false;
    public InviteSummary? Invites { get; private set; }
    public GrowthLeaderboard? Leaderboard { get; private set; }
    public bool IsAuthenticated => _services.Player is not null && !_services.LoginExpired;
    public bool IsBusy => _busy;
    public bool HasData => Snapshot is not null;
    public bool HasPendingCommand => _pending is not null;
    public GrowthCommand? ConfirmedAppearance { get; private set; }
    /// <summary>
    /// Also requires no command waiting and that the snapshot has the capability enabled. With no
    /// snapshot it is false.
    /// </summary>
    public bool CanAct => _visible && IsAuthenticated && !_busy && _pending is null && (Snapshot?.Capabilities.Enabled ?? false);
    public string Status => _status;
    public string Error => _error;
    public event Action<string>? AnnouncementRequested;
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    public event Action<GameSound>? OperationSoundRequested;
    public IReadOnlyList<SocialMoment> SocialMoments { get; private set; } = Array.Empty<SocialMoment>();
    public IReadOnlyList<MomentComment> MomentComments { get; private set; } = Array.Empty<MomentComment>();
}
