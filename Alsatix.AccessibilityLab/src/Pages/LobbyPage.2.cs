/*
 * Builds the game lobby: a header with a profile portrait, a store button, two currency balances,
 * ranking and rewards buttons and a tournament banner, then a grid of game cards and a footer of
 * social shortcuts. The constructor builds the whole layout once and hooks a local Arrange routine
 * to SizeChanged, which switches the card grid between one and two columns and resizes the cards.
 * Account data comes from a GrowthViewModel and from OnlineServices. Their change notifications
 * all go through QueueAccountRender, which merges them into one dispatched Render while the page
 * is visible. OnAppearing and OnDisappearing set and clear that visibility and the subscriptions.
 */
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Client;
using Alsatix.Localization;
using Alsatix.RaceGames;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class LobbyPage : ClubPage
{
    private readonly GrowthViewModel _growth = new();
    private readonly CurrencyBalanceView _gold;
    private readonly CurrencyBalanceView _gems;
    private readonly Button _profileButton;
    private readonly Image _profileArt;
    private readonly Label _profileLevel;
    private readonly OfficialInboxShortcut _official;

    /// <summary>
    /// Expression-bodied, so each read builds a new array. Its order must match the catalogue array
    /// and the switch in the card callbacks, since all three are indexed by the same position.
    /// </summary>
    private string[] _names => new[]
    {
        L.Games_Ludo, L.Games_Domino, L.Games_Chess, L.Games_Snakes,
        L.Games_Jackaroo, L.Games_Backgammon, Access.NinetyNine,
        L.Games_Splendor, L.Games_Farkle, L.Games_MilleBornes,
        L.Games_Scopa, L.Games_Estimation };

    public LobbyPage() : base(Access.AppName)
    {
        using var screen = UiOperationTracker.Current.Begin(Access.LoadingLobby);
        // Clears these five include flags on the view model. Render reads only its Wallet and
        // Profile.
        _growth.IncludeCatalog = _growth.IncludeInventory = _growth.IncludeEvents =
            _growth.IncludeHistory = _growth.IncludeLedger = false;
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindLobbyBackground(this);
        var canvas = new Grid
        {
            Padding = new Thickness(14, 10, 14, 8),
            RowSpacing = 10,
            MaximumWidthRequest = 690,
            HorizontalOptions = LayoutOptions.Center,
        };
        // Four rows, top to bottom: the header, the section title, the game grid and the footer.
        canvas.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        canvas.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        canvas.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        canvas.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        var top = new Grid
        {
            ColumnSpacing = 3,
            Behaviors = { new LanguageDirectionBehavior() },
        };
        // Header columns: a 48-unit profile cell, a star-sized banner, and a 40-unit store button.
        top.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(48)));
        top.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        top.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40)));
        // Stacks the portrait, the level label and a transparent button in one cell. The image is
        // input-transparent and both visuals are hidden from the accessibility tree, so the button
        // alone takes taps and is announced.
        var profilePort = new Grid { HeightRequest = 52 };
        _profileArt = new Image
        { Source = Access.ProfileChoiceAsset(Access.DefaultProfileChoice),
          WidthRequest = 48, HeightRequest = 48, InputTransparent = true };
        AutomationProperties.SetIsInAccessibleTree(_profileArt, false);
        profilePort.Add(_profileArt);
        _profileLevel = new Label
        {
            Text = Access.DefaultProfileChoice, FontSize = 10, FontFamily = Access.BalooBhai2Bold,
            TextColor = Color.FromArgb(Access.ProfilePillText), BackgroundColor = Color.FromArgb(Access.Surface),
            Padding = new Thickness(3, 0), HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.End,
        };
        AutomationProperties.SetIsInAccessibleTree(_profileLevel, false);
        profilePort.Add(_profileLevel);
        _profileButton = HeaderButton(Access.DefaultProfileChoice, Alsatix.Localization.L.Navigation_Profile, Access.Profile, () => Open(new ProfilePage()));
        profilePort.Add(_profileButton);
        _gold = new CurrencyBalanceView(false, Access.Gold, Alsatix.Localization.L.Home_OpenWallet, () => Open(new WalletPage()));
        // Picks the gems action once, at construction: it opens the website top-up when available
        // and the store otherwise. Later calls to WebsiteTopUp.Refresh in Render do not rebuild
        // this view.
        _gems = WebsiteTopUp.Available
            ? new CurrencyBalanceView(true, Access.Gems, Alsatix.Localization.L.TopUp_Website,
                static async () => await WebsiteTopUp.OpenAsync())
            : new CurrencyBalanceView(true, Access.Gems, Alsatix.Localization.L.Home_OpenStore, () => Open(new StorePage()));
        top.Add(profilePort);
        top.Add(HeaderButton(Access.StoreButton, Alsatix.Localization.L.Navigation_Store, Access.Store, () => Open(new StorePage())), 2, 0);
        var header = new VerticalStackLayout { Spacing = 8 };
        var banner = new VerticalStackLayout { Spacing = 0, Margin = new Thickness(10, 0),
            VerticalOptions = LayoutOptions.Center };
        var title = GameStyle.Label(Access.AppName, 27, bold: true); title.CharacterSpacing = -1;
        banner.Add(title);
        var tagline = GameStyle.Label(Alsatix.Localization.L.Home_Tagline, 14, GameStyle.Muted); tagline.VerticalOptions = LayoutOptions.Center;
        banner.Add(tagline);
        top.Add(banner, 1, 0);
        header.Add(top);
        var balances = new Grid { ColumnSpacing = 10 };
        balances.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        balances.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        balances.Add(_gold); balances.Add(_gems, 1, 0);
        header.Add(balances);
        var progressGrid = new Grid { ColumnSpacing = 6 };
        progressGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        progressGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        var rewardsButton = GameStyle.Button(Alsatix.Localization.L.Home_Rewards,
            Access.Shop, () => Open(new RewardsPage()), secondary: true);
        var rankingButton = GameStyle.Button(Alsatix.Localization.L.Home_Ranking,
            Access.Trophy, () => Open(new LeaderboardPage()), secondary: true);
        // Gives both buttons the same compact styling, with gold text in both light and dark
        // themes.
        foreach (var progress in new[] { rewardsButton, rankingButton })
        {
            progress.FontSize = 13; progress.Padding = new Thickness(6, 3);
            progress.MinimumHeightRequest = 44;
            progress.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromArgb(Access.Surface), Color.FromArgb(Access.DarkSurface));
            progress.SetAppThemeColor(Button.TextColorProperty,
                Color.FromArgb(Access.Gold), Color.FromArgb(Access.Gold));
            progress.SetAppThemeColor(Button.BorderColorProperty,
                Color.FromArgb(Access.Gold), Color.FromArgb(Access.GoldPressed));
        }
        // Ranking goes in column 0 and rewards in column 1, the reverse of the order they were
        // created in.
        progressGrid.Add(rankingButton);
        progressGrid.Add(rewardsButton, 1, 0);
        header.Add(progressGrid);
        header.Add(new TournamentChampionBanner());
        canvas.Add(header, 0, 0);
        // Any property change on the view model only queues a render; it never renders directly.
        _growth.PropertyChanged += OnGrowthChanged;

        canvas.Add(GameStyle.SectionTitle(Alsatix.Localization.L.Home_ChooseGame, 24), 0, 1);
        var games = new Grid { ColumnSpacing = 12, RowSpacing = 12 };
        games.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        games.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        // Rounds up for an odd count: 12 names give (12 + 1) / 2 = 6 rows.
        for (int row = 0; row < (_names.Length + 1) / 2; row++)
            games.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        var catalogue = new[]
        {
            Access.LudoImage, Access.DominoImage, Access.ChessImage,
            Access.SnakesImage, Access.JackarooImage, Access.BackgammonImage,
            Access.NinetyNineImage, Access.SplendorImage, Access.FarkleImage,
            Access.MilleBornesImage, Access.ScopaImage, Access.EstimationImage,
        };
        var cards = new IllustratedGameCard[_names.Length];
        for (int index = 0; index < _names.Length; index++)
        {
            // Copies the loop index so each card's callback keeps its own value. With the shared
            // loop variable, every click would see 12 and reach the throw arm.
            var game = index;
            cards[index] = new IllustratedGameCard(GameStyle.GameArt(catalogue[index]), _names[index],
                Alsatix.Client.Access.Play + catalogue[index],
                () => Open(game switch
                {
                    0 => new RaceGameEntryPage(RaceGameKind.Ludo),
                    1 => new GameEntryPage(false),
                    2 => new GameEntryPage(true),
                    3 => new RaceGameEntryPage(RaceGameKind.Snakes),
                    4 => new JackarooEntryPage(),
                    5 => new BackgammonEntryPage(),
                    6 => new NinetyNineEntryPage(),
                    7 => new SplendorEntryPage(),
                    8 => new FarkleEntryPage(),
                    9 => new MilleBornesEntryPage(),
                    10 => new ScopaEntryPage(),
                    11 => new EstimationEntryPage(),
                    _ => throw new ArgumentOutOfRangeException(nameof(index))
                }), catalogue[index]);
            // Starting two-column placement: index 5 goes to column 1, row 2.
            games.Add(cards[index], index % 2, index / 2);
        }
        canvas.Add(games, 0, 2);
        // Runs on every size change. It rebuilds the grid only when the column count changes, but
        // it recomputes the card heights every time.
        void Arrange()
        {
            // Width is not positive before the first layout pass, so nothing is arranged yet.
            if (Width <= 0) return;
            canvas.WidthRequest = Math.Min(Width, 690);
            // The canvas is capped at 690 and its horizontal padding of 28 is removed. Width 400
            // gives 372, so two columns; width 330 gives 302, so one column. Max keeps the value
            // at least 1.
            var available = Math.Max(1, canvas.WidthRequest - canvas.Padding.HorizontalThickness);
            int columns = available < 320 ? 1 : 2;
            if (games.ColumnDefinitions.Count != columns)
            {
                games.ColumnDefinitions.Clear();
                for (int column = 0; column < columns; column++)
                    games.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                games.RowDefinitions.Clear();
                // Ceiling division: 12 cards give 12 rows in one column and 6 rows in two.
                for (int row = 0; row < (cards.Length + columns - 1) / columns; row++)
                    games.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                // Moves every card to its new cell so the order stays row-major for the new column
                // count.
                for (int index = 0; index < cards.Length; index++)
                {
                    Grid.SetColumn(cards[index], index % columns);
                    Grid.SetRow(cards[index], index / columns);
                }
            }
            // Subtracts the gaps between columns, then splits the rest. With 372 available and two
            // columns: (372 - 12) / 2 = 180, times 0.95 is 171. At 662 the width is 325, so 308.75
            // is clamped to 240.
            var cardWidth = (available - games.ColumnSpacing * (columns - 1)) / columns;
            foreach (var card in cards) card.HeightRequest = Math.Clamp(cardWidth * 0.95, 170, 240);
        }

        var spectate = GameStyle.Button(Alsatix.Localization.L.Home_Spectating, Access.Spectate,
            () => Open(new SpectatingPage()), secondary: true);
        spectate.Margin = new Thickness(0, 6);
        _official = new OfficialInboxShortcut(() => Open(new OfficialInboxPage()));
        var footer = new VerticalStackLayout { Spacing = 4 };
        // Uses the native invitation flow when the current session reports Supported. When the
        // session is null or unsupported, it opens the friends page instead.
        footer.Add(GameStyle.Button(Alsatix.Localization.L.Home_Invitations, Access.Friends, async () =>
        {
            var invitations = InvitationSession.Current;
            if (invitations is { Supported: true }) await invitations.ShowAsync();
            else Open(new FriendsPage(true));
        }, secondary: true));
        footer.Add(spectate); footer.Add(_official); canvas.Add(footer, 0, 3);
        // The scroll view lets the four rows overflow vertically on short screens.
        Content = new Grid { RowDefinitions = { new RowDefinition(GridLength.Star) },
            Children = { new ScrollView { Content = canvas } } };
        SizeChanged += (_, _) => Arrange();
        // The first call often returns at once because Width is not set yet. The SizeChanged
        // handler then does the real arrangement.
        Arrange();
    }

    /// <summary>
    /// Builds a borderless, image-only header button. An empty image path gives no image. The
    /// description is the spoken label, and id becomes the AutomationId. The border turns gold
    /// while the button has focus, so keyboard focus stays visible.
    /// </summary>
    private static Button HeaderButton(string image, string description, string id, Action action)
    {
        var button = new Button
        { Text = Access.DefaultProfileChoice,
          AutomationId = id, Padding = 0, ImageSource = string.IsNullOrEmpty(image) ? null : image, BackgroundColor = Colors.Transparent, BorderColor = Colors.Transparent, BorderWidth = 2, CornerRadius = 12, MinimumHeightRequest = 48 };
        SemanticProperties.SetDescription(button, description);
        button.Clicked += (_, _) => action();
        button.Focused += (_, _) => button.BorderColor = GameStyle.Gold;
        button.Unfocused += (_, _) => button.BorderColor = Colors.Transparent;
        return button;
    }

    /// <summary>
    /// Wallet and Profile may be null. The balance views then receive null, and the portrait, level
    /// and description fall back to their defaults.
    /// </summary>
    private void Render()
    {
        using var _ = UiOperationTracker.Current.Begin("Updating the lobby account information.");
        _gold.Update(_growth.Wallet?.Gold);
        _gems.Update(_growth.Wallet?.Diamonds);
        var profile = _growth.Profile;
        WebsiteTopUp.Refresh(profile);
        var art = GrowthVisual.ProfileArt(profile?.AvatarId);
        // The image source is reassigned only when the computed art changes, so a repeated render
        // does not reset the portrait.
        if (_shownAvatar != art) { _shownAvatar = art; _profileArt.Source = art; }
        _profileLevel.Text = profile is null ? Access.DefaultProfileChoice : profile.Level.ToString();
        SemanticProperties.SetDescription(_profileButton, profile is null
            ? L.Navigation_Profile : L.Home_ProfileSpeech(profile.DisplayName, profile.Level));
    }

    private bool _visible;
    private bool _accountRenderQueued;
    private string? _shownAvatar;

    /// <summary>
    /// Merges bursts of notifications: the second and later calls before the dispatch runs return
    /// early. The flag is cleared inside the callback before rendering, so changes made during or
    /// after Render can queue again. Visibility is checked again because the page may have
    /// disappeared before the callback ran.
    /// </summary>
    private void QueueAccountRender()
    {
        if (!_visible || _accountRenderQueued) return;
        _accountRenderQueued = true;
        Dispatcher.Dispatch(() =>
        {
            _accountRenderQueued = false;
            if (_visible) Render();
        });
    }

    /// <summary>
    /// Sets the visible flag and subscribes before the await, so changes made during initialization
    /// still queue a render. The inbox shortcut is activated only if the page is still visible
    /// after the await. If any step throws, a direct Render shows whatever data is already there.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing(); _visible = true;
        OnlineServices.Current.Changed += QueueAccountRender;
        try { await OnlineServices.Current.InitializeAsync(); if (_visible) _official.Activate(); QueueAccountRender(); await _growth.EnterAsync(); }
        catch { if (_visible) Render(); }
    }

    protected override void OnDisappearing()
    {
        // Clears the visible flag first, so a render that is already dispatched finds the page
        // hidden and skips itself.
        _visible = false; _official.Deactivate(); _growth.Leave();
        OnlineServices.Current.Changed -= QueueAccountRender;
        base.OnDisappearing();
    }

    private void OnGrowthChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => QueueAccountRender();
}
