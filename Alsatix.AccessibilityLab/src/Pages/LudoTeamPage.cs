/*
 * Builds a lobby page for forming a Ludo team: creating or joining one by code, picking a clock,
 * searching for a server match, opening, leaving or refreshing, plus a solo start. The constructor
 * builds every control once, and a local Refresh function re-derives their text, visibility and
 * enablement from the view model whenever it raises PropertyChanged. The page's visibility flag
 * gates both Refresh and screen-reader announcements. EnterAsync and Leave bracket the model's
 * activity to the time the page is shown.
 */
using System.ComponentModel;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Accessibility;
namespace Alsatix.AccessibilityLab.Pages;
using Localization = Alsatix.Localization;
public sealed class LudoTeamPage : ClubPage
{
    /// <summary>
    /// True only between OnAppearing and OnDisappearing, so a hidden page neither updates its
    /// controls nor speaks.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// The model gets MainThread.BeginInvokeOnMainThread as a way to post work onto the UI thread.
    /// </summary>
    private readonly Presentation.ViewModels.LudoTeamViewModel _model = new(Services.OnlineServices.Current, MainThread.BeginInvokeOnMainThread);
    public LudoTeamPage() : base(Localization.L.LudoTeam_Title)
    {
        Controls.GameStyle.BindGameBackground(this, Presentation.GameIds.LudoTeams);
        // Removed from the accessibility tree so screen readers skip the artwork.
        var mark = new Image { Source = Controls.GameStyle.GameArt(Presentation.GameIds.LudoTeams), HeightRequest = 145, Aspect = Aspect.AspectFit }; AutomationProperties.SetIsInAccessibleTree(mark, false); Body.Add(mark);
        var heading = Controls.GameStyle.Title(Localization.L.LudoTeam_Heading, 32); heading.TextColor = Controls.GameStyle.OnFelt; heading.HorizontalTextAlignment = TextAlignment.Center; Body.Add(heading);
        var panel = new VerticalStackLayout { Spacing = 12 };
        var status = Controls.GameStyle.Label(AccessibleFallbacks.NotAvailable); panel.Add(status); var members = Controls.GameStyle.Label(AccessibleFallbacks.NotAvailable, 18, null, true); panel.Add(members);
        var code = Controls.GameStyle.Button(Localization.L.LudoTeam_Code, AccessibleFallbacks.NotAvailable, Copy, true); panel.Add(code);
        var input = new Entry { Placeholder = Localization.L.LudoTeam_CodeInput, AutomationId = AccessibleFallbacks.NotAvailable, MaxLength = 12, MinimumHeightRequest = 52, HorizontalTextAlignment = TextAlignment.Center }; SemanticProperties.SetDescription(input, Localization.L.LudoTeam_CodeSpeech); panel.Add(input);
        var create = Controls.GameStyle.Button(Localization.L.LudoTeam_Create, AccessibleFallbacks.NotAvailable, async () => await _model.CreateAsync(true), false, true); panel.Add(create);
        var join = Controls.GameStyle.Button(Localization.L.LudoTeam_Join, AccessibleFallbacks.NotAvailable, async () => await _model.JoinAsync(input.Text ?? AccessibleFallbacks.NotAvailable)); panel.Add(join);
        var clock = new Picker { Title = Localization.L.LudoTeam_Clock, AutomationId = AccessibleFallbacks.NotAvailable, MinimumHeightRequest = 50, BindingContext = _model };
        // TwoWay binding writes the user's choice back to TimeControlIndex, which the solo button
        // reads.
        clock.SetBinding(Picker.ItemsSourceProperty, nameof(Presentation.ViewModels.LudoTeamViewModel.TimeControlLabels)); clock.SetBinding(Picker.SelectedIndexProperty, nameof(Presentation.ViewModels.LudoTeamViewModel.TimeControlIndex), BindingMode.TwoWay); panel.Add(clock);
        var start = Controls.GameStyle.Button(Localization.L.LudoTeam_Search, AccessibleFallbacks.NotAvailable, ServerMatch, false, true); panel.Add(start);
        var open = Controls.GameStyle.Button(Localization.L.LudoTeam_Open, AccessibleFallbacks.NotAvailable, ResumeAsync, false, true); panel.Add(open);
        var leave = Controls.GameStyle.Button(Localization.L.LudoTeam_Leave, AccessibleFallbacks.NotAvailable, CloseAsync); panel.Add(leave);
        var retry = Controls.GameStyle.Button(Localization.L.LudoTeam_Refresh, AccessibleFallbacks.NotAvailable, RetryAsync); panel.Add(retry);
        var account = Controls.GameStyle.Button(Localization.L.LudoTeam_SignIn, AccessibleFallbacks.NotAvailable, () => Open(new AccountPage())); panel.Add(account);
        panel.Add(new Controls.TableStartNotice());
        Body.Add(Controls.GameStyle.Surface(panel));
        // Index 0 passes null for the clock. Any other index looks up the code at the same
        // position in Codes(false): index 2 passes Codes(false)[2].
        Body.Add(Controls.GameStyle.Button(Localization.L.LudoTeam_Solo, AccessibleFallbacks.NotAvailable, () => Open(OnlineGameNavigation.CreatePage(Presentation.GameIds.LudoTeams, 4, true, true, _model.TimeControlIndex == 0 ? null : Contracts.GameTimeControls.Codes(false)[_model.TimeControlIndex]))));
        var hint = Controls.GameStyle.Label(Localization.L.LudoTeam_Hint, 15, Controls.GameStyle.OnFelt); Body.Add(hint);
        void Refresh()
        {
            if (!_visible) return;
            // While busy, the checking text replaces the model's status.
            status.Text = _model.IsBusy ? Localization.L.LudoTeam_Checking : _model.Status;
            // A null team makes the pattern fail, so the code button stays hidden until a team is
            // Open or Searching.
            code.IsVisible = _model.Team?.Status is Contracts.LudoTeamStatus.Open or Contracts.LudoTeamStatus.Searching; code.Text = Localization.L.LudoTeam_CodeValue(_model.Team?.Code ?? AccessibleFallbacks.NotAvailable);
            // Shows the count, then the names joined by the list separator. Members without a
            // display name use the generic player label, e.g. "2: name, player".
            members.Text = _model.Team is null ? "" : $"{_model.Team.Members.Count}: {string.Join(Localization.L.Common_ListSeparator, _model.Team.Members.Select(m => m.DisplayName ?? Localization.L.LudoTeam_Player))}"; members.IsVisible = _model.Team is not null;
            // One chained assignment lets CanCreate drive both the visibility and the enablement
            // of the code entry, create and join together.
            input.IsVisible = create.IsVisible = join.IsVisible = create.IsEnabled = join.IsEnabled = _model.CanCreate;
            clock.IsVisible = clock.IsEnabled = _model.CanStart; start.IsVisible = _model.CanStart; open.IsVisible = _model.CanOpen; leave.IsVisible = _model.CanLeave;
            retry.IsEnabled = !_model.IsBusy; account.IsVisible = !_model.IsAuthenticated;
        }
        // Every change reruns the whole Refresh, whichever property changed.
        _model.PropertyChanged += (_, _) => Refresh();
        // Announcements raised while the page is hidden are dropped, not queued.
        _model.AnnouncementRequested += message => { if (_visible) SemanticScreenReader.Default.Announce(message); };
        // The event's payload is ignored, and a fresh game page is pushed each time.
        _model.OpenRequested += _ => Navigation.PushAsync(OnlineGameNavigation.CreatePage(Presentation.GameIds.LudoTeams, 4, false, false));
    }
    /// <summary>
    /// The flag is set before EnterAsync so changes raised while entering update the controls.
    /// Controls are not refreshed until the model raises a change.
    /// </summary>
    protected override async void OnAppearing() { base.OnAppearing(); _visible = true; await _model.EnterAsync(); }
    /// <summary>
    /// The flag is cleared before Leave, so events raised while leaving no longer touch the UI.
    /// </summary>
    protected override void OnDisappearing() { _visible = false; _model.Leave(); base.OnDisappearing(); }
    /// <summary>
    /// Does nothing without a team, and announces only after the clipboard write finishes.
    /// </summary>
    private async void Copy()
    {
        var team = _model.Team;
        if (team is null) return;
        await Clipboard.Default.SetTextAsync(team.Code);
        SemanticScreenReader.Default.Announce(Localization.L.LudoTeam_Copied);
    }
    /// <summary>
    /// These handlers only forward to the matching model call.
    /// </summary>
    private async void ServerMatch() => await _model.StartAsync();
    private async void ResumeAsync() => await _model.OpenAsync();
    private async void CloseAsync() => await _model.CloseAsync();
    private async void RetryAsync() => await _model.RetryAsync();
}
