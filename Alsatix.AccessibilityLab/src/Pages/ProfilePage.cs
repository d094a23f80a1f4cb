/*
 * Builds the player profile screen: identity, level progress, rewards, possessions, per-game play
 * statistics and application shortcuts. The constructor creates every control once, and each tile
 * or button opens a new page when tapped. Render then refreshes visibility, enabled state, text
 * and notes from the page's Model. A page-local flag decides whether the stats list includes games
 * with zero matches, and toggling it re-renders at once. While the page is shown, it listens to
 * the tournament notification badge so the tournaments tile's note follows the badge count.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using static Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class ProfilePage : GrowthPage
{
    private readonly View _profile;
    private readonly PlayerProfileHeader _identity = new(true);
    private readonly Button _edit;
    private readonly Button _appearance;
    private readonly Button _levelRewards;
    private readonly LevelProgressCard _level;
    private readonly GrowthBanner _rewards;
    /// <summary>
    /// Assigned inside the GrowthTile.Group call in the constructor, and read by
    /// OnTournamentBadgeChanged through null-conditional access.
    /// </summary>
    private GrowthTile _tournaments;
    private readonly GrowthTile _wallet;
    private readonly GrowthTile _inventory;
    private readonly StatsPanel _stats;
    private readonly Button _allGames;
    private readonly Label _coverage = GameStyle.Label(Alsatix.Localization.L.Profile_Coverage, 13, GameStyle.Muted);
    /// <summary>
    /// Kept on the page rather than in Model. When true, StatsPanel also lists games that have
    /// never been played.
    /// </summary>
    private bool _showAllGames;

    public ProfilePage() : base(Navigation_Profile)
    {
        GameStyle.BindLobbyBackground(this);
        // Secondary gives both buttons the same font, padding and 48-unit minimum height. Each tap
        // builds a fresh page instance.
        _edit = Secondary(GameStyle.Button(Profile_Edit, IconGlyphs.Org.GetProfile(), () => Open(new EditProfilePage())));
        _appearance = Secondary(GameStyle.Button(Profile_Appearance, IconGlyphs.Org.GetPalette(), () => Open(new ProfileAppearancePage())));
        SemanticProperties.SetDescription(_appearance, Profile_AppearanceDescription);
        // Two equal star columns hold edit and appearance side by side. Render widens edit to span
        // both columns whenever appearance is hidden.
        var identityActions = new Grid { ColumnSpacing = 10 };
        identityActions.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        identityActions.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        identityActions.Add(_edit);
        identityActions.Add(_appearance, 1, 0);
        _profile = new VerticalStackLayout { Spacing = 10, Children = { _identity, identityActions } };
        Body.Add(_profile);
        // Render replaces this label with a ready-reward count whenever level rewards are waiting
        // to be claimed.
        _levelRewards = Secondary(GameStyle.Button(Profile_LevelRewards, IconGlyphs.Org.GetTrophy(), () => Open(new RewardsPage(RewardsSection.Levels)), false, true));
        var progressActions = Secondary(GameStyle.Button(Profile_XpCards, IconGlyphs.Org.GetScroll(), () => Open(new StorePage(GrowthCategories.XpCards))));
        var progressGrid = new Grid { ColumnSpacing = 10 };
        progressGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        progressGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        progressGrid.Add(_levelRewards);
        progressGrid.Add(progressActions, 1, 0);
        _level = new LevelProgressCard(progressGrid);
        Body.Add(_level);
        _rewards = new GrowthBanner(IconGlyphs.Org.GetTrophy(),
            Profile_Rewards, IconGlyphs.Org.GetArrowForward(),
            () => Open(new RewardsPage()));
        Body.Add(_rewards);
        Body.Add(Section(Profile_Possessions));
        _wallet = new GrowthTile(IconGlyphs.Org.GetWallet(), Profile_Wallet,
            IconGlyphs.Org.GetArrowForward(), () => Open(new WalletPage()));
        _inventory = new GrowthTile(IconGlyphs.Org.GetPack(), Profile_Inventory,
            IconGlyphs.Org.GetArrowForward(), () => Open(new InventoryPage()));
        Body.Add(GrowthTile.Group(
            new GrowthTile(IconGlyphs.Org.GetTag(), Navigation_Store,
                IconGlyphs.Org.GetArrowForward(), () => Open(new StorePage())),
            _inventory, _wallet,
            new GrowthTile(IconGlyphs.Org.GetCrown(), Profile_Badges,
                IconGlyphs.Org.GetArrowForward(), () => Open(new BadgesPage())),
            new GrowthTile(IconGlyphs.Org.GetBox(), Profile_Gifts,
                IconGlyphs.Org.GetArrowForward(), () => Open(new ProfileGiftsPage())),
            new GrowthTile(IconGlyphs.Org.GetPhoto(), Profile_Moments,
                IconGlyphs.Org.GetArrowForward(), () => Open(new SocialMomentsPageView()))));
        Body.Add(Section(Profile_Play));
        // Flips the flag and calls Render directly, because no Model change occurs that would
        // refresh the list.
        _allGames = GameStyle.Button(Profile_AllGames, IconGlyphs.Org.GetGlasses(), () =>
        {
            _showAllGames = !_showAllGames;
            Render();
        });
        _allGames.FontSize = 13;
        _allGames.Padding = new Thickness(10, 4);
        _allGames.MinimumHeightRequest = 48;
        // The page owns these two views and sets their text and visibility in Render, but
        // StatsPanel places them inside its own layout.
        _stats = new(_coverage, _allGames);
        Body.Add(_stats);
        Body.Add(GrowthTile.Group(
            new GrowthTile(IconGlyphs.Org.GetBook(), Profile_History,
                IconGlyphs.Org.GetArrowForward(), () => Open(new MatchHistoryPage())),
            _tournaments = new GrowthTile(IconGlyphs.Nav.GetTrophy(), Profile_Tournaments,
                IconGlyphs.Org.GetArrowForward(), () => Open(new TournamentsPage())),
            new GrowthTile(IconGlyphs.Org.GetBarChart(), Home_Ranking,
                IconGlyphs.Org.GetArrowForward(), () => Open(new LeaderboardPage()))));
        Body.Add(Section(Profile_Application));
        Body.Add(GrowthTile.Group(
            new GrowthTile(IconGlyphs.Org.GetSettings(), Navigation_Settings,
                IconGlyphs.Org.GetArrowForward(), () => Open(new SettingsPage())),
            new GrowthTile(IconGlyphs.Nav.GetShare(), About_Share,
                IconGlyphs.Org.GetArrowForward(), static async () => await AppShare.ShareAsync())));
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribes, then runs the handler once so the note matches the current badge before any
        // change event arrives. Each appearance adds one handler, and OnDisappearing removes it,
        // so handlers do not pile up across visits.
        TournamentNotificationSession.BadgeChanged += OnTournamentBadgeChanged;
        OnTournamentBadgeChanged();
    }

    protected override void OnDisappearing()
    {
        TournamentNotificationSession.BadgeChanged -= OnTournamentBadgeChanged;
        base.OnDisappearing();
    }

    private void OnTournamentBadgeChanged()
    {
        // A badge above zero shows the join note with the highlight flag set. For example, 3 shows
        // the note, while 0 clears it by passing null and false.
        var available = TournamentNotificationSession.Badge > 0;
        _tournaments?.SetNote(available ? Alsatix.Localization.L.TournamentHub_JoinNow : null, available);
    }

    /// <summary>
    /// Section titles get margins of 4 on the sides, 8 on top and none below.
    /// </summary>
    private static Label Section(string text)
    {
        var label = GameStyle.SectionTitle(text, 20);
        label.Margin = new Thickness(4, 8, 4, 0);
        return label;
    }

    private static Button Secondary(Button button)
    {
        button.FontSize = 15;
        button.Padding = new Thickness(8, 10);
        button.MinimumHeightRequest = 48;
        return button;
    }

    protected override void Render()
    {
        // The identity block is hidden when there is no profile. _identity.Update is still called
        // in that case, with a null profile.
        _profile.IsVisible = Model.Profile is not null;
        _edit.IsEnabled = Model.CanAct;
        var profile = Model.Profile;
        // When the appearance capability is not enabled, or there is no snapshot, the displayed
        // frame comes from inventory. It is the first equipped frame-slot item with a positive
        // quantity, or null if there is none. The with expression builds a display copy, so
        // Model.Profile keeps its own FrameId.
        if (profile is not null && Model.Snapshot?.Capabilities.ProfileAppearanceEnabled != true)
            profile = profile with { FrameId = Model.Inventory.FirstOrDefault(item => item.EquipSlot == GrowthItemSlots.Frame && item.Equipped && item.Quantity > 0)?.ItemId };
        _identity.Update(profile);
        // Comparing with true treats a missing snapshot or capability as disabled.
        var appearanceEnabled = Model.Snapshot?.Capabilities.ProfileAppearanceEnabled == true;
        _appearance.IsVisible = appearanceEnabled;
        _appearance.IsEnabled = Model.CanAct;
        Grid.SetColumnSpan(_edit, appearanceEnabled ? 1 : 2);
        _level.Update(Model.Progress, Model.XpBoost);
        // For example, 2 ready levels set the text to the ready-rewards string with "2". The
        // screen-reader description uses a separate speech string for the same count.
        var ready = RewardSections.ReadyLevels(Model.LevelRewards).Count;
        _levelRewards.Text = ready > 0 ? Profile_ReadyRewards(GrowthVisual.FormatWhole(ready)) : Profile_LevelRewards;
        SemanticProperties.SetDescription(_levelRewards,
            ready > 0 ? Profile_ReadyRewardsSpeech(GrowthVisual.FormatWhole(ready)) : Profile_LevelRewards);
        _rewards.IsVisible = Model.HasData;
        // The status is set only when a snapshot exists, so without one the banner keeps whatever
        // status it last had.
        if (Model.Snapshot is { } reward)
        {
            // Pending requires both eligible and unclaimed. Any other case shows the claimed text
            // with the reset time converted to local time.
            var pending = reward.DailyReward is { Eligible: true, Claimed: false };
            _rewards.SetStatus(pending
                ? Profile_GiftReady
                : Profile_GiftClaimed(reward.Progress.ResetsAt.ToLocalTime()), pending);
        }
        // The note shows formatted gold and diamonds, and is cleared when there is no wallet.
        _wallet.SetNote(Model.Wallet is { } wallet
            ? Profile_WalletNote(GrowthVisual.FormatWhole(wallet.Gold), GrowthVisual.FormatWhole(wallet.Diamonds)) : null);
        // Counts distinct entries, not total quantity. For example, quantities 5, 0 and 2 give 2
        // owned.
        var itemsWithQuantity = Model.Inventory.Count(item => item.Quantity > 0);
        _inventory.SetNote(itemsWithQuantity > 0 ? Profile_Owned(GrowthVisual.FormatWhole(itemsWithQuantity)) : null);
        // The coverage hint appears only when a profile exists and its stats are marked
        // incomplete.
        _coverage.IsVisible = Model.Profile is { StatsComplete: false };
        // The toggle appears only when at least one game has zero matches, since otherwise showing
        // all games would change nothing.
        _allGames.IsVisible = Model.Profile?.Stats.Any(game => game.Played == 0) == true;
        _allGames.Text = _showAllGames ? Profile_PlayedGames : Profile_AllGames;
        _stats.IsVisible = Model.Profile is not null;
        // Without a profile the panel is hidden and keeps its previous rows.
        if (Model.Profile is { } profileData)
            _stats.Update(profileData.Stats, _showAllGames, profileData.StatsComplete);
    }

    /// <summary>
    /// Stacks a three-column totals row, the coverage hint, one row per game, an empty message and
    /// the toggle.
    /// </summary>
    private sealed class StatsPanel : ContentView
    {
        private readonly GrowthList<PlayerGameStats> _rows;
        private readonly Grid _totals = new() { ColumnSpacing = 6 };
        private readonly Label _played = Number(), _wins = Number(), _rate = Number();
        private readonly Label _empty = GameStyle.Label(Common_NoMoments, 15, GameStyle.Muted);

        public StatsPanel(View coverage, View toggle)
        {
            _totals.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            _totals.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            _totals.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            // Column i stacks the value over its caption. Captions are hidden from the
            // accessibility tree because Update gives each value a full spoken description.
            Label[] values = [_played, _wins, _rate];
            string[] names = [Profile_Stats_Matches, Profile_Stats_Wins, Profile_Stats_WinRate];
            for (var i = 0; i < values.Length; i++)
            {
                var name = GameStyle.Label(names[i], 13, GameStyle.Muted);
                name.HorizontalTextAlignment = TextAlignment.Center;
                AutomationProperties.SetIsInAccessibleTree(name, false);
                _totals.Add(new VerticalStackLayout { Spacing = 0, Children = { values[i], name } }, i);
            }
            // Rows are keyed by GameCode, and the update callback casts the view back to the
            // StatRow its factory created.
            _rows = new GrowthList<PlayerGameStats>(game => game.GameCode, _ => new StatRow(),
                (view, game) => ((StatRow)view).Update(game));
            _rows.Spacing = 0;
            _empty.HorizontalTextAlignment = TextAlignment.Center;
            toggle.HorizontalOptions = LayoutOptions.Center;
            Content = new VerticalStackLayout { Spacing = 8, Padding = 14, Children = { _totals, coverage, _rows, _empty, toggle } };
        }

        private static Label Number()
        {
            var label = GameStyle.Label(Common_NoMoments, 22, bold: true);
            label.HorizontalTextAlignment = TextAlignment.Center;
            return label;
        }

        public void Update(IReadOnlyList<PlayerGameStats> stats, bool showAll, bool coverageComplete)
        {
            // Totals cover every game in the stats list, whatever the showAll setting.
            var played = stats.Sum(item => item.Played);
            var wins = stats.Sum(item => item.Wins);
            _totals.IsVisible = played > 0;
            _played.Text = GrowthVisual.FormatWhole(played);
            _wins.Text = GrowthVisual.FormatWhole(wins);
            // For example, 7 wins out of 20 played gives 0.35, formatted with the Percent format
            // in UiText.Culture. Zero played shows the unavailable value instead of dividing by
            // zero.
            _rate.Text = played == 0 ? Common_UnavailableValue
                : (wins / (double)played).ToString(GrowthVisual.Percent, UiText.Culture);
            SemanticProperties.SetDescription(_played, Profile_Stats_Played(_played.Text));
            SemanticProperties.SetDescription(_wins, Profile_Stats_Won(_wins.Text));
            SemanticProperties.SetDescription(_rate, played == 0
                ? Profile_Stats_NoRate
                : Profile_Stats_Rate(_rate.Text));
            // With showAll off, only games with at least one match get a row.
            var detailed = stats.Where(item => showAll || item.Played > 0).ToArray();
            _rows.Sync(detailed);
            // With no matches at all, the message reads as the stats-empty text. Otherwise it
            // falls back to the shared default text.
            _empty.Text = played == 0 ? Profile_Stats_Empty : Common_NoMoments;
            // The message shows only when coverage is complete and no rows remain, so incomplete
            // data never claims an empty history.
            _empty.IsVisible = coverageComplete && detailed.Length == 0;
        }
    }

    private sealed class StatRow : ContentView
    {
        private readonly Label _game = GameStyle.Label(Common_NoMoments, 15, bold: true);
        private readonly Label _summary = GameStyle.Label(Common_NoMoments, 13, GameStyle.Muted);

        public StatRow()
        {
            var row = new Grid { ColumnSpacing = 8, Padding = new Thickness(0, 8) };
            row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            // The summary is hidden from screen readers, because the game label's description
            // carries every figure.
            _game.VerticalOptions = _summary.VerticalOptions = LayoutOptions.Center;
            AutomationProperties.SetIsInAccessibleTree(_summary, false);
            row.Add(_game);
            row.Add(_summary, 1, 0);
            // The 1-unit rule shares the grid cell with the row and aligns to its top, drawing a
            // separator above each game.
            var rule = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.Start };
            GameStyle.BindColor(rule, BoxView.ColorProperty, GameStyle.Line);
            AutomationProperties.SetIsInAccessibleTree(rule, false);
            Content = new Grid { Children = { rule, row } };
        }

        public void Update(PlayerGameStats stats)
        {
            _game.Text = GrowthVisual.GameName(stats.GameCode);
            // A played game passes its win ratio as a double to the rate format, for example 3 of
            // 4 gives 0.75. With zero played, the format without a rate is used.
            _summary.Text = stats.Played > 0
                ? Profile_Stats_RowRate(GrowthVisual.FormatWhole(stats.Played), GrowthVisual.FormatWhole(stats.Wins),
                    stats.Wins / (double)stats.Played)
                : Profile_Stats_Row(GrowthVisual.FormatWhole(stats.Played), GrowthVisual.FormatWhole(stats.Wins));
            // The spoken description adds draws, losses and withdrawals, which the visible summary
            // omits.
            var description = Profile_Stats_Description(_game.Text, GrowthVisual.FormatWhole(stats.Played),
                GrowthVisual.FormatWhole(stats.Wins), GrowthVisual.FormatWhole(stats.Draws), GrowthVisual.FormatWhole(stats.Losses),
                GrowthVisual.FormatWhole(stats.Withdrawals));
            // The rate is appended after the list separator only when the game has been played,
            // which avoids a zero division.
            if (stats.Played > 0)
                description += Common_ListSeparator + Profile_Stats_Rate((stats.Wins / (double)stats.Played).ToString(GrowthVisual.Percent, UiText.Culture));
            SemanticProperties.SetDescription(_game, description);
        }
    }
}
