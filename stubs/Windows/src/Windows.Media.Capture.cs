// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Windows.Foundation;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;

namespace Windows.Media.Capture;

public delegate void MediaCaptureFailedEventHandler(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs);

public sealed class MediaCapture : IDisposable
{
    public event MediaCaptureFailedEventHandler Failed { add { } remove { } }

    public IAsyncAction InitializeAsync(MediaCaptureInitializationSettings mediaCaptureInitializationSettings) => Completed<object>.Instance;

    public IAsyncAction StartRecordToStreamAsync(MediaEncodingProfile encodingProfile, IRandomAccessStream stream) => Completed<object>.Instance;

    public IAsyncAction StopRecordAsync() => Completed<object>.Instance;

    public void Dispose()
    {
    }
}

public sealed class MediaCaptureFailedEventArgs
{
    public string Message => "";
}

public sealed class MediaCaptureInitializationSettings
{
    public StreamingCaptureMode StreamingCaptureMode { get; set; }
    public MediaCategory MediaCategory { get; set; }
}

public enum StreamingCaptureMode
{
    AudioAndVideo,
    Audio,
}

public enum MediaCategory
{
    Other,
    Speech,
}
