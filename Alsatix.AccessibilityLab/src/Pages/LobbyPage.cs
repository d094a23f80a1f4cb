/*
 * Builds the club home screen once in the constructor: a profile tile, title, two currency cards,
 * rewards and ranking buttons, a grid of game cards, and links for invitations, spectating and the
 * official inbox. Account data comes from a GrowthViewModel. Its property changes and
 * OnlineServices changes are funnelled through QueueAccountRender, which coalesces them into one
 * Apply per dispatcher turn, and only while the page is visible. The reward badge is driven
 * separately by AppBadges. It is marshalled to the UI thread and rendered by RenderRewardBadge.
 * OnAppearing and OnDisappearing attach and detach these sources and set the _visible flag that
 * every deferred render checks.
 */
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Home screen. Every row is a complete visible control; the game grid, wallet card,
/// store, ranking and profile links are equally valid touch targets and keyboard stops.</summary>
public sealed class LobbyPage : ClubPage
{
    /// <summary>
    /// Every Include flag is set false; this page reads only Wallet and Profile from the view
    /// model.
    /// </summary>
    private readonly GrowthViewModel _growth = GrowthServices.CreateViewModel();

    /// <summary>
    /// Each card shows one balance and opens its own destination; Apply refreshes both from the
    /// same wallet.
    /// </summary>
    private readonly CurrencyBalanceView _gold, _gems;
    private readonly Button _profileButton;
    private readonly Image _profileArt;
    private readonly Label _profileLevel;
    private readonly OfficialInboxShortcut _official;
    private readonly Button _rewards;
    private readonly Border _rewardsBadge;
    private readonly Label _rewardsCount;
    /// <summary>
    /// Holds the last avatar source written to _profileArt, so Apply can compare strings instead of
    /// reassigning the image.
    /// </summary>
    private string _shownAvatar = "";
    /// <summary>
    /// Set in OnAppearing and cleared first thing in OnDisappearing; every deferred render and
    /// post-await step checks it before touching the UI.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// True between scheduling a dispatcher render and running it; extra change signals in that
    /// window are dropped.
    /// </summary>
    private bool _accountRenderQueued;

    /// <summary>
    /// Because this is an expression-bodied property, each access builds a new array. The lambdas
    /// delay reading localized names and creating entry pages, so a fresh page is built on every
    /// tap. Array order fixes the grid position: entry i sits at column i % columns, row i /
    /// columns.
    /// </summary>
    private static System.ValueTuple<string, Func<string>, Func<Page>>[] Games => new System.ValueTuple<string, Func<string>, Func<Page>>[]
    {
        (Presentation.GameIds.Ludo, () => L.Games_Ludo, () => new RaceGameEntryPage(RaceGameKind.Ludo)),
        (Presentation.GameIds.Domino39, () => L.Games_Domino, () => new GameEntryPage()),
        (Presentation.GameIds.Investigation, () => L.Games_Investigation, () => new InvestigationEntryPage()),
        (Presentation.GameIds.Chess, () => L.Games_Chess, () => new GameEntryPage(chess: true)),
        (Presentation.GameIds.Snakes, () => L.Games_Snakes, () => new RaceGameEntryPage(RaceGameKind.Snakes)),
        (Presentation.GameIds.Jackaroo, () => L.Games_Jackaroo, () => new JackarooEntryPage()),
        (Presentation.GameIds.Backgammon, () => L.Games_Backgammon, () => new BackgammonEntryPage()),
        (Presentation.GameIds.NinetyNine, () => L.Games_NinetyNine, () => new NinetyNineEntryPage()),
        (Presentation.GameIds.Splendor, () => L.Games_Splendor, () => new SplendorEntryPage()),
        (Presentation.GameIds.Farkle, () => L.Games_Farkle, () => new FarkleEntryPage()),
        (Presentation.GameIds.MilleBornes, () => L.Games_MilleBornes, () => new MilleBornesEntryPage()),
        (Presentation.GameIds.Scopa, () => L.Games_Scopa, () => new ScopaEntryPage()),
        (Presentation.GameIds.Estimation, () => L.Games_Estimation, () => new EstimationEntryPage()),
    };

