/*
 * Holds a fixed table of six table-game cues, each with a localized name, the value 5 and a length
 * in milliseconds, and builds single play steps from it.
 */
using Alsatix.Localization;
namespace Alsatix.Presentation.Services;

/// <summary>The table-game cues with their names and lengths.</summary>
public static class BoardSoundCatalog {
	public static System.Collections.Generic.IReadOnlyList<SocialSoundInfo> All { get; } = System.Array.AsReadOnly(new[] {
		new SocialSoundInfo(GameSound.CueSafe, () => L.SoundCue_CueSafe, 5, 700),
		new SocialSoundInfo(GameSound.CueHomeLane, () => L.SoundCue_CueHomeLane, 5, 1000),
		new SocialSoundInfo(GameSound.CueBearOff, () => L.SoundCue_CueBearOff, 5, 750),
		new SocialSoundInfo(GameSound.CueReenter, () => L.SoundCue_CueReenter, 5, 650),
		new SocialSoundInfo(GameSound.CueBlocked, () => L.SoundCue_CueBlocked, 5, 800),
		new SocialSoundInfo(GameSound.CueDraw, () => L.SoundCue_CueDraw, 5, 1400),
	});

	public static SocialSoundInfo? Find(GameSound sound) => All.FirstOrDefault(a => a.Sound == sound);
	/// <summary>
	/// Sounds absent from the table, such as CueRound, get a 700 ms step.
	/// </summary>
	public static GameSoundStep Step(GameSound sound) => new(sound, Find(sound)?.Milliseconds ?? 700, 1);
}
