/*
 * Answers sound lookups for the investigation game by scenario index. Each public lookup goes
 * through Find, which turns the index into a scenario code and picks the matching entry of Cases.
 * An entry gives its ambient asset name as the prefix, the lowercased code and the extension. It
 * also gives its moment sounds from a short kind-to-sound list, and its four method sounds by
 * counting up from one enum value. CaseSounds gathers one case's sounds, and AllCaseSounds gathers
 * every case's sounds once, when the type initializes. All separately lists the general cues with
 * a label, a 5 and a length in milliseconds, and Step turns any sound into a timed step.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Maps every bundled investigation scenario to the sound of its case moments.</summary>
public static class InvestigationSoundCatalog
{
    /// <summary>One scenario's sound material: its bed, its moments and its four method sounds.</summary>
    private sealed record Case(
        string Code,
        (InvestigationEventKind Event, GameSound Sound)[] Events,
        GameSound FirstMethod)
    {
        /// <summary>The ambient bed.</summary>
        public string Bed => GameSoundAssetNames.AmbienceAssetPrefix + Code.ToLowerInvariant() + GameSoundAssetNames.AudioExtension;

        /// <summary>Every sound this scenario can ask for.</summary>
        public IEnumerable<GameSound> Sounds =>
            Events.Select(e => e.Sound).Concat(Enumerable.Range(0, 4).Select(Method));

        /// <summary>The sound of a method, in the order the scenario lists them.</summary>
        private GameSound Method(int method) => (GameSound)((int)FirstMethod + method);
    }

    /// <summary>
    /// Entries are matched by scenario code, not by position, so their order need not follow
    /// InvestigationScenarios.All, and a scenario with no entry gets empty or null answers from
    /// every lookup except the Ending fallback in Event. Static initializers run in text order, so
    /// this array must stay above AllCaseSounds, which reads it while the type initializes and
    /// would otherwise see null. Only the CruiseShip entry lists an Ending sound. Each FirstMethod
    /// must be followed in the GameSound enum by the case's other three method sounds, since those
    /// are reached by adding 1 to 3 to it.
    /// </summary>
    private static readonly Case[] Cases =
    [
        new Case(
            InvestigationScenarios.All[0].Code,
            [(InvestigationEventKind.NewWitness, GameSound.InvestigationVaultAlarm)],
            GameSound.InvestigationVaultVent),
        new Case(
            InvestigationScenarios.All[1].Code,
            [(InvestigationEventKind.SecondTestimony, GameSound.InvestigationStudyTestimony)],
            GameSound.InvestigationStudyBalcony),
        new Case(
            InvestigationScenarios.All[2].Code,
            [(InvestigationEventKind.NewWitness, GameSound.InvestigationDossierWitness),
             (InvestigationEventKind.Supplies, GameSound.InvestigationDossierSupplies)],
            GameSound.InvestigationDossierHand),
        new Case(
            InvestigationScenarios.All[3].Code,
            [(InvestigationEventKind.SecondTestimony, GameSound.InvestigationGalleryTestimony)],
            GameSound.InvestigationGallerySculpture),
        new Case(
            InvestigationScenarios.All[4].Code,
            [(InvestigationEventKind.Blackout, GameSound.InvestigationShipThunder),
             (InvestigationEventKind.Supplies, GameSound.InvestigationShipSupplies)],
            GameSound.InvestigationShipSuitcase),
        new Case(
            InvestigationScenarios.All[5].Code,
            [(InvestigationEventKind.SecondTestimony, GameSound.InvestigationWitnessTestimony),
             (InvestigationEventKind.NewWitness, GameSound.InvestigationWitnessElevator)],
            GameSound.InvestigationWitnessStaff),
        new Case(
            InvestigationScenarios.All[6].Code,
            [(InvestigationEventKind.Supplies, GameSound.InvestigationOudSupplies),
             (InvestigationEventKind.SecondTestimony, GameSound.InvestigationOudTestimony)],
            GameSound.InvestigationOudWindowBox),
        new Case(
            InvestigationScenarios.All[7].Code,
            [(InvestigationEventKind.NewWitness, GameSound.InvestigationCupWhistle)],
            GameSound.InvestigationCupTunnelCart),
    ];

    /// <summary>Every sound a case can ask for; empty for one this catalogue doesn't cover.</summary>
    public static IReadOnlyList<GameSound> CaseSounds(int scenario) => Find(scenario)?.Sounds.ToArray() ?? [];

    /// <summary>The ambient bed of a case; none for one this catalogue doesn't cover.</summary>
    public static string? Ambience(int scenario) => Find(scenario)?.Bed;

    /// <summary>The sound of a case's <paramref name="kind"/> moment, if any.</summary>
    public static GameSound? Event(int scenario, InvestigationEventKind kind)
    {
        // An unknown scenario makes Find return null, and the empty fallback lets the loop run
        // zero times, so such a scenario still reaches the Ending rule below instead of throwing.
        foreach (var (eventKind, sound) in Find(scenario)?.Events ?? [])
        {
            // The first pair with the asked kind wins; no entry lists a kind twice, so the order
            // of pairs within an entry does not change the answer.
            if (eventKind == kind) return sound;
        }
        // With no listed sound, Ending falls back to the blackout cue and every other kind gives
        // null. For example, HarborVault's Opening gives its vault alarm, its Evidence gives null
        // and its Ending gives InvestigationBlackout, while CruiseShip's Ending gives its own
        // thunder sound.
        return kind == InvestigationEventKind.Blackout ? GameSound.InvestigationBlackout : null;
    }

    /// <summary>The sound of a case's <paramref name="method"/>; none for one this catalogue doesn't cover.</summary>
    public static GameSound? Method(int scenario, int method)
    {
        // Find returns null both for an index outside the scenario list and for a scenario with no
        // entry in Cases.
        var found = Find(scenario);
        // Only methods 0 to 3 exist for a case, the same four counted in Case.Sounds, so 4 or -1
        // gives null rather than an enum value outside the case's block. Otherwise method 2 of
        // HarborVault gives the GameSound two places after InvestigationVaultVent.
        return found is null || method is < 0 or >= 4 ? null : (GameSound)((int)found.FirstMethod + method);
    }

    /// <summary>
    /// Resolves a scenario index to its Case, or to null when there is none; every per-case lookup
    /// above depends on it.
    /// </summary>
    private static Case? Find(int scenario)
    {
        // The bounds check comes first, so a negative or too-large index returns null instead of
        // throwing on the array access below.
        if (scenario < 0 || scenario >= InvestigationScenarios.All.Length) return null;
        // The index is turned into a code through InvestigationScenarios.All, which lets Cases be
        // keyed by code and stay independent of the scenario list's order.
        var code = InvestigationScenarios.All[scenario].Code;
        // String equality here is ordinal and case-sensitive. Array.Find gives the first matching
        // entry, or null when no Case carries this code.
        return Array.Find(Cases, scenarioCase => scenarioCase.Code == code);
    }

    /// <summary>Every sound the bundled cases can ask for.</summary>
    public static IReadOnlySet<GameSound> AllCaseSounds { get; } = Cases.SelectMany(c => c.Sounds).ToHashSet();

    /// <summary>The three draw sounds, played in this order as an analysis runs.</summary>
    public static readonly GameSound[] Draws =
    [
        GameSound.InvestigationDraw1, GameSound.InvestigationDraw2, GameSound.InvestigationDraw3,
    ];

    /// <summary>The length of each draw sound.</summary>
    private static readonly int[] DrawMilliseconds = [300, 600, 800];

    /// <summary>Every general investigation sound, spoken or not.</summary>
    public static IReadOnlyList<SocialSoundInfo> All { get; } = Array.AsReadOnly(new[]
    {
        new SocialSoundInfo(GameSound.InvestigationDraw1, () => L.SoundCue_InvestigationDraw, 5, 300),
        new SocialSoundInfo(GameSound.InvestigationSearch, () => L.SoundCue_InvestigationSearch, 5, 1300),
        new SocialSoundInfo(GameSound.InvestigationInterrogation, () => L.SoundCue_InvestigationInterrogation, 5, 1000),
        new SocialSoundInfo(GameSound.InvestigationSurveillance, () => L.SoundCue_InvestigationSurveillance, 5, 700),
        new SocialSoundInfo(GameSound.InvestigationShield, () => L.SoundCue_InvestigationShield, 5, 350),
        new SocialSoundInfo(GameSound.InvestigationObstruction, () => L.SoundCue_InvestigationObstruction, 5, 1100),
        new SocialSoundInfo(GameSound.InvestigationBait, () => L.SoundCue_InvestigationBait, 5, 350),
        new SocialSoundInfo(GameSound.InvestigationTipOff, () => L.SoundCue_InvestigationTipOff, 5, 400),
        new SocialSoundInfo(GameSound.InvestigationConfront, () => L.SoundCue_InvestigationConfront, 5, 550),
        new SocialSoundInfo(GameSound.InvestigationPointGained, () => L.SoundCue_InvestigationPointGained, 5, 450),
        new SocialSoundInfo(GameSound.InvestigationFirstExposed, () => L.SoundCue_InvestigationFirstExposed, 5, 900),
        new SocialSoundInfo(GameSound.InvestigationRefused, () => L.SoundCue_InvestigationRefused, 5, 1100),
        new SocialSoundInfo(GameSound.InvestigationPointLost, () => L.SoundCue_InvestigationPointLost, 5, 400),
        new SocialSoundInfo(GameSound.InvestigationSeal, () => L.SoundCue_InvestigationSeal, 5, 1300),
        new SocialSoundInfo(GameSound.InvestigationAccusing, () => L.SoundCue_InvestigationAccusing, 5, 1500),
        new SocialSoundInfo(GameSound.InvestigationAccuse, () => L.SoundCue_InvestigationAccuse, 5, 1300),
        new SocialSoundInfo(GameSound.InvestigationReveal, () => L.SoundCue_InvestigationReveal, 5, 2100),
        new SocialSoundInfo(GameSound.InvestigationBlackout, () => L.SoundCue_InvestigationBlackout, 5, 2300),
        new SocialSoundInfo(GameSound.InvestigationVaultAlarm, () => L.SoundCue_InvestigationVaultAlarm, 5, 2000),
        new SocialSoundInfo(GameSound.InvestigationVaultVent, () => L.SoundCue_InvestigationVaultVent, 5, 1900),
        new SocialSoundInfo(GameSound.InvestigationVaultCode, () => L.SoundCue_InvestigationVaultCode, 5, 1100),
        new SocialSoundInfo(GameSound.InvestigationVaultWall, () => L.SoundCue_InvestigationVaultWall, 5, 1900),
        new SocialSoundInfo(GameSound.InvestigationVaultDrill, () => L.SoundCue_InvestigationVaultDrill, 5, 1900),
        new SocialSoundInfo(GameSound.InvestigationStudyTestimony, () => L.SoundCue_InvestigationStudyTestimony, 5, 2000),
        new SocialSoundInfo(GameSound.InvestigationStudyBalcony, () => L.SoundCue_InvestigationStudyBalcony, 5, 1850),
        new SocialSoundInfo(GameSound.InvestigationStudyKey, () => L.SoundCue_InvestigationStudyKey, 5, 1650),
        new SocialSoundInfo(GameSound.InvestigationStudyPassage, () => L.SoundCue_InvestigationStudyPassage, 5, 2100),
        new SocialSoundInfo(GameSound.InvestigationStudyString, () => L.SoundCue_InvestigationStudyString, 5, 300),
        new SocialSoundInfo(GameSound.InvestigationDossierWitness, () => L.SoundCue_InvestigationDossierWitness, 5, 650),
        new SocialSoundInfo(GameSound.InvestigationDossierSupplies, () => L.SoundCue_InvestigationDossierSupplies, 5, 300),
        new SocialSoundInfo(GameSound.InvestigationDossierHand, () => L.SoundCue_InvestigationDossierHand, 5, 450),
        new SocialSoundInfo(GameSound.InvestigationDossierMail, () => L.SoundCue_InvestigationDossierMail, 5, 1100),
        new SocialSoundInfo(GameSound.InvestigationDossierPhoto, () => L.SoundCue_InvestigationDossierPhoto, 5, 300),
        new SocialSoundInfo(GameSound.InvestigationDossierScanner, () => L.SoundCue_InvestigationDossierScanner, 5, 1350),
        new SocialSoundInfo(GameSound.InvestigationGalleryTestimony, () => L.SoundCue_InvestigationGalleryTestimony, 5, 1350),
        new SocialSoundInfo(GameSound.InvestigationGallerySculpture, () => L.SoundCue_InvestigationGallerySculpture, 5, 600),
        new SocialSoundInfo(GameSound.InvestigationGalleryHatch, () => L.SoundCue_InvestigationGalleryHatch, 5, 1250),
        new SocialSoundInfo(GameSound.InvestigationGalleryWorkshop, () => L.SoundCue_InvestigationGalleryWorkshop, 5, 1100),
        new SocialSoundInfo(GameSound.InvestigationGalleryCrate, () => L.SoundCue_InvestigationGalleryCrate, 5, 1600),
        new SocialSoundInfo(GameSound.InvestigationShipThunder, () => L.SoundCue_InvestigationShipThunder, 5, 2700),
        new SocialSoundInfo(GameSound.InvestigationShipSupplies, () => L.SoundCue_InvestigationShipSupplies, 5, 700),
        new SocialSoundInfo(GameSound.InvestigationShipSuitcase, () => L.SoundCue_InvestigationShipSuitcase, 5, 750),
        new SocialSoundInfo(GameSound.InvestigationShipPorthole, () => L.SoundCue_InvestigationShipPorthole, 5, 1400),
        new SocialSoundInfo(GameSound.InvestigationShipDinner, () => L.SoundCue_InvestigationShipDinner, 5, 1750),
        new SocialSoundInfo(GameSound.InvestigationShipOutageKey, () => L.SoundCue_InvestigationShipOutageKey, 5, 950),
        new SocialSoundInfo(GameSound.InvestigationWitnessTestimony, () => L.SoundCue_InvestigationWitnessTestimony, 5, 800),
        new SocialSoundInfo(GameSound.InvestigationWitnessElevator, () => L.SoundCue_InvestigationWitnessElevator, 5, 2300),
        new SocialSoundInfo(GameSound.InvestigationWitnessStaff, () => L.SoundCue_InvestigationWitnessStaff, 5, 600),
        new SocialSoundInfo(GameSound.InvestigationWitnessRoom, () => L.SoundCue_InvestigationWitnessRoom, 5, 1550),
        new SocialSoundInfo(GameSound.InvestigationWitnessCar, () => L.SoundCue_InvestigationWitnessCar, 5, 300),
        new SocialSoundInfo(GameSound.InvestigationWitnessRental, () => L.SoundCue_InvestigationWitnessRental, 5, 3000),
        new SocialSoundInfo(GameSound.InvestigationOudSupplies, () => L.SoundCue_InvestigationOudSupplies, 5, 1900),
        new SocialSoundInfo(GameSound.InvestigationOudTestimony, () => L.SoundCue_InvestigationOudTestimony, 5, 700),
        new SocialSoundInfo(GameSound.InvestigationOudWindowBox, () => L.SoundCue_InvestigationOudWindowBox, 5, 2400),
        new SocialSoundInfo(GameSound.InvestigationOudKeyCase, () => L.SoundCue_InvestigationOudKeyCase, 5, 2050),
        new SocialSoundInfo(GameSound.InvestigationOudWindowOud, () => L.SoundCue_InvestigationOudWindowOud, 5, 3000),
        new SocialSoundInfo(GameSound.InvestigationOudKeyOud, () => L.SoundCue_InvestigationOudKeyOud, 5, 3000),
        new SocialSoundInfo(GameSound.InvestigationCupWhistle, () => L.SoundCue_InvestigationCupWhistle, 5, 550),
        new SocialSoundInfo(GameSound.InvestigationCupTunnelCart, () => L.SoundCue_InvestigationCupTunnelCart, 5, 3000),
        new SocialSoundInfo(GameSound.InvestigationCupCardBag, () => L.SoundCue_InvestigationCupCardBag, 5, 3000),
        new SocialSoundInfo(GameSound.InvestigationCupTunnelReplica, () => L.SoundCue_InvestigationCupTunnelReplica, 5, 2400),
        new SocialSoundInfo(GameSound.InvestigationCupCardReplica, () => L.SoundCue_InvestigationCupCardReplica, 5, 2250),
    });

    /// <summary>The length of one of the game's own sounds.</summary>
    public static GameSoundStep Step(GameSound sound)
    {
        // The draw cues are checked first because their lengths come from DrawMilliseconds, a
        // table parallel to Draws: index 1, InvestigationDraw2, gives 600. InvestigationDraw1 also
        // appears in All with 300, which matches DrawMilliseconds[0], so both paths agree for it.
        var index = Array.IndexOf(Draws, sound);
        // For any other sound, the length comes from its entry in All, such as 1300 for
        // InvestigationSearch. A sound found in neither table gets 700. The third argument is
        // always 1d.
        return new(sound, index < 0
            ? All.FirstOrDefault(s => s.Sound == sound)?.Milliseconds ?? 700
            : DrawMilliseconds[index], 1d);
    }
}
