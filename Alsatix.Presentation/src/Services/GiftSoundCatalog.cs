/*
 * Resolves gift identifiers and entrance styles to GameSound values and their durations, all
 * checked against one static table, All. ForGift finds a gift in CouncilProgressCatalog.Gifts by
 * id or name, builds an enum name from that id and returns the sound only when All has an entry
 * for it. ForEntrance compares the style against fixed values first and falls back to club-level
 * tiers. Find and Step read the same table, and Step supplies a 2000 ms default when a sound has
 * no entry.
 */
using Alsatix.Localization;
using Alsatix.Contracts;
using Alsatix.Client;

namespace Alsatix.Presentation.Services;

/// <summary>Maps each gift and each entrance style to its sound.</summary>
public static class GiftSoundCatalog
{
    /// <summary>
    /// Passed as the lane argument of every entry in All.
    /// </summary>
    public const int Lane = 8;

    public static GameSound? ForGift(string gift)
    {
        // Null, empty or whitespace-only input yields null without touching the gift list.
        if (string.IsNullOrWhiteSpace(gift))
        {
            return null;
        }

        // A gift may be given by id or by name; the first gift matching either supplies the id
        // used below, and an unknown gift yields null.
        var id = CouncilProgressCatalog.Gifts.FirstOrDefault(item => item.Id == gift || item.Name == gift)?.Id;
        if (id is null)
        {
            return null;
        }

        // Each underscore-separated part gets its first letter upper-cased and the rest kept, so
        // "rocket_horse" becomes "GiftRocketHorse"; empty parts from doubled or trailing
        // underscores add nothing.
        var name = "Gift" + string.Concat(id.Split('_').Select(part =>
            part.Length == 0 ? string.Empty : char.ToUpperInvariant(part[0]) + part[1..]));
        // Both checks must pass: the name must parse to a GameSound member and All must list that
        // member, so an enum value without a table entry still yields null.
        return Enum.TryParse<GameSound>(name, out var sound)
            && All.Any(item => item.Sound == sound)
                ? sound
                : null;
    }

    /// <summary>
    /// Style matches are tried in order and ignore clubLevel; a null or unmatched style falls to
    /// the tiers, so level 25 gives EntryClubhigh, 30 or more EntryRoyal, and 9 gives null.
    /// </summary>
    public static GameSound? ForEntrance(string? style, int clubLevel) => style switch
    {
        var value when value == Br.FD() => GameSound.EntryStars,
        var value when value == Br.FE() => GameSound.EntryGarden,
        var value when value == Br.FF() => GameSound.EntryCarriage,
        var value when value == Br.Ff() => GameSound.EntryAirship,
        var value when value == Br.FG() => GameSound.EntrySportscar,
        var value when value == Br.Fd() => GameSound.EntryJet,
        var value when value == Br.Fe() => GameSound.EntryLion,
        var value when value == Br.Fg() => GameSound.EntryDragon,
        _ => clubLevel switch
        {
            >= 30 => GameSound.EntryRoyal,
            >= 20 => GameSound.EntryClubhigh,
            >= 10 => GameSound.EntryClub,
            _ => null
        }
    };

