/*
 * Drives the account and progression screen: it pins one player and server, loads a growth
 * snapshot and then any optional feeds in parallel, and sends growth commands one at a time. An
 * epoch counter, raised by Leave and by player, server or login changes, works with a lifetime
 * cancellation source so that every async path drops its results through IsCurrent once the screen
 * or account has moved on. Each command is written to the command store before it is sent and
 * cleared after a non-busy reply, so it can be retried with the same request ID. A static
 * per-server, per-player semaphore makes sends run one after another, even across instances.
 * Rewarded ads take a ticket, show it through the presenter, poll for credit and refresh when the
 * hourly window reopens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>The signed-in account's progression, history, and persisted growth command.</summary>
public sealed partial class GrowthViewModel : ObservableViewModel
{
    /// <summary>
    /// Static, so every instance in the process shares it. Each key is a server URI plus an actor
    /// ID, and each maps to a semaphore with a count of one.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> CommandGates = new();
    private readonly IOnlineServices _services;
    private readonly IGrowthCommandStore _store;
    /// <summary>
    /// Moves event callbacks onto the caller's thread. The default runs the action inline.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// Takes the server and a function that returns the bearer token. CreateClient supplies a
    /// function scoped to the pinned actor and server.
    /// </summary>
    private readonly Func<Uri, Func<Task<string>>, GrowthClient> _clientFactory;
    private bool _visible;
    private bool _busy;
    /// <summary>
    /// Command status and errors go in _status and _error. Ad text is kept apart in _adMessage, so
    /// ad failures do not overwrite command errors.
    /// </summary>
    private string _status = string.Empty, _error = string.Empty, _adMessage = string.Empty;
    private bool _loginExpired;
    /// <summary>
    /// Generation counter. Async work captures it at the start and applies results only while it is
    /// unchanged (see IsCurrent).
    /// </summary>
    private long _epoch;
    /// <summary>
    /// _actor and _server are the pinned identity that Reset copies from the services. All requests
    /// and persisted commands are keyed by them.
    /// </summary>
    private Guid? _actor;
    private Uri? _server;
    /// <summary>
    /// Cancels in-flight requests on Leave and on an identity change. It is null while the screen
    /// is not visible.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    private PlatformSession? _platform;
    private Action? _growthChanged;
    private Action<Guid>? _identityChanged;
    /// <summary>
    /// Set when a refresh is asked for while another operation holds _busy. The finishing operation
    /// then runs one more refresh.
    /// </summary>
    private bool _refreshAgain;
    private bool _adBusy;
    /// <summary>
    /// The NextAvailableAt value that a window timer is already waiting for. It stops RaiseAd from
    /// starting a second timer for the same time.
    /// </summary>
    private DateTimeOffset? _adWindowRefreshAt;
    /// <summary>
    /// A command persisted in the store but not yet answered by the server.
    /// </summary>
    private GrowthCommand? _pending;
    private string? _historyCursor;
    private long? _ledgerCursor;
    /// <summary>
    /// Policy version from the last events load. CompleteMissionsAsync refuses to send without it.
    /// </summary>
    private string? _eventsPolicy;
    private long? _momentsCursor, _socialMomentCursor;
    private MomentCommand? _pendingMoment;
    private bool _acceptingInvite;

    /// <summary>Creates the account/progress screen.</summary>
    public GrowthViewModel(IOnlineServices services, IGrowthCommandStore? store = null,
        Action<Action>? dispatch = null, Func<Uri, Func<Task<string>>, GrowthClient>? clientFactory = null)
    {
        this._services = services;
        // Without a store, pending commands live only in memory.
        this._store = store ?? new MemoryGrowthCommandStore();
        // Without a dispatcher, callbacks run on whatever thread raised them.
        this._dispatch = dispatch ?? (static action => action());
        this._clientFactory = clientFactory ?? ((server, bearer) => new GrowthClient(server, bearer, null));
    }

    /// <summary>Rewarded-ad presenter owned by the shell/platform; null means offer unavailable.</summary>
    public IRewardedAdPresenter? AdPresenter { get; set; }
    /// <summary>Latest non-secret rewarded-ad quota view from the server.</summary>
    public RewardedAdStatus? AdStatus { get; private set; }
    /// <summary>Delay used between server credit checks after an earned ad.</summary>
    public Func<TimeSpan, CancellationToken, Task> AdDelay { get; set; } = Task.Delay;
    /// <summary>Delay used until the hourly ad window reopens.</summary>
    public Func<TimeSpan, CancellationToken, Task> AdWindowDelay { get; set; } = Task.Delay;
    /// <summary>True while a SDK presentation/verification is active.</summary>
    public bool IsWatchingAd => _adBusy;
    /// <summary>Latest rewarded-ad status/error text, independent of command/history errors.</summary>
    public string AdMessage => _adMessage;
    /// <summary>True when present with a server ad unit configured; does not enable actions.</summary>
    public bool AdOffered => AdPresenter is not null && (AdStatus?.Available ?? false);
    /// <summary>True for a visible signed-in screen with a configured offer and quota/window available.</summary>
    public bool CanWatchAd => _visible && IsAuthenticated && !_adBusy && AdOffered &&
        (AdStatus!.Unlimited || AdStatus.RemainingThisHour > 0);
    /// <summary>Finite 10 ad/hour limit, or the resulting infinite-diamond cadence; not claim availability.</summary>
    private string AdLimitSummary
    {
        // Three cases. Unlimited mode shows diamond progress. A finite quota with time left shows
        // remaining of the hourly limit. An exhausted quota shows when the window reopens.
        get
        {
            var status = AdStatus;
            // No status, or a status marked unavailable, gives an empty summary.
            if (status is not { Available: true }) return string.Empty;
            return status.Unlimited
                ? L.Growth_Ads_DiamondProgress(status.TowardDiamond, status.DiamondEvery)
                : status.RemainingThisHour > 0 ? L.Growth_Ads_Remaining(
                    status.RemainingThisHour, RewardedAdRules.HourlyLimit)
                    : L.Growth_Ads_Limit(AdWindowText(status.NextAvailableAt));
        }
    }
    /// <summary>Limit and, when a diamond cadence is configured, progress to a free diamond.</summary>
    public string AdSummary
    {
        get
        {
            // Unlimited mode already shows diamond progress in AdLimitSummary, so the progress is
            // appended only for finite quotas with a cadence. For example, 3 of 5 toward a diamond
            // gives the limit text, a space, then the progress text.
            if (AdStatus is not { Unlimited: false, DiamondEvery: > 0 } status) return AdLimitSummary;
            return AdLimitSummary + ' ' + L.Growth_Ads_DiamondProgress(
                status.TowardDiamond, status.DiamondEvery);
        }
    }
    /// <summary>
    /// Skipped when there is no presenter or events are excluded, so no ad request is made.
    /// </summary>
    private async Task RefreshAdStatusAsync(GrowthClient client, long epoch, CancellationToken token)
    {
        if (AdPresenter is null || !IncludeEvents) return;
        // The listed failure types clear AdStatus instead of failing the surrounding refresh. Any
        // other exception reaches Task.WhenAll in RefreshAsync.
        try
        {
            var status = await client.AdStatusAsync(token);
            // The result is stored only while the same screen generation and account are current.
            if (IsCurrent(epoch)) AdStatus = status;
        }
        catch (Exception ex) when (ex is HttpRequestException or System.Text.Json.JsonException
            or ArgumentException or InvalidOperationException or IOException
            or System.Security.Cryptography.CryptographicException)
        {
            if (IsCurrent(epoch)) AdStatus = null;
        }
    }
    /// <summary>Watches optionally, confirms server credit, and refreshes only after verified credit.</summary>
    public async Task WatchAdAsync()
    {
        var presenter = AdPresenter;
        // CanWatchAd already requires a visible, authenticated screen. The pattern matches capture
        // the actor and server so the request is tied to them.
        if (!CanWatchAd || presenter is null || _actor is not Guid actor || _server is not { } server) return;
        var epoch = _epoch;
        // _lifetime is set whenever _visible is true, which CanWatchAd requires.
        var token = _lifetime!.Token;
        var credited = false;
        _adBusy = true;
        ShowAdMessage(L.Growth_Ads_Preparing);
        try
        {
            using var client = CreateClient(actor, server);
            // A ticket must be issued before the presenter is shown. The presenter receives its
            // ID.
            var ticket = await client.AdTicketAsync(token);
            if (!IsCurrent(epoch)) return;
            // A rejected ticket carries no usable ID. Its quota fields still rebuild AdStatus so
            // the summary and window timer reflect the server's view.
            if (ticket.ErrorCode is not null || ticket.TicketId == Guid.Empty)
            {
                // The first argument is false only for a NotAuthorized code. The credited-diamond
                // count is zero.
                AdStatus = new(ticket.ErrorCode != Codes.NotAuthorized, false, ticket.Gold,
                    ticket.RemainingThisHour, ticket.NextAvailableAt, ticket.Diamonds, ticket.Unlimited,
                    ticket.DiamondEvery, ticket.TowardDiamond, 0);
                // Message choice: the limit code shows the hourly limit and reopening time, the
                // integrity code shows the integrity error, and anything else shows "unavailable".
                ShowAdMessage(ticket.ErrorCode == Codes.AdLimit ? L.Growth_Ads_LimitCount(RewardedAdRules.HourlyLimit, AdWindowText(ticket.NextAvailableAt))
                    : ticket.ErrorCode == Codes.Integrity ? L.Growth_Error_Integrity : L.Growth_Ads_Unavailable);
                return;
            }
            // Returns how the ad ended. Only Earned goes on to credit checks.
            var outcome = await presenter.ShowAsync(actor, ticket.TicketId, token);
            if (!IsCurrent(epoch)) return;
            ShowAdMessage(outcome switch
            {
                RewardedAdOutcome.Closed => L.Growth_Ads_Closed,
                RewardedAdOutcome.NoFill => L.Growth_Ads_NoFill,
                RewardedAdOutcome.Earned => L.Growth_Ads_Confirming,
                _ => L.Growth_Ads_Failed
            });
            if (outcome != RewardedAdOutcome.Earned) return;
            // Polls up to 10 times, 2 seconds apart, so about 20 seconds before giving up with a
            // "pending" message. The loop stops early once the server reports the ticket credited.
            for (var attempt = 0; attempt < 10 && !credited; attempt++)
            {
                // The delay is injectable through AdDelay, so the wait can be replaced.
                await AdDelay(TimeSpan.FromSeconds(2), token);
                if (!IsCurrent(epoch)) return;
                RewardedAdStatus status;
                // An HTTP failure on one poll moves on to the next attempt. Other exceptions end
                // the loop in the outer catch.
                try { status = await client.AdTicketStatusAsync(ticket.TicketId, token); }
                catch (HttpRequestException) { continue; }
                if (!IsCurrent(epoch)) return;
                // Each poll replaces AdStatus, so quota and diamond fields stay current even
                // before credit arrives.
                AdStatus = status;
                credited = status.Credited;
            }
            if (credited)
            {
                // CreditedDiamonds comes from the last poll, which is the one that reported
                // credit.
                ShowAdMessage(L.Growth_Ads_Credited(GrowthAmountText.AdCredited(AdStatus?.CreditedDiamonds ?? 0)));
                SoundRequested?.Invoke([new(GameSound.RewardClaim, 2250)]);
            }
            else ShowAdMessage(L.Growth_Ads_Pending);
        }
        catch (OperationCanceledException) when (!IsCurrent(epoch)) { }
        catch (Exception ex)
        { if (IsCurrent(epoch)) ShowAdMessage(OnlineText.Error(ex)); }
        finally
        {
            // Clears the busy flag only for the same generation. Leave and identity changes reset
            // it themselves.
            if (IsCurrent(epoch)) { _adBusy = false; RaiseAd(); }
        }
        // Runs outside the try, after _adBusy is cleared, so the refreshed state includes the
        // credited reward.
        if (credited && IsCurrent(epoch)) await RefreshAsync();
    }
    /// <summary>
    /// Stores, raises and announces in one step, so the screen and any announcer get the same text.
    /// </summary>
    private void ShowAdMessage(string text)
    {
        _adMessage = text;
        RaiseAd();
        AnnouncementRequested?.Invoke(text);
    }

    /// <summary>
    /// Called from Reset, so a new account never shows the previous account's quota or message.
    /// </summary>
    private void ResetAd()
    {
        _adWindowRefreshAt = null;
        AdStatus = null;
        _adMessage = string.Empty;
        _adBusy = false;
    }

    /// <summary>
    /// Besides raising the ad properties, this starts a timer when the finite quota is exhausted
    /// and shows a reopening time.
    /// </summary>
    private void RaiseAd()
    {
        if (_visible && _lifetime is not null)
        {
            var state = AdStatus;
            // The comparison with _adWindowRefreshAt stops a new timer on every raise while the
            // same window is already awaited.
            if (state is { Unlimited: false, RemainingThisHour: 0, NextAvailableAt: { } remember }
                && (!_adWindowRefreshAt.HasValue || _adWindowRefreshAt.Value != remember))
            {
                _adWindowRefreshAt = remember;
                // Fire-and-forget. The timer carries the current epoch and lifetime token, so
                // Leave or an account change cancels it or makes it stale.
                _ = WaitAdWindowAsync(remember, _epoch, _lifetime.Token);
            }
        }
        Raise(nameof(AdOffered));
        Raise(nameof(CanWatchAd));
        Raise(nameof(AdLimitSummary));
        Raise(nameof(AdSummary));
        Raise(nameof(IsWatchingAd));
        Raise(nameof(AdMessage));
    }

    /// <summary>
    /// Waits until the ad window reopens, then refreshes to pick up the new quota.
    /// </summary>
    private async Task WaitAdWindowAsync(DateTimeOffset next, long epoch, CancellationToken token)
    {
        try
        {
            // The delay is kept between 1 second and 1 hour. A time already past waits 1 second; a
            // window 3 hours away waits 1 hour, and the refresh and next RaiseAd start a new
            // timer.
            var delay = next - DateTimeOffset.UtcNow;
            await AdWindowDelay(
                delay < TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : delay > TimeSpan.FromHours(1) ? TimeSpan.FromHours(1) : delay,
                token);
            _dispatch(() =>
            {
                // Skipped when the screen changed or a newer timer replaced this one. Clearing the
                // field lets a still-exhausted status schedule again.
                if (!IsCurrent(epoch) || _adWindowRefreshAt != next) return;
                _adWindowRefreshAt = null;
                // If another operation is running, the refresh is deferred through _refreshAgain.
                if (_busy) _refreshAgain = true;
                else _ = RefreshAsync();
            });
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
    }
    internal static string CountText(int count) => L.Growth_Ads_Count(count);

    /// <summary>
    /// Rounds up to whole minutes. Ninety seconds away shows 2 minutes; zero or a past time shows
    /// "now"; no time shows "soon".
    /// </summary>
    internal static string AdWindowText(DateTimeOffset? when, DateTimeOffset? now = null)
    {
        if (when is not { } next) return L.Growth_Ads_Soon;
        var minutes = (int)Math.Ceiling((next - (now ?? DateTimeOffset.UtcNow)).TotalMinutes);
        return minutes > 0 ? L.Growth_Ads_InMinutes(minutes) : L.Growth_Ads_Now;
    }

    /// <summary>
    /// Shared public identity cache for the services. Profile, SendAsync and RefreshAsync read and
    /// update display names through it.
    /// </summary>
    private PublicIdentityState Identities => PublicIdentityState.For(_services);
    /// <summary>Pinned server's latest complete growth snapshot.</summary>
    public GrowthSnapshot? Snapshot { get; private set; }
    /// <summary>Profile with the display name from the public identity cache when one is known.</summary>
    public PlayerProfileView? Profile
    {
        get
        {
            // Display names from the identity cache override the snapshot's. This lets a rename
            // confirmed in SendAsync appear before the next snapshot.
            var profile = Snapshot?.Profile;
            var name = profile is null ? null
                : Identities.Name(_server, profile.PlayerId);
            return name is null ? Snapshot?.Profile : profile with { DisplayName = name };
        }
    }
    /// <summary>Current wallet and charges.</summary>
    public WalletView? Wallet => Snapshot?.Wallet;
    /// <summary>Current level/XP.</summary>
    public ProgressView? Progress => Snapshot?.Progress;
    /// <summary>Temporary XP boost.</summary>
    public XpBoostView? XpBoost => Snapshot?.XpBoost;
    /// <summary>Per-game win/loss counts.</summary>
    public IReadOnlyList<PlayerGameStats> Stats => Profile?.Stats ?? [];
    /// <summary>Rewards at the next unlocked levels.</summary>
    public IReadOnlyList<GrowthRewardView> LevelRewards => Snapshot?.LevelRewards ?? [];
    /// <summary>Finite current gold/gem/XP paid-product catalog.</summary>
    public GrowthCatalog? Catalog { get; private set; }
    /// <summary>Authenticated local and confirmed recent finalized-match history.</summary>
    public IReadOnlyList<PlayerMatchHistoryEntry> History { get; private set; } = [];
    /// <summary>Inventory items including equipped cosmetics.</summary>
    public IReadOnlyList<InventoryItemView> Inventory { get; private set; } = [];
    /// <summary>Current growth events.</summary>
    public IReadOnlyList<GrowthEventView> Events { get; private set; } = [];
    /// <summary>Current daily mission completion quote; null when none is offered.</summary>
    public DailyMissionCompletion? MissionCompletion { get; private set; }
    /// <summary>Authenticated public Rocket-ID moment feed.</summary>
    public IReadOnlyList<RocketMoment> Moments { get; private set; } = [];
    /// <summary>Whether the catalog request is part of this growth screen load.</summary>
    public bool IncludeCatalog { get; set; } = true;
    public bool IncludeInventory { get; set; } = true;
    public bool IncludeEvents { get; set; } = true;
    public bool IncludeHistory { get; set; } = true;
    /// <summary>Whether the selectable immutable owner/resource transaction feed is in scope.</summary>
    public bool IncludeLedger { get; set; } = true;
    /// <summary>The immutable selectable transaction feed.</summary>
    public IReadOnlyList<WalletActivityEntry> Ledger { get; private set; } = [];
    /// <summary>True when more confirmed match history can be requested.</summary>
    public bool HasMoreHistory => _historyCursor is not null;
    /// <summary>True when more ledger entries can be requested.</summary>
    public bool HasMoreLedger => _ledgerCursor is not null;
    /// <summary>True when more public moments can be requested.</summary>
    public bool HasMoreMoments => _momentsCursor is not null;
    /// <summary>Whether the public moment feed is part of this growth screen load.</summary>
    public bool IncludeMoments { get; set; }
    /// <summary>Current leaderboard.</summary>
    public GrowthLeaderboard? Leaderboard { get; private set; }
    public bool IncludeLeaderboard { get; set; }
    public bool IncludeInvites { get; set; } = false;
    /// <summary>The player's invite code, reward terms and invited friends.</summary>
    public InviteSummary? Invites { get; private set; }
    /// <summary>True for a valid non-expired account token.</summary>
    public bool IsAuthenticated => _services.Player is not null && !_services.LoginExpired;
    /// <summary>True while any growth command is in flight.</summary>
    public bool IsBusy => _busy;
    public bool HasData => Snapshot is not null;
    public bool HasPendingCommand => _pending is not null;
    /// <summary>Last command this UI issued and received typed server confirmation for.</summary>
    public GrowthCommand? ConfirmedAppearance { get; private set; }
    /// <summary>True when an authenticated available command can start.</summary>
    public bool CanAct => _visible && IsAuthenticated && !_busy && _pending is null && (Snapshot?.Capabilities.Enabled ?? false);
    /// <summary>Current confirmation/pending text.</summary>
    public string Status => _status;
    /// <summary>Current error text.</summary>
    public string Error => _error;
    /// <summary>Announcement for an action result.</summary>
    public event Action<string>? AnnouncementRequested;
    /// <summary>Sound steps for verified growth completions.</summary>
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;
    /// <summary>Confirmation sound for sparse optional operations.</summary>
    public event Action<GameSound>? OperationSoundRequested;
    /// <summary>Loads and starts authenticated growth/presence observation while visible.</summary>
    public async Task EnterAsync()
    {
        // Leave runs first, so a repeated Enter does not subscribe handlers twice. It also starts
        // a new epoch and lifetime.
        Leave();
        _visible = true; _lifetime = new();
        _services.Changed += OnServices;
        Identities.Changed += OnIdentity;
        // The epoch is captured after Leave increments it. Work from a previous visit is stale
        // from here on.
        var epoch = _epoch;
        try
        {
            await _services.InitializeAsync();
            if (!_visible || epoch != _epoch) return;
            // Cached data is cleared only when the player, server or login state differs from what
            // was pinned. Otherwise the old data stays visible while refreshing.
            if (_actor != _services.Player?.PlayerId || _server != _services.Server || _services.LoginExpired) Reset();
            await RefreshAsync();
            // Platform observation runs in the background and only after the first refresh.
            if (IsCurrent(epoch)) _ = ObservePlatformAsync(epoch);
        }
        catch (Exception ex)
        {
            if (IsCurrent(epoch))
            {
                _error = OnlineText.Error(ex);
                Raise();
            }
        }
    }
    /// <summary>Stops close/realtime observation and invalidates background work.</summary>
    public void Leave()
    {
        // Clearing _visible and raising the epoch makes every in-flight operation's IsCurrent
        // check fail. Their results are then dropped.
        _visible = false;
        _epoch++;
        _services.Changed -= OnServices;
        Identities.Changed -= OnIdentity;
        StopPlatform();
        _refreshAgain = false; _lifetime?.Cancel(); _lifetime?.Dispose(); _lifetime = null;
        // Busy flags are reset here because the stale operations skip their own reset.
        _busy = false;
        _adBusy = false;
        _adWindowRefreshAt = null;
    }
    /// <summary>
    /// True only if the screen is visible, the generation is unchanged, and the services still
    /// report the pinned player and server.
    /// </summary>
    private bool IsCurrent(long epoch) => _visible && epoch == _epoch && _actor == _services.Player?.PlayerId
        && _server == _services.Server;
    private void OnIdentity(Guid player)
    {
        // Identity events may come from another thread, so the check runs through the dispatcher.
        _dispatch(() =>
        {
            if (_visible && player == _actor) Raise();
        });
    }

    /// <summary>
    /// Unsubscribes the exact delegates stored by ObservePlatformAsync, then forgets the platform.
    /// </summary>
    private void StopPlatform()
    {
        if (_platform is not null)
        {
            _platform.GrowthChanged -= _growthChanged;
            _platform.PublicIdentityChanged -= _identityChanged;
        }
        _platform = null; _growthChanged = null; _identityChanged = null;
    }
    /// <summary>
    /// Subscribes to growth and identity change events and connects the platform. Each handler
    /// captures the epoch, so events from an old generation are ignored.
    /// </summary>
    private async Task ObservePlatformAsync(long epoch)
    {
        if (!IsCurrent(epoch) || !IsAuthenticated) return;
        try
        {
            var platform = await _services.GetPlatformAsync();
            if (!IsCurrent(epoch) || !IsAuthenticated) return;
            // Removes any earlier subscription before attaching to the new platform object.
            StopPlatform();
            _platform = platform;
            _growthChanged = () => _dispatch(() =>
            {
                if (!IsCurrent(epoch)) return;
                // A change during another operation becomes one deferred refresh.
                if (_busy) { _refreshAgain = true; return; }
                _ = RefreshAsync();
            });
            _identityChanged = player => _dispatch(() =>
            {
                // Another player's identity change matters only when the leaderboard or moment
                // feeds are shown, because those show other players' names.
                if (player == _actor || IncludeLeaderboard || IncludeSocialMoments || IncludeMoments)
                    _growthChanged?.Invoke();
            });
            platform.GrowthChanged += _growthChanged;
            platform.PublicIdentityChanged += _identityChanged;
            await platform.ConnectAsync(_lifetime!.Token);
            // Triggers one refresh once the connection is up.
            if (IsCurrent(epoch)) _growthChanged?.Invoke();
        }
        catch { }
    }

    private void OnServices() => _dispatch(OnServicesCore);
    /// <summary>
    /// Reacts only to a change of player, server or login-expiry state. Other service notifications
    /// do nothing.
    /// </summary>
    private void OnServicesCore()
    {
        if (!_visible) return;
        if (_actor != _services.Player?.PlayerId || _server != _services.Server || _loginExpired != _services.LoginExpired)
        {
            // Same invalidation as Leave, but the screen stays visible. A fresh lifetime lets the
            // new refresh and observation run.
            _epoch++;
            _lifetime?.Cancel();
            _lifetime?.Dispose();
            _lifetime = new();
            StopPlatform();
            _refreshAgain = false;
            _busy = false;
            // Reset re-pins the identity before the refresh, so RefreshAsync and
            // ObservePlatformAsync work for the new account.
            Reset();
            _ = RefreshAsync();
            _ = ObservePlatformAsync(_epoch);
        }
    }

    private void Reset()
    {
        // Copies the new identity from the services and clears every feed, cursor and pending
        // command.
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
        ResetSocialMoments();
        Leaderboard = null;
        Invites = null;
        ResetAd();
        _error = string.Empty;
        // An account without a valid login gets the sign-in status instead of an empty one.
        _status = IsAuthenticated ? string.Empty : L.Growth_Status_SignIn;
        Raise();
    }
    /// <summary>
    /// The token function returns null once the services report another player or server. A client
    /// made for one account therefore stops sending that account's token after a switch.
    /// </summary>
    private GrowthClient CreateClient(Guid actor, Uri server) => _clientFactory(server, async () => _services.Player?.PlayerId != actor
        || _services.Server != server ? null : await _services.AccessTokenAsync());
    /// <summary>Loads fresh growth data and pending state.</summary>
    public async Task RefreshAsync()
    {
        // Returns without queuing if another operation holds _busy. Callers that need a follow-up
        // set _refreshAgain.
        if (!_visible || _busy || !IsAuthenticated || _actor is not Guid actor || _server is not { } server) return;
        var epoch = _epoch; var token = _lifetime!.Token;
        _busy = true; _error = string.Empty; Raise();
        try
        {
            // The persisted pending command is read before the snapshot, so HasPendingCommand and
            // the status reflect it after the load.
            var pending = await _store.ReadAsync(server, actor);
            if (!IsCurrent(epoch)) return; _pending = pending;
            using var client = CreateClient(actor, server);
            var snapshot = await client.ReadAsync(token);
            // A snapshot for another player is an error even for a current generation. The check
            // runs before IsCurrent.
            if (snapshot.Profile.PlayerId != actor)
                throw UserFacingError.Create(L.Growth_Error_WrongAccount);
            if (!IsCurrent(epoch)) return;
            // The snapshot is shown first. The secondary feeds below are slower and fill in
            // afterwards.
            Snapshot = snapshot;
            Identities.Observe(server, snapshot.Profile);
            Raise();
            // Excluded feeds use completed placeholder tasks, so they can join the same WhenAll
            // and later code can await them the same way.
            var catalog = IncludeCatalog ? client.CatalogAsync(token) : Task.FromResult(new GrowthCatalog(string.Empty, [], [], null));
            var inventory = IncludeInventory ? client.InventoryAsync(token)
                : Task.FromResult(new InventorySnapshot(0, []));
            var social = IncludeSocialMoments ? RefreshSocialMomentsAsync(client, epoch, token) : Task.CompletedTask;
            var moments = IncludeMoments ? client.MomentsAsync(token: token)
                : Task.FromResult(new RocketMomentsPage([], null));
            var events = IncludeEvents ? client.EventsAsync(token)
                : Task.FromResult(new GrowthEvents(string.Empty, DateTimeOffset.UtcNow, [], null));
            var history = IncludeHistory ? client.HistoryAsync(actor, null, token) : Task.FromResult(new PlayerMatchHistoryPage([], null));
            var ledger = IncludeLedger ? client.LedgerAsync(token: token) : Task.FromResult(new WalletActivityPage([], null));
            // Leaderboard and invites use null instead of placeholders and are awaited separately.
            // This leaves those properties unchanged when excluded.
            var leaders = IncludeLeaderboard ? client.LeaderboardAsync(token) : null;
            var invites = IncludeInvites ? client.InvitesAsync(token) : null;
            var ads = RefreshAdStatusAsync(client, epoch, token);
            // If any feed fails, the first error is raised and none of the feeds below are
            // applied. The snapshot already published stays.
            await Task.WhenAll(catalog, inventory, events, history, ledger, ads, moments, social);
            if (leaders is not null) await leaders;
            if (invites is not null) await invites;
            if (!IsCurrent(epoch)) return;
            // Awaiting a finished task again only reads its result, so repeated awaits cost
            // nothing.
            Moments = (await moments).Items; _momentsCursor = (await moments).Next;
            Catalog = await catalog; Inventory = (await inventory).Items; Events = (await events).Events; MissionCompletion = (await events).Completion;
            _eventsPolicy = (await events).PolicyVersion;
            History = (await history).Matches; Ledger = (await ledger).Entries;
            _historyCursor = (await history).NextCursor;
            _ledgerCursor = (await ledger).NextBeforeSequence;
            if (leaders is not null) Leaderboard = await leaders;
            if (invites is not null) Invites = await invites;
            // A persisted pending command keeps a "pending" status visible after every refresh
            // until it is resolved.
            _status = _pending is null ? string.Empty : L.Growth_Status_Pending;
        }
        catch (OperationCanceledException) when (!IsCurrent(epoch)) { }
        catch (Exception ex)
        { if (IsCurrent(epoch)) _error = OnlineText.Error(ex); }
        finally
        {
            if (IsCurrent(epoch)) { _busy = false; Raise(); }
        }
        // Runs the deferred refresh requested during this one. The flag is cleared first, so one
        // extra pass serves any number of requests.
        if (IsCurrent(epoch) && _refreshAgain) { _refreshAgain = false; await RefreshAsync(); }
    }
    /// <summary>Saves profile name, avatar, and optional profile details.</summary>
    public Task UpdateProfileAsync(string? displayName, string avatarId, string? countryCode = null,
        string? bio = null, long? confirmedNameChangeDiamonds = null, string? gender = null,
        bool? showGender = null) => SendAsync(new(
            Guid.NewGuid(), GrowthCommandKind.UpdateProfile, null, Profile?.Version,
            ProfileNameRules.Normalize(displayName), avatarId, null, countryCode, bio,
            null, confirmedNameChangeDiamonds,
            Snapshot?.Capabilities.ProfileGenderEnabled == true ? gender : null,
            Snapshot?.Capabilities.ProfileGenderVisibilityEnabled == true ? showGender : null));

    /// <summary>Updates only the optional gender and its visibility.</summary>
    public Task SetGenderAsync(string? gender, bool showGender)
        => Snapshot?.Capabilities.ProfileGenderVisibilityEnabled == true && ProfileGender.IsSelected(gender)
            ? SendAsync(new(Guid.NewGuid(), GrowthCommandKind.UpdateProfile,
                null, Profile?.Version, null, null, null, null, null, null, null, gender, showGender))
            : Task.CompletedTask;
    /// <summary>Buys one current eligible product if supported by the server's finite catalog.</summary>
    public Task BuyAsync(string productId) => SendAsync(new(Guid.NewGuid(), GrowthCommandKind.Purchase, productId,
        ExpectedPolicyVersion: Catalog?.PolicyVersion));
    /// <summary>Redeems fragments to the total price shown by the current catalog quote item.</summary>
    public Task RedeemFragmentsAsync(string productId) => SendAsync(new(Guid.NewGuid(),
        GrowthCommandKind.RedeemFragments, productId, ExpectedPolicyVersion: Catalog?.PolicyVersion));

    /// <summary>Upgrades an owned cosmetic under the current catalog policy.</summary>
    public Task UpgradeCosmeticAsync(string id) => SendAsync(new(Guid.NewGuid(),
        GrowthCommandKind.UpgradeCosmetic, id, ExpectedPolicyVersion: Catalog?.PolicyVersion));
    /// <summary>Unequips an equipped item by inventory ID.</summary>
    public Task UnequipAsync(string itemId) => SendAsync(new(Guid.NewGuid(), GrowthCommandKind.Unequip, itemId));
    /// <summary>Confirms the currently enabled non-zero server quote only.</summary>
    public Task CompleteMissionsAsync(DailyMissionCompletion quote) => quote == MissionCompletion && _eventsPolicy is not null
        ? SendAsync(new(Guid.NewGuid(), GrowthCommandKind.CompleteDailyMissions, quote.QuoteId, ExpectedPolicyVersion: _eventsPolicy))
        : Task.CompletedTask;
    /// <summary>Equips an owned item by product/item ID.</summary>
    public Task EquipAsync(string itemId) => SendAsync(new(Guid.NewGuid(), GrowthCommandKind.Equip, itemId));
    /// <summary>Saves a complete profile appearance at the expected profile version.</summary>
    public Task SaveAppearanceAsync(ProfileAppearance appearance, long expectedVersion) => Snapshot?.Capabilities.ProfileAppearanceEnabled != true ? Task.CompletedTask
        : SendAsync(new(Guid.NewGuid(), GrowthCommandKind.UpdateAppearance, ExpectedVersion: expectedVersion, Appearance: appearance));
    /// <summary>Claims the eligible daily/level reward.</summary>
    public Task ClaimAsync(string rewardId) => SendAsync(new(Guid.NewGuid(), rewardId == Snapshot?.DailyReward.Id
        ? GrowthCommandKind.DailyReward
        : LevelRewards.Any(reward => reward.Id == rewardId) ? GrowthCommandKind.LevelReward : GrowthCommandKind.EventReward,
        rewardId == Snapshot?.DailyReward.Id ? null : rewardId));
    /// <summary>Claims the invite reward earned by one invited friend.</summary>
    public Task ClaimInviteAsync(Guid friend) => SendAsync(new(Guid.NewGuid(), GrowthCommandKind.InviteReward,
        friend.ToString()));
    /// <summary>True while an entered invite code is being accepted.</summary>
    public bool IsAcceptingInvite => _acceptingInvite;
    /// <summary>Accepts another player's invite code; true when the server accepted it.</summary>
    public async Task<bool> AcceptInviteCodeAsync(string code)
    {
        // Guarded by its own flag, not _busy, so accepting an invite can overlap a refresh.
        if (_acceptingInvite || !_visible || !IsAuthenticated || _actor is not { } actor || _server is not { } server) return false;
        // Bad codes are rejected locally with the invalid-code message. No request is sent.
        if (!InviteRules.TryParseCode(code, out _)) { ShowInviteResult(InviteText.Accept("invalid_code")); return false; }
        var epoch = _epoch; var token = _lifetime!.Token;
        _acceptingInvite = true; _error = string.Empty; Raise();
        var accepted = false;
        try
        {
            using var client = CreateClient(actor, server);
            var result = await client.AcceptInviteAsync(code, token);
            if (!IsCurrent(epoch)) return false;
            accepted = result.IsAccepted;
            ShowInviteResult(InviteText.Accept(result.Code));
        }
        catch (OperationCanceledException) when (!IsCurrent(epoch)) { }
        catch (Exception ex)
        { if (IsCurrent(epoch)) _error = OnlineText.Error(ex); }
        finally
        {
            // Cleared for every generation, since a stale run would otherwise leave the flag set.
            _acceptingInvite = false;
            if (IsCurrent(epoch)) Raise();
        }
        if (accepted && IsCurrent(epoch)) await RefreshAsync();
        return accepted;
    }
    private void ShowInviteResult(string text)
    {
        _status = text;
        AnnouncementRequested?.Invoke(text);
    }
    /// <summary>Requests the next authenticated confirmed-match history page.</summary>
    public Task LoadMoreHistoryAsync() => LoadHistoryAsync(true);
    /// <summary>Requests the next immutable transaction-ledger page.</summary>
    public Task LoadMoreLedgerAsync() => LoadHistoryAsync(false);
    /// <summary>
    /// One routine for both paged feeds. The flag picks history or ledger together with the
    /// matching cursor and key.
    /// </summary>
    private async Task LoadHistoryAsync(bool history)
    {
        // Returns when the chosen feed has no further cursor.
        if (!_visible || _busy || !IsAuthenticated || _actor is not Guid actor || _server is not { } server || !(history ? HasMoreHistory : HasMoreLedger)) return;
        var epoch = _epoch; var token = _lifetime!.Token;
        _busy = true; _error = string.Empty; Raise();
        try
        {
            using var client = CreateClient(actor, server);
            if (history)
            {
                var page = await client.HistoryAsync(actor, _historyCursor, token);
                if (!IsCurrent(epoch)) return;
                // DistinctBy keeps the first occurrence, so a page that overlaps loaded matches
                // adds only the new ones.
                History = [.. History.Concat(page.Matches).DistinctBy(match => match.MatchId)];
                _historyCursor = page.NextCursor;
            }
            else
            {
                var page = await client.LedgerAsync(_ledgerCursor, token);
                if (!IsCurrent(epoch)) return;
                Ledger = [.. Ledger.Concat(page.Entries).DistinctBy(entry => entry.Sequence)];
                _ledgerCursor = page.NextBeforeSequence;
            }
        }
        catch (OperationCanceledException) when (!IsCurrent(epoch)) { }
        catch (Exception ex)
        { if (IsCurrent(epoch)) _error = OnlineText.Error(ex); }
        finally
        {
            if (IsCurrent(epoch)) { _busy = false; Raise(); }
        }
    }
    /// <summary>Retries the exact pending command.</summary>
    public Task RetryPendingAsync()
    {
        // Resends the stored command with its original request ID and policy version.
        var pending = _pending;
        return pending is null ? Task.CompletedTask : SendAsync(pending, true);
    }
    private async Task SendAsync(GrowthCommand command, bool retry = false)
    {
        if (!retry)
        {
            // Only new commands get the snapshot's policy version as a fallback. Retries keep the
            // persisted command unchanged.
            command = command with { ExpectedPolicyVersion = command.ExpectedPolicyVersion
                ?? Snapshot?.Capabilities.PolicyVersion };
        }
        if (!_visible || _busy || !IsAuthenticated || _actor is not Guid actor || _server is not { } server) return;
        var epoch = _epoch; var token = _lifetime!.Token;
        _busy = true; _error = string.Empty; Raise();
        var complete = false;
        var gateHeld = false;
        // The unit-separator character keeps the server URI and actor ID apart in the key.
        var gateKey = string.Concat(server.AbsoluteUri, "\u001f", actor.ToString("N"));
        var gate = CommandGates.GetOrAdd(gateKey, static _ => new(1, 1));
        try
        {
            // Waits for any other send for the same server and actor, including one from another
            // instance. The wait is cancelled with the lifetime.
            await gate.WaitAsync(token);
            gateHeld = true;
            if (!IsCurrent(epoch)) return;
            var recorded = await _store.ReadAsync(server, actor);
            if (!IsCurrent(epoch)) return;
            // Another unresolved command blocks this one. The recorded command is shown as
            // pending, and RetryPendingAsync can resolve it.
            if (recorded is not null && recorded.RequestId != command.RequestId)
            {
                _pending = recorded; _status = L.Growth_Status_CheckPrevious; return;
            }
            // Persisted before the request, so a failure or cancellation leaves a command to retry
            // with the same request ID.
            await _store.WriteAsync(server, actor, command);
            if (!IsCurrent(epoch)) return;
            _pending = command;
            using var client = CreateClient(actor, server);
            var result = await client.CommandAsync(command, token);
            if (!IsCurrent(epoch)) return;
            // A reply for another request ID is an error, and the command stays stored.
            if (result.RequestId != command.RequestId)
                throw UserFacingError.Create(L.Growth_Error_WrongRequest);
            // A busy reply keeps both the stored command and _pending, so the user can retry.
            if (result.Outcome == GrowthOutcome.Busy) { _status = L.Growth_Status_Busy; return; }
            // Every other outcome, success or not, resolves the command, so the store entry is
            // cleared.
            await _store.WriteAsync(server, actor, null);
            if (!IsCurrent(epoch)) return;
            _pending = null;
            // After an accepted rename, the identity cache is updated at once. The platform is
            // told to invalidate only when the name actually changed.
            if (result.Outcome is GrowthOutcome.Accepted && command.Kind is GrowthCommandKind.UpdateProfile
                && command.DisplayName is { } appliedName && result.Version is { } appliedVersion)
            {
                var changed = Identities.Name(server, actor) != appliedName;
                Identities.Observe(server, actor, appliedVersion, appliedName);
                if (changed) _services.Platform?.InvalidatePublicIdentity(actor);
            }
            if (result.IsSuccess && command.Kind is GrowthCommandKind.UpdateAppearance or GrowthCommandKind.UpdateProfile)
                ConfirmedAppearance = command;
            // Success gives "appearance saved" for profile and appearance edits and "confirmed"
            // for the rest. A not-eligible profile or appearance edit gives the locked-appearance
            // error. Other outcomes go through Problem.
            _status = result.IsSuccess ? command.Kind is GrowthCommandKind.UpdateAppearance
                    or GrowthCommandKind.UpdateProfile
                ? L.Growth_Status_AppearanceSaved : L.Growth_Status_Confirmed
                : result.Outcome == GrowthOutcome.NotEligible && command.Kind is GrowthCommandKind.UpdateAppearance
                or GrowthCommandKind.UpdateProfile
                ? L.Growth_Error_LockedAppearance : Problem(result.Outcome, result.ErrorCode);
            AnnouncementRequested?.Invoke(_status);
            // Purchase, redeem and profile or appearance commands play a success or blocked cue.
            // Retries play no sound.
            if (!retry && command.Kind is GrowthCommandKind.Purchase or GrowthCommandKind.RedeemFragments
                or GrowthCommandKind.UpdateAppearance or GrowthCommandKind.UpdateProfile)
                OperationSoundRequested?.Invoke(result.IsSuccess ? GameSound.CuePurchase : GameSound.CueBlocked);
            if (result.Outcome == GrowthOutcome.Accepted && !retry)
            {
                // Only first accepted reward claims play a reward sound. The second value in each
                // step is passed through as given.
                GameSoundStep[] sounds = command.Kind switch
                {
                    GrowthCommandKind.DailyReward => [new(GameSound.RewardChest, 4000)],
                    GrowthCommandKind.LevelReward => [new(GameSound.RewardLevel, 5500)],
                    GrowthCommandKind.EventReward or GrowthCommandKind.CompleteDailyMissions => [new(GameSound.RewardClaim, 2250)],
                    _ => []
                };
                if (sounds.Length != 0) SoundRequested?.Invoke(sounds);
            }
            // Reached only when a reply was applied. Early returns and exceptions leave this
            // false.
            complete = true;
        }
        catch (OperationCanceledException) when (!IsCurrent(epoch)) { }
        catch (Exception ex)
        { if (IsCurrent(epoch)) _error = OnlineText.Error(ex); }
        finally
        {
            // Released only if acquired, so a cancelled wait does not release a slot it never
            // held.
            if (gateHeld) gate.Release();
            if (IsCurrent(epoch))
            {
                _busy = false;
                Raise();
                // A failed or unconfirmed send still runs a refresh deferred during it. A
                // completed send refreshes below instead.
                if (!complete && _refreshAgain) { _refreshAgain = false; _ = RefreshAsync(); }
            }
        }
        // The final refresh loads the server's state after the command.
        if (complete && IsCurrent(epoch)) await RefreshAsync();
    }
    /// <summary>
    /// Specific error codes take precedence over the outcome. For example, a NotEligible outcome
    /// with the device-claimed code shows the device message.
    /// </summary>
    private static string Problem(GrowthOutcome outcome, string? code) => code == Codes.DeviceClaimed ? L.Growth_Error_DeviceClaimed :
        code == Codes.Integrity ? L.Growth_Error_Integrity :
        code == Codes.GiftFirstRechargeRequired ? L.Growth_Error_GiftLocked :
        code == Codes.GiftCatalogUnavailable ? L.Growth_Error_GiftsFrozen :
        outcome switch
        {
            GrowthOutcome.NotEligible => L.Growth_Error_NotEligible,
            GrowthOutcome.NotOwned => L.Growth_Error_NotOwned,
            GrowthOutcome.InsufficientFunds => L.Growth_Error_Insufficient,
            GrowthOutcome.VersionConflict => L.Growth_Error_Version,
            GrowthOutcome.Unsupported => L.Growth_Error_Mode,
            GrowthOutcome.RequestConflict => L.Growth_Error_Conflict,
            _ => L.Growth_Error_Failed
        };
    /// <summary>
    /// Raises the listed properties, then the ad properties. RaiseAd may also start the ad window
    /// timer.
    /// </summary>
    private void Raise()
    {
        foreach (var property in new[]
        {
            nameof(Snapshot), nameof(Profile), nameof(Wallet), nameof(Progress), nameof(XpBoost), nameof(Stats),
            nameof(LevelRewards), nameof(Catalog), nameof(History), nameof(Inventory), nameof(Events), nameof(MissionCompletion), nameof(Leaderboard), nameof(IsAuthenticated), nameof(IsBusy), nameof(HasData), nameof(HasPendingCommand),
            nameof(ConfirmedAppearance), nameof(CanAct), nameof(Status), nameof(Error), nameof(HasMoreHistory), nameof(Ledger), nameof(AdOffered),
            nameof(CanWatchAd), nameof(AdLimitSummary), nameof(AdSummary), nameof(IsWatchingAd), nameof(AdMessage), nameof(SocialMoments), nameof(MomentComments), nameof(HasPendingMoment)
        })
            Raise(property);
        RaiseAd();
    }
    /// <summary>Requests the next authenticated public moment page.</summary>
    public async Task LoadMoreMomentsAsync()
    {
        // Same busy and cursor guards as the other page loaders, for the public moment feed.
        if (!_visible || _busy || !IsAuthenticated || _actor is not Guid actor || _server is null
            || !HasMoreMoments) return;
        var epoch = _epoch; var token = _lifetime!.Token; _busy = true; _error = string.Empty; Raise();
        try
        {
            using var client = CreateClient(actor, _server);
            var page = await client.MomentsAsync(_momentsCursor, token);
            if (!IsCurrent(epoch)) return;
            // Existing moments win over duplicate IDs from the new page.
            Moments = [.. Moments.Concat(page.Items).DistinctBy(moment => moment.Id)];
            _momentsCursor = page.Next;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex)
        { if (IsCurrent(epoch)) _error = OnlineText.Error(ex); }
        finally
        {
            if (IsCurrent(epoch)) { _busy = false; Raise(); }
        }
    }
}
