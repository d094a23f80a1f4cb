namespace Alsatix.Presentation;

/// <summary>Wire values of the bot voice service.</summary>
public static class BotVoiceWireProtocol
{
    public const string NoSpeechError = "no-speech";
}
