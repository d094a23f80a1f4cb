/*
 * Plays one looping ambience asset through a MediaPlayer that is created lazily and switched by
 * Refresh. Refresh combines the wish set by Start or Stop, the allowed callback and the state of
 * the call sessions. While preparation is not ready, a play request is deferred to _preparation,
 * which is given EnsurePackaged to copy the packaged audio into the cache and build the player. A
 * static list of weak references lets RefreshAll re-evaluate every live instance.
 */
using System.IO;
using Windows.Media.Core;
using Windows.Media.Playback;
using Alsatix.Client;
using Alsatix.Presentation.Services;
using AccessibilityLabStrings = Alsatix.Localization.AccessibilityLabStrings;

namespace Alsatix.AccessibilityLab.Services;

public sealed class TableAmbience(string asset, double volume, Func<bool> allowed) : IDisposable
{
    private static readonly List<WeakReference<TableAmbience>> Instances = new();
    private readonly TableAmbiencePreparation _preparation = new();
    private MediaPlayer? _player;
    private bool _wanted;
    private bool _disposed;
    private bool _registered;

    internal static void RefreshAll()
    {
        // Iterates over a copy because dead references are removed from the list during the loop.
        foreach (var reference in Instances.ToArray())
            if (reference.TryGetTarget(out var instance)) instance.Refresh(); else Instances.Remove(reference);
    }

    public void Start() { _wanted = true; Refresh(); }
    public void Stop() { _wanted = false; Refresh(); }

    public void Refresh()
    {
        if (_disposed) return;
        if (!_registered) { _registered = true; Instances.Add(new WeakReference<TableAmbience>(this)); }
        var play = _wanted && allowed() && !BackgroundMusicSession.CallActive &&
            (PrivateCallSession.Current is not { } current || !current.Busy);
        // While the preparation is not Ready, a play request goes to Ensure with Refresh and Fault
        // as callbacks and then returns. A pause request falls through instead, where a null
        // player makes it a no-op.
        if (play && !_preparation.Ready)
        {
            _preparation.Ensure(EnsurePackaged, Refresh, Fault);
            return;
        }
        try { if (play) _player?.Play(); else _player?.Pause(); }
        catch (Exception exception) { AppFaultLog.Record(AccessibilityLabStrings.Svc_TableAmbienceResumeFailed, exception); }
    }

    private async Task EnsurePackaged()
    {
        var platform = DeviceInfo.Platform == DevicePlatform.Android
            ? AccessibilityLabStrings.Svc_TableAmbienceOggExtension : AccessibilityLabStrings.Svc_TableAmbienceMp3Extension;
        var packagePath = AccessibilityLabStrings.Svc_TableAmbiencePackagePrefix + asset + AccessibilityLabStrings.Svc_TableAmbienceMiddle + platform;
        var cached = Path.Combine(FileSystem.CacheDirectory,
            AccessibilityLabStrings.Svc_TableAmbienceStemPrefix + asset + AccessibilityLabStrings.Svc_TableAmbienceMiddle + platform);
        // The cached copy is reused when it already exists. Otherwise it is written to a uniquely
        // named partial file and then moved into place, so a failed copy never leaves a truncated
        // file under the cached name.
        if (!File.Exists(cached))
        {
            var partial = cached + AccessibilityLabStrings.Svc_TableAmbienceMiddle + Guid.NewGuid().ToString(AccessibilityLabStrings.Svc_TableAmbiencePartialFormat) + AccessibilityLabStrings.Svc_TableAmbiencePartialSuffix;
            try
            {
                await using (var source = await FileSystem.OpenAppPackageFileAsync(packagePath))
                await using (var target = File.Create(partial)) await source.CopyToAsync(target);
                // Clearing partial marks success, so the finally block deletes the temporary file
                // only when the copy or the move failed.
                File.Move(partial, cached, true); partial = null;
            }
            finally { if (partial is not null && File.Exists(partial)) File.Delete(partial); }
        }
        // Dispose may have run during the copy; in that case no player is created.
        if (_disposed) return;
        using var interaction = UiOperationTracker.Current.Begin(AccessibilityLabStrings.Svc_TableAmbienceCreateOperation);
        _player = new MediaPlayer { AutoPlay = false, IsLoopingEnabled = true, Volume = volume,
            AudioCategory = MediaPlayerAudioCategory.GameEffects };
        // Detaches the player from the system media transport controls.
        _player.CommandManager.IsEnabled = false;
        _player.Source = MediaSource.CreateFromUri(new Uri(cached));
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true; _wanted = false;
        // Removes this instance and prunes collected entries in a single pass.
        Instances.RemoveAll(reference => !reference.TryGetTarget(out var instance) || ReferenceEquals(instance, this));
        ClearPlayer();
    }

    private void ClearPlayer()
    {
        try
        {
            // The field is cleared before teardown, so Refresh finds no player even if Pause or
            // Dispose throws. The inner finally still disposes the player when Pause or the source
            // disposal fails.
            var player = _player; _player = null;
            if (player is not null)
                try { player.Pause(); (player.Source as IDisposable)?.Dispose(); }
                finally { player.Dispose(); }
        }
        catch (Exception exception) { AppFaultLog.Record(AccessibilityLabStrings.Svc_TableAmbienceClearFailed, exception); }
    }

    private void Fault(Exception exception)
    {
        ClearPlayer();
        AppFaultLog.Record(AccessibilityLabStrings.Svc_TableAmbienceLoadFailed, exception);
    }
}
