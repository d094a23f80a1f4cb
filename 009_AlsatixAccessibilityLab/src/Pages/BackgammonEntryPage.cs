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

    public BackgammonEntryPage()
    {
        Title = L.ChooseGame;

        var heading = Label(L.ChooseGame);
        heading.SemanticProperties.HeadingLevel = SemanticHeadingLevel.Level1;
        AddCentered(heading);

        var intro = Label(L.GamesWithLobby + " " + L.NetworkRequired);
        StyleMessage(intro);
        AddCentered(intro);

        var kinds = BackgammonText.MatchLengths.ToArray();
        var chosen = kinds[0];
        var buttons = new Button[kinds.Length];
        for (var i = 0; i < buttons.Length; i++)
            buttons[i] = GameStyle.Choice(GameDisplayName.Backgammon(kinds[i]),
                L.ChooseGame + " " + GameDisplayName.Backgammon(kinds[i]));
        try
        {
            var previous = Preferences.Default.Get(KindKey, chosen);
            if (kinds.Contains(previous)) chosen = previous;
        }
        catch { }

        var rules = Label(BackgammonText.Guide(chosen) ?? Instructions);
        StyleMessage(rules);
        AddCentered(rules);

        void Select()
        {
            for (var i = 0; i < kinds.Length; i++)
                GameStyle.SelectChoice(buttons[i], GameDisplayName.Backgammon(kinds[i]),
                    kinds[i] == chosen);
            rules.Text = BackgammonText.Guide(chosen) ?? Instructions;
        }

        for (var i = 0; i < buttons.Length; i++)
        {
            var kind = kinds[i];
            buttons[i].Clicked += (_, _) =>
            {
                chosen = kind;
                try { Preferences.Default.Set(KindKey, kind); } catch { }
                Select();
            };
            AddCentered(buttons[i]);
        }

        var start = new MatchStartOptions(L.ChooseGame, new BackgammonSettings(chosen).RulesVersion);
        AddCentered(start);
        AddCentered(GameStyle.Primary(GeneratedText.Create("Jouer en ligne", "Play online"),
            GeneratedText.Create("Cree un salon en ligne depuis cet ecran.", "Creates an online room from this screen."),
            new AsyncBusyAction(_ => OnlineGameNavigation.OnlineAsync(2, true, true, start.TimeControl)).Click, "Games.Backgammon.Online"));
        AddCentered(GameStyle.Primary(GeneratedText.Create("Créer un salon privé", "Create a private table"),
            GeneratedText.Create("Réservé à la version ordinaire BOTH.", "BOTH ordinary version only."),
            async () => { await OnlineGameNavigation.OpenPrivateTableAsync(2, 1, start.TimeControl); }, "Games.Backgammon.PrivateTable"));
        AddCentered(GameStyle.Primary(L.PlayLocal,
            L.PlayLocal + " " + GameDisplayName.Backgammon(chosen) + ". " + L.NoLobby,
            () => Open(new BackgammonGamePage(false, chosen))));
        AddCentered(GameStyle.Back(this));
        GameStyle.Seal(this);
    }
}
