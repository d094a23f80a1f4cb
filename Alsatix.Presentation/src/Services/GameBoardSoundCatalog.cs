/*
 * Maps sound cues to entries holding a deferred localized label, a small number and a play length
 * in milliseconds, kept in five read-only lists. Find searches those lists in a fixed order, and
 * variant cues that have no entry fall back to their base cue. Step turns a cue into a playback
 * step using that length. FarkleSet picks which Farkle combination cue fits a chosen set of dice.
 * The lists are built once, when the type is first used, and are never changed afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Game-board sound cues with their play lengths, plus fallbacks from variant cues to their base cue.</summary>
public static class GameBoardSoundCatalog
{
    /// <summary>
    /// Play length of the SocialSearchTick entry in the Social list.
    /// </summary>
    public const int SearchTickMilliseconds = 1782;
    /// <summary>
    /// With each tick lasting 1782 ms, eight ticks span 14256 ms.
    /// </summary>
    public const int SearchTicks = 8;

    /// <summary>
    /// Searches Social, Games, Salon, Entrances and Tournaments in that order, and the first entry
    /// whose Sound matches wins, so if a cue were listed twice the earlier list would decide. Only
    /// when no entry matches does the switch send a variant to its base cue and search again, so
    /// SnakesHop3 resolves to the SnakesHop1 entry (250 ms). The range arms compare the enum's
    /// underlying values, so these variants must stay contiguous in the enum. The base cues must
    /// stay listed: SnakesHop1 falls inside its own range, so if it were missing the recursion
    /// would never end. Any other cue with no entry gives null.
    /// </summary>
    public static SocialSoundInfo Find(GameSound sound) => Social.Concat(Games).Concat(Salon).Concat(Entrances).Concat(Tournaments).FirstOrDefault(x => x.Sound == sound)
                                                         ?? (sound switch
                                                         {
                                                             >= GameSound.SnakesHop1 and <= GameSound.SnakesHop4 => Find(GameSound.SnakesHop1),
                                                             >= GameSound.SnakesRung2 and <= GameSound.SnakesRung3 => Find(GameSound.SnakesRung1),
                                                             >= GameSound.FarkleBank2 and <= GameSound.FarkleBank3 => Find(GameSound.FarkleBank1),
                                                             >= GameSound.SplendorGem2 and <= GameSound.SplendorGem3 => Find(GameSound.SplendorGem1),
                                                             GameSound.MilleBornesDrive25B => Find(GameSound.MilleBornesDrive25A),
                                                             GameSound.MilleBornesDrive50B => Find(GameSound.MilleBornesDrive50A),
                                                             GameSound.MilleBornesDrive75B => Find(GameSound.MilleBornesDrive75A),
                                                             GameSound.MilleBornesDrive100B => Find(GameSound.MilleBornesDrive100A),
                                                             GameSound.MilleBornesDrive200B => Find(GameSound.MilleBornesDrive200A),
                                                             GameSound.MilleBornesRoll2 => Find(GameSound.MilleBornesRoll1),
                                                             GameSound.MilleBornesCrash2 => Find(GameSound.MilleBornesCrash1),
                                                             GameSound.MilleBornesDraw2 => Find(GameSound.MilleBornesDraw1),
                                                             GameSound.MilleBornesPlay2 => Find(GameSound.MilleBornesPlay1),
                                                             GameSound.MilleBornesDiscard2 => Find(GameSound.MilleBornesDiscard1),
                                                             _ => null
                                                         });

    /// <summary>
    /// The length comes from Find, so variants pick up their base cue's length, and a cue with no
    /// entry at all gets 700 ms. For example, FarkleBank2 falls back to FarkleBank1 and gets 650
    /// ms.
    /// </summary>
    public static GameSoundStep Step(GameSound sound) => new(sound, Find(sound)?.Milliseconds ?? 700, 1);

    /// <summary>
    /// Bit b of mask selects dice[b]. Bits above 5 are ignored, and so are indices past the end of
    /// a shorter list. The checks run from the largest pattern down, and the first one that matches
    /// decides the cue.
    /// </summary>
    public static GameSound FarkleSet(IReadOnlyList<int> dice, int mask)
    {
        // For example, dice [5,5,5,1,2,3] with mask 0b000111 selects [5,5,5].
        int[] selected = Enumerable.Range(0, System.Math.Min(6, dice.Count)).Where(b => (mask & (1 << b)) != 0).Select(b => dice[b]).ToArray();
        // Holds the size of each run of equal values, sorted ascending, so [5,5,5,1] gives [1,3]
        // and a full set like [2,2,4,4,4,4] gives [2,4].
        int[] groups = selected.GroupBy(a => a).Select(a => a.Count()).OrderBy(a => a).ToArray();
        // All six selected dice share one value.
        if (selected.Length == 6 && groups.SequenceEqual(new[] { 6 })) return GameSound.FarkleSixKind;
        // Six groups can only come from six selected dice that all differ.
        if (groups.Length == 6) return GameSound.FarkleStraightSix;
        // These three patterns need all six dice to be selected. The length check keeps a smaller
        // selection from matching.
        if (selected.Length == 6 && groups.SequenceEqual(new[] { 2, 2, 2 })) return GameSound.FarkleThreePairs;
        if (selected.Length == 6 && groups.SequenceEqual(new[] { 2, 4 })) return GameSound.FarkleFourPair;
        if (selected.Length == 6 && groups.SequenceEqual(new[] { 3, 3 })) return GameSound.FarkleTwoTriples;
        // DefaultIfEmpty keeps Max from throwing when the mask selects nothing, and then largest
        // is 0.
        int largest = groups.DefaultIfEmpty(0).Max();
        // A group of six has already returned above, so in practice this arm is reached by exactly
        // five equal dice.
        if (largest >= 5) return GameSound.FarkleFiveKind;
        if (largest == 4) return GameSound.FarkleFourKind;
        if (largest == 3) return GameSound.FarkleThreeKind;
        // Distinct values, sorted, to test for a run of five.
        int[] distinct = selected.Distinct().OrderBy(a => a).ToArray();
        // Pairs each value with the one four places later. A difference of exactly 4 between five
        // distinct sorted integers means they are consecutive. For example, [2,3,4,5,6] gives
        // 6-2=4 and matches, while [1,2,3,4,6] gives 5 and does not.
        if (distinct.Length >= 5 && distinct.Zip(distinct.Skip(4), (a, b) => b - a).Any(a => a == 4)) return GameSound.FarkleStraightFive;
        // Every remaining case, an empty selection included, gives FarkleSingleFive unless a 1 was
        // selected, even when no 5 is present.
        return selected.Contains(1) ? GameSound.FarkleSingleOne : GameSound.FarkleSingleFive;
    }

    /// <summary>
    /// Each entry stores its label as a lambda, so the localized text is read when it is needed,
    /// not when the list is built. AsReadOnly wraps the array, so callers cannot replace entries.
    /// SocialSearchTick takes its length from the shared constant.
    /// </summary>
    public static IReadOnlyList<SocialSoundInfo> Social { get; } = System.Array.AsReadOnly(new[]
    {
        new SocialSoundInfo(GameSound.SocialSpectatorJoin, () => L.SoundCue_SocialSpectatorJoin, 0, 500),
        new SocialSoundInfo(GameSound.SocialSpectatorLeave, () => L.SoundCue_SocialSpectatorLeave, 0, 550),
        new SocialSoundInfo(GameSound.SocialSearchStart, () => L.SoundCue_SocialSearchStart, 0, 350),
        new SocialSoundInfo(GameSound.SocialMatchFound, () => L.SoundCue_SocialMatchFound, 0, 800),
        new SocialSoundInfo(GameSound.SocialSearchTick, () => L.SoundCue_SocialSearchTick, 0, SearchTickMilliseconds),
        new SocialSoundInfo(GameSound.SocialOfficialMessage, () => L.SoundCue_SocialOfficialMessage, 0, 1400),
        new SocialSoundInfo(GameSound.CueClockWarning, () => L.SoundCue_CueClockWarning, 5, 1100),
        new SocialSoundInfo(GameSound.CueClockTick, () => L.SoundCue_CueClockTick, 5, 200),
        new SocialSoundInfo(GameSound.CueClockTimeout, () => L.SoundCue_CueClockTimeout, 5, 550)
    });

    /// <summary>
    /// Only base cues are listed here: SnakesHop1, SnakesRung1, FarkleBank1, SplendorGem1, the
    /// Drive…A cues and the Mille Bornes cues ending in 1. Their numbered or B variants get their
    /// lengths through the fallback in Find, so adding a variant entry here would override that
    /// fallback for it.
    /// </summary>
    public static IReadOnlyList<SocialSoundInfo> Games { get; } = System.Array.AsReadOnly(new[]
    {
        new SocialSoundInfo(GameSound.SnakesHop1, () => L.SoundCue_SnakesHop1, 5, 250), new SocialSoundInfo(GameSound.SnakesRung1, () => L.SoundCue_SnakesRung1, 5, 200), new SocialSoundInfo(GameSound.SnakesBite, () => L.SoundCue_SnakesBite, 5, 2300), new SocialSoundInfo(GameSound.SnakesBounce, () => L.SoundCue_SnakesBounce, 5, 600),
        new SocialSoundInfo(GameSound.FarkleSingleOne, () => L.SoundCue_FarkleSingleOne, 5, 450), new SocialSoundInfo(GameSound.FarkleSingleFive, () => L.SoundCue_FarkleSingleFive, 5, 550), new SocialSoundInfo(GameSound.FarkleThreeKind, () => L.SoundCue_FarkleThreeKind, 5, 600), new SocialSoundInfo(GameSound.FarkleFourKind, () => L.SoundCue_FarkleFourKind, 5, 650),
        new SocialSoundInfo(GameSound.FarkleFiveKind, () => L.SoundCue_FarkleFiveKind, 5, 700), new SocialSoundInfo(GameSound.FarkleSixKind, () => L.SoundCue_FarkleSixKind, 5, 1050), new SocialSoundInfo(GameSound.FarkleStraightFive, () => L.SoundCue_FarkleStraightFive, 5, 750), new SocialSoundInfo(GameSound.FarkleStraightSix, () => L.SoundCue_FarkleStraightSix, 5, 800),
        new SocialSoundInfo(GameSound.FarkleThreePairs, () => L.SoundCue_FarkleThreePairs, 5, 900), new SocialSoundInfo(GameSound.FarkleFourPair, () => L.SoundCue_FarkleFourPair, 5, 1100), new SocialSoundInfo(GameSound.FarkleTwoTriples, () => L.SoundCue_FarkleTwoTriples, 5, 600), new SocialSoundInfo(GameSound.FarkleHotDice, () => L.SoundCue_FarkleHotDice, 5, 650),
        new SocialSoundInfo(GameSound.FarkleBust, () => L.SoundCue_FarkleBust, 5, 2000), new SocialSoundInfo(GameSound.FarkleBank1, () => L.SoundCue_FarkleBank1, 5, 650),
        new SocialSoundInfo(GameSound.NinetyNineLoseYou, () => L.SoundCue_NinetyNineLoseYou, 5, 400), new SocialSoundInfo(GameSound.NinetyNineLoseOther, () => L.SoundCue_NinetyNineLoseOther, 5, 450), new SocialSoundInfo(GameSound.NinetyNineLoseTwo, () => L.SoundCue_NinetyNineLoseTwo, 5, 1700), new SocialSoundInfo(GameSound.NinetyNineReverse, () => L.SoundCue_NinetyNineReverse, 5, 450),
        new SocialSoundInfo(GameSound.SplendorGem1, () => L.SoundCue_SplendorGem1, 5, 400), new SocialSoundInfo(GameSound.BackgammonLock, () => L.SoundCue_BackgammonLock, 5, 350),
        new SocialSoundInfo(GameSound.MilleBornesDrive25A, () => L.SoundCue_MilleBornesDrive25A, 5, 1200), new SocialSoundInfo(GameSound.MilleBornesDrive50A, () => L.SoundCue_MilleBornesDrive50A, 5, 1200), new SocialSoundInfo(GameSound.MilleBornesDrive75A, () => L.SoundCue_MilleBornesDrive75A, 5, 1200), new SocialSoundInfo(GameSound.MilleBornesDrive100A, () => L.SoundCue_MilleBornesDrive100A, 5, 1200), new SocialSoundInfo(GameSound.MilleBornesDrive200A, () => L.SoundCue_MilleBornesDrive200A, 5, 1200),
        new SocialSoundInfo(GameSound.MilleBornesRoll1, () => L.SoundCue_MilleBornesRoll1, 5, 900), new SocialSoundInfo(GameSound.MilleBornesStop, () => L.SoundCue_MilleBornesStop, 5, 1100), new SocialSoundInfo(GameSound.MilleBornesLimit, () => L.SoundCue_MilleBornesLimit, 5, 900), new SocialSoundInfo(GameSound.MilleBornesLimitEnd, () => L.SoundCue_MilleBornesLimitEnd, 5, 900),
        new SocialSoundInfo(GameSound.MilleBornesStall, () => L.SoundCue_MilleBornesStall, 5, 1200), new SocialSoundInfo(GameSound.MilleBornesFuel, () => L.SoundCue_MilleBornesFuel, 5, 1200), new SocialSoundInfo(GameSound.MilleBornesFlat, () => L.SoundCue_MilleBornesFlat, 5, 1100), new SocialSoundInfo(GameSound.MilleBornesSpare, () => L.SoundCue_MilleBornesSpare, 5, 1200),
        new SocialSoundInfo(GameSound.MilleBornesCrash1, () => L.SoundCue_MilleBornesCrash1, 5, 1200), new SocialSoundInfo(GameSound.MilleBornesRepair, () => L.SoundCue_MilleBornesRepair, 5, 1100), new SocialSoundInfo(GameSound.MilleBornesRightOfWay, () => L.SoundCue_MilleBornesRightOfWay, 5, 900), new SocialSoundInfo(GameSound.MilleBornesExtraTank, () => L.SoundCue_MilleBornesExtraTank, 5, 900),
        new SocialSoundInfo(GameSound.MilleBornesPunctureProof, () => L.SoundCue_MilleBornesPunctureProof, 5, 400), new SocialSoundInfo(GameSound.MilleBornesDrivingAce, () => L.SoundCue_MilleBornesDrivingAce, 5, 1000), new SocialSoundInfo(GameSound.MilleBornesFinish, () => L.SoundCue_MilleBornesFinish, 5, 1000),
        new SocialSoundInfo(GameSound.MilleBornesDraw1, () => L.SoundCue_MilleBornesDraw1, 5, 300), new SocialSoundInfo(GameSound.MilleBornesPlay1, () => L.SoundCue_MilleBornesPlay1, 5, 350), new SocialSoundInfo(GameSound.MilleBornesDiscard1, () => L.SoundCue_MilleBornesDiscard1, 5, 400)
    });
    /// <summary>
    /// Both SalonXoMark1 and SalonXoMark2 are listed directly, so neither goes through the fallback
    /// in Find.
    /// </summary>
    public static IReadOnlyList<SocialSoundInfo> Salon { get; } = System.Array.AsReadOnly(new[]
    {
        new SocialSoundInfo(GameSound.SalonCrocodileTooth, () => L.SoundCue_SalonCrocodileTooth, 5, 400), new SocialSoundInfo(GameSound.SalonCrocodileBite, () => L.SoundCue_SalonCrocodileBite, 5, 1600),
        new SocialSoundInfo(GameSound.SalonBombFuse, () => L.SoundCue_SalonBombFuse, 5, 700), new SocialSoundInfo(GameSound.SalonBombExplosion, () => L.SoundCue_SalonBombExplosion, 5, 2500),
        new SocialSoundInfo(GameSound.SalonFruitCut, () => L.SoundCue_SalonFruitCut, 5, 900), new SocialSoundInfo(GameSound.SalonXoMark1, () => L.SoundCue_SalonXoMark1, 5, 150), new SocialSoundInfo(GameSound.SalonXoMark2, () => L.SoundCue_SalonXoMark2, 5, 150),
        new SocialSoundInfo(GameSound.SalonSpyOut, () => L.SoundCue_SalonSpyOut, 5, 950), new SocialSoundInfo(GameSound.SalonGuessRight, () => L.SoundCue_SalonGuessRight, 5, 900), new SocialSoundInfo(GameSound.SalonGuessWrong, () => L.SoundCue_SalonGuessWrong, 5, 550)
    });
    /// <summary>
    /// Searched last by Find, after Entrances, even though it appears earlier in this file.
    /// </summary>
    public static IReadOnlyList<SocialSoundInfo> Tournaments { get; } = System.Array.AsReadOnly(new[]
    {
        new SocialSoundInfo(GameSound.TournamentNews, () => L.SoundCue_TournamentNews, 0, 900), new SocialSoundInfo(GameSound.TournamentTurn, () => L.SoundCue_TournamentTurn, 0, 850), new SocialSoundInfo(GameSound.TournamentMatch, () => L.SoundCue_TournamentMatch, 0, 2500), new SocialSoundInfo(GameSound.TournamentAdvance, () => L.SoundCue_TournamentAdvance, 0, 2500),
        new SocialSoundInfo(GameSound.TournamentOut, () => L.SoundCue_TournamentOut, 0, 1500), new SocialSoundInfo(GameSound.TournamentChampion, () => L.SoundCue_TournamentChampion, 0, 2500), new SocialSoundInfo(GameSound.TournamentJoined, () => L.SoundCue_TournamentJoined, 0, 2100), new SocialSoundInfo(GameSound.TournamentReminder, () => L.SoundCue_TournamentReminder, 0, 1200), new SocialSoundInfo(GameSound.TournamentFinal, () => L.SoundCue_TournamentFinal, 0, 2250)
    });

    /// <summary>
    /// The only entries that use 8 as their third argument.
    /// </summary>
    public static IReadOnlyList<SocialSoundInfo> Entrances { get; } = System.Array.AsReadOnly(new[] { new SocialSoundInfo(GameSound.EntryLion, () => L.SoundCue_EntryLion, 8, 2800), new SocialSoundInfo(GameSound.EntryDragon, () => L.SoundCue_EntryDragon, 8, 3200) });
}
