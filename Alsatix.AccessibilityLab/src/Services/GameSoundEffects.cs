using System.Collections.Concurrent;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public sealed class GameSoundEffects : IDisposable
{
    /// <summary>
    /// Every live instance, so that one preference change silences all instances that share
    /// its key at once.
    /// </summary>
    private static readonly List<WeakReference<GameSoundEffects>> Instances = [];
    private readonly GameSound[] _bank;
    private readonly ConcurrentDictionary<GameSound, string> _files = new();
    private readonly string _preferenceKey;
    private readonly SoundEffectSession _session;
    private static readonly SemaphoreSlim CacheWork = new(2, 2);
    private bool _disposed;

    private const bool IsAndroid = false;

    /// <summary>
    /// Copies the effect out of the app package into the cache directory the first time it is
    /// asked for, so the player can open it as a file; later calls reuse the cached copy.
    /// </summary>
    private async Task<string> EnsureMaterializedAsync(GameSound sound, CancellationToken token)
    {
        var extension = GameSoundAssets.Extension(sound, IsAndroid);
        var folder = sound == GameSound.SocialAccepted ? "geography-companion" : "escape-lobby";
        var folderPath = Path.Combine(FileSystem.CacheDirectory, $"{folder}.package", $"Platforms/Android/Resources/raw/{sound.ToString().ToLowerInvariant()}{extension}");
        if (File.Exists(folderPath)) return folderPath;
        var destination = folderPath;
        var temporary = $"{folderPath}.{Guid.NewGuid():N}.tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            await using (var source = await FileSystem.OpenAppPackageFileAsync($"GameMedia/{GameSoundAssets.Name(sound)}{extension}"))
            await using (var target = File.Create(temporary))
                await source.CopyToAsync(target, token);
            token.ThrowIfCancellationRequested();
            try { File.Move(temporary, destination); } catch (IOException) when (File.Exists(destination)) { }
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
        return destination;
    }

    /// <summary>The key of the game-effects switch, the default for every bank.</summary>
    public const string EnabledPreferenceKey = "game.effects";

    public GameSoundEffects(IEnumerable<GameSound>? sounds = null, string? preferenceKey = EnabledPreferenceKey)
    {
        Instances.Add(new(this));
        _preferenceKey = preferenceKey ?? EnabledPreferenceKey;
        _bank = (sounds ?? Enum.GetValues<GameSound>().Where(sound => (int)sound <= 9 || sound == GameSound.SocialAccepted)).Distinct().ToArray();
        _session = new(PrepareOnDeviceAsync, ResolveVoice, AppFaultLog.Record);
    }

    /// <summary>
    /// Stops every live instance, whatever its preference key.
    /// </summary>
    internal static void StopAll()
    {
        foreach (var reference in Instances.ToArray())
            if (reference.TryGetTarget(out var instance)) instance.Stop();
            else Instances.Remove(reference);
    }

    /// <summary>
    /// The effects may be switched off. Unlike speech this does not interrupt anything — a
    /// queued announcement still plays — it only stops adding sound on top of it.
    /// </summary>
    public bool Enabled
    {
        get => Preferences.Default.Get(_preferenceKey, true);
        set => SetEnabled(_preferenceKey, value);
    }

    internal static void SetEnabled(string key, bool enabled)
    {
        Preferences.Default.Set(key, enabled);
        if (enabled) return;
        foreach (var reference in Instances.ToArray())
            if (reference.TryGetTarget(out var instance)) { if (instance._preferenceKey == key) instance.Stop(); }
            else Instances.Remove(reference);
    }

    /// <summary>
    /// Materializes the effects once so the first one played is not silent; the cache
    /// extraction itself runs off the UI thread.
    /// </summary>
    public Task PrepareAsync() => MainThread.InvokeOnMainThreadAsync(() => _session.Prepare(_bank));

    private async Task PrepareOnDeviceAsync(GameSound sound, CancellationToken token)
    {
        // Materialization gets its own 2-wide gate, apart from the session's 32-slot cap.
        if (!_bank.Contains(sound))
            throw new InvalidOperationException($"{sound} is not in this effects player's bank.");
        await CacheWork.WaitAsync(token);
        string file;
        try { file = await Task.Run(() => EnsureMaterializedAsync(sound, token), token); }
        finally { CacheWork.Release(); }
        token.ThrowIfCancellationRequested();
        _files[sound] = file;
    }

    /// <summary>
    /// Plays one effect to the end, without interrupting what is already being spoken.
    /// </summary>
    public void Play(GameSound sound) => Play(sound, null);

    public void Play(GameSound sound, Func<bool>? current) => Play(sound, 1, current);

    public void Play(GameSound sound, double level, Func<bool>? current)
    {
        var epoch = _playGeneration;
        MainThread.BeginInvokeOnMainThread(() => PlayNow(sound, level, () => epoch == _playGeneration && (current?.Invoke() ?? true)));
    }

    /// <summary>
    /// Queues the effect on the session; while a call is busy it plays at a fifth of its
    /// level unless it is one of the call's own tones.
    /// </summary>
    private void PlayNow(GameSound sound, double level, Func<bool> current)
    {
        if (!CanPlay(sound) || current?.Invoke() == false) return; // The picture is already gone: no sound for a dead screen.
        var volume = (PrivateCallSession.Current?.Busy != true || IsCallSound(sound) ? 1.0 : 0.2) * Math.Clamp(level, 0.0, 1.0);
        _session.Play(sound, volume, () => CanPlay(sound) && (current?.Invoke() ?? true));
    }

    /// <summary>The call's own tones, which a busy call neither mutes nor turns down.</summary>
    private static bool IsCallSound(GameSound sound) => sound is GameSound.SocialMicError or GameSound.SocialCallRing or GameSound.SocialCallConnected or GameSound.SocialCallEnded;

    /// <summary>
    /// The sound last started as a loop; its voice repeats and raises <see cref="LoopStarted"/>.
    /// </summary>
    private GameSound? _loop;

    /// <remarks>
    /// Raised on the main thread once a looped effect has started playing, for a caller that
    /// wants to begin accompanying music on the same beat.
    /// </remarks>
    public event Action? LoopStarted;

    /// <summary>
    /// Starts an effect that keeps repeating until another starts or <see cref="Stop"/> is
    /// called.
    /// </summary>
    public void PlayLoop(GameSound sound, double volume, Func<bool>? current = null)
    {
        var epoch = _playGeneration;
        bool IsCurrent() => epoch == _playGeneration && (current?.Invoke() ?? true);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (!CanPlay(sound) || !IsCurrent()) return;
            _loop = sound;
            _session.Play(sound, volume, () => CanPlay(sound) && IsCurrent());
        });
    }

    private bool CanPlay(GameSound sound) => !_disposed && Enabled
        && (PrivateCallSession.Current?.Busy != true || IsCallSound(sound) || _preferenceKey != SocialSoundSettings.Key && (int)sound < 146 && sound != GameSound.ChatMessage);

    /// <summary>
    /// Opens and starts the prepared file for the session; a looped effect raises
    /// <see cref="LoopStarted"/> once it is playing.
    /// </summary>
    private SoundEffectVoice? ResolveVoice(GameSound sound, double volume)
    {
        var loops = _loop == sound;
        var handle = OpenVoice(sound, volume, loops);
        if (loops && handle is not null) MainThread.BeginInvokeOnMainThread(() => LoopStarted?.Invoke());
        return handle;
    }

    /// <summary>
    /// Opens the prepared file and starts it. A failed playback faults the voice's task rather
    /// than being absorbed, so <see cref="SoundEffectSession"/> can release the voice.
    /// </summary>
    private SoundEffectVoice OpenVoice(GameSound sound, double volume, bool loop)
    {
        var completed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var player = new Windows.Media.Playback.MediaPlayer
            { AutoPlay = false, AudioCategory = Windows.Media.Playback.MediaPlayerAudioCategory.GameEffects, Volume = volume, IsLoopingEnabled = loop };
        Windows.Media.Core.MediaSource? source = null;
        try
        {
            player.CommandManager.IsEnabled = false;
            player.MediaEnded += (_, _) => completed.TrySetResult();
            player.MediaFailed += (_, _) => completed.TrySetException(new System.IO.IOException($"{sound} could not be played."));
            source = Windows.Media.Core.MediaSource.CreateFromUri(new(_files[sound]));
            player.Source = source;
            player.Play();
            return new SoundEffectVoice(completed.Task, () =>
            {
                completed.TrySetCanceled();
                try { player.Pause(); }
                finally { player.Dispose(); source.Dispose(); }
            });
        }
        catch
        {
            completed.TrySetCanceled();
            player.Dispose();
            source?.Dispose();
            throw;
        }
    }

    public void GiveSpeechPriority(string text) { }

    /// <summary>Raised after <see cref="Stop"/> has silenced this instance.</summary>
    internal event Action? PlaybackStopped;

    private int _playGeneration;

    /// <summary>
    /// Stops the one effect playing; anything queued but not yet started is dropped too, so
    /// leaving a screen does not leave a sound queued up to play after it.
    /// </summary>
    public void Stop()
    {
        Interlocked.Increment(ref _playGeneration);
        _session.Stop();
        PlaybackStopped?.Invoke();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _session.Dispose();
        _disposed = true;
        _files.Clear();
        // Drops this instance together with any that were already collected.
        Instances.RemoveAll(reference => !reference.TryGetTarget(out var instance) || ReferenceEquals(instance, this));
    }
}
