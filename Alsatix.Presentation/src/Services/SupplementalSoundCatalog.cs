/*
 * Lists the supplemental cues with their localised labels and lengths, and turns a cue into a
 * playback step whose duration comes from its entry. Lookup is a linear scan by sound, and a cue
 * that is not listed falls back to 700 milliseconds.
 */
using System.Linq;
using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Optional labels and timings for supplemental cues.</summary>
public static class SupplementalSoundCatalog
{
    /// <summary>
    /// Each label is a delegate, so the text is read from L whenever it is asked for rather than
    /// once when this list is built. The list is wrapped read-only, so callers cannot change it.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<SocialSoundInfo> All { get; } = System.Array.AsReadOnly(new[]
    {
        new SocialSoundInfo(GameSound.RocketLaunch, () => L.SoundCue_RocketLaunch, 5, 1300),
        new SocialSoundInfo(GameSound.CueMove, () => L.SoundCue_CueMove, 5, 480),
        new SocialSoundInfo(GameSound.CueScore, () => L.SoundCue_CueScore, 5, 1200),
        new SocialSoundInfo(GameSound.CuePenalty, () => L.SoundCue_CuePenalty, 5, 900),
        new SocialSoundInfo(GameSound.CueRound, () => L.SoundCue_CueRound, 5, 1200),
        new SocialSoundInfo(GameSound.CueFinish, () => L.SoundCue_CueFinish, 5, 1700),
        new SocialSoundInfo(GameSound.CueReserve, () => L.SoundCue_CueReserve, 5, 550),
        new SocialSoundInfo(GameSound.CueBank, () => L.SoundCue_CueBank, 5, 1200),
        new SocialSoundInfo(GameSound.CueHotDice, () => L.SoundCue_CueHotDice, 5, 1600),
        new SocialSoundInfo(GameSound.CueRecordStart, () => L.SoundCue_CueRecordStart, 7, 420),
        new SocialSoundInfo(GameSound.CueRecordStop, () => L.SoundCue_CueRecordStop, 7, 500),
        new SocialSoundInfo(GameSound.CueSent, () => L.SoundCue_CueSent, 6, 900),
        new SocialSoundInfo(GameSound.CueUnconfirmed, () => L.SoundCue_CueUnconfirmed, 6, 900),
        new SocialSoundInfo(GameSound.CuePurchase, () => L.SoundCue_CuePurchase, 6, 1600),
        new SocialSoundInfo(GameSound.Dice, () => L.SoundCue_Dice, 5, 800),
        new SocialSoundInfo(GameSound.OwnTurn, () => L.SoundCue_OwnTurn, 5, 900),
    });

    /// <summary>
    /// Returns the first entry for the sound, or null when none is listed.
    /// </summary>
    public static SocialSoundInfo? Find(GameSound sound) =>
        All.FirstOrDefault(candidate => candidate.Sound == sound);

    public static GameSoundStep Step(GameSound sound)
    {
        return new GameSoundStep(sound, Find(sound)?.Milliseconds ?? 700, 1d);
    }
}
