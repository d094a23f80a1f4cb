/*
 * Holds a fixed table of extra game sounds, each with a localized label and two numbers, and turns
 * a sound into a playback step. Find looks up a sound's entry in the table, and Step takes its
 * duration from that entry or falls back to a default.
 */
namespace Alsatix.Presentation.Services;

public static class SupplementalSoundCatalog
{
    /// <summary>
    /// The array is wrapped read-only, so callers cannot change entries through this list. Each
    /// label lambda reads its localized text when it is invoked, not once when the table is built.
    /// </summary>
    public static IReadOnlyList<SocialSoundInfo> All { get; } = Array.AsReadOnly(new[]
    {
        new SocialSoundInfo(GameSound.RocketLaunch, () => Alsatix.Localization.L.SoundCue_RocketLaunch, 5, 1300),
        new SocialSoundInfo(GameSound.CueMove, () => Alsatix.Localization.L.SoundCue_CueMove, 5, 480),
        new SocialSoundInfo(GameSound.CueScore, () => Alsatix.Localization.L.SoundCue_CueScore, 5, 1200),
        new SocialSoundInfo(GameSound.CuePenalty, () => Alsatix.Localization.L.SoundCue_CuePenalty, 5, 900),
        new SocialSoundInfo(GameSound.CueRound, () => Alsatix.Localization.L.SoundCue_CueRound, 5, 1200),
        new SocialSoundInfo(GameSound.CueFinish, () => Alsatix.Localization.L.SoundCue_CueFinish, 5, 1700),
        new SocialSoundInfo(GameSound.CueReserve, () => Alsatix.Localization.L.SoundCue_CueReserve, 5, 550),
        new SocialSoundInfo(GameSound.CueBank, () => Alsatix.Localization.L.SoundCue_CueBank, 5, 1200),
        new SocialSoundInfo(GameSound.CueHotDice, () => Alsatix.Localization.L.SoundCue_CueHotDice, 5, 1600),
        new SocialSoundInfo(GameSound.CueRecordStart, () => Alsatix.Localization.L.SoundCue_CueRecordStart, 7, 420),
        new SocialSoundInfo(GameSound.CueRecordStop, () => Alsatix.Localization.L.SoundCue_CueRecordStop, 7, 500),
        new SocialSoundInfo(GameSound.CueSent, () => Alsatix.Localization.L.SoundCue_CueSent, 6, 900),
        new SocialSoundInfo(GameSound.CueUnconfirmed, () => Alsatix.Localization.L.SoundCue_CueUnconfirmed, 6, 900),
        new SocialSoundInfo(GameSound.CuePurchase, () => Alsatix.Localization.L.SoundCue_CuePurchase, 6, 1600),
        new SocialSoundInfo(GameSound.Dice, () => Alsatix.Localization.L.SoundCue_Dice, 5, 800),
        new SocialSoundInfo(GameSound.OwnTurn, () => Alsatix.Localization.L.SoundCue_OwnTurn, 5, 900)
    });

    /// <summary>
    /// A linear search that returns the first entry for the sound, or the default when no entry
    /// matches.
    /// </summary>
    public static SocialSoundInfo? Find(GameSound sound) => All.FirstOrDefault(item => item.Sound == sound);

    /// <summary>
    /// A sound missing from this table gets a 700 ms step; a listed sound such as CueMove uses its
    /// entry's Milliseconds.
    /// </summary>
    public static GameSoundStep Step(GameSound sound) => new(sound, Find(sound)?.Milliseconds ?? 700);
}