    /// <summary>
    /// Each text lambda is evaluated each time it is invoked rather than once when this list is
    /// built; Find and ForGift both search this list, so a sound missing here can't be resolved.
    /// </summary>
    public static IReadOnlyList<SocialSoundInfo> All { get; } =
    [
        new(GameSound.GiftRose, () => L.SoundCue_GiftRose, Lane, 2600),
        new(GameSound.GiftHeart, () => L.SoundCue_GiftHeart, Lane, 2210),
        new(GameSound.GiftCrown, () => L.SoundCue_GiftCrown, Lane, 3420),
        new(GameSound.GiftCastle, () => L.SoundCue_GiftCastle, Lane, 3400),
        new(GameSound.GiftStar, () => L.SoundCue_GiftStar, Lane, 1240),
        new(GameSound.GiftCoffee, () => L.SoundCue_GiftCoffee, Lane, 2900),
        new(GameSound.GiftCake, () => L.SoundCue_GiftCake, Lane, 3300),
        new(GameSound.GiftBouquet, () => L.SoundCue_GiftBouquet, Lane, 2120),
        new(GameSound.GiftBalloon, () => L.SoundCue_GiftBalloon, Lane, 2090),
        new(GameSound.GiftPeace, () => L.SoundCue_GiftPeace, Lane, 2500),
        new(GameSound.GiftTambourine, () => L.SoundCue_GiftTambourine, Lane, 1500),
        new(GameSound.GiftNice, () => L.SoundCue_GiftNice, Lane, 1840),
        new(GameSound.GiftLight, () => L.SoundCue_GiftLight, Lane, 2600),
        new(GameSound.GiftFlame, () => L.SoundCue_GiftFlame, Lane, 2200),
        new(GameSound.GiftFruit, () => L.SoundCue_GiftFruit, Lane, 1850),
        new(GameSound.GiftLantern, () => L.SoundCue_GiftLantern, Lane, 2400),
        new(GameSound.GiftOrchid, () => L.SoundCue_GiftOrchid, Lane, 2600),
        new(GameSound.GiftPerfume, () => L.SoundCue_GiftPerfume, Lane, 2220),
        new(GameSound.GiftOud, () => L.SoundCue_GiftOud, Lane, 2550),
        new(GameSound.GiftFalconPendant, () => L.SoundCue_GiftFalconPendant, Lane, 2400),
        new(GameSound.GiftRocketHorse, () => L.SoundCue_GiftRocketHorse, Lane, 2600),
        new(GameSound.GiftRocketTelescope, () => L.SoundCue_GiftRocketTelescope, Lane, 2870),
        new(GameSound.GiftLion, () => L.SoundCue_GiftLion, Lane, 4100),
        new(GameSound.GiftFireworks, () => L.SoundCue_GiftFireworks, Lane, 4390),
        new(GameSound.GiftGalaxy, () => L.SoundCue_GiftGalaxy, Lane, 4500),
        new(GameSound.GiftWarrior, () => L.SoundCue_GiftWarrior, Lane, 3730),
        new(GameSound.GiftSunset, () => L.SoundCue_GiftSunset, Lane, 4290),
        new(GameSound.GiftEagle, () => L.SoundCue_GiftEagle, Lane, 4500),
        new(GameSound.GiftYacht, () => L.SoundCue_GiftYacht, Lane, 4400),
        new(GameSound.GiftPalace, () => L.SoundCue_GiftPalace, Lane, 4700),
        new(GameSound.GiftPhoenix, () => L.SoundCue_GiftPhoenix, Lane, 4500),
        new(GameSound.GiftTea, () => L.SoundCue_GiftTea, Lane, 4650),
        new(GameSound.GiftSpeedboat, () => L.SoundCue_GiftSpeedboat, Lane, 4480),
        new(GameSound.GiftTrain, () => L.SoundCue_GiftTrain, Lane, 4400),
        new(GameSound.EntryStars, () => L.SoundCue_EntryStars, Lane, 3230),
        new(GameSound.EntryGarden, () => L.SoundCue_EntryGarden, Lane, 3200),
        new(GameSound.EntryCarriage, () => L.SoundCue_EntryCarriage, Lane, 4400),
        new(GameSound.EntryAirship, () => L.SoundCue_EntryAirship, Lane, 3600),
        new(GameSound.EntrySportscar, () => L.SoundCue_EntrySportscar, Lane, 4020),
        new(GameSound.EntryClub, () => L.SoundCue_EntryClub, Lane, 2090),
        new(GameSound.EntryClubhigh, () => L.SoundCue_EntryClubhigh, Lane, 2800),
        new(GameSound.EntryRoyal, () => L.SoundCue_EntryRoyal, Lane, 4400),
        new(GameSound.RocketBurst, () => L.SoundCue_RocketBurst, Lane, 1700),
        new(GameSound.EntryJet, () => L.SoundCue_EntryJet, Lane, 4700)
    ];

    /// <summary>
    /// Returns the first entry whose sound matches; the list holds each sound once, so order
    /// doesn't change the result.
    /// </summary>
    public static SocialSoundInfo? Find(GameSound sound) =>
        All.FirstOrDefault(item => item.Sound == sound);

    public static GameSoundStep Step(GameSound sound)
    {
        var info = Find(sound);
        // A sound without an entry still gets a step, lasting 2000 ms; the third argument is
        // always 1.
        return new GameSoundStep(sound, info?.Milliseconds ?? 2000, 1);
    }
}
