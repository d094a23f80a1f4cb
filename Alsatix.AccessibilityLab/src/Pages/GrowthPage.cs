/*
 * Base page for the growth screens: a fixed header with status, error, retry and sign-in sits
 * above a scrolling Body that subclasses fill in Render. The constructor creates the view model
 * and switches on the data sets it loads according to the concrete page type. Model property
 * changes are merged into one dispatched Refresh, which updates the header and then calls Render,
 * and only while the page is visible. Sounds and screen-reader announcements are dropped unless
 * the page is visible and its window is in the foreground. Window event handlers are attached in
 * OnAppearing and detached in OnDisappearing.
 */
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Shared surface for the growth-system Maui views.</summary>
public abstract class GrowthPage : ContentPage
{
    private readonly Label _status;
    private readonly Label _error;
    private readonly Button _retry;
    private readonly Button _signIn;
    private bool _visible;
    private bool _renderQueued;
    /// <summary>
    /// Set while a navigation push from Open is in progress.
    /// </summary>
    private bool _opening;
    private readonly ScrollView _scroll;
    /// <summary>
    /// False after the window deactivates or stops. Gates sounds and announcements.
    /// </summary>
    private bool _foreground;
    /// <summary>
    /// The window subscribed to in OnAppearing, kept so the same one is unsubscribed later.
    /// </summary>
    private Window? _soundWindow;
    private readonly TableSoundPlayer _audio;

    protected GrowthPage(string title)
    {
        Model = GrowthServices.CreateViewModel();
        Body = new VerticalStackLayout { Spacing = 14, MaximumWidthRequest = 760, HorizontalOptions = LayoutOptions.Fill };
        _status = GameStyle.Label("", 14, GameStyle.OnFelt);
        _error = GameStyle.Label("", 15, GameStyle.OnFelt);
        _audio = new(new GameSound[] { GameSound.RewardChest, GameSound.RewardClaim, GameSound.RewardLevel });
        Title = title;
        // The flags come from the runtime type. For example, StorePage turns on both catalog and
        // inventory, and RewardsPage turns on catalog and events.
        Model.IncludeCatalog = this is StorePage or WalletPage or ProductPreviewPage or EditProfilePage or ProfileAppearancePage or RewardsPage or InventoryPage;
        Model.IncludeInventory = this is ProductPreviewPage or ProfilePage or EditProfilePage or ProfileAppearancePage or StorePage or InventoryPage;
        Model.IncludeSocialMoments = this is SocialMomentsPageView;
        Model.IncludeMoments = this is RocketMomentsPageView;
        Model.IncludeEvents = this is RewardsPage;
        Model.IncludeHistory = this is MatchHistoryPage;
        Model.IncludeLedger = this is WalletPage;
        this.BindFlowDirection();
        GameStyle.BindLobbyBackground(this);
        BindingContext = Model;
        Model.OperationSoundRequested += PlayOperationSound;
        var column = new VerticalStackLayout { Spacing = 6, Padding = new Thickness(16, 6) };
        column.BackgroundColor = Color.FromArgb(Palette.FeltDeep);
        _retry = GameStyle.Button(L.Growth_Page_Retry, "GrowthRetry", async () =>
        {
            await Model.RetryPendingAsync();
        }, true, false, false);
        _signIn = GameStyle.Button(L.Account_SignIn, "GrowthSignIn", OpenAccount, false, true, false);
        column.Add(_status);
        column.Add(_error);
        column.Add(_retry);
        column.Add(_signIn);
        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        // Row 0 holds the header at its natural height. Row 1 gives the rest to the scroll view,
        // so the header stays put while Body scrolls.
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        _scroll = new ScrollView { Content = Body, Padding = new Thickness(12, 8, 12, 28) };
        grid.Add(column);
        grid.Add(_scroll, 0, 1);
        Content = grid;
        var refresh = new ToolbarItem { Text = L.Common_Refresh };
        refresh.Clicked += OnRefresh;
        ToolbarItems.Add(refresh);
        Model.PropertyChanged += OnModelChanged;
        Model.AnnouncementRequested += Announce;
        Model.SoundRequested += PlaySounds;
    }

