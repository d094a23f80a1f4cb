// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Windows.Media.Playback;
using Windows.Storage;

namespace Windows.Media.Core;

public sealed class MediaSource : IMediaPlaybackSource, IDisposable
{
    public static MediaSource CreateFromUri(Uri uri) => new();

    public static MediaSource CreateFromStorageFile(StorageFile file) => new();

    public void Dispose()
    {
    }
}