    public LobbyPage() : base(L.App_Title)
    {
        // The metric is disposed when the constructor returns, so it times the whole layout build.
        using var metric = Alsatix.Client.UiOperationTracker.Current.Begin(UiPerformanceMetrics.HomeRender);
        _growth.IncludeCatalog = _growth.IncludeInventory = _growth.IncludeLedger = _growth.IncludeHistory =
            _growth.IncludeEvents = false;
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindLobbyBackground(this, true);
        Grid canvas;
        // A single star row holds a ScrollView. The canvas inside it has four auto rows: identity
        // block (0), section title (1), game grid (2) and links (3).
        Content = new Grid
        {
            RowDefinitions = [new RowDefinition(GridLength.Star)],
            Children =
            {
                new ScrollView
                {
                    Content = canvas = new Grid
                    {
                        Padding = new Thickness(14, 10, 14, 8),
                        RowSpacing = 10,
                        MaximumWidthRequest = 690,
                        HorizontalOptions = LayoutOptions.Center,
                        RowDefinitions =
                        [
                            new RowDefinition(GridLength.Auto),
                            new RowDefinition(GridLength.Auto),
                            new RowDefinition(GridLength.Auto),
                            new RowDefinition(GridLength.Auto)
                        ]
                    }
                }
            }
        };

        // The fixed 48 and 40 columns hold the profile and store tiles, and the title takes the
        // remaining width.
        var account = new Grid
        {
            ColumnDefinitions =
            [
                new ColumnDefinition(new GridLength(48)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(40))
            ],
            ColumnSpacing = 3,
            Behaviors = { new Services.LanguageDirectionBehavior() }
        };
        // Art, level label and button share one cell. The button is added last and sits on top, so
        // it is the touch and focus target. The art and level are removed from the accessibility
        // tree so only the button is announced.
        var profile = new Grid { HeightRequest = 52 };
        _profileArt = new Image
        {
            Source = "avatar_a1s1.webp",
            WidthRequest = 48,
            HeightRequest = 48,
            InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(_profileArt, false);
        profile.Add(_profileArt);
        _profileLevel = new Label
        {
            Text = "1",
            FontSize = 10,
            FontFamily = GameStyle.Fonts.Bold,
            TextColor = Color.FromArgb("#F4E0AA"),
            BackgroundColor = Color.FromArgb("#09090E"),
            Padding = new Thickness(3, 0),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.End
        };
        AutomationProperties.SetIsInAccessibleTree(_profileLevel, false);
        profile.Add(_profileLevel);
        _profileButton = Tile("1", L.Navigation_Profile, "homeTile-profile", () => Open(new ProfilePage()));
        profile.Add(_profileButton);
        _gold = new CurrencyBalanceView(false, "#F4E0AA", L.Home_OpenWallet, () => Open(new WalletPage()));
        // Checked once at construction. When the website top-up is available, the gem card opens
        // it; otherwise the card opens the store page.
        _gems = WebsiteTopUp.Available
            ? new CurrencyBalanceView(true, "#5BC8F0",
                L.TopUp_Website, async () => await WebsiteTopUp.Open())
            : new CurrencyBalanceView(true, "#5BC8F0",
                L.Home_OpenStore, () => Open(new StorePage()));
        account.Add(profile, 0);
        account.Add(Tile("𐇴", L.Navigation_Store, "homeTile-store", () => Open(new StorePage())), 2);

        var identity = new VerticalStackLayout { Spacing = 8 };
        var titleStrip = new VerticalStackLayout
        {
            Spacing = 0,
            Margin = new Thickness(10, 0),
            VerticalOptions = LayoutOptions.Center
        };
        var title = GameStyle.Label(L.App_Title, 27, bold: true);
        title.CharacterSpacing = -1;
        var brandTagline = GameStyle.Label(L.Home_Tagline, 14, GameStyle.Muted);
        brandTagline.VerticalOptions = LayoutOptions.Center;
        titleStrip.Add(GameStyle.SeenOnly(title));
        titleStrip.Add(GameStyle.SeenOnly(brandTagline));
        account.Add(titleStrip, 1);
        identity.Add(account);
        var wallet = new Grid { ColumnSpacing = 10 };
        wallet.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        wallet.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        wallet.Add(_gold); wallet.Add(_gems, 1);
        identity.Add(wallet);
        var privateBar = new Grid
        {
            ColumnDefinitions =
            [
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            ],
            ColumnSpacing = 6
        };
        _rewards = GameStyle.Button(L.Home_Rewards, "home.rewards", () => Open(new RewardsPage()),
            highlighted: true);
        var leaderboard = GameStyle.Button(L.Home_Ranking, "home.ranking", () => Open(new LeaderboardPage()),
            highlighted: true);
        // Both buttons get the same size, a 44-unit minimum height and light/dark theme colors,
        // set after construction so they take effect on top of whatever GameStyle.Button applied.
        foreach (var button in new[] { _rewards, leaderboard })
        {
            button.FontSize = 13;
            button.Padding = new Thickness(6, 3);
            button.MinimumHeightRequest = 44;
            button.SetAppThemeColor(Button.BackgroundColorProperty, Color.FromArgb("#3A352C"), Color.FromArgb("#F3E7C9"));
            button.SetAppThemeColor(Button.TextColorProperty, Color.FromArgb("#F2E2BE"), Color.FromArgb("#3A352C"));
            button.SetAppThemeColor(Button.BorderColorProperty, Color.FromArgb("#60543C"), Color.FromArgb("#D8C6A3"));
        }
        // The badge starts hidden, and RenderRewardBadge alone toggles it. It is InputTransparent
        // so taps reach the Rewards button underneath, and TranslationY -7 lifts it above the
        // button's top edge.
        _rewardsBadge = new Border
        {
            Content = _rewardsCount = new Label
            {
                TextColor = Color.FromArgb("#3D2A08"),
                FontSize = 10,
                FontFamily = GameStyle.Fonts.Bold
            },
            BackgroundColor = Color.FromArgb("#F0C850"),
            StrokeThickness = 0,
            Padding = new Thickness(6, 1),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 9 },
            MinimumWidthRequest = 18,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            TranslationY = -7,
            InputTransparent = true,
            IsVisible = false
        };
        // The plate announces New. Direct focus alone plus both values next to Rewards
        // prevents two consecutive screen-reader announcements of the same badge.
        AutomationProperties.SetIsInAccessibleTree(_rewardsBadge, false);
        privateBar.Add(leaderboard);
        // A one-cell grid overlays the badge on the Rewards button; the badge's End/Start options
        // pin it to the top end corner.
        privateBar.Add(new Grid { Children = { _rewards, _rewardsBadge } }, 1);
        identity.Add(privateBar);
        identity.Add(new TournamentChampionBanner());
        canvas.Add(identity, 0, 0);
        // Any view-model property change requests a render, and QueueAccountRender ignores it
        // while the page is hidden.
        _growth.PropertyChanged += Growth;

        canvas.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Home_ChooseGame, 24)), 0, 1);
        // The starting layout is two columns, matching the two-column case of ResponsiveGames,
        // which replaces the row and column definitions whenever the column count changes.
        var games = new Grid { ColumnSpacing = 12, RowSpacing = 12, };
        games.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        games.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        var items = Games;
        for (var row = 0; row < (items.Length + 1) / 2; row++)
        {
            games.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        }
        var cards = new IllustratedGameCard[items.Length];
        for (var i = 0; i < items.Length; i++)
        {
            var game = items[i];
            // game is a per-iteration local, so each card's click handler opens its own entry, and
            // Item3 runs only on click.
            cards[i] = new IllustratedGameCard(
                GameStyle.GameArt(game.Item1), game.Item2(), AutomationIds.HomeGame + game.Item1,
                () => Open(game.Item3()), game.Item1);
            games.Add(cards[i], i % 2, i / 2);
        }
        canvas.Add(games, 0, 2);
        // Caps the canvas at 690 and switches to one column when the content is under 320 wide.
        // Example: Width 340 gives content 312, so one column, 13 rows, card width 312 and height
        // clamped from 296.4 to 240. Width 360 gives content 332, two columns, 7 rows ((13+1)/2),
        // card width (332-12)/2 = 160 and height 152 raised to 170.
        void ResponsiveGames(object? _, EventArgs __)
        {
            // Before the first layout Width is not positive; sizing waits for the SizeChanged that
            // follows.
            if (Width <= 0)
            {
                return;
            }
            canvas.WidthRequest = Math.Min(Width, 690);
            // Padding of 14 on each side is subtracted, and Math.Max keeps the width positive for
            // the division below.
            var contentWidth = Math.Max(1, canvas.WidthRequest - canvas.Padding.HorizontalThickness);
            var columns = contentWidth < 320 ? 1 : 2;
            if (games.ColumnDefinitions.Count != columns)
            {
                games.ColumnDefinitions.Clear();
                for (var column = 0; column < columns; column++)
                {
                    games.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                }
                games.RowDefinitions.Clear();
                // Rounds up, so a partial last row still gets a row definition.
                for (var row = 0; row < (cards.Length + columns - 1) / columns; row++)
                {
                    games.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                }
                for (var index = 0; index < cards.Length; index++)
                {
                    Grid.SetColumn(cards[index], index % columns);
                    Grid.SetRow(cards[index], index / columns);
                }
            }
            var cardWidth = (contentWidth - games.ColumnSpacing * (columns - 1)) / columns;
            foreach (var card in cards)
            {
                card.HeightRequest = Math.Clamp(cardWidth * .95, 170, 240);
            }
        }
        SizeChanged += ResponsiveGames;
        // Runs once immediately in case the size is already known; otherwise it returns early and
        // SizeChanged does the work.
        ResponsiveGames(null, EventArgs.Empty);

        var spectate = GameStyle.Button(L.Home_Spectating, "home.spectating",
            () => Open(new SpectatingPage()), true, false, false);
        spectate.Margin = new Thickness(0, 6);
        _official = new OfficialInboxShortcut(() => Open(new OfficialInboxPage()));
        // If an invitation session exists and is supported, its welcome flow opens; otherwise
        // FriendsPage opens with true.
        async void OpenFriends()
        {
            InvitationSession session = InvitationSession.Current;
            if (session is not null && session.Supported)
            {
                await session.OpenAsync();
            }
            else
            {
                Open(new FriendsPage(true));
            }
        }
        var invitations = GameStyle.Button(L.Home_Invitations, "home.invitations", OpenFriends,
            true, false, false);
        var links = new VerticalStackLayout { Spacing = 4 };
        links.Add(invitations);
        links.Add(spectate);
        links.Add(_official);
        canvas.Add(links, 0, 3);
    }

    /// <summary>
    /// Builds a borderless transparent button whose semantic description carries the label. On
    /// focus the border turns gold and on unfocus it clears, which gives keyboard users a visible
    /// focus ring without changing the layout, because BorderWidth stays 2.
    /// </summary>
    private static Button Tile(string image, string label, string id, Action action)
    {
        var button = new Button
        {
            Text = System.IO.Path.HasExtension(image) ? "" : image,
            AutomationId = id,
            ImageSource = string.IsNullOrEmpty(image) || !System.IO.Path.HasExtension(image) ? null : image,
            Padding = 0,
            BackgroundColor = Colors.Transparent, BorderColor = Colors.Transparent,
            BorderWidth = 2, CornerRadius = 12, MinimumHeightRequest = 48
        };
        SemanticProperties.SetDescription(button, label);
        button.Clicked += (_, _) => action();
        button.Focused +=
            (_, _) =>
            {
                button.BorderColor = GameStyle.Gold;
            };
        button.Unfocused +=
            (_, _) => {
                button.BorderColor = Colors.Transparent;
            };
        return button;
    }

    /// <summary>
    /// Copies wallet and profile data into the header; a null wallet passes null balances to both
    /// cards. Without a profile the level shows "1" and the profile button is described by the
    /// plain navigation label.
    /// </summary>
    private void Apply()
    {
        using var metric = Alsatix.Client.UiOperationTracker.Current.Begin(UiPerformanceMetrics.HomeRefresh);
        _gold.Update(_growth.Wallet?.Gold);
        _gems.Update(_growth.Wallet?.Diamonds);
        var active = _growth.Profile;
        // Keep every game's Website-recharge targeting in step with the signed-in account.
        WebsiteTopUp.Observe(active);
        // Refreshing MAUI ImageSource objects causes the profile glyph to flash even when the
        // payload is identical. Replace the image only when its semantic source changes.
        var avatar = GrowthVisual.AvatarArt(active?.AvatarId);
        if (_shownAvatar != avatar)
        {
            _shownAvatar = avatar;
            _profileArt.Source = avatar;
        }
        _profileLevel.Text = active is null ? "1" : active.Level.ToString();
        SemanticProperties.SetDescription(_profileButton, active is null
            ? L.Navigation_Profile
            : L.Home_ProfileSpeech(active.DisplayName, active.Level));
    }

    /// <summary>
    /// Reacts to every property name alike; filtering is left to the coalescing in
    /// QueueAccountRender.
    /// </summary>
    private void Growth(object? _, PropertyChangedEventArgs __)
    {
        QueueAccountRender();
    }

    /// <summary>
    /// Example: three changes in one turn. The first sets the flag and dispatches, the other two
    /// return, and the dispatched callback clears the flag and runs Apply once. Signals while
    /// hidden schedule nothing; OnAppearing queues a fresh render instead.
    /// </summary>
    private void QueueAccountRender()
    {
        if (!_visible || _accountRenderQueued)
        {
            // One render per dispatcher turn. Invitations, notifications, and now/status each
            // update GrowthViewModel; coalescing prevents a burst from rebuilding Home repeatedly.
            return;
        }
        _accountRenderQueued = true;
        // A background poll can finish before this page’s view model. Request the update on
        // the next UI turn, then coalesce any nearby signal into one render.
        Dispatcher.Dispatch(() =>
        {
            // The flag is cleared before Apply, so a change raised during or after this render
            // schedules another one.
            _accountRenderQueued = false;
            if (_visible)
            {
                Apply();
            }
        });
    }

    /// <summary>
    /// The page is marked visible and subscribed before the first await, so signals raised during
    /// initialization are not lost. The badge is rendered at once from the current count. After
    /// each await the page may have disappeared, so _visible is checked again before activating the
    /// inbox. Because this is async void, the catch keeps exceptions from escaping.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        OnlineServices.Current.Changed += QueueAccountRender;
        AppBadges.Current.Changed += DeliverRewardBadge;
        DeliverRewardBadge();
        try
        {
            await OnlineServices.Current.InitializeAsync();
            if (_visible)
            {
                _official.Activate();
            }
            // Renders whatever is already known before EnterAsync, so the header fills in without
            // waiting for the refresh.
            QueueAccountRender();
            if (_visible)
            {
                await _growth.EnterAsync();
            }
        }
        catch
        {
            // The lobby must remain usable for an offline guest even if a background refresh
            // cannot complete; the next reconnect or control responsibility renews the data.
            if (_visible)
            {
                Apply();
            }
        }
    }

    protected override void OnDisappearing()
    {
        // Cleared first, so a render already sitting on the dispatcher skips Apply.
        _visible = false;
        _official.Deactivate();
        _growth.Leave();
        // Unsubscribing mirrors OnAppearing exactly; without it each visit would add another
        // handler.
        OnlineServices.Current.Changed -= QueueAccountRender;
        AppBadges.Current.Changed -= DeliverRewardBadge;
        base.OnDisappearing();
    }

    /// <summary>
    /// Called both from OnAppearing on the UI thread and from Changed on any thread; both go
    /// through the dispatcher.
    /// </summary>
    private void DeliverRewardBadge()
    {
        // A badge acknowledgement raises Changed from an arbitrary task. Keep the Button’s
        // application-thread contract explicit; one notification may coalesce into one render.
        Dispatcher.Dispatch(RenderRewardBadge);
    }

    /// <summary>
    /// A positive count shows the badge and adds the formatted count to the Rewards description
    /// after a list separator. A zero or negative count hides the badge and resets the description
    /// to its default.
    /// </summary>
    private void RenderRewardBadge()
    {
        var count = AppBadges.Current.Rewards;
        _rewardsCount.Text = AppBadges.SidebarText(count);
        _rewardsBadge.IsVisible = count > 0;
        if (count > 0)
        {
            SemanticProperties.SetDescription(
                _rewards, L.Home_Rewards + L.Common_ListSeparator + L.Navigation_BadgeNew(AppBadges.SidebarText(count)));
        }
        else
        {
            _rewards.ClearValue(SemanticProperties.DescriptionProperty);
        }
    }
}
