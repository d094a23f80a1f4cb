// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Windows.Media.MediaProperties;

public sealed class MediaEncodingProfile
{
    public AudioEncodingProperties Audio { get; set; } = new();

    public static MediaEncodingProfile CreateWav(AudioEncodingQuality quality) => new();
}

public sealed class AudioEncodingProperties
{
    public static AudioEncodingProperties CreatePcm(uint sampleRate, uint channelCount, uint bitsPerSample) => new();
}

public enum AudioEncodingQuality
{
    Auto,
    Low,
}
