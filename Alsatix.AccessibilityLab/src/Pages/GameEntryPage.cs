/*
 * Builds the domino or chess entry screen, where a player picks table size and scoring style and
 * then starts an online match, a private table, a practice game or a tournament. The constructor
 * restores saved choices into a GameSetupViewModel, and the option buttons only change that model.
 * Each model change raises PropertyChanged, which runs the local Refresh routine. Refresh redraws
 * button labels, colours and screen reader text, and writes the choices back to preferences. The
 * action buttons read the model and the start options only when tapped, so they use the latest
 * selections.
 */
using Alsatix.Chess;
using Alsatix.Domino;
using Alsatix.RaceGames;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Alsatix.Scopa;
using Alsatix.Splendor;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class GameEntryPage : ClubPage
{
    public GameEntryPage(bool chess = false) : base(L.GameEntry_Title)
    {
        Title = L.GameEntry_Title;
        var model = new GameSetupViewModel();
        var start = new MatchStartOptions(chess ? Alsatix.Presentation.GameIds.Chess : Alsatix.Presentation.GameIds.Domino39, chess);
        // Only a stored count of exactly 4 selects index 1. A missing key falls back to 2, and any
        // other stored value, such as 3, also lands on index 0, the two-player choice.
        model.SizeIndex = Preferences.Default.Get(ReleaseFlags.DominoPlayersPrefKey, 2) == 4 ? 1 : 0;
        model.AllFives = Preferences.Default.Get(ReleaseFlags.AllFivesPrefKey, false);
        model.ManualDraw = DominoInputPreferences.ManualDraw;
        BindingContext = model;
        var two = WideButton(L.GameEntry_TwoPlayers, this, () => model.SizeIndex = 0);
        var four = WideButton(L.GameEntry_FourPlayers, this, () => model.SizeIndex = 1);
        var classic = WideButton(L.GameEntry_Standard, this, () => model.AllFives = false);
        var fives = WideButton(L.GameEntry_Fives, this, () => model.AllFives = true);

        // Keeps each pair of buttons exclusive in appearance: the chosen one gets the Gold
        // background, the selected label and a spoken selected description, while the other
        // returns to Panel.
        void Refresh()
        {
            two.Text = model.PlayerCount == 2 ? L.GameEntry_TwoSelected : L.GameEntry_TwoPlayers;
            four.Text = model.PlayerCount == 4 ? L.GameEntry_FourSelected : L.GameEntry_FourPlayers;
            GameStyle.BindColor(two, VisualElement.BackgroundColorProperty, model.PlayerCount == 2 ? GameStyle.Gold : GameStyle.Panel);
            GameStyle.BindColor(four, VisualElement.BackgroundColorProperty, model.PlayerCount == 4 ? GameStyle.Gold : GameStyle.Panel);
            two.SetAppThemeColor(Button.TextColorProperty, GameStyle.Ink, model.PlayerCount == 2 ? GameStyle.Ink : GameStyle.DarkInk);
            four.SetAppThemeColor(Button.TextColorProperty, GameStyle.Ink, model.PlayerCount == 4 ? GameStyle.Ink : GameStyle.DarkInk);
            SemanticProperties.SetDescription(two, model.PlayerCount == 2 ? L.Common_SelectedSpeech(L.GameEntry_TwoPlayers) : L.GameEntry_TwoPlayers);
            SemanticProperties.SetDescription(four, model.PlayerCount == 4 ? L.Common_SelectedSpeech(L.GameEntry_FourPlayers) : L.GameEntry_FourPlayers);
            // Every tap is saved at once, and the count written here is what the constructor reads
            // back on the next visit.
            Preferences.Default.Set(ReleaseFlags.DominoPlayersPrefKey, model.PlayerCount);
            Preferences.Default.Set(ReleaseFlags.AllFivesPrefKey, model.AllFives);
            DominoInputPreferences.ManualDraw = model.ManualDraw;
            // These tests run the opposite way to the fives button's, because the standard option
            // is the selected one when AllFives is false.
            classic.Text = model.AllFives ? L.GameEntry_Standard : L.GameEntry_StandardSelected;
            fives.Text = model.AllFives ? L.GameEntry_FivesSelected : L.GameEntry_Fives;
            GameStyle.BindColor(classic, VisualElement.BackgroundColorProperty, model.AllFives ? GameStyle.Panel : GameStyle.Gold);
            GameStyle.BindColor(fives, VisualElement.BackgroundColorProperty, model.AllFives ? GameStyle.Gold : GameStyle.Panel);
            classic.SetAppThemeColor(Button.TextColorProperty, GameStyle.Ink, model.AllFives ? GameStyle.DarkInk : GameStyle.Ink);
            fives.SetAppThemeColor(Button.TextColorProperty, GameStyle.Ink, model.AllFives ? GameStyle.Ink : GameStyle.DarkInk);
            SemanticProperties.SetDescription(classic, !model.AllFives ? L.Common_SelectedSpeech(L.GameEntry_StandardDescription) : L.GameEntry_StandardDescription);
            SemanticProperties.SetDescription(fives, model.AllFives ? L.Common_SelectedSpeech(L.GameEntry_FivesDescription) : L.GameEntry_FivesDescription);
        }

        model.PropertyChanged += (_, _) => Refresh();
        // The handler fires only on later changes, so without this call the buttons would keep
        // their plain labels and colours until the first tap.
        Refresh();
        // For chess, the private table button always asks for two seats and the chess rules
        // version, whatever the domino choices above say.
        Content = new ScrollView { Content = new VerticalStackLayout { Spacing = 18, Padding = PageMargin, Children =
        {
            Instruction(L.GameEntry_Intro),
            new IslandGameMasterSelector(),
            start,
            two,
            four,
            classic,
            fives,
            WideButton(L.GameEntry_ChallengeRandom, this, () =>
            {
                // Chess passes only the time control; the domino page gets the current player
                // count, bot setting and rules version.
                Page destination = chess
                    ? new OnlineChessPage(true, start.TimeControl)
                    : new OnlineDominoPage(
                        model.PlayerCount,
                        model.AllowBots,
                        true,
                        model.RulesVersion,
                        start.TimeControl);
                Open(destination);
            }),
            WideButton(L.GameEntry_CreatePrivate, this, () => Open(new PrivateTablePage(
                null,
                null,
                chess ? 2 : model.PlayerCount,
                chess ? Alsatix.Contracts.OnlineChessRules.Version : model.RulesVersion,
                false))),
            WideButton(chess ? L.GameEntry_ChessPractice : L.GameEntry_DominoPractice, this, () =>
                Open(chess ? new ChessLabPage(ChessTrainingMode.HumanWhite) : new DominoLabPage(model.PlayerCount, null, "domino"))),
            WideButton(L.GameEntry_HostTournament, this, () =>
                LabShell.NavigateToSectionAsync(LabSection.Tournaments))
        } } };
    }

    private static readonly Thickness PageMargin = new(20);

    private static Label Instruction(string text) => GameStyle.Label(text, 17);

    /// <summary>
    /// Gives every button on this page the secondary style and stretches it across the full width
    /// of the stack.
    /// </summary>
    private static Button WideButton(string text, Page page, Action action)
    {
        var button = GameStyle.Button(text, text, action, secondary: true);
        button.HorizontalOptions = LayoutOptions.Fill;
        return button;
    }
}
