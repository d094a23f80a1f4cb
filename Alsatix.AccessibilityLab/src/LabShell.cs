using Alsatix.AccessibilityLab.Pages;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab;

/// <summary>
/// The window's page once the player is in: four tabs, each with its own navigation stack —
/// games, lounges, friends and profile. Lounge rooms open on the lounges tab.
/// </summary>
public sealed class LabShell : Shell
{
    private readonly TabBar _tabs = new();

    public LabShell()
    {
        FlyoutBehavior = FlyoutBehavior.Disabled;
        Add(LabSection.Games, L.Navigation_Games, new LobbyPage());
        Add(LabSection.Lounges, L.Navigation_Lounges, new CouncilsPage());
        Add(LabSection.Friends, L.Navigation_Friends, new FriendsPage(showInvitations: false));
        Add(LabSection.Profile, L.Navigation_Profile, new ProfilePage());
        Items.Add(_tabs);
    }

    /// <summary>Shows one of the four tabs by position, or moves by <paramref name="section"/> tabs when relative.</summary>
    public Task SelectSection(int section, bool relative)
    {
        var count = _tabs.Items.Count;
        var index = relative ? (_tabs.Items.IndexOf(_tabs.CurrentItem) + section + count) % count : section;
        if (index >= 0 && index < count) Show(_tabs.Items[index]);
        return Task.CompletedTask;
    }

    /// <summary>Shows a section by its <see cref="LabSection"/> route; an unknown route changes nothing.</summary>
    public static async Task NavigateToSectionAsync(string section)
    {
        if (Current is not LabShell shell) return;
        if (section == LabSection.Tournaments)
        {
            var profile = shell.Show(LabSection.Profile);
            if (profile is not null && profile.Navigation.NavigationStack.LastOrDefault() is not TournamentsPage)
                await profile.Navigation.PushAsync(new TournamentsPage());
            return;
        }
        if (shell.Show(section) is { } tab && tab.Navigation.NavigationStack.Count > 1)
            await tab.Navigation.PopToRootAsync();
    }

    /// <summary>Opens a lounge room on the lounges tab, in place of any room open there.</summary>
    public static async Task OpenCouncilAsync(Guid room, CouncilVoiceTicket? voice = null)
    {
        if (Current is not LabShell shell || shell.Show(LabSection.Lounges) is not { } lounges) return;
        try
        {
            if (lounges.Navigation.NavigationStack.Count > 1) await lounges.Navigation.PopToRootAsync(false);
            await lounges.Navigation.PushAsync(new CouncilRoomPage(room, voice));
        }
        catch (Exception exception)
        {
            AppFaultLog.Record("shell.open-council", exception);
            await shell.DisplayAlertAsync(L.Navigation_FailedTitle, L.Navigation_FailedBody, L.Common_Ok);
        }
    }

    /// <summary>Brings a room the player stepped away from back to the top of the lounges tab.</summary>
    public static async Task ReturnToCouncilAsync(CouncilRoomPage room)
    {
        if (Current is not LabShell shell || shell.Show(LabSection.Lounges) is not { } lounges) return;
        var stack = lounges.Navigation.NavigationStack;
        if (!stack.Contains(room))
        {
            await lounges.Navigation.PushAsync(room);
            return;
        }
        while (stack.Count > 1 && !ReferenceEquals(stack[^1], room)) await lounges.Navigation.PopAsync(false);
    }

    private void Add(string route, string title, Page root) =>
        _tabs.Items.Add(new Tab { Route = route, Title = title, Items = { new ShellContent { Content = root } } });

    private ShellSection? Show(string route)
    {
        var tab = _tabs.Items.FirstOrDefault(item => item.Route == route);
        if (tab is not null) Show(tab);
        return tab;
    }

    private void Show(ShellSection tab)
    {
        _tabs.CurrentItem = tab;
        CurrentItem = _tabs;
    }
}
