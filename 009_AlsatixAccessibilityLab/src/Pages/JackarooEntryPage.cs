using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class JackarooEntryPage : ClubPage
{
    private static readonly string[] Rules = [Prilelor.Jackaroo.RuleSets.Basic, Prilelor.Jackaroo.RuleSets.BasicQuick, Prilelor.Jackaroo.RuleSets.Complex, Prilelor.Jackaroo.RuleSets.ComplexQuick, Prilelor.Jackaroo.RuleSets.Duel];

    public JackarooEntryPage(bool duel = false) : base(L.Games_Jackaroo)
    {
        GameStyle.BindGameBackground(this, AssetPaths.JackarooBackground);

        var logo = new Image { Source = AssetPaths.JackarooLogo, HeightRequest = 160, Aspect = Aspect.AspectFit };
        AutomationProperties.SetIsInAccessibleTree(logo, false);
        Body.Add(logo);
        var title = GameStyle.Title(L.Games_Jackaroo, 32);
        title.TextColor = GameStyle.OnFelt;
        title.HorizontalTextAlignment = TextAlignment.Center;
        Body.Add(title);

        var solo = new VerticalStackLayout { Spacing = 14 };
        var modes = new Picker { Title = L.Jackaroo_Entry_ModeTitle, AutomationId = AssetPaths.JackarooModeSelector, MinimumHeightRequest = 52, ItemsSource = new[] { L.Jackaroo_Entry_Mode_Basic, L.Jackaroo_Entry_Mode_BasicQuick, L.Jackaroo_Entry_Mode_Complex, L.Jackaroo_Entry_Mode_ComplexQuick, L.Jackaroo_Entry_Mode_Duel }, SelectedIndex = duel ? 4 : 0 };
        SemanticProperties.SetDescription(modes, L.Jackaroo_Entry_ModeDescription);
        solo.Add(modes);
        var description = GameStyle.Label(AssetPaths.JackarooSummary, 16);
        void ShowExplanation() => description.Text = modes.SelectedIndex switch { 0 => L.Jackaroo_Entry_Explain_Basic, 1 => L.Jackaroo_Entry_Explain_BasicQuick, 2 => L.Jackaroo_Entry_Explain_Complex, 3 => L.Jackaroo_Entry_Explain_ComplexQuick, _ => L.Jackaroo_Entry_Explain_Duel };
        modes.SelectedIndexChanged += (_, _) => ShowExplanation();
        ShowExplanation();
        solo.Add(description);
        var start = new MatchStartOptions(AssetPaths.JackarooBackground);
        solo.Add(start);
        solo.Add(MatchStartOptions.StartButton(L.Games_StartMatch, () => Open(OnlineGameNavigation.For(Rules[modes.SelectedIndex], modes.SelectedIndex == 4 ? 2 : 4, playsOwnHand: true, clientHost: true, timeControl: start.TimeControl))));
        solo.Add(new TableStartNotice());
        solo.Add(GameStyle.Button(L.GameEntry_FriendTable, AssetPaths.EstimationCategory, () => Open(new PrivateTablePage(expectedPlayers: modes.SelectedIndex == 4 ? 2 : 4, gameKind: Rules[modes.SelectedIndex]))));
        solo.Add(GameStyle.Button(L.Jackaroo_Entry_Guide, AssetPaths.JackarooSummary, () => Open(new JackarooRulesPage())));
        Body.Add(GameStyle.Surface(solo));
    }
}
