/*
 * Builds the account screen from a view model that owns the sign-in state, and keeps the page in
 * step with it through bindings and change notifications. The form, the recovery button and the
 * sign-out button switch visibility by binding to view-model flags, while the provider buttons are
 * rebuilt in code when selected properties change. Appearing and disappearing drive the view
 * model's EnterAsync and Leave, and a visibility flag set in those handlers decides whether
 * announcements are spoken.
 */
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// Account screen: the credentials form, the external sign-in providers and sign-out, bound to
/// the shared account presentation logic.
/// </summary>
public sealed class AccountPage : ClubPage
{
    private readonly AccountViewModel _viewModel;
    private readonly VerticalStackLayout _providers;
    private bool _visible;
    private string? _providerLayout;

    public AccountPage() : base(L.Settings_Account)
    {
#pragma warning disable MAUI0001
        // The view model receives the online services, dialogs shown on this page, and a callback
        // that moves its work onto the main thread.
        _viewModel = new AccountViewModel(OnlineServices.Current, new PageDialogs(this),
            action => MainThread.BeginInvokeOnMainThread(action));
        _providers = new VerticalStackLayout { Spacing = 12 };
#pragma warning restore MAUI0001
        // The bindings below name view-model properties and resolve through this context, which
        // the child elements inherit.
        BindingContext = _viewModel;
        // Announcements go through Announce, so they are spoken only while the page is visible.
        _viewModel.AnnouncementRequested += Announce;
        var form = GameStyle.Surface(new AccountCredentialsForm(_viewModel), padding: 16);
        form.SetBinding(IsVisibleProperty, nameof(AccountViewModel.ShowForm));
        var recovery = GameStyle.Button(L.Recovery_Forgot, "account.recovery", OpenRecovery, true);
        recovery.SetBinding(IsVisibleProperty, nameof(AccountViewModel.ShowPasswordRecovery));
        var signOut = Button(L.Account_SignOut, "account.signOut", _viewModel.LogoutCommand);
        signOut.SetBinding(IsVisibleProperty, nameof(AccountViewModel.ShowLogout));
        Body.Add(form);
        Body.Add(recovery);
        Body.Add(_providers);
        Body.Add(signOut);
        // The handler is subscribed after the layout exists, and the explicit rebuild that follows
        // covers the initial state, because the handler only reacts to later changes.
        _viewModel.PropertyChanged += Changed;
        RebuildProviders();
    }

    private void Changed(object? sender, PropertyChangedEventArgs e)
    {
        // Only these two property names trigger a rebuild; every other notification is ignored.
        if (e.PropertyName == ada.ctq.it() || e.PropertyName == ada.ctq.iU())
        {
            RebuildProviders();
        }
    }

    private void RebuildProviders()
    {
        // Combines ShowForm with each provider's Id, Linked and Available values into one
        // signature; when it matches the previous signature, the existing buttons are kept rather
        // than recreated.
        var layout = _viewModel.ShowForm + string.Join(
            ada.ctq.IV(), _viewModel.Methods.Providers.Select(provider => $"{provider.Id}{ada.ctq.Ii()}{provider.Linked}{ada.ctq.Ii()}{provider.Available}"));
        if (layout == _providerLayout)
        {
            return;
        }
        _providerLayout = layout;
        _providers.Clear();
        foreach (var provider in _viewModel.Methods.Providers)
        {
            // With the form shown, a provider offers "continue with" only if it is available. With
            // the form hidden, a linked provider gets a status label and an unlink button even
            // when it is unavailable, and an unlinked provider gets a link button only if it is
            // available.
            if (_viewModel.ShowForm && !provider.Available)
            {
                continue;
            }
            var providerName = provider.DisplayName;
            var label = _viewModel.ShowForm
                ? L.Account_ContinueWith(providerName)
                : provider.Linked ? L.Account_UnlinkProvider(providerName) : L.Account_LinkProvider(providerName);
            if (provider.Linked && !_viewModel.ShowForm)
            {
                _providers.Add(GameStyle.Label(L.Account_ProviderLinked(providerName), 14, GameStyle.Muted));
            }
            var unlink = provider.Linked && !_viewModel.ShowForm;
            if (unlink || provider.Available)
            {
                // Each iteration captures its own provider and unlink value, so every button acts
                // on its own provider.
                var command = new AsyncCommand(() => _viewModel.ExternalAsync(provider.Id, unlink));
                var button = Button(label, ada.ctq.sn() + provider.Id, command);
                button.SetBinding(VisualElement.IsEnabledProperty, ada.ctq.iT());
                _providers.Add(button);
            }
        }
        // The container is hidden when nothing was added, so no empty section remains.
        _providers.IsVisible = _providers.Count > 0;
    }

    /// <summary>
    /// GameStyle.Button takes an action, so a no-op is passed here and the assigned ICommand then
    /// handles taps.
    /// </summary>
    private static Button Button(string text, string label, ICommand command, bool primary = false)
    {
        var button = GameStyle.Button(text, label, () => { }, primary);
        button.Command = command;
        return button;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The flag is set before EnterAsync, so announcements raised while entering are spoken.
        _visible = true;
        await _viewModel.EnterAsync();
    }

    protected override void OnDisappearing()
    {
        // The flag is cleared first, so announcements raised during Leave are dropped.
        _visible = false;
        _viewModel.Leave();
        base.OnDisappearing();
    }

    private void Announce(string text)
    {
        if (_visible)
        {
            Microsoft.Maui.Accessibility.SemanticScreenReader.Default.Announce(text);
        }
    }

    private void RefreshAfterSessionExpired()
    {
        // Switches to the main thread and pops only if this page is still visible and on top of
        // the stack, so a different page is never popped in its place.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (_visible && Navigation.NavigationStack.LastOrDefault() == this)
            {
                await Navigation.PopAsync();
            }
        });
    }

    private void OpenRecovery()
    {
        Open(new AccountRecoveryPage());
    }
}
