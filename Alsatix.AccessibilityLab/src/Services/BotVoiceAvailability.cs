namespace Alsatix.AccessibilityLab.Services;

/// <summary>Whether this device can record the bot voice at all.</summary>
internal static class BotVoiceAvailability
{
    public static bool Available => new BotVoiceAudio(static _ => Task.CompletedTask).CanRecord;
}
