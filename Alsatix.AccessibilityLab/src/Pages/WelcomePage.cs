/*
 * Runs the first screen of the app: it hides all content until a one-time startup check decides
 * whether to go straight to the games shell, show the terms, or show sign-in. Accepting the terms
 * either opens the games or moves on to sign-in, depending on what that check found. Sign-in
 * options come from the shared account view model, whose property changes rebuild the provider
 * buttons and whose Authenticated event swaps the window's root page for the games shell. The
 * flags _checked, _opening and _termsThenGames carry that decision across repeated appearances.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
using static Alsatix.AccessibilityLab.Controls.GameStyle;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class WelcomePage : ContentPage
{
    /// <summary>Automation id of the switch that mutes rewarded advertisements.</summary>
    public const string AdMuteAutomationId = "AdMute";

    /// <summary>
    /// Single view model for the page's lifetime; it is the binding context and the source of
    /// announcement, authentication and property-change events.
    /// </summary>
    private readonly AccountViewModel _account;
    private readonly VerticalStackLayout _providers = new() { Spacing = 12 };
    private readonly VerticalStackLayout _terms;
    private readonly VerticalStackLayout _signIn;
    private readonly Label _termsTitle;
    private readonly ScrollView _scroll;
    private readonly AccountCredentialsForm _form;
    private readonly Border _formSurface;
    private readonly Button _username;
    private readonly Button _guest;
    /// <summary>
    /// True only between OnAppearing and OnDisappearing, so announcements are spoken only while
    /// this page is on screen.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// Makes the startup check run on the first appearance only.
    /// </summary>
    private bool _checked;
    /// <summary>
    /// Set once the root page has been swapped; later calls to OpenGames and OnAppearing stop
    /// early.
    /// </summary>
    private bool _opening;
    /// <summary>
    /// Latched on the first time the view model reports busy, after which the status message stays
    /// visible.
    /// </summary>
    private bool _acting;
    /// <summary>
    /// True when startup found a signed-in player or a confirmed adult declaration but the terms
    /// were not yet accepted, so accepting them should open the games directly.
    /// </summary>
    private bool _termsThenGames;
    /// <summary>
    /// Provider ids of the buttons last built, joined by "|", used to skip rebuilding an unchanged
    /// list.
    /// </summary>
    private string _providerLayout = string.Empty;

    protected override bool OnBackButtonPressed() => GameExitSession.Request(this);

    public WelcomePage()
    {
        Title = L.Welcome_Title;
        this.BindFlowDirection();
        GameStyle.BindLobbyBackground(this);
        _account = new AccountViewModel(OnlineServices.Current, new PageDialogs(this),
            MainThread.BeginInvokeOnMainThread);
        // Must be set before the SetBinding calls below, which resolve their paths against the
        // view model.
        BindingContext = _account;
        _account.AnnouncementRequested += Announce;
        _account.Authenticated += OnAuthenticated;
        _account.PropertyChanged += Methods;

        var mark = new Image { Source = GameArt.Mark(), HeightRequest = 120, Aspect = Aspect.AspectFit, InputTransparent = true };
        // The mark and wordmark are left out of the accessible tree so the screen reader starts at
        // the spoken title instead.
        AutomationProperties.SetIsInAccessibleTree(mark, false);
        var wordmark = Label(GameArt.Brand, 27, bold: true);
        wordmark.HorizontalTextAlignment = TextAlignment.Center;
        wordmark.CharacterSpacing = -1;
        AutomationProperties.SetIsInAccessibleTree(wordmark, false);
        var title = GameStyle.Title(L.Welcome_Title, 22);
        title.HorizontalTextAlignment = TextAlignment.Center;
        var lead = Label(L.Welcome_Lead, 17);
        lead.HorizontalTextAlignment = TextAlignment.Center;

        _username = Button(L.Welcome_Username, GameArt.Username, ShowForm);
        _formSurface = Surface(
            _form = new AccountCredentialsForm(_account,
            null, AdultDeclaration.Confirm), padding: 16);
        _formSurface.IsVisible = false;
        _guest = Button(L.Welcome_Guest, GameArt.Guest, EnterAsGuest);
        var consent = Label(L.Welcome_Consent, 15, Muted);
        consent.HorizontalTextAlignment = TextAlignment.Center;

        var privacy = Button(L.Onboarding_Privacy, GameArt.Privacy, async () =>
        {
            await Browser.Default.OpenAsync(Endpoints.PrivacyUrl);
        });
        var retry = Button(L.Account_ReloadMethods, GameArt.Retry, () => { });
        retry.Command = _account.RetryMethodsCommand;
        retry.SetBinding(IsVisibleProperty, nameof(AccountViewModel.MethodsFailed));
        var busy = new ActivityIndicator { AutomationId = "CredentialsBusy", Color = Ink };
        busy.SetBinding(ActivityIndicator.IsRunningProperty, nameof(AccountViewModel.IsBusy));
        busy.SetBinding(IsVisibleProperty, nameof(AccountViewModel.IsBusy));
        var message = Label(string.Empty, 15, Muted);
        message.HorizontalTextAlignment = TextAlignment.Center;
        message.SetLocalizedBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(AccountViewModel.Message));
        // Hidden until the first sign-in attempt so an idle status is not shown on arrival.
        message.IsVisible = false;
        _account.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(AccountViewModel.IsBusy) && _account.IsBusy) _acting = true;
            if (_acting) message.IsVisible = true;
        };
        var cancel = Button(L.Account_CancelAttempt, GameArt.Cancel, () => { });
        cancel.Command = _account.CancelExternalCommand;
        cancel.SetBinding(IsVisibleProperty, nameof(AccountViewModel.ExternalPending));

        _termsTitle = GameStyle.Title(L.Terms_Title, 20);
        _termsTitle.HorizontalTextAlignment = TextAlignment.Center;
        var summary = Label(L.Terms_Summary, 15);
        var read = Button(L.Terms_Read, GameArt.Terms, () => TermsAcceptance.Open());
        var agree = Button(L.Terms_Agree, GameArt.Check, () => _ = Terms(), false, true);
        _terms = new VerticalStackLayout
        {
            Spacing = 14,
            IsVisible = false,
            Children =
            {
                Surface(new VerticalStackLayout { Spacing = 12, Children = { _termsTitle, summary } }, padding: 16),
                agree, read
            }
        };

        _signIn = new VerticalStackLayout
        {
            Spacing = 16,
            Children =
            {
                _providers,
                retry,
                _username,
                _formSurface,
                _guest,
                consent,
                busy,
                message,
                cancel,
                privacy
            }
        };

        var form = new VerticalStackLayout
        {
            Padding = new Thickness(20, 24),
            Spacing = 16,
            MaximumWidthRequest = 520,
            HorizontalOptions = LayoutOptions.Fill,
            Children = { mark, wordmark, title, lead, _terms, _signIn }
        };
        // The page starts hidden so nothing flashes before OnAppearing decides between terms,
        // sign-in and an immediate jump to the games.
        Content = new ScrollView { Content = form, IsVisible = false };
        _scroll = (ScrollView)Content;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        if (!_checked)
        {
            _checked = true;
            try
            {
                await OnlineServices.Current.InitializeAsync();
                // A signed-in player short-circuits the ||, so the declaration is read only when
                // no player exists.
                var skip = OnlineServices.Current.Player is not null || AdultDeclaration.Confirmed
                    || await AdultDeclaration.Migrate();
                // Both conditions met: the page swaps itself out and its content is never
                // revealed.
                if (skip && TermsAcceptance.Accepted) { OpenGames(); return; }
                _termsThenGames = skip;
            }
            catch (Exception ex) { AppFaultLog.Report(nameof(WelcomePage), ex); }
        }
        // Covers a swap already underway, so the hidden content is not revealed on its way out.
        if (_opening) return;
        _scroll.IsVisible = true;
        if (!TermsAcceptance.Accepted)
        {
            _signIn.IsVisible = false;
            _terms.IsVisible = true;
            ScreenReaderFocus.EnsureFocus(_termsTitle);
            return;
        }
        await ShowSignInAsync();
    }

    protected override void OnDisappearing()
    {
        _visible = false;
        // Called on every disappearance; _checked stays set, so a later appearance skips the
        // startup check and goes straight to terms or sign-in.
        _account.Leave();
        base.OnDisappearing();
    }

    private void ShowProviders()
    {
        // Walking the provider list only needs to happen when its
        // shape changes. Background re-fetches re-emit this binding
        // with the same list — a full Clear() + rebuild on every
        // poll drains VoiceOver's focus and makes the page feel
        // jittery clear after it feels settled.
        var available = _account.ShowForm
            ? _account.Methods.Providers.Where(provider => provider.Available).ToArray()
            : [];
        // For example, providers "federated" and "x" give "federated|x"; the signature uses the
        // list order before the sort below.
        var next = string.Join("|", available.Select(provider => provider.Id));
        if (next == _providerLayout) return;
        _providerLayout = next;
        _providers.Clear();

        // Puts the "federated" provider first and keeps the rest in list order, since OrderBy is
        // stable.
        foreach (var provider in available.OrderBy(provider => provider.Id == "federated" ? 0 : 1))
        {
            var id = provider.Id;
            var button = Button(L.Account_ContinueWith(provider.DisplayName),
                GameArt.Provider + id, () => { }, id != "federated", id == "federated");
            // Each button records the adult declaration before starting the external sign-in for
            // its own provider id.
            button.Command = new AsyncCommand(() =>
            {
                AdultDeclaration.Confirm();
                return _account.ExternalAsync(id);
            });
            button.SetBinding(IsEnabledProperty, nameof(AccountViewModel.CanEdit));
            _providers.Add(button);
        }

        // Collapses the stack when no provider is available or the form is hidden, so no empty gap
        // is left.
        _providers.IsVisible = _providers.Count > 0;
    }

    private void Announce(string message)
    {
        if (_visible) SemanticScreenReader.Default.Announce(message);
    }

    private void OnAuthenticated()
    {
        // This event arrives on a thread-pool continuation, so it
        // must hop to the main thread before opening the shell — and
        // the hop races page navigation. The reentrancy guard and
        // window confirmation keep a stale callback from swapping
        // the root page during a pop.
        MainThread.BeginInvokeOnMainThread(OpenGames);
    }

    private void OpenGames()
    {
        // Acts only while this page is still the window's root page, so a late callback after
        // navigation does nothing.
        if (_opening || Window is not { } window || !ReferenceEquals(window.Page, this)) return;
        // Set before the swap so any reentrant call made while the root page changes returns at
        // the guard.
        _opening = true;
        window.Page = new LabShell();
    }

    private async Task ShowCredentialsAsync()
    {
        _formSurface.IsVisible = true;
        _username.IsVisible = false;
        // Let the credentials surface complete its first layout pass
        // before scrolling; an async method can still resume inside
        // MAUI's binding dispatch, so avoid adding another pass there.
        await Task.Yield();
        try { await _scroll.ScrollToAsync(_formSurface, ScrollToPosition.Start, true); }
        catch (InvalidOperationException) { }
        _form.Name.Focus();
    }

    private async Task Terms()
    {
        // Acceptance is recorded before branching, so it holds on both the games path and the
        // sign-in path.
        TermsAcceptance.Mark();
        if (_termsThenGames) { OpenGames(); return; }
        await ShowSignInAsync();
    }

    private async Task ShowSignInAsync()
    {
        _terms.IsVisible = false;
        _signIn.IsVisible = true;
        // Awaited before building the buttons so that the provider list reflects the loaded
        // sign-in methods.
        await _account.EnterAsync();
        ShowProviders();
        // Focus goes to the first provider button, or to the username button when there are no
        // providers.
        ScreenReaderFocus.EnsureFocus(_providers.OfType<Button>().FirstOrDefault() ?? (View)_username);
    }

    private void Methods(object? s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two properties change which provider buttons exist; any other change leaves
        // the stack alone.
        if (e.PropertyName is nameof(AccountViewModel.Methods) or nameof(AccountViewModel.ShowForm))
            ShowProviders();
    }

    /// <summary>
    /// The task is discarded because the button takes a plain action; ShowCredentialsAsync handles
    /// its own scroll failure.
    /// </summary>
    private void ShowForm() => _ = ShowCredentialsAsync();

    private void EnterAsGuest()
    {
        // The guest path skips the view model entirely, recording the declaration and opening the
        // games directly.
        AdultDeclaration.Confirm();
        OpenGames();
    }
}
