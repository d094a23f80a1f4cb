/*
 * Shows the account's privacy switches and its signed-in device sessions, all backed by a view
 * model that works through the current online services. Every property change on the model calls
 * Refresh, which folds bursts of changes into one dispatched Render while the page is visible.
 * Render copies the model's status, privacy values, enablement and sessions into the controls, and
 * the buttons call back into the model to save, refresh, revoke or name a device. Appearing enters
 * the model and disappearing leaves it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Gs = Alsatix.AccessibilityLab.Controls.GameStyle;
namespace Alsatix.AccessibilityLab.Pages;

public sealed class AccountSecurityPage : ClubPage
{
    private readonly Button _save;
    private readonly Button _label;
    private readonly GrowthList<AccountDeviceSession> _sessions;
    /// <summary>
    /// The model is handed a callback that posts its work onto the main thread.
    /// </summary>
    private readonly Alsatix.Presentation.ViewModels.AccountSecurityViewModel _model = new(OnlineServices.Current, action => MainThread.BeginInvokeOnMainThread(action));
    private readonly Switch _presence = new() { AutomationId = "AccountShowsPresence" };
    private readonly Switch _invites = new() { AutomationId = "AccountAllowsCouncilInvites" };
    private readonly Switch _seatInvites = new() { AutomationId = "AccountAllowsSeatInvites" };
    private readonly Label _status = Gs.Label("", 15, Gs.Muted);
    /// <summary>
    /// Holds the last privacy value written into the switches, so Render resets them only when the
    /// model's value changes.
    /// </summary>
    private AccountPrivacyPreferences? _shown;
    /// <summary>
    /// _visible gates rendering and any action that resumes after a dialog; _renderQueued keeps at
    /// most one pending render.
    /// </summary>
    private bool _visible, _renderQueued;

    public AccountSecurityPage() : base(L.Security_Title)
    {
        Body.Add(Gs.Title(L.Security_Title, 28));
        Body.Add(_status);
        Body.Add(Gs.Button(L.Recovery_SetupAction, AutomationIds.AccountRecovery.Setup, () => Open(new AccountRecoveryPage(true))));
        Body.Add(Gs.Button(L.Common_Refresh, AutomationIds.AccountRefresh, async () => await _model.RefreshAsync()));
        VerticalStackLayout preferences = new() { Spacing = 12 };
        preferences.Add(Labeled(L.Security_Presence, _presence));
        preferences.Add(Gs.Label(L.Security_PresenceDescription, 14, Gs.Muted));
        preferences.Add(Labeled(L.Security_Invites, _invites));
        preferences.Add(Labeled(L.Security_SeatInvites, _seatInvites));
        preferences.Add(Gs.Label(L.Security_SeatInvitesDescription, 14, Gs.Muted));
        _save = Gs.Button(L.Security_Save, AutomationIds.AccountSavePrivacy, async () =>
            await _model.SaveAsync(_presence.IsToggled, _invites.IsToggled, _seatInvites.IsToggled));
        preferences.Add(_save);
        Body.Add(Gs.Surface(preferences));
        Body.Add(Gs.SectionTitle(L.Security_Devices, 22));
        Body.Add(Gs.Label(L.Security_DevicesDescription, 14, Gs.Muted));
        _label = Gs.Button(L.Security_NameDevice, AutomationIds.AccountNameDevice, NameDeviceAsync);
        Body.Add(_label);
        // Rows are keyed by the session Id string, with one callback to build a row and one to
        // update it.
        _sessions = new GrowthList<AccountDeviceSession>(
            session => session.Id.ToString(), CreateRow, UpdateRow);
        Body.Add(_sessions);
        // Any model property change, whatever its name, schedules a render.
        _model.PropertyChanged += (_, _) => Refresh();
    }

    private static View Labeled(string text, Switch control)
    {
        Grid row = new() { ColumnSpacing = 12 };
        row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        row.Add(Gs.Label(text, 17, bold: true));
        Grid.SetColumn(control, 1);
        row.Add(control);
        // Gives the switch the same text as its visible label, so a screen reader announces what
        // it controls.
        SemanticProperties.SetDescription(control, text);
        return row;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        await _model.EnterAsync();
    }

    protected override void OnDisappearing()
    {
        _visible = false;
        _model.Leave();
        base.OnDisappearing();
    }

    private void Refresh()
    {
        if (!_visible || _renderQueued) return;
        _renderQueued = true;
        Dispatcher.Dispatch(() =>
        {
            // The flag is cleared before rendering so later changes can queue again, and
            // visibility is checked again because the page may have disappeared before the
            // dispatched work ran.
            _renderQueued = false;
            if (_visible) Render();
        });
    }

    private void Render()
    {
        _status.Text = _model.IsBusy ? L.Security_Checking : _model.Status;
        AccountPrivacyPreferences? privacy = _model.View?.Privacy;
        // Overwriting the switches only on a new privacy value keeps unsaved toggles through
        // renders caused by other changes, such as busy state.
        if (!Equals(_shown, privacy))
        {
            _shown = privacy;
            _presence.IsToggled = privacy?.ShowPresence == true;
            _invites.IsToggled = privacy?.AllowCouncilInvites == true;
            // With no privacy loaded, seat invites show as on, while presence and council invites
            // show as off.
            _seatInvites.IsToggled = privacy?.AllowSeatInvites != false;
        }
        // Every switch and action button follows CanAct together.
        _presence.IsEnabled = _invites.IsEnabled = _seatInvites.IsEnabled =
        _label.IsEnabled = _save.IsEnabled = _model.CanAct;
        // A missing view syncs an empty list.
        _sessions.Sync(_model.View?.Sessions ?? []);
    }

    private View CreateRow(AccountDeviceSession session)
    {
        Guid identifier = session.Id;
        // At click time the card looks up the model's latest session with the same Id so the
        // dialog shows the current name. If that session is gone, it falls back to the one the row
        // was built with.
        SessionCard card = new(identifier,
            async () => await RevokeSessionAsync(
                (_model.View?.Sessions ?? []).FirstOrDefault(s => s.Id == identifier) ?? session));
        return card;
    }

    private void UpdateRow(View view, AccountDeviceSession session) =>
        ((SessionCard)view).Show(session, _model.CanAct);

    private sealed class SessionCard : ContentView
    {
        private readonly Label _name = Gs.Label("", 18, bold: true);
        private readonly Label _dates = Gs.Label("", 14, Gs.Muted);
        private readonly Button _revoke;

        public SessionCard(Guid sessionId, Func<Task> revoke)
        {
            // Adding the session Id makes each card's AutomationId unique.
            _revoke = Gs.Button(L.Security_End, AutomationIds.AccountEnd + sessionId,
                async () => await revoke());
            VerticalStackLayout details = new() { Spacing = 8 };
            details.Children.Add(_name);
            details.Children.Add(_dates);
            details.Children.Add(_revoke);
            Content = Gs.Surface(details);
        }

        public void Show(AccountDeviceSession session, bool enabled)
        {
            _name.Text = session.Current ? L.Security_CurrentDevice(session.Name) : session.Name;
            _dates.Text = L.Security_SessionDates(session.SignedInAt.ToLocalTime(),
                session.RefreshedAt.ToLocalTime());
            // The current device's own session cannot be ended from this page.
            _revoke.IsVisible = !session.Current;
            _revoke.IsEnabled = enabled;
            SemanticProperties.SetDescription(_revoke,
                L.Security_EndNamedSpeech(session.Name));
        }
    }

    private async Task RevokeSessionAsync(AccountDeviceSession session)
    {
        // Player and server are captured before the dialog. After the await, the revoke is dropped
        // if the page is hidden or either one has changed.
        Guid? player = OnlineServices.Current.Player?.PlayerId;
        Uri? server = OnlineServices.Current.Server;
        bool confirmed = await DisplayAlertAsync(L.Security_EndTitle,
            L.Security_EndNamed(session.Name),
            L.Security_End, L.Common_Back);
        if (!confirmed || !_visible || OnlineServices.Current.Player?.PlayerId != player ||
            server != OnlineServices.Current.Server) return;
        await _model.RevokeAsync(session.Id);
    }

    private async void NameDeviceAsync()
    {
        Guid? player = OnlineServices.Current.Player?.PlayerId;
        Uri? server = OnlineServices.Current.Server;
        // The prompt is prefilled with the platform and model joined by the list separator and
        // limited to 96 characters.
        string name = await DisplayPromptAsync(L.Security_DeviceName,
            L.Security_DeviceNameDescription, L.Common_Save, L.Common_Back,
            initialValue: DeviceInfo.Current.Platform + L.Common_ListSeparator
                + DeviceInfo.Current.Model, maxLength: 96);
        // A cancelled prompt returns null, and the blank-name check stops it here along with any
        // change of player, server or visibility.
        if (!_visible || OnlineServices.Current.Player?.PlayerId != player ||
            server != OnlineServices.Current.Server ||
            string.IsNullOrWhiteSpace(name)) return;
        await _model.NameDeviceAsync(name);
    }
}
