/*
 * Builds a fixed rules guide page: a heading followed by five sections, each a title and body text
 * on its own surface card.
 */
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class JackarooRulesPage : ClubPage
{
    public JackarooRulesPage() : base(L.Jackaroo_Guide_Title)
    {
        Body.Add(GameStyle.Title(L.Jackaroo_Guide_Heading, 28));
        // Each tuple pairs a section title with its text. The order here is the order the sections
        // appear on the page.
        foreach (var (title, text) in new[] { (L.Jackaroo_Guide_Team_Title, L.Jackaroo_Guide_Team_Text), (L.Jackaroo_Guide_Basic_Title, L.Jackaroo_Guide_Basic_Text), (L.Jackaroo_Guide_Complex_Title, L.Jackaroo_Guide_Complex_Text), (L.Jackaroo_Guide_Duel_Title, L.Jackaroo_Guide_Duel_Text), (L.Jackaroo_Guide_Play_Title, L.Jackaroo_Guide_Play_Text) })
        {
            var section = new VerticalStackLayout { Spacing = 8f };
            section.Add(GameStyle.SectionTitle(title, 22));
            section.Add(GameStyle.Label(text, 17));
            Body.Add(GameStyle.Surface(section, null, 24));
        }
    }
}
