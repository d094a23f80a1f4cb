namespace Alsatix.Presentation;

/// <summary>Image files of the table voice buttons.</summary>
public static class Icons
{
    public const string MicOn = "microphone.png";
    public const string MicOff = "microphone-off.png";
    public const string SoundOn = "sound-on.png";
    public const string SoundOff = "sound-off.png";
    public const string Close = "close.png";
    public const string Options = "options.png";
}
