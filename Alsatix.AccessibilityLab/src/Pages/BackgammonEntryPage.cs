/*
 * Builds a backgammon variant picker with one button per entry of BackgammonRules.AllVersions, a
 * guide label for the chosen variant, and buttons to start a game. The choice starts at the first
 * variant. A stored preference replaces it if that value is still in the list. Each click stores
 * the new choice and calls Select, which refreshes every button's selection state and the guide
 * text. The online and private-table buttons read the time control from the MatchStartOptions view
 * when tapped, and local play opens a game page with the current choice.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

// Backgammon entry screen. Lists the available variants with their guide
// text, remembers the last choice and starts an online, private or local game.
public sealed class BackgammonEntryPage : ClubPage
{
    private const string KindKey = "backgammon.rules";

    internal static string Instructions => L.Backgammon_Rules;

    public BackgammonEntryPage() : base(L.Games_Backgammon)
    {
        Title = L.ChooseGame;

        var heading = GameStyle.Title(L.ChooseGame);
        SemanticProperties.SetHeadingLevel(heading, SemanticHeadingLevel.Level1);
        Body.Add(heading);

        var intro = GameStyle.Label(L.GamesWithLobby + " " + L.NetworkRequired, 17, GameStyle.Muted);
        Body.Add(intro);

        var kinds = BackgammonRules.AllVersions.ToArray();
        var chosen = kinds[0];
        var buttons = new Button[kinds.Length];
        for (var i = 0; i < buttons.Length; i++)
            buttons[i] = GameStyle.Button(GameDisplayName.Backgammon(kinds[i]),
                "Games.Backgammon." + kinds[i], () => { }, true);
        try
        {
            // The first variant is the default. A stored value that is no longer in the list is
            // ignored, and a failed read is swallowed so the first variant stays chosen.
            var previous = Preferences.Default.Get(KindKey, chosen);
            if (kinds.Contains(previous)) chosen = previous;
        }
        catch { }

        // When a variant has no guide text of its own, the general backgammon rules are shown
        // instead.
        var rules = GameStyle.Label(BackgammonText.Guide(chosen) ?? Instructions, 17, GameStyle.Muted);
        Body.Add(rules);

        void Select()
        {
            for (var i = 0; i < kinds.Length; i++)
                GameStyle.SelectChoice(buttons[i], GameDisplayName.Backgammon(kinds[i]),
                    kinds[i] == chosen);
            rules.Text = BackgammonText.Guide(chosen) ?? Instructions;
        }

        for (var i = 0; i < buttons.Length; i++)
        {
            // Copying into a per-iteration local means each handler captures its own variant.
            // Reading kinds[i] inside the handler would see i after the loop has ended, which
            // equals kinds.Length and is out of range.
            var kind = kinds[i];
            buttons[i].Clicked += (_, _) =>
            {
                chosen = kind;
                // A failed write is ignored, so the choice still applies on this page but is not
                // remembered.
                try { Preferences.Default.Set(KindKey, kind); } catch { }
                Select();
            };
            Body.Add(buttons[i]);
        }

        var start = new MatchStartOptions(Alsatix.Presentation.GameIds.Backgammon);
        Body.Add(start);
        Body.Add(GameStyle.Button(L.BackgammonEntry_PlayOnline, "Games.Backgammon.Online",
            async () => await OnlineGameNavigation.OnlineAsync(2, true, true, start.TimeControl), false, true));
        Body.Add(GameStyle.Button(L.BackgammonEntry_CreatePrivateTable, "Games.Backgammon.PrivateTable",
            async () => { await OnlineGameNavigation.OpenPrivateTableAsync(2, 1, start.TimeControl); }, false, true));
        Body.Add(GameStyle.Button(L.PlayLocal, "Games.Backgammon.Local",
            () => Open(new BackgammonGamePage(false, chosen)), false, true));
        Body.Add(GameStyle.Button(L.Common_Back, "Games.Backgammon.Back", async () => await Navigation.PopAsync(), true));
    }
}
