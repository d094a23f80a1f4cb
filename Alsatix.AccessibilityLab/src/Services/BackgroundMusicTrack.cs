using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Windows.Media.Core;
using Windows.Media.Playback;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Quiet looping background music, played through a native MediaPlayer.
/// </summary>
public sealed class BackgroundMusicTrack : IBackgroundMusicTrack, IDisposable
{
    private bool _disposed;
    private MediaPlayer? _player;

    public async Task PrepareAsync()
    {
        // The bundled track is copied once to the cache, and MediaSource points at the file itself.
        var file = Path.Combine(FileSystem.CacheDirectory, BackgroundMusicPlayback.ContentFileName);
        if (!File.Exists(file))
        {
            // Write off to the side and Move into place, so a reader only ever sees a complete file.
            var temporary = file + ".tmp" + Guid.NewGuid().ToString("N") + BackgroundMusicPlayback.TempExtension;
            try
            {
                await using (var input = await FileSystem.OpenAppPackageFileAsync(BackgroundMusicPlayback.Asset))
                await using (var output = File.Create(temporary))
                    await input.CopyToAsync(output);
                File.Move(temporary, file, overwrite: true);
            }
            finally
            {
                if (File.Exists(temporary))
                    File.Delete(temporary);
            }
        }
        if (_disposed)
            return;
        _player = new MediaPlayer
        {
            AutoPlay = false,
            IsLoopingEnabled = true,
            Volume = 0.2,
            AudioCategory = MediaPlayerAudioCategory.GameMedia,
        };
        // The ambience track must not respond to media buttons; Play/Pause are app-driven.
        _player.CommandManager.IsEnabled = false;
        _player.Source = MediaSource.CreateFromUri(new Uri(file));
    }

    public void Play()
    {
        if (_disposed)
            return;
        if (BackgroundMusicSession.CallActive)
        {
            Pause();
            return;
        }
        _player?.Play();
    }
    public void Pause()
    {
        if (_disposed)
            return;
        _player?.Pause();
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        try { Pause(); }
        catch (Exception exception) { AppFaultLog.Record("Background music", exception); }
        _disposed = true;
        (_player?.Source as IDisposable)?.Dispose();
        _player?.Dispose();
        _player = null;
    }
}
