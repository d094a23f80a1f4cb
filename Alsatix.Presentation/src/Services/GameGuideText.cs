/*
 * Turns game guide titles and rules that arrive in the GameId.English language into the current UI
 * language, and leaves any other text as it came. Both public methods work by comparison. They
 * render a resource in that fixed language, and only when the guide's text equals it exactly do
 * they return the same resource in the current language. Titles are matched in a switch and rules
 * through the Known table.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

public static class GameGuideText
{
    /// <summary>
    /// Runs the lookup with UiText set to the GameId.English language. The using block disposes the
    /// scope from UseLanguage once the lookup returns or throws.
    /// </summary>
    private static string InServerLanguage(Func<string> text)
    {
        using (UiText.UseLanguage(GameId.English.Language))
        {
            return text();
        }
    }

    /// <summary>
    /// Built once, when the class is first used. Original is fixed at that point, while each Text
    /// lambda runs on every call and so follows the current language. A game may have several
    /// entries, one for each rules text its guides can carry (Ludo and Snakes have three each), and
    /// Instructions tries them all. LudoTeams reuses the LudoRockets text, so a teams guide
    /// carrying that text gets the rocket rules.
    /// </summary>
    private static readonly KnownGuide[] Known =
    [
        new(GameIds.Backgammon, InServerLanguage(() => L.CatalogRules_Backgammon), () => L.CatalogRules_Backgammon),
        new(GameIds.Domino39, InServerLanguage(() => L.CatalogRules_Domino), () => L.CatalogRules_Domino),
        new(GameIds.DominoFives, InServerLanguage(() => L.CatalogRules_DominoFives), () => L.CatalogRules_DominoFives),
        new(GameIds.Chess, InServerLanguage(() => L.CatalogRules_Chess), () => L.CatalogRules_Chess),
        new(GameIds.Ludo, InServerLanguage(() => L.CatalogRules_LudoSeated), () => L.CatalogRules_LudoSeated),
        new(GameIds.Ludo, InServerLanguage(() => L.CatalogRules_Ludo), () => L.CatalogRules_Ludo),
        new(GameIds.Snakes, InServerLanguage(() => L.CatalogRules_SnakesGentler), () => L.CatalogRules_SnakesGentler),
        new(GameIds.Snakes, InServerLanguage(() => L.CatalogRules_Snakes), () => L.CatalogRules_Snakes),
        new(GameIds.Jackaroo, InServerLanguage(() => L.CatalogRules_Jackaroo), () => L.CatalogRules_Jackaroo),
        new(GameIds.DominoFives, InServerLanguage(() => L.CatalogLegacy_DominoFives), () => L.CatalogLegacy_DominoFives),
        new(GameIds.Ludo, InServerLanguage(() => L.CatalogLegacy_Ludo), () => L.CatalogLegacy_Ludo),
        new(GameIds.Snakes, InServerLanguage(() => L.CatalogLegacy_Snakes), () => L.CatalogLegacy_Snakes),
        new(GameIds.NinetyNine, InServerLanguage(() => L.CatalogLegacy_NinetyNine), () => L.CatalogLegacy_NinetyNine),
        new(GameIds.Farkle, InServerLanguage(() => L.CatalogLegacy_Farkle), () => L.CatalogLegacy_Farkle),
        new(GameIds.BackgammonMahbusa, GameId.English.BackgammonMahbusa, () => L.Backgammon_RulesMahbusa),
        new(GameIds.Backgammon31, GameId.English.BackgammonThirtyOne, () => L.Backgammon_RulesThirtyOne),
        new(GameIds.LudoRockets, GameId.English.LudoRockets, () => L.RaceRules_Rocket),
        new(GameIds.LudoTeams, GameId.English.LudoRockets, () => L.RaceRules_Rocket),
        new(GameIds.NinetyNine, GameId.English.NinetyNine, () => L.NinetyNine_Rules),
        new(GameIds.Scopa, GameId.English.Scopa, () => L.Scopa_Rules),
        new(GameIds.ScopaFifteen, GameId.English.ScopaFifteen, () => L.Scopa_RulesFifteen),
        new(GameIds.Estimation, GameId.English.Estimation, () => L.Estimation_Rules),
        new(GameIds.MilleBornes, GameId.English.MilleBornes, () => L.Mille_Rules_Text),
        new(GameIds.MilleBornesTeams, GameId.English.MilleBornes, () => L.Mille_Rules_Text),
        new(GameIds.Splendor, GameId.English.Splendor, () => L.Splendor_Rules),
        new(GameIds.Farkle, GameId.English.Farkle, () => L.Farkle_Rules),
    ];

    /// <summary>
    /// Here the fixed-language title is rendered afresh on each call. A Chess guide whose title
    /// equals the chess catalog title in that language comes back in the current language. Any
    /// other Chess title, or a game with no arm here, keeps guide.Title as it is.
    /// </summary>
    public static string Title(GameGuide guide) => guide.GameId switch
    {
        GameIds.Backgammon when guide.Title == InServerLanguage(() => L.CatalogTitle_Backgammon) => L.CatalogTitle_Backgammon,
        GameIds.BackgammonMahbusa when guide.Title == InServerLanguage(() => L.CatalogTitle_BackgammonMahbusa) => L.CatalogTitle_BackgammonMahbusa,
        GameIds.Backgammon31 when guide.Title == InServerLanguage(() => L.CatalogTitle_Backgammon31) => L.CatalogTitle_Backgammon31,
        GameIds.Domino39 when guide.Title == InServerLanguage(() => L.CatalogTitle_Domino) => L.CatalogTitle_Domino,
        GameIds.DominoFives when guide.Title == InServerLanguage(() => L.CatalogTitle_DominoFives) => L.CatalogTitle_DominoFives,
        GameIds.Chess when guide.Title == InServerLanguage(() => L.CatalogTitle_Chess) => L.CatalogTitle_Chess,
        GameIds.Ludo when guide.Title == InServerLanguage(() => L.CatalogTitle_Ludo) => L.CatalogTitle_Ludo,
        GameIds.LudoRockets when guide.Title == InServerLanguage(() => L.CatalogTitle_LudoRockets) => L.CatalogTitle_LudoRockets,
        GameIds.LudoTeams when guide.Title == InServerLanguage(() => L.CatalogTitle_LudoTeamsRockets) => L.CatalogTitle_LudoTeamsRockets,
        GameIds.Snakes when guide.Title == InServerLanguage(() => L.CatalogTitle_Snakes) => L.CatalogTitle_Snakes,
        GameIds.MilleBornes when guide.Title == InServerLanguage(() => L.CatalogTitle_MilleBornes) => L.CatalogTitle_MilleBornes,
        GameIds.MilleBornesTeams when guide.Title == InServerLanguage(() => L.CatalogTitle_MilleBornesTeams) => L.CatalogTitle_MilleBornesTeams,
        GameIds.Splendor when guide.Title == InServerLanguage(() => L.CatalogTitle_Splendor) => L.CatalogTitle_Splendor,
        GameIds.Scopa when guide.Title == InServerLanguage(() => L.Games_Scopa) => L.Games_Scopa,
        GameIds.ScopaFifteen when guide.Title == InServerLanguage(() => L.Games_ScopaFifteen) => L.Games_ScopaFifteen,
        GameIds.Estimation when guide.Title == InServerLanguage(() => L.Games_Estimation) => L.Games_Estimation,
        GameIds.Farkle when guide.Title == InServerLanguage(() => L.CatalogTitle_Farkle) => L.CatalogTitle_Farkle,
        GameIds.Jackaroo when guide.Title == InServerLanguage(() => L.CatalogTitle_Jackaroo) => L.CatalogTitle_Jackaroo,
        _ => guide.Title,
    };

    public static string Instructions(GameGuide guide)
    {
        // Entries are tried in table order and the first whose fixed text matches wins. With no
        // match the guide's own text is returned, so edited or unknown rules still show.
        foreach (KnownGuide known in Known.Where(known => known.GameId == guide.GameId))
        {
            if (guide.Instructions == known.Original)
            {
                return known.Text();
            }

            // When stack protection is on for this rules version, the known text followed by
            // GameId.StackSuffix is rebuilt as the translation, a paragraph break and the
            // translated stack rule. When it is off, that suffixed text matches nothing and passes
            // through untranslated.
            if (OnlineRaceRules.ProtectsStacks(guide.RulesVersion)
                && guide.Instructions == string.Concat(known.Original, GameId.StackSuffix))
            {
                return string.Concat(known.Text(), GameId.ParagraphBreak, L.RaceRules_Stack);
            }
        }

        return guide.Instructions;
    }

    private sealed record KnownGuide(string GameId, string Original, Func<string> Text);
}
