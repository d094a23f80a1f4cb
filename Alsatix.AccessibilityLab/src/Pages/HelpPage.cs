/*
 * Help screen made of a heading, a button that opens the game catalog through the base page's
 * Open, which ignores repeat taps while a push is in progress, and a fixed sequence of titled text
 * sections covering input methods, games and appearance.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class HelpPage : ClubPage
{
    public HelpPage() : base(L.Help_Title)
    {
        Body.Add(GameStyle.Title(L.Help_Heading));
        Body.Add(GameStyle.Button(L.Help_Rules, Icon.Rules, () =>
            Open(new GameCatalogPage())));
        Section(L.Help_TouchTitle, L.Help_Touch);
        Section(L.Help_KeyboardTitle, L.Help_Keyboard);
        Section(L.Help_ScreenReaderTitle, L.Help_ScreenReader);
        Section(L.Help_AvailableTitle, L.Help_Available);
        Section(L.Help_LudoTitle, L.Help_Ludo);
        Section(L.Help_SnakesTitle, L.Help_Snakes);
        Section(L.Help_RaceOnlineTitle, L.Help_RaceOnline);
        Section(L.Help_DominoOptionsTitle, L.Help_DominoOptions);
        Section(L.Help_DominoOnlineTitle, L.Help_DominoOnline);
        Section(L.Help_FriendsTitle, L.Help_Friends);
        Section(L.Help_ChessOptionsTitle, L.Help_ChessOptions);
        Section(L.Help_ChessOnlineTitle, L.Help_ChessOnline);
        Section(L.Help_AppearanceTitle, L.Help_Appearance);
    }

    private void Section(string heading, string text)
    {
        // Each section stacks a size-22 heading over muted size-17 text, wraps both in a surface
        // card and appends it to Body, so sections appear in call order.
        var content = new VerticalStackLayout { Spacing = 10 };
        content.Add(GameStyle.SectionTitle(heading, 22));
        content.Add(GameStyle.Label(text, 17, GameStyle.Muted, false));
        Body.Add(GameStyle.Surface(content));
    }
}
