/*
 * Builds the first screen, which offers external sign-in providers, a username form and a guest
 * path, then replaces the window's page with a LabShell once onboarding is done. On first
 * appearance it initializes online services and skips ahead when a player exists or the adult
 * declaration is current. Otherwise it shows the content, enters the account view model and builds
 * provider buttons. The view model's property changes rebuild the provider list and show the busy
 * and message controls. Its Authenticated event is posted to the main thread before the page
 * switch, which the _opening flag keeps from running twice.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class WelcomePage : ContentPage
{
    /// <summary>
    /// The back button defers to the exit confirmation instead of navigating.
    /// </summary>
    protected override bool OnBackButtonPressed() => Services.GameExitSession.Confirm(this);
    readonly Alsatix.Presentation.ViewModels.AccountViewModel _account;
    readonly VerticalStackLayout _providers;
    readonly ScrollView _scroll;
    readonly Controls.AccountCredentialsForm _form;
    readonly Border _formSurface;
    readonly Button _username;
    readonly Button _guest;
    /// <summary>
    /// _visible gates spoken announcements, _checked limits the startup check to the first
    /// appearance, _opening records that the page has been replaced, and _acting latches once a
    /// sign-in attempt has started.
    /// </summary>
    bool _visible, _checked, _opening, _acting;
    /// <summary>
    /// Holds the joined provider ids that were last rendered, so an unchanged list skips the
    /// rebuild. It starts empty, so an empty list on the first pass also builds nothing.
    /// </summary>
    string _providerLayout = string.Empty;
    public WelcomePage()
    {
        _providers = new() { Spacing = 12 };
        Title = Localization.L.Welcome_Title;
        Services.LiveLanguage.Bind(this);
        Controls.GameStyle.BindLobbyBackground(this, false);
        // The view model receives BeginInvokeOnMainThread as its way to get callbacks onto the UI
        // thread.
        _account = new(Services.OnlineServices.Current, new Services.PageDialogs(this), MainThread.BeginInvokeOnMainThread);
        BindingContext = _account;
        _account.AnnouncementRequested += Announce;
        _account.Authenticated += HomeReady;
        _account.PropertyChanged += Refresh;
        var logo = new Microsoft.Maui.Controls.Image
        {
            Source = ImageSource.FromFile("logo_dark.png"),
            HeightRequest = 120,
            Aspect = Aspect.AspectFit,
            InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(logo, false);
        var wordmark = Controls.GameStyle.Label("alsatix", 27, bold: true);
        wordmark.HorizontalTextAlignment = TextAlignment.Center;
        wordmark.CharacterSpacing = -1;
        AutomationProperties.SetIsInAccessibleTree(wordmark, false);
        var title = Controls.GameStyle.Title(Localization.L.Welcome_Title, 22);
        title.HorizontalTextAlignment = TextAlignment.Center;
        var lead = Controls.GameStyle.Label(Localization.L.Welcome_Lead, 17);
        lead.HorizontalTextAlignment = TextAlignment.Center;
        _username = Controls.GameStyle.Button(Localization.L.Welcome_Username, "usernameEntryButton", () => Login());
        _formSurface = Controls.GameStyle.Surface(_form = new(_account, null, Services.AdultDeclaration.RecordOwnerStrongerAssurance), null, 16);
        _formSurface.IsVisible = false;
        _guest = Controls.GameStyle.Button(Localization.L.Welcome_Guest, "guestPlayButton", Guest);
        var consent = Controls.GameStyle.Label(Localization.L.Welcome_Consent, 15, Controls.GameStyle.Muted);
        consent.HorizontalTextAlignment = TextAlignment.Center;
        var privacy = Controls.GameStyle.Button(Localization.L.Onboarding_Privacy, "privacyPolicyButton", async () => await Browser.Default.OpenAsync(Shared.SupportLink.Privacy));
        // The empty click action is superseded by the retry command, and the button is visible
        // only while loading the methods has failed.
        var retryMethods = Controls.GameStyle.Button(Localization.L.Account_ReloadMethods, "retryAccountProvidersButton", () => { });
        retryMethods.Command = _account.RetryMethodsCommand;
        retryMethods.SetBinding(VisualElement.IsVisibleProperty, nameof(_account.HasMethodsError));
        var busy = new ActivityIndicator { AutomationId = "accountBusyIndicator", Color = Controls.GameStyle.Ink };
        busy.SetBinding(ActivityIndicator.IsRunningProperty, nameof(_account.IsBusy));
        busy.SetBinding(VisualElement.IsVisibleProperty, nameof(_account.IsBusy));
        var message = Controls.GameStyle.Label(string.Empty, 15, Controls.GameStyle.Muted);
        message.HorizontalTextAlignment = TextAlignment.Center;
        Services.LiveLanguage.Keep(message, Label.TextProperty, nameof(Services.LiveLanguage.Version));
        message.IsVisible = false;
        // Once IsBusy first turns true, the message stays visible for the life of the page,
        // because _acting is never cleared.
        _account.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(_account.IsBusy) && _account.IsBusy) _acting = true;
            if (_acting) message.IsVisible = true;
        };
        var cancel = Controls.GameStyle.Button(Localization.L.Account_CancelAttempt, "accountCancelButton", () => { });
        cancel.Command = _account.CancelExternalCommand;
        cancel.SetBinding(VisualElement.IsVisibleProperty, nameof(_account.ShowCancel));
        var content = new VerticalStackLayout
        {
            Padding = new(20, 24),
            Spacing = 16,
            MaximumWidthRequest = 520,
            HorizontalOptions = LayoutOptions.Fill,
            Children = { logo, wordmark, title, lead, _providers, retryMethods, _username, _formSurface, _guest, consent, busy, message, cancel, privacy }
        };
        // The scroll view stays hidden until OnAppearing decides the page is staying, so the form
        // does not flash before a redirect.
        Content = _scroll = new()
        {
            Content = content,
            IsVisible = false
        };
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        if (!_checked)
        {
            // The flag is set before the first await, so an appearance during initialization does
            // not repeat the check.
            _checked = true;
            // A failure here is logged, and the welcome content is shown as if onboarding were
            // incomplete.
            try
            {
                await Services.OnlineServices.Current.InitializeAsync();
                bool completed = Services.OnlineServices.Current.Player is not null;
                if (!completed) completed = await Services.AdultDeclaration.IsCurrentAsync();
                if (completed) { CompleteOnboarding(); return; }
            }
            catch (Exception ex) { Services.AppFaultLog.Record("Welcome", ex); }
        }
        // CompleteOnboarding may already have swapped the page, for example through Authenticated,
        // so nothing further is set up.
        if (_opening) return;
        _scroll.IsVisible = true;
        await _account.EnterAsync();
        RefreshProviders();
        // Focus goes to the first provider button, or to the username button when there are no
        // providers, after a 350 delay.
        Controls.ScreenReaderFocus.Request(_providers.Children.OfType<Button>().FirstOrDefault() ?? _username, 350);
    }
    protected override void OnDisappearing()
    {
        _visible = false;
        // Leave pairs with the EnterAsync call in OnAppearing.
        _account.Leave();
        base.OnDisappearing();
    }
    void RefreshProviders()
    {
        // While ShowForm is false, the list is treated as empty, which clears any buttons shown
        // earlier.
        var available = _account.ShowForm ? _account.Methods.Providers.Where(provider => provider.Available).ToArray() : Array.Empty<Alsatix.Contracts.ExternalLoginProvider>();
        // Providers "a" and "b" give "a|b". The key follows source order, so a reordered source
        // also forces a rebuild.
        var version = string.Join("|", available.Select(provider => provider.Id));
        if (version == _providerLayout) return;
        _providerLayout = version;
        _providers.Clear();
        // OrderBy is stable, so the Alsatix provider goes first and the others keep their source
        // order.
        foreach (var provider in available.OrderBy(provider => provider.Id == Alsatix.Contracts.ExternalLoginProviders.Alsatix ? 0 : 1))
        {
            var id = provider.Id;
            // The two flags are set oppositely for the Alsatix provider and for the others.
            var button = Controls.GameStyle.Button(Localization.L.Account_ContinueWith(provider.DisplayName), "continue-" + id, () => { }, id != Alsatix.Contracts.ExternalLoginProviders.Alsatix, id == Alsatix.Contracts.ExternalLoginProviders.Alsatix);
            // Before the external login starts, the command records the owner assurance.
            button.Command = new Alsatix.Presentation.AsyncCommand(() => { Services.AdultDeclaration.RecordOwnerStrongerAssurance(); return _account.ExternalAsync(id); });
            // The inverse converter disables every provider button while the account is busy.
            button.SetBinding(VisualElement.IsEnabledProperty, nameof(_account.IsBusy), BindingMode.OneWay, new Alsatix.Presentation.InverseBooleanConverter());
            _providers.Add(button);
        }
        _providers.IsVisible = _providers.Count > 0;
    }
    async Task Login()
    {
        _formSurface.IsVisible = true;
        _username.IsVisible = false;
        // Yielding gives the UI a turn to lay out the newly shown form before scrolling to it.
        await Task.Yield();
        // An InvalidOperationException from scrolling is ignored, so focus still moves to the name
        // field.
        try { await _scroll.ScrollToAsync(_formSurface, ScrollToPosition.Start, true); }
        catch (InvalidOperationException) { }
        _form.Name.Focus();
    }
    void CompleteOnboarding()
    {
        var window = Window;
        // The page is switched only while this page is still the window's root, and a page without
        // a window does nothing.
        if (_opening || window is null || window.Page != this) return;
        _opening = true;
        window.Page = new LabShell();
    }
    /// <summary>
    /// Announcements are dropped while the page is not on screen.
    /// </summary>
    void Announce(string message) { if (_visible) SemanticScreenReader.Default.Announce(message); }
    /// <summary>
    /// Authenticated may be raised off the UI thread, and changing Window.Page must happen on it.
    /// </summary>
    void HomeReady() => MainThread.BeginInvokeOnMainThread(CompleteOnboarding);
    void Refresh(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two property changes rebuild the provider buttons.
        if (e.PropertyName is nameof(_account.HasMethodsError) or nameof(_account.Methods)) RefreshProviders();
    }
    void Guest()
    {
        // Guest play records the same assurance as provider sign-in before leaving the page.
        Services.AdultDeclaration.RecordOwnerStrongerAssurance();
        CompleteOnboarding();
    }
}
