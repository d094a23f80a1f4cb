/*
 * Builds the setup screen for a Ludo or Snakes race game, where the player picks two or four
 * players and then starts a match. A RaceSetupViewModel holds the player choice and
 * MatchStartOptions holds the time control. Both raise PropertyChanged, which refreshes the button
 * texts, colours and spoken descriptions. Each refresh also writes the player count to Preferences
 * under a key built from the game kind. For Ludo with rockets, a team-configuration button and an
 * online play button replace the local and private-table buttons.
 */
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
    /// <summary>
    /// boardRockets only changes this page's layout for Ludo, but it is always passed on to the
    /// local RaceGamePage.
    /// </summary>
    public RaceGameEntryPage(RaceGameKind kind, bool boardRockets = false)
        : base(kind == RaceGameKind.Ludo ? Alsatix.Localization.L.Games_Ludo : Alsatix.Localization.L.Games_Snakes)
    {
        var model = new RaceSetupViewModel();
        // Keys are built from the enum name, so Ludo gives "race.Ludo", "racegame.rules.Ludo" and
        // "racegame.time.Ludo".
        var prefix = "race." + kind;
        var rules = "racegame.rules." + kind;
        var timeKey = "racegame.time." + kind;
        var rockets = kind == RaceGameKind.Ludo && boardRockets;
        var start = new MatchStartOptions(prefix);
        // The buttons only set PlayersIndex, and the rest of the page reads the resulting
        // PlayerCount and compares it with 2 and 4.
        var two = GameStyle.Button(Alsatix.Localization.L.RaceTable_Two, "RacePlayers2", () => model.PlayersIndex = 0);
        var four = GameStyle.Button(Alsatix.Localization.L.RaceTable_Four, "RacePlayers4", () => model.PlayersIndex = 1);

        // The button matching the current count gets the selected label, a gold background and a
        // "selected" suffix for screen readers. The other button gets a non-breaking space instead
        // of the suffix. The count is then saved, for example under "race.Snakes.playercount".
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
                    : "\u00A0"));
            SemanticProperties.SetDescription(four, Alsatix.Localization.L.RaceTable_Four
                + (model.PlayerCount == 4
                    ? Alsatix.Localization.L.RaceTable_Selected
                    : "\u00A0"));
            Preferences.Default.Set(prefix + ".playercount", model.PlayerCount);
        }

        var setup = new VerticalStackLayout { Spacing = 12, BackgroundColor = GameStyle.Panel, Children = { GameStyle.SectionTitle(Alsatix.Localization.L.RaceTable_Players) } };
        // This runs once before subscribing, so the buttons show the model's starting count before
        // any change.
        UpdatePrivateButtons();
        model.PropertyChanged += (_, _) => UpdatePrivateButtons();
        setup.Add(two);
        setup.Add(four);
        // The text starts empty and is filled by UpdatePlay.
        var play = rockets
            ? GameStyle.Button("", "RaceOnline", () =>
            {
                // The count, bot setting and time control are read when the button is tapped, not
                // when the page is built.
                Open(new OnlineRacePage(kind,
                    model.PlayerCount,
                    model.AllowBots,
                    true,
                    rules,
                    start.TimeControl));
            })
            : GameStyle.Button("", "RacePrivate", () =>
            {
                Open(new PrivateTablePage(playerCount: model.PlayerCount, rulesVersion: rules));
            });

        // For example, the label reads "Play", the two-player label and the time-control label,
        // joined by non-breaking spaces.
        void UpdatePlay()
        {
            play.Text = Alsatix.Localization.L.MatchStart_Play
                      + "\u00A0"
                      + (model.PlayerCount == 2 ? Alsatix.Localization.L.RaceTable_Two : Alsatix.Localization.L.RaceTable_Four)
                      + "\u00A0"
                      + LocalizedTimeControls.Label(start.TimeControl);
        }

        // Two subscriptions are needed because the count and the time control live on separate
        // objects.
        start.PropertyChanged += (_, _) => UpdatePlay();
        model.PropertyChanged += (_, _) => UpdatePlay();
        var localPlay = GameStyle.Button(Alsatix.Localization.L.PlayLocal, "RaceLocal", () =>
        {
            Open(new RaceGamePage(kind, model.PlayerCount, false, boardRockets));
        });
        UpdatePlay();

        // localPlay is always created but is only shown when rockets is false.
        var controls = rockets
            ? new VerticalStackLayout { Spacing = 12, Children =
            {
                GameStyle.Button(Alsatix.Localization.L.Rockets_ConfigureTeams, "RaceTeams", () => Open(new LudoTeamPage())),
                play
            }}
            : new VerticalStackLayout { Spacing = 12, Children = { localPlay, play } };

        Body.Add(setup);
        Body.Add(controls);
    }
}
