// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Windows.Foundation;

namespace Windows.Media.Playback;

public interface IMediaPlaybackSource
{
}

public sealed class MediaPlayer : IDisposable
{
    public bool AutoPlay { get; set; }
    public bool IsLoopingEnabled { get; set; }
    public double Volume { get; set; }
    public MediaPlayerAudioCategory AudioCategory { get; set; }
    public MediaPlaybackCommandManager CommandManager { get; } = new();
    public IMediaPlaybackSource? Source { get; set; }

    public event TypedEventHandler<MediaPlayer, object> MediaEnded { add { } remove { } }
    public event TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> MediaFailed { add { } remove { } }

    public void Play()
    {
    }

    public void Pause()
    {
    }

    public void Dispose()
    {
    }
}

public sealed class MediaPlayerFailedEventArgs
{
}

public sealed class MediaPlaybackCommandManager
{
    public bool IsEnabled { get; set; }
}

public enum MediaPlayerAudioCategory
{
    Other,
    GameEffects,
    GameMedia,
    GameChat,
}
