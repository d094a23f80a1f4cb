using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class RaceGameEntryPage : ClubPage
{
    public RaceGameEntryPage(RaceGameKind kind, bool boardRockets = false)
    {
        var model = new RaceSetupViewModel(kind);
        var prefix = "race." + kind;
        var rules = "racegame.rules." + kind;
        var timeKey = "racegame.time." + kind;
        var rockets = kind == RaceGameKind.Tondiveeki && boardRockets;
        var start = new MatchStartOptions();
        var two = PlayerChoice(0, () => model.PlayersIndex = 0);
        var four = PlayerChoice(1, () => model.PlayersIndex = 1);

        void UpdatePrivateButtons()
        {
            two.Text = model.PlayerCount == 2
                ? Alsatix.Localization.L.RaceTable_TwoSelected
                : Alsatix.Localization.L.RaceTable_Two;
            four.Text = model.PlayerCount == 4
                ? Alsatix.Localization.L.RaceTable_FourSelected
                : Alsatix.Localization.L.RaceTable_Four;
            GameStyle.BindColor(two, Button.BackgroundColorProperty,
                model.PlayerCount == 2 ? GameStyle.Gold : GameStyle.Panel);
            GameStyle.BindColor(four, Button.BackgroundColorProperty,
                model.PlayerCount == 4 ? GameStyle.Gold : GameStyle.Panel);
            two.SetAppThemeColor(Button.TextColorProperty,
                GameStyle.Ink,
                model.PlayerCount == 2 ? GameStyle.Ink : GameStyle.DarkInk);
            four.SetAppThemeColor(Button.TextColorProperty,
                GameStyle.Ink,
                model.PlayerCount == 4 ? GameStyle.Ink : GameStyle.DarkInk);
            SemanticProperties.SetDescription(two, Alsatix.Localization.L.RaceTable_Two
                + (model.PlayerCount == 2
                    ? Alsatix.Localization.L.RaceTable_Selected
                    : AlsatixChar.Nbsp.ToString()));
            SemanticProperties.SetDescription(four, Alsatix.Localization.L.RaceTable_Four
                + (model.PlayerCount == 4
                    ? Alsatix.Localization.L.RaceTable_Selected
                    : AlsatixChar.Nbsp.ToString()));
            Preferences.Default.Set(prefix + AlsatixText.PlayercountSuffix, model.PlayerCount);
        }

        var setup = new RadioGroup { Title = Alsatix.Localization.L.RaceTable_Players, BackgroundColor = GameStyle.Panel };
        UpdatePrivateButtons();
        start.TimeControl = TimeControlStore.Load(timeKey);
        model.PropertyChanged += (_, _) => UpdatePrivateButtons();
        setup.AddChoice(two);
        setup.AddChoice(four);
        var play = rockets
            ? GameStyle.TeamButton("", () =>
            {
                Open(new OnlineRacePage(kind,
                    model.PlayerCount,
                    model.AllowBots,
                    true,
                    rules,
                    start.TimeControl));
            })
            : GameStyle.TeamButton("", () =>
            {
                Open(new PrivateTablePage(playerCount: model.PlayerCount, specificGameRulesKey: rules));
            });

        void UpdatePlay()
        {
            play.Text = Alsatix.Localization.L.MatchStart_Play
                      + AlsatixChar.Nbsp
                      + (model.PlayerCount == 2 ? Alsatix.Localization.L.RaceTable_Two : Alsatix.Localization.L.RaceTable_Four)
                      + AlsatixChar.Nbsp
                      + LocalizedTimeControls.Label(start.TimeControl);
        }

        start.PropertyChanged += (_, _) => UpdatePlay();
        var localPlay = GameStyle.TeamButton("", () =>
        {
            Open(new RaceGamePage(kind, model.PlayerCount, false, boardRockets));
        });
        UpdatePlay();

        var controls = rockets
            ? new VerticalStackLayout { Spacing = 12, Children =
            {
                GameStyle.TeamButton(Alsatix.Localization.L.Rockets_ConfigureTeams, () => Open(new LudoTeamPage())),
                play
            }}
            : new VerticalStackLayout { Spacing = 12, Children = { localPlay, play } };

        BuildChrome(controls, setup, atTop: true);
    }
}
