/*
 * Keeps nine sound lanes while the window is in the foreground and plays each social cue on the
 * lane its catalog entry names. Attach ties window lifecycle events to Start and Cancel, and
 * routes OnlineServices changes to Synchronize on the main thread. A change of player, server or
 * login-expiry state tears the lanes down and rebuilds them. Otherwise, the platform's connection
 * state is fed into the connection cues. Playback is queued to the main thread and dropped if the
 * session, the lane generation or the caller's check changed in the meantime.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Alsatix.Client;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Social cues that may play away from their control.</summary>
public static class SocialSoundSession
{
    /// <summary>
    /// Reset whenever a session starts or the platform object changes; Observe yields the states
    /// whose cues Synchronize plays.
    /// </summary>
    private static readonly SocialConnectionCues ConnectionCues = new();
    private static Lane[]? _lanes;
    private static CancellationTokenSource? _lifetime;
    /// <summary>
    /// _attached makes Attach run once; _foreground lets the Enabled setter restart lanes only
    /// while the window is visible.
    /// </summary>
    private static bool _attached, _foreground;
    private static PlatformSession? _platform;
    /// <summary>
    /// Player, server and login state are captured at Start; Synchronize compares them against the
    /// current values to decide on a rebuild.
    /// </summary>
    private static Guid? _actor;
    private static Uri? _server;
    private static bool _loginExpired;

    public static bool Enabled
    {
        get => Preferences.Default.Get(SocialSoundSettings.Key, true);
        set
        {
            Preferences.Default.Set(SocialSoundSettings.Key, value);
            // Stop bumps each lane's generation so queued plays are dropped; lane 5 is left
            // running.
            if (_lanes is not null) for (int i = 0;
                i < _lanes.Length; i++) if (i is not 5) Stop(i);
            // Start returns early while a session exists, so this only starts lanes when none are
            // live.
            if (_foreground) Start();
        }
    }

    public static void Attach(Microsoft.Maui.Controls.Window window)
    {
        if (_attached) return;
        _attached = true;
        window.Activated += (_, _) => { _foreground = true; Start(); };
        window.Resumed += (_, _) => { _foreground = true; Start(); };
        window.Deactivated += (_, _) => { _foreground = false; Cancel(); };
        window.Stopped += (_, _) => { _foreground = false; Cancel(); };
        window.Destroying += (_, _) => { _foreground = false; Cancel(); };
        OnlineServices.Current.Changed += () => MainThread.BeginInvokeOnMainThread(Synchronize);
        _foreground = true;
        Start();
    }

    private static void Synchronize()
    {
        if (_actor == OnlineServices.Current.Player?.PlayerId &&
            _server == OnlineServices.Current.Server &&
            _loginExpired == OnlineServices.Current.LoginExpired)
        {
            // With no live session there are no lanes to play connection cues on.
            if (_lifetime is null) return;
            var platform = OnlineServices.Current.Platform;
            if (!ReferenceEquals(platform, _platform))
            {
                ConnectionCues.Reset();
                _platform = platform;
            }
            if (platform is not null)
                foreach (var state in ConnectionCues.Observe(platform.ConnectionState))
                    Play(state);
            return;
        }
        // A rebuild only restarts a session that was running; Start then retakes the snapshot.
        bool active = _lifetime is not null;
        Cancel();
        if (active) Start();
    }

    private static void Start()
    {
        if (_lifetime is not null) return;
        _actor = OnlineServices.Current.Player?.PlayerId;
        _server = OnlineServices.Current.Server;
        _loginExpired = OnlineServices.Current.LoginExpired;
        _lifetime = new();
        // Lane indexes 0 to 8; a sound whose catalog lane is outside this range never gets a bank.
        _lanes = [.. Enumerable.Range(0, 9).Select(CreateLane)];
        _platform = OnlineServices.Current.Platform;
        ConnectionCues.Reset();
        // The result is discarded, so the current connection state primes the cues without
        // sounding them.
        if (_platform is not null) ConnectionCues.Observe(_platform.ConnectionState);
        // Only lanes 0 to 7 are prepared ahead; lane 8 is created but not prepared here.
        foreach (var lane in _lanes.Take(8))
            if (lane.Sounds.Enabled) lane.Sounds.PrepareAsync();
    }

    private static void Cancel()
    {
        _lifetime?.Cancel(); _lifetime?.Dispose(); _lifetime = null;
        if (_lanes is not null) foreach (var lane in _lanes) lane.Sounds.Dispose();
        _lanes = null;
    }

    public static void Play(GameSound sound) => Play(sound, null);

    /// <summary>Play only while the caller still describes the same setup.</summary>
    public static void Play(GameSound sound, Func<bool>? current)
    {
        var generation = _lifetime;
        var lanes = _lanes;
        // Sounds missing from every catalog are ignored; when a sound is listed twice, the first
        // entry's lane wins.
        if (lanes is null || Find(sound) is not { } source) return;
        var lane = lanes[source.Lane];
        int epoch = lane.Generation;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Checked again on the main thread because Cancel, Stop or a rebuild may have run
            // after queueing. The same test is handed to the lane so it can recheck later.
            if (!ReferenceEquals(generation, _lifetime) || lanes != _lanes ||
                epoch != lane.Generation || current?.Invoke() == false ||
                _lifetime is null || !lane.Sounds.Enabled) return;
            lane.Sounds.Play(sound, () => ReferenceEquals(generation, _lifetime) &&
                epoch == lane.Generation && (current?.Invoke() ?? true));
        });
    }
    /// <summary>
    /// Rebuilt on each access, so Find and every CreateLane call enumerate all catalogs again.
    /// </summary>
    private static IEnumerable<SocialSoundInfo> Catalog =>
        SocialSoundCatalog.All.Concat(SupplementalSoundCatalog.All).Concat(BoardSoundCatalog.All)
        .Concat(GameBoardSoundCatalog.Social).Concat(GameBoardSoundCatalog.Salon)
        .Concat(GameBoardSoundCatalog.Entrances).Concat(GameBoardSoundCatalog.Tournaments)
        .Concat(GiftSoundCatalog.All);

    private static SocialSoundInfo? Find(GameSound sound) =>
        Catalog.FirstOrDefault(info=>info.Sound==sound);

    private static Lane CreateLane(int index) => new([.. Catalog.Where(info=>info.Lane==index)
        .Select(info=>info.Sound)], index);
    private sealed class Lane {
        public readonly GameSoundEffects Sounds;
        public int Generation;
        /// <summary>
        /// The connection lane follows its own preference key; every other lane follows the shared
        /// Enabled key.
        /// </summary>
        public Lane(GameSound[] bank, int index) { Sounds = new(
            bank, index == SocialSoundSettings.ConnectionLane ?
            SocialSoundSettings.ConnectionKey : SocialSoundSettings.Key); }
    }
    /// <summary>
    /// Raising Generation invalidates any play that captured the old epoch, including plays already
    /// queued.
    /// </summary>
    private static void Stop(int index) { if (_lanes is null) return;
        var lane = _lanes[index]; lane.Generation++; lane.Sounds.Stop(); }
    /// <summary>Stop a call's chime.</summary>
    public static void StopCallCue() =>
        MainThread.BeginInvokeOnMainThread(()=>Stop(3));
    /// <summary>Stop the council game cues.</summary>
    public static void StopCouncilGameCues() =>
        MainThread.BeginInvokeOnMainThread(()=>Stop(5));
}
