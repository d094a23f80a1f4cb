using Alsatix.AccessibilityLab.Pages;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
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
}
