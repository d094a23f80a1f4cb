namespace Alsatix.AccessibilityLab;

/// <summary>Icons of the chat media controls; the buttons also take them as automation ids.</summary>
public static class GameAppIcons
{
    public const string Record = "record.png";
    public const string Microphone = "microphone.png";
    public const string Photo = "photo.png";
    public const string Save = "save.png";
    public const string Back = "back.png";
    public const string Call = "call.png";
    public const string Close = "close.png";
    public const string Stop = "stop.png";
}
