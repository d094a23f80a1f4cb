/*
 * Stores bot-voice settings in MAUI Preferences: a global speak switch that defaults to on, and
 * per-actor consent keyed by a prefix plus the actor's formatted Guid. Turning either off
 * interrupts BotVoiceAudio.
 */
namespace Alsatix.AccessibilityLab.Services;

public static class BotVoicePreferences
{
    public static bool Speak
    {
        get => Microsoft.Maui.Storage.Preferences.Default.Get(Text.ci, true);
        set
        {
            Microsoft.Maui.Storage.Preferences.Default.Set(Text.ci, value);
            if (!value) BotVoiceAudio.Interrupt();
        }
    }

    public static bool Consented(System.Guid actor)
    {
        return Microsoft.Maui.Storage.Preferences.Default.Get(Text.cK + actor.ToString(Text.cj), Text.an) ==
               Text.cL;
    }

    public static void SetConsent(System.Guid actor, bool granted)
    {
        Microsoft.Maui.Storage.Preferences.Default.Set(Text.cK + actor.ToString(Text.cj),
            granted ? Text.cL : Text.an);
        if (!granted) BotVoiceAudio.Interrupt();
    }
}
