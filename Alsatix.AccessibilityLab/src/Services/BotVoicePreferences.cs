/*
 * Stores bot-voice settings in MAUI Preferences: one device-wide switch that defaults to true, and
 * a consent flag per participant keyed by a fixed prefix plus the participant's Guid. Turning
 * either one off also calls BotVoiceAudio.Interrupt, so speech already playing stops as well as
 * future speech.
 */
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// The optional voices of game bots. This is the per device switch over all of them. It defaults to
/// on: a player who chose a voice expects to hear it.
/// </summary>
public static class BotVoicePreferences
{
    public static bool Speak
    {
        get => global::Microsoft.Maui.Storage.Preferences.Default.Get(afa.dav.Bm(), true);
        set
        {
            global::Microsoft.Maui.Storage.Preferences.Default.Set(afa.dav.Bm(), value);
            // Only a switch to false interrupts; switching back on starts nothing by itself.
            if (!value) BotVoiceAudio.Interrupt();
        }
    }

    /// <summary>Whether the player has accepted this participant's voice.</summary>
    public static bool Consented(Guid actor) => global::Microsoft.Maui.Storage.Preferences.Default.Get(
        afa.dav.BN() + actor.ToString(afa.dav.Bn()), afa.dav.aO()) == afa.dav.BO();

    /// <summary>
    /// Records the player's answer about a voice. A withdrawn answer silences the voice already playing.
    /// </summary>
    public static void SetConsent(Guid actor, bool granted)
    {
        // Builds the same key as Consented, so the two must stay in step; a refusal stores the
        // same value Consented falls back to, so refused and never-asked read alike.
        global::Microsoft.Maui.Storage.Preferences.Default.Set(afa.dav.BN() + actor.ToString(afa.dav.Bn()), granted ? afa.dav.BO() : afa.dav.aO());
        if (!granted) BotVoiceAudio.Interrupt();
    }
}
