/*
 * Shows a modal page that asks the signed-in player to pick a profile gender and whether to show
 * it, then pops itself and reports the outcome through Completion. Render sets which controls are
 * enabled and decides when the page is finished. Any Render call, including those after Save and
 * after each picker change, can close the page. Complete pops the page once and then sets the
 * result: true once the profile needs nothing more, false after sign-out or when the current
 * player is no longer the page's actor.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using static Alsatix.AccessibilityLab.Controls.GameStyle;
namespace Alsatix.AccessibilityLab.Pages;
public sealed class ProfileGenderSetupPage : GrowthPage
{
    private readonly Guid _actor;
    private readonly Button _save;
    private bool _closing;
    /// <summary>
    /// Continuations run asynchronously, so code awaiting Completion does not run inline inside
    /// Complete.
    /// </summary>
    private readonly TaskCompletionSource<bool> _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public Task<bool> Completion => _completion.Task;
    private readonly Picker _gender = new()
    {
        Title = L.GenderSetup_Choose,
        AutomationId = AutomationIds.GenderSetup_Gender,
        MinimumHeightRequest = 50
    };
    private readonly CheckBox _show = new()
    {
        IsChecked = true,
        AutomationId = AutomationIds.GenderSetup_Show
    };
    public ProfileGenderSetupPage(Guid actor) : base(L.GenderSetup_Title)
    {
        _actor = actor;
        AutomationId = AutomationIds.GenderSetup_Root;
        Body.Add(GameStyle.Title(L.Profile_Edit_Gender));
        Body.Add(GameStyle.Label(L.GenderSetup_Intro));
        // The labels keep the order of ProfileGender.Selections, so the picker's SelectedIndex
        // indexes straight back into that list in Save.
        _gender.ItemsSource = ProfileGender.Selections.Select(LocalizedProfileGender.Label).ToArray();
        SemanticProperties.SetDescription(_gender, L.GenderSetup_Description);
        Body.Add(_gender);
        SemanticProperties.SetDescription(_show, L.Profile_Edit_ShowGender);
        var visibility = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 8
        };
        visibility.Add(_show);
        visibility.Add(GameStyle.Label(L.Profile_Edit_ShowGender), 1);
        Body.Add(visibility);
        _save = GameStyle.Button(L.Common_Save, AutomationIds.GenderSetup_Save, Save, false, true, false);
        _gender.SelectedIndexChanged += Changed;
        Body.Add(_save);
        Body.Add(GameStyle.Button(L.Common_Refresh, AutomationIds.GenderSetup_Reload, Reload, true, false, false));
        Body.Add(GameStyle.Button(L.Account_SignOut, AutomationIds.GenderSetup_SignOut, SignOutAsync, true, false, false));
    }
    /// <summary>
    /// Returning true swallows the back button, so the page closes only through Complete.
    /// </summary>
    protected override bool OnBackButtonPressed() => true;
    protected override void Render()
    {
        if (_closing) return;
        // Save needs both a usable model and a chosen entry; with SelectedIndex -1 it stays
        // disabled.
        _save.IsEnabled = Model.CanAct && _gender.SelectedIndex >= 0;
        _gender.IsEnabled = _show.IsEnabled = Model.CanAct;
        if (OnlineServices.Current.Player?.PlayerId != _actor)
        {
            _ = Complete(false);
            return;
        }
        var profile = Model.Profile;
        // If the visibility feature is off, any loaded profile ends the page, even one without a
        // selected gender.
        if (profile is not null
            && (!Model.Snapshot.Capabilities.ProfileGenderVisibilityEnabled || ProfileGender.IsSelected(profile.Gender)))
        {
            _ = Complete(true);
        }
    }
    private async void Save()
    {
        if (_gender.SelectedIndex < 0 || !Model.CanAct) return;
        // Render afterwards re-checks the profile, so a successful save can close the page.
        await Model.SetGenderAsync(ProfileGender.Selections[_gender.SelectedIndex], _show.IsChecked);
        Render();
    }
    private void Changed(object? sender, EventArgs e) => Render();
    private async void Reload() => await Model.RefreshAsync();
    private async void SignOutAsync()
    {
        if (Model.IsBusy) return;
        try
        {
            await OnlineServices.Current.SignOutAsync();
            // After a successful sign-out the page closes with false; if sign-out throws, an alert
            // appears and the page stays open.
            await Complete(false);
        }
        catch (Exception exception)
        {
            await DisplayAlertAsync(L.Account_SignOut, Alsatix.Presentation.Services.OnlineText.Error(exception), L.Common_Ok);
        }
    }
    private async Task Complete(bool completed)
    {
        // Only the first call proceeds, and only while this page is the topmost modal; otherwise
        // the result is not set here.
        if (_closing || Navigation.ModalStack.LastOrDefault() != this) return;
        _closing = true;
        await Navigation.PopModalAsync();
        // The result is set after the pop finishes, so awaiters see the page already removed.
        _completion.TrySetResult(completed);
    }
}