    protected Alsatix.Presentation.ViewModels.GrowthViewModel Model { get; }
    protected VerticalStackLayout Body { get; }
    /// <summary>
    /// Called by Refresh on the dispatcher, only while the page is visible.
    /// </summary>
    protected abstract void Render();
    protected View RewardSoundToggle() => GrowthVisual.Card(new GameSoundToggle(_audio.Sounds, "GrowthSound", L.Growth_Page_Sound), 16);
    /// <summary>
    /// Scrolls the section to the top without animation. An InvalidOperationException from the
    /// scroll is ignored.
    /// </summary>
    protected async void Reveal(View section)
    {
        try { if (_visible) await _scroll.ScrollToAsync(section, ScrollToPosition.Start, false); }
        catch (InvalidOperationException) { }
    }

    private void OnModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Several changes before the dispatcher runs yield one Refresh. Changes while hidden are
        // ignored, and OnAppearing forces a render.
        if (!_visible || _renderQueued) return;
        _renderQueued = true;
        Dispatcher.Dispatch(Refresh);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _foreground = true;
        _soundWindow = Window;
        if (_soundWindow is not null)
        {
            _soundWindow.Deactivated += OnWindowLeftForeground;
            _soundWindow.Stopped += OnWindowLeftForeground;
            _soundWindow.Activated += OnWindowReturnedToForeground;
            _soundWindow.Resumed += OnWindowReturnedToForeground;
        }
        // Rendering before and after EnterAsync shows the loading state first and the loaded data
        // afterwards.
        OnModelChanged(this, new System.ComponentModel.PropertyChangedEventArgs(null));
        await Model.EnterAsync();
        OnModelChanged(this, new System.ComponentModel.PropertyChangedEventArgs(null));
    }

    protected override void OnDisappearing()
    {
        _visible = false;
        _foreground = false;
        _audio.Stop();
        // The model is told to leave on every disappearance, matching EnterAsync in OnAppearing.
        Model.Leave();
        if (_soundWindow is not null)
        {
            _soundWindow.Deactivated -= OnWindowLeftForeground;
            _soundWindow.Stopped -= OnWindowLeftForeground;
            _soundWindow.Activated -= OnWindowReturnedToForeground;
            _soundWindow.Resumed -= OnWindowReturnedToForeground;
            _soundWindow = null;
        }
        base.OnDisappearing();
    }

    private void OnWindowLeftForeground(object? sender, EventArgs e)
    {
        _foreground = false;
        _audio.Stop();
    }
    /// <summary>
    /// Foreground is restored only for a visible page, so a hidden page stays silent after the
    /// window returns.
    /// </summary>
    private void OnWindowReturnedToForeground(object? sender, EventArgs e) { if (_visible) _foreground = true; }
    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // The player is disposed only once the page is off the navigation stack. Being covered by
        // a pushed page keeps it alive.
        if (!Navigation.NavigationStack.Contains(this)) _audio.Dispose();
    }

    protected async void Open(Page page)
    {
        // Ignores repeated taps while a push is pending. The finally clears the flag even if the
        // push throws.
        if (_opening) return;
        _opening = true;
        try { await Navigation.PushAsync(page); }
        finally { _opening = false; }
    }

    private void PlayOperationSound(GameSound sound)
    {
        // Plays through the shared social sound session, not through the page's own player.
        if (_visible && _foreground) SocialSoundSession.Play(sound);
    }

    private void OpenAccount() => Open(new AccountPage());
    private async void OnRefresh(object? sender, EventArgs e) => await Model.RefreshAsync();
    private void Announce(string message)
    {
        if (!_visible || !_foreground) return;
        // The player is asked to give the speech priority before the announcement is made.
        _audio.Sounds.GiveSpeechPriority(message);
        SemanticScreenReader.Default.Announce(message);
    }

    private void PlaySounds(IReadOnlyList<GameSoundStep> steps)
    {
        if (_visible && _foreground) _audio.Play(steps);
    }

    private void Refresh()
    {
        // The flag is cleared first, so changes raised during Render queue another refresh.
        _renderQueued = false;
        if (!_visible) return;
        // While busy with a pending command this shows checking, while busy otherwise it shows
        // loading, and when idle it shows the model's status.
        _status.Text = Model.IsBusy
            ? Model.HasPendingCommand ? L.Growth_Page_Checking : L.Growth_Page_Loading
            : Model.Status;
        _status.IsVisible = !string.IsNullOrWhiteSpace(_status.Text);
        _error.Text = Model.Error;
        _error.IsVisible = !string.IsNullOrWhiteSpace(Model.Error);
        _retry.IsVisible = Model.HasPendingCommand;
        // Retry appears whenever a command is pending but cannot be pressed while the model is
        // busy.
        _retry.IsEnabled = !Model.IsBusy;
        _signIn.IsVisible = !Model.IsAuthenticated && !Model.IsBusy;
        Render();
    }
}
