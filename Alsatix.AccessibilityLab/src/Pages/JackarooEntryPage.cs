/*
 * Builds the Jackaroo entry screen with a decorative logo, a title and a panel for picking one of
 * five rule modes. The picker's selected index picks the explanation text, the rules version from
 * Rules and the seat count. Those values then go to a match, a private table or the guide page.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class JackarooEntryPage : ClubPage
{
    /// <summary>
    /// The order must match the picker's items and the explanation switch, because the selected
    /// index reads straight into this array; index 4 is the duel rules.
    /// </summary>
    private static readonly string[] Rules = [Contracts.OnlineJackarooRules.BasicVersion, Contracts.OnlineJackarooRules.BasicQuickVersion, Contracts.OnlineJackarooRules.ComplexVersion, Contracts.OnlineJackarooRules.ComplexQuickVersion, Contracts.OnlineJackarooRules.DuelVersion];

    public JackarooEntryPage(bool duel = false) : base(L.Games_Jackaroo)
    {
        GameStyle.BindGameBackground(this, Presentation.GameIds.Jackaroo);

        var logo = new Image { Source = GameStyle.GameArt(Presentation.GameIds.Jackaroo), HeightRequest = 160, Aspect = Aspect.AspectFit };
        // The logo is left out of the accessible tree so screen readers announce the game name
        // only once, through the title below.
        AutomationProperties.SetIsInAccessibleTree(logo, false);
        Body.Add(logo);
        var title = GameStyle.Title(L.Games_Jackaroo, 32);
        title.TextColor = GameStyle.OnFelt;
        title.HorizontalTextAlignment = TextAlignment.Center;
        Body.Add(title);

        var solo = new VerticalStackLayout { Spacing = 14 };
        // Index 4 is the duel entry, so passing duel as true opens the page with duel already
        // selected.
        var modes = new Picker { Title = L.Jackaroo_Entry_ModeTitle, AutomationId = "jackaroo.mode", MinimumHeightRequest = 52, ItemsSource = new[] { L.Jackaroo_Entry_Mode_Basic, L.Jackaroo_Entry_Mode_BasicQuick, L.Jackaroo_Entry_Mode_Complex, L.Jackaroo_Entry_Mode_ComplexQuick, L.Jackaroo_Entry_Mode_Duel }, SelectedIndex = duel ? 4 : 0 };
        SemanticProperties.SetDescription(modes, L.Jackaroo_Entry_ModeDescription);
        solo.Add(modes);
        var description = GameStyle.Label("", 16);
        void ShowExplanation() => description.Text = modes.SelectedIndex switch { 0 => L.Jackaroo_Entry_Explain_Basic, 1 => L.Jackaroo_Entry_Explain_BasicQuick, 2 => L.Jackaroo_Entry_Explain_Complex, 3 => L.Jackaroo_Entry_Explain_ComplexQuick, _ => L.Jackaroo_Entry_Explain_Duel };
        modes.SelectedIndexChanged += (_, _) => ShowExplanation();
        // Called once here so the description has text before any selection change fires.
        ShowExplanation();
        solo.Add(description);
        var start = new MatchStartOptions(Presentation.GameIds.Jackaroo);
        solo.Add(start);
        // The index is read when the button is tapped. Duel (index 4) seats 2 players and every
        // other mode seats 4; for example, index 2 gives ComplexVersion with 4 players.
        solo.Add(MatchStartOptions.StartButton(L.Games_StartMatch, () => Open(OnlineGameNavigation.CreatePage(Rules[modes.SelectedIndex], modes.SelectedIndex == 4 ? 2 : 4, true, true, start.TimeControl))));
        solo.Add(new TableStartNotice());
        solo.Add(GameStyle.Button(L.GameEntry_FriendTable, "jackaroo.friends", () => Open(new PrivateTablePage(playerCount: modes.SelectedIndex == 4 ? 2 : 4, rulesVersion: Rules[modes.SelectedIndex]))));
        solo.Add(GameStyle.Button(L.Jackaroo_Entry_Guide, "jackaroo.guide", () => Open(new JackarooRulesPage())));
        Body.Add(GameStyle.Surface(solo));
    }
}
