/*
 * Keeps one shared snapshot of social badge counts and a ready-reward count for the signed-in
 * player, and raises Changed when either moves. Platform events, player switches and a five-minute
 * timer all feed Refresh, which restarts a 1.5-second delay so a burst becomes one Read on the
 * main thread. Read captures player, server and session in a ReadState and publishes only if that
 * state is still current after its awaits.
 */
using System.Text.Json;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.AccessibilityLab.Pages;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Shares the account social and reward badge snapshot with the root menu so
/// both expanded trees show the same unread intelligence.
/// </summary>
sealed class AppBadges
{
    /// <summary>
    /// Bursts are coalesced and stale reads are discarded so profile switching
    /// cannot leak one account's unread count into another.
    /// </summary>
    public static AppBadges Current { get; } = new();

    /// <summary>
    /// Debounce window: Refresh calls arriving within it cancel each other, so only the last one
    /// reads.
    /// </summary>
    static readonly TimeSpan Gather = TimeSpan.FromSeconds(1.5);
    static readonly TimeSpan Again = TimeSpan.FromMinutes(5);

    public SocialBadges Social { get; private set; } = new(0, 0, 0, 0, 0);
    public int Rewards { get; private set; }

    public event Action? Changed;

    PlatformSession? _platform;
    Guid? _player;
    bool _started;
    bool _reading;
    bool _again;
    /// <summary>
    /// Starts true so the first Read after startup also fetches rewards.
    /// </summary>
    bool _rewardsWanted = true;
    CancellationTokenSource? _gathering;
    IDispatcherTimer? _clock;

    public void Start()
    {
        // Start is idempotent; a second call neither resubscribes nor creates another timer.
        if (_started) return;
        _started = true;
        OnlineServices.Current.Changed += Attach;
        Attach();
        var ui = Application.Current?.Dispatcher;
        if (ui is { })
        {
            _clock = ui.CreateTimer();
            _clock.Interval = Again;
            _clock.Tick += (_, _) => Refresh(true);
            _clock.Start();
        }
    }

    void Attach()
    {
        var services = OnlineServices.Current;
        // Handlers move only when the platform instance changes, so repeated Changed events do not
        // subscribe twice.
        if (!ReferenceEquals(_platform, services.Platform))
        {
            if (_platform is not null)
            {
                _platform.SocialChanged -= Notify;
                _platform.OfficialChanged -= Notify;
                _platform.GrowthChanged -= GrowthChanged;
            }
            _platform = services.Platform;
            if (_platform is not null)
            {
                _platform.SocialChanged += Notify;
                _platform.OfficialChanged += Notify;
                _platform.GrowthChanged += GrowthChanged;
            }
        }

        // Clearing before the refresh means a new player never sees the previous player's counts
        // while the read is pending.
        if (_player != services.Player?.PlayerId)
        {
            _player = services.Player?.PlayerId;
            Publish(new SocialBadges(0, 0, 0, 0, 0), 0);
            Refresh(true);
        }
    }

    /// <summary>
    /// Caps the label: 42 shows as 42, while 120 shows as FormatWhole(99) followed by a plus sign.
    /// </summary>
    public static string SidebarText(int rewards) => rewards switch
    {
        <= 99 => GrowthVisual.FormatWhole(rewards),
        _ => GrowthVisual.FormatWhole(99) + "+",
    };

    public void Refresh(bool rewards = false)
    {
        // Budget, phase, advancement, and official fulfillment signals on
        // a debounce. The server notification is only a wake-up; never
        // reread the growth log once per arriving game message.
        _rewardsWanted |= rewards;
        // Canceling the prior token ends its delay task as canceled, which Notify(Task) ignores;
        // three calls within 1.5 s yield one Read. The rewards request is OR-ed in above, so an
        // earlier true survives a later false.
        _gathering?.Cancel();
        var gathering = _gathering = new CancellationTokenSource();
        Task.Delay(Gather, gathering.Token).ContinueWith(
            Notify,
            TaskScheduler.Default);
    }

    void Notify() => Refresh();
    void Notify(Task task)
    {
        if (!task.IsCanceled)
            MainThread.BeginInvokeOnMainThread(() => _ = Read());
    }

    void GrowthChanged() => Refresh(true);

    async Task Read()
    {
        var request = new ReadState();
        // A read already in flight absorbs this one; its finally block runs one more Read
        // afterwards, however many requests arrived.
        if (_reading) { _again = true; return; }
        request.services = OnlineServices.Current;
        request.player = request.services.Player;
        request.server = request.services.Server;
        if (request.player is null || request.server is null || request.services.LoginExpired)
        {
            // A displaced device must not keep the previous account's
            // servant or reward indicators. This is cached local state;
            // never manufacture an empty server page merely to clear it.
            Publish(new SocialBadges(0, 0, 0, 0, 0), 0);
            return;
        }
        _reading = true;
        var social = Social;
        var rewards = Rewards;
        // The flag is cleared before awaiting so a reward request arriving mid-read is kept for
        // the rerun.
        var wanted = _rewardsWanted;
        _rewardsWanted = false;
        try
        {
            try
            {
                using var client = new SocialClient(request.server, request.AccessToken);
                social = await client.BadgesAsync();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // A transient failure keeps the previous social counts.
            }
            if (wanted)
            {
                try
                {
                    using var growth = new GrowthClient(request.server, request.AccessToken);
                    var progress = await growth.ReadAsync();
                    var events = await growth.EventsAsync(default);
                    // Sums today's, this week's and level rewards, for example 2 + 1 + 3 = 6.
                    rewards = RewardSections.ReadyToday(progress, events.Events)
                        + RewardSections.ReadyWeek(events.Events)
                        + RewardSections.ReadyLevels(progress.LevelRewards).Count;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Restores the flag so the next read retries rewards; the previously published
                    // count stays.
                    _rewardsWanted = true;
                }
            }
            // Drops the results if the player, server or login state changed during the awaits.
            if (request.IsCurrent())
                Publish(social, rewards);
        }
        finally
        {
            _reading = false;
            if (_again)
            {
                _again = false;
                _ = Read();
            }
        }
    }

    void Publish(SocialBadges social, int rewards)
    {
        if (social == Social && rewards == Rewards) return;
        Social = social;
        Rewards = rewards;
        Changed?.Invoke();
    }

    sealed class ReadState
    {
        public OnlineServices services = null!;
        public AccountProfile player = null!;
        public Uri server = null!;
        public bool IsCurrent()
        {
            var now = services.Player;
            return now?.PlayerId == player.PlayerId
                && services.Server == server
                && !services.LoginExpired;
        }
        /// <summary>
        /// Once the session is no longer current the token delegate yields null instead of asking
        /// the services for a token.
        /// </summary>
        public Task<string?> AccessToken() => IsCurrent()
            ? services.AccessTokenAsync()
            : Task.FromResult<string?>(null);
    }
}
