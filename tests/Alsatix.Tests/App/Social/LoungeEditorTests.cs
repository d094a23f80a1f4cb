using System.Reflection;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Tests.App.Social;

public class LoungeEditorTests
{
    // Room options → Settings opens the editor on the room's own name and country (a room's model has no directory).
    [Fact]
    public void SettingsStartFromTheRoom()
    {
        var room = new CouncilSnapshot(new CouncilCard(Guid.NewGuid(), 1, Guid.NewGuid(), "Our room", "IQ", "garden", "Hello", false, 1, 0, false, true, 3),
            Guid.NewGuid(), [], [], [], [], [], [], true, true, false, null);

        var views = new CouncilEditorPage(CouncilServices.CreateViewModel(), room).GetVisualTreeDescendants();

        Assert.Contains(views.OfType<Entry>(), entry => entry.Text == "Our room");
        Assert.Contains(views.OfType<Picker>(), picker => picker.SelectedItem as string == TablePlayerIdentity.CountryName("IQ"));
    }

    // Inviting to a room: "Select all" after a search checks only the friends the search shows.
    [Fact]
    public void SelectAllTakesOnlyTheFriendsShown()
    {
        var page = new CouncilInvitationPage(Guid.NewGuid(), "Our room");
        typeof(CouncilInvitationPage).GetMethod("RenderSnapshot", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(page, [new SocialSnapshot([new AccountProfile(Guid.NewGuid(), "anna"), new AccountProfile(Guid.NewGuid(), "boris")], [], [], [], [])]);
        var views = page.GetVisualTreeDescendants();

        views.OfType<SearchBar>().Single().Text = "ann";
        views.OfType<Button>().Single(button => button.Text == L.LoungeInvitation_SelectAll).SendClicked();

        Assert.Equal([true, false], views.OfType<CheckBox>().Select(choice => choice.IsChecked));
    }
}
