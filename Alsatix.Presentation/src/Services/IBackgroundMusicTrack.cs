namespace Alsatix.Presentation.Services;

/// <summary>A prepared music stream that can be paused instantly and resumed where it stopped.</summary>
public interface IBackgroundMusicTrack : IDisposable
{
    /// <summary>Prepares the stream.</summary>
    Task PrepareAsync();
    /// <summary>Starts playback, if not already started.</summary>
    void Play();
    /// <summary>Pauses playback, keeping the position.</summary>
    void Pause();
}
