/*
 * Shows a browsable directory of lounges, with tabs, filters, search, country choice and paging,
 * and renders each room as a tappable card. Every user choice sets fields on the shared view model
 * (tab, country, search, page) and then calls RefreshAsync. Its PropertyChanged event is
 * marshalled to the main thread; when Directory changes, the card grid and the list of the user's
 * closed rooms are rebuilt. Cards are cached by room id and added in small batches across
 * dispatcher turns, and a pass counter drops batches from older renders. Entering a room, retrying
 * a pending action, or a lifecycle action on a closed room can end in opening the lounge, guarded
 * so only one open runs at a time.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Contracts;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class CouncilsPage : ContentPage
{
    /// <summary>
    /// Single source of state for the page; every control reads from it or writes to it, and its
    /// events drive the UI updates.
    /// </summary>
    private readonly CouncilViewModel _model = CouncilServices.CreateViewModel();
    private readonly VerticalStackLayout _body = new() { Spacing = 16, MaximumWidthRequest = 900 };
    private readonly Grid _cards = new() { ColumnSpacing = 14, RowSpacing = 14 };
    private readonly Label _status = GameStyle.Label("", 15, CouncilVisual.Cream);
    private readonly SearchBar _search = new() { Placeholder = L.LoungeDirectory_Search, IsVisible = false, FontSize = 17 };
    private readonly Button _retry;
    private readonly Button _account;
    private readonly Button _create;
    /// <summary>
    /// Top tab buttons keyed by their tab id, so SelectTab can highlight the chosen one by
    /// comparing keys.
    /// </summary>
    private readonly Dictionary<string, Button> _tabs = new();
    /// <summary>
    /// Filter strip shown only on the Mine tab; its buttons are told apart by AutomationId in
    /// SelectFilter.
    /// </summary>
    private readonly HorizontalStackLayout _mine = new() { Spacing = 2, IsVisible = false };
    private readonly ScrollView _mineScroll;
    private readonly VerticalStackLayout _discovery = new() { Spacing = 14 };
    private readonly VerticalStackLayout _empty = new() { Spacing = 14, Padding = new Thickness(20, 50) };
    private readonly Button _more;
    /// <summary>
    /// True while LabShell.OpenCouncilAsync is running; makes a second Open call a no-op.
    /// </summary>
    private bool _opening;
    /// <summary>
    /// Set between OnAppearing and OnDisappearing; model updates and announcements are ignored
    /// while it is false.
    /// </summary>
    private bool _visible;
    private string _selected = CouncilTab.Discover;
    /// <summary>
    /// Card cache keyed by room id, so a room seen in an earlier render reuses its view and only
    /// has changed fields updated.
    /// </summary>
    private readonly Dictionary<Guid, DirectoryCard> _cardViews = new();
    private readonly VerticalStackLayout _closedRooms = new() { Spacing = 12, IsVisible = false };
    /// <summary>
    /// Views currently in _cards, in grid order; Layout compares against this to skip or limit
    /// re-placement.
    /// </summary>
    private List<View> _placed = [];
    /// <summary>
    /// Incremented by each Directory render; a batch whose captured value no longer matches stops,
    /// so only the newest render keeps filling the grid.
    /// </summary>
    private int _renderPass;
    /// <summary>
    /// Limit on new cards built per dispatcher turn; cards refreshed from the cache don't count
    /// toward it.
    /// </summary>
    private const int CardsAtOnce = 6;
    /// <summary>
    /// Once the cache holds more than this many cards, entries for rooms missing from the current
    /// list are dropped.
    /// </summary>
    private const int CardsKept = 80;
    /// <summary>
    /// Blocks overlapping lifecycle actions while a confirmation or a PerformAsync call is pending.
    /// </summary>
    private bool _lifecycleWorking;
    private static string CreateText => L.LoungeDirectory_CreatePrice;

    /// <summary>
    /// Visual card for one room: a themed header image with the online count and a featured chip, a
    /// title row with flag, and a notice line, covered by a transparent button that enters the
    /// room. The stack underneath is excluded from the accessibility tree, so the button carries
    /// the whole spoken description. Refresh(room) compares the new data with the stored room and
    /// touches only the controls whose field changed.
    /// </summary>
    private sealed class DirectoryCard
    {
        private readonly Image _art;
        private readonly Image _flag;
        private readonly Label _count;
        private readonly Label _title;
        private readonly Label _notice;
        private readonly Border _featured;
        private readonly Button _hit;
        private bool _promoted;

        public Grid View { get; } = new();

        public CouncilCard Room { get; private set; }

        public DirectoryCard(CouncilCard room, Func<CouncilCard, Task> enter)
        {
            Room = room;
            _art = new Image
            {
                Source = CouncilVisual.Background(room.Theme),
                Aspect = Aspect.AspectFill,
                HeightRequest = 154,
                InputTransparent = true
            };
            AutomationProperties.SetIsInAccessibleTree(_art, false);
            var header = new Grid();
            header.Add(_art);
            _count = GameStyle.Label(room.Online.ToString(UiText.Culture), 13, Colors.White, true);
            var onlineContent = new HorizontalStackLayout { Spacing = 4 };
            onlineContent.Add(CouncilVisual.Picture(Brand.CouncilOnline, 14));
            onlineContent.Add(_count);
            var online = CouncilVisual.RowCosmetic(onlineContent, Brand.CouncilOnlineCapsule);
            online.HorizontalOptions = LayoutOptions.End;
            online.VerticalOptions = LayoutOptions.Start;
            header.Add(online);
            // Featured only while PromotedUntil lies in the future; a null PromotedUntil counts as
            // not promoted.
            _promoted = room.PromotedUntil is { } promotedUntil && promotedUntil > DateTimeOffset.UtcNow;
            _featured = CouncilVisual.RowCosmetic(GameStyle.Label(L.LoungeDirectory_Featured, 13, GameStyle.Gold, true), Brand.CouncilFeaturedChip);
            _featured.HorizontalOptions = LayoutOptions.Start;
            _featured.VerticalOptions = LayoutOptions.Start;
            _featured.IsVisible = _promoted;
            header.Add(_featured);
            _title = GameStyle.Label(room.Name, 15, GameStyle.Ink, true);
            _title.MaxLines = 1;
            _notice = GameStyle.Label(room.Notice, 13, GameStyle.Muted);
            _notice.MaxLines = 1;
            var titleRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 4
            };
            _flag = CouncilVisual.Picture(CouncilVisual.Flag(room.Country), 20);
            titleRow.Add(_title);
            titleRow.Add(_flag, 1, 0);
            var meta = new VerticalStackLayout { Padding = new Thickness(10, 8), Spacing = 2 };
            meta.Add(titleRow);
            meta.Add(_notice);
            var stack = new VerticalStackLayout { Spacing = 0 };
            stack.Add(header);
            stack.Add(meta);
            var button = new Border
            {
                Content = stack,
                StrokeShape = new RoundRectangle { CornerRadius = 16 },
                StrokeThickness = 1,
                Padding = 0
            };
            GameStyle.BindColor(button, VisualElement.BackgroundColorProperty, GameStyle.Panel);
            GameStyle.BindBrush(button, Border.StrokeProperty, GameStyle.Line);
            View.Add(button);
            // The callback reads the Room property when tapped, not the constructor argument, so
            // after Refresh(room) a tap enters with the latest room data.
            _hit = CouncilVisual.AccentButton(AppText.Empty, $"{Brand.CouncilOpenPrefix}{room.Number}", () => enter(Room), false);
            _hit.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
            _hit.BorderWidth = 0;
            // Hides the visual stack from screen readers so the overlay button is the only
            // focusable element and the card isn't read twice.
            AutomationProperties.SetExcludedWithChildren(stack, true);
            View.Add(_hit);
            Refresh();
        }

        /// <summary>
        /// Promotion is evaluated against the current time on every call, so a card whose data is
        /// unchanged still hides its featured chip once PromotedUntil has passed; if neither the
        /// room nor that state changed, nothing is touched.
        /// </summary>
        public void Refresh(CouncilCard room)
        {
            var promoted = room.PromotedUntil is { } promotedUntil && promotedUntil > DateTimeOffset.UtcNow;
            if (room == Room && promoted == _promoted) return;
            var previous = Room;
            Room = room;
            if (previous.Theme != room.Theme) _art.Source = CouncilVisual.Background(room.Theme);
            if (previous.Online != room.Online) _count.Text = room.Online.ToString(UiText.Culture);
            if (previous.Name != room.Name) _title.Text = room.Name;
            if (previous.Notice != room.Notice) _notice.Text = room.Notice;
            if (previous.Country != room.Country) _flag.Source = CouncilVisual.Flag(room.Country);
            // Updates both the stored flag and the chip's visibility in one assignment, so the
            // next comparison sees the new state.
            if (promoted != _promoted) _featured.IsVisible = _promoted = promoted;
            Refresh();
        }

        /// <summary>
        /// Builds the spoken description from name, country, online count, privacy and notice, and
        /// assigns it only when it differs to avoid needless property-change work.
        /// </summary>
        private void Refresh()
        {
            var speech = L.LoungeDirectory_CardSpeech(Room.Name, CouncilVisual.Country(Room.Country),
                L.Lounge_Present(Room.Online),
                Room.Private ? L.LoungeDirectory_Private : L.LoungeDirectory_Public, Room.Notice);
            if (SemanticProperties.GetDescription(_hit) != speech) SemanticProperties.SetDescription(_hit, speech);
        }
    }

    /// <summary>
    /// An optional search text from a notification is put into both the model and the search bar
    /// before the first load, and the bar is shown so the active filter is visible.
    /// </summary>
    public CouncilsPage(string? notificationSearch = null)
    {
        Title = L.LoungeDirectory_Title;
        LiveLanguage.BindFlowDirection(this);
        GameStyle.BindLobbyBackground(this);
        Shell.SetNavBarIsVisible(this, false);
        var page = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star), new ColumnDefinition(46)
            },
            Padding = new Thickness(10, 12, 10, 0)
        };
        var column = 0;
        // The three top tabs take grid columns 0 to 2 in this order; column 3, fixed at 46 units,
        // holds the search toggle added below.
        foreach (var item in new[] { (CouncilTab.Discover, L.LoungeDirectory_Discover), (CouncilTab.Popular, L.LoungeDirectory_Popular), (CouncilTab.Mine, L.LoungeDirectory_Mine) })
        {
            var key = item.Item1;
            var button = CouncilVisual.AccentButton(item.Item2, $"{Brand.CouncilTabPrefix}{key}", () => SelectTab(key), key == _selected);
            _tabs.Add(key, button);
            page.Add(button, column++, 0);
        }
        WindowsKeyboardRegions.RegisterTabGroup(_tabs.Values);
        // Toggles the search bar and focuses it only when it becomes visible; hiding it leaves the
        // model's search text as it is.
        page.Add(CouncilVisual.ActionButton(Brand.CouncilSearch, L.LoungeDirectory_SearchToggle, Brand.CouncilSearchToggle, () => { _search.IsVisible = !_search.IsVisible; if (_search.IsVisible) _search.Focus(); return Task.CompletedTask; }, 46), 3, 0);
        _search.SearchButtonPressed += Search;
        _search.TextChanged += SearchText;
        if (!string.IsNullOrWhiteSpace(notificationSearch))
        {
            _model.Search = notificationSearch;
            _search.Text = notificationSearch;
            _search.IsVisible = true;
        }
        SemanticProperties.SetDescription(_search, L.LoungeDirectory_SearchSpeech);
        WindowsKeyboardRegions.RegisterSearch(this, Search);
        WindowsKeyboardRegions.RegisterCommands(page, page);
        WindowsKeyboardRegions.RegisterCommands(_cards, _cards);
        WindowsKeyboardRegions.RegisterCommands(_discovery, _discovery);
        _retry = CouncilVisual.AccentButton(L.LoungeDirectory_Check, Brand.CouncilRetry, Retry, false);
        _account = CouncilVisual.AccentButton(L.LoungeDirectory_SignIn, Brand.CouncilSignIn, async () => await Navigation.PushAsync(new AccountPage()), true);
        _create = CouncilVisual.AccentButton(CreateText, Brand.CouncilCreateTop, Create, true);
        _create.IsVisible = false;
        _create.MinimumHeightRequest = 64;
        _create.FontSize = 20;
        var headerImage = CouncilVisual.Picture(Brand.CouncilHeader, 100);
        headerImage.HeightRequest = 30;
        headerImage.WidthRequest = -1;
        headerImage.HorizontalOptions = LayoutOptions.Fill;
        headerImage.Aspect = Aspect.Fill;
        _body.Add(headerImage);
        _body.Add(new TournamentChampionBanner { Margin = new Thickness(10, 0) });
        _body.Add(_search);
        _body.Add(_status);
        _body.Add(_retry);
        _body.Add(_account);
        _body.Add(_create);
        foreach (var item in new[] { (CouncilTab.Recent, L.LoungeDirectory_Recent), (CouncilTab.Member, L.LoungeDirectory_Membership), (CouncilTab.Follow, L.LoungeDirectory_Following), (CouncilTab.Friends, L.LoungeDirectory_Friends) })
        {
            var key = item.Item1;
            // A filter click highlights the filter, resets to the first page and reloads;
            // SelectFilter also sets the model's tab to the filter key.
            var button = CouncilVisual.AccentButton(item.Item2, $"{Brand.CouncilFilterPrefix}{key}", () => { SelectFilter(key); _model.Page = 0; return _model.RefreshAsync(); }, false);
            button.FontSize = 13;
            button.MinimumWidthRequest = 72;
            _mine.Add(button);
        }
        WindowsKeyboardRegions.RegisterTabGroup(_mine.Children.OfType<Button>());
        _mineScroll = new ScrollView { Content = _mine, Orientation = ScrollOrientation.Horizontal, IsVisible = false };
        _body.Add(_mineScroll);
        _body.Add(_closedRooms);
        _discovery.Add(GameStyle.Label(L.LoungeDirectory_Quick, 17, CouncilVisual.Cream, true));
        var quick = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 12 };
        // Quick shortcuts set the model tab directly without changing the top tab highlight or
        // _selected.
        var folders = CouncilVisual.AccentButton(L.LoungeDirectory_New, Brand.CouncilFoldersShortcut, () => { _model.Tab = CouncilTab.New; _model.Page = 0; return _model.RefreshAsync(); }, false);
        folders.ImageSource = Brand.CouncilOnline;
        folders.MinimumHeightRequest = 60;
        folders.FontSize = 15;
        folders.Padding = 8;
        CouncilVisual.DarkButton(folders);
        var friends = CouncilVisual.AccentButton(L.LoungeDirectory_FindFriends, Brand.CouncilFriendsShortcut, () => { _model.Tab = CouncilTab.Friends; _model.Page = 0; return _model.RefreshAsync(); }, false);
        friends.ImageSource = Brand.OnlineSocialMenu;
        friends.MinimumHeightRequest = 60;
        friends.FontSize = 15;
        friends.Padding = 8;
        CouncilVisual.DarkButton(friends);
        quick.Add(folders);
        quick.Add(friends, 1, 0);
        _discovery.Add(quick);
        var countryHeader = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        countryHeader.Add(GameStyle.Label(L.LoungeDirectory_Country, 17, CouncilVisual.Cream, true));
        var more = CouncilVisual.AccentButton(L.LoungeDirectory_More, Brand.CouncilCountriesMore, SelectCountry, false);
        more.BackgroundColor = Colors.Transparent;
        more.BorderWidth = 0;
        more.FontSize = 15;
        more.Padding = new Thickness(8, 0);
        more.ImageSource = Brand.CouncilMore;
        more.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 4);
        more.SetAppThemeColor(Button.TextColorProperty, CouncilVisual.Cream, CouncilVisual.Cream);
        SemanticProperties.SetDescription(more, L.LoungeDirectory_MoreCountries);
        countryHeader.Add(more, 1, 0);
        _discovery.Add(countryHeader);
        var countries = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto)
            },
            ColumnSpacing = 3,
            RowSpacing = 3
        };
        var index = 0;
        foreach (var code in new[] { CouncilCountry.Chinese, CouncilCountry.Uk, CouncilCountry.Us, CouncilCountry.PuertoRico, CouncilCountry.Mexico, CouncilCountry.Brazil })
        {
            // Clicking the active country again clears the filter (sets it to null); any other
            // country replaces it, and the page returns to 0.
            var button = CouncilVisual.AccentButton(CouncilVisual.Country(code), $"{Brand.CouncilCountryPrefix}{code}", () => { _model.Country = _model.Country == code ? null : code; _model.Page = 0; return _model.RefreshAsync(); }, false);
            button.ImageSource = $"flag_{code.ToLowerInvariant()}{Brand.PngSuffix}";
            button.FontSize = 13;
            button.Padding = 2;
            button.BorderWidth = 0;
            button.BackgroundColor = Colors.Transparent;
            // Fills a 3-column grid row by row: the fourth code, index 3, lands in column 0, row
            // 1.
            countries.Add(button, index % 3, index++ / 3);
        }
        _discovery.Add(CouncilVisual.PanelBorder(countries, 18, 10));
        _body.Add(_discovery);
        _cards.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _cards.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _body.Add(_cards);
        _empty.Add(CouncilVisual.Picture(Brand.CouncilEmpty, 126));
        var emptyLabel = GameStyle.Label(L.LoungeDirectory_Empty, 17, CouncilVisual.Cream, true);
        emptyLabel.HorizontalTextAlignment = TextAlignment.Center;
        _empty.Add(emptyLabel);
        _empty.Add(CouncilVisual.AccentButton(L.LoungeDirectory_Create, Brand.CouncilCreateEmpty, Create, true));
        _body.Add(_empty);
        // Paging is the only action that increases Page; every other filter change resets it to 0.
        _more = CouncilVisual.AccentButton(L.LoungeDirectory_MoreLounges, Brand.CouncilMoreLounges, async () => { _model.Page++; await _model.RefreshAsync(); }, false);
        _body.Add(_more);
        var content = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
        content.Add(page);
        content.Add(new ScrollView { Content = _body, Padding = new Thickness(16, 0, 16, 22) }, 0, 1);
        Content = content;
        // Subscribed for the page's lifetime; the handlers check _visible, so events that arrive
        // while hidden have no visible effect.
        _model.PropertyChanged += Model;
        _model.Announcement += Announce;
    }

    /// <summary>
    /// On the Mine tab the filter strip and create button are shown and the Recent filter becomes
    /// the model tab; other tabs set the model tab to their own key. The country filter and page
    /// are reset in every case before reloading.
    /// </summary>
    private async Task SelectTab(string tab)
    {
        _selected = tab;
        foreach (var item in _tabs)
            CouncilVisual.Accent(item.Value, item.Key == tab);
        _mineScroll.IsVisible = _mine.IsVisible = tab == CouncilTab.Mine;
        _create.IsVisible = tab == CouncilTab.Mine;
        _discovery.IsVisible = tab == CouncilTab.Discover;
        if (tab == CouncilTab.Mine) SelectFilter(CouncilTab.Recent);
        else _model.Tab = tab;
        _model.Country = null;
        _model.Page = 0;
        await _model.RefreshAsync();
    }

    /// <summary>
    /// Highlights the filter button whose AutomationId equals the prefix plus the key, the same
    /// format used when the buttons were built.
    /// </summary>
    private void SelectFilter(string tab)
    {
        _model.Tab = tab;
        foreach (var button in _mine.Children.OfType<Button>())
            CouncilVisual.Accent(button, button.AutomationId == Brand.CouncilFilterPrefix + tab);
    }

    private async Task SelectCountry()
    {
        // Uses the countries sent with the loaded directory and falls back to the static catalog
        // when no directory has loaded yet.
        var countries = _model.Directory?.Countries ?? CouncilCatalog.Countries;
        var labels = countries.Select(CouncilVisual.Country).ToArray();
        var choice = await DisplayActionSheetAsync(L.LoungeDirectory_ChooseCountry, L.Common_Cancel, null, [L.LoungeDirectory_AllCountries, .. labels]);
        var index = Array.IndexOf(labels, choice);
        // Returns without changes when the sheet is dismissed (null), cancelled, or returns text
        // that is neither All countries nor a listed label.
        if (choice is null || choice == L.Common_Cancel || (choice != L.LoungeDirectory_AllCountries && index < 0)) return;
        // The label index maps back to the country code because labels were projected from the
        // same array in the same order.
        _model.Country = choice == L.LoungeDirectory_AllCountries ? null : countries[index];
        _model.Page = 0;
        await _model.RefreshAsync();
    }

    /// <summary>
    /// Events may come from any thread, so the work is posted to the main thread. Status, retry,
    /// sign-in and create controls are refreshed on every property change, while the card grid is
    /// rebuilt only when Directory changes.
    /// </summary>
    private void Model(object? sender, PropertyChangedEventArgs e) => MainThread.BeginInvokeOnMainThread(() =>
    {
        if (!_visible) return;
        _status.Text = _model.Status;
        _status.IsVisible = _status.Text.Length > 0;
        // Retry is shown only while the model holds a pending action, and disabled while the model
        // reports busy.
        _retry.IsVisible = _model.Pending is not null;
        _retry.IsEnabled = !_model.IsBusy;
        _account.IsVisible = !_model.Authenticated;
        _create.IsEnabled = _model.CanAct;
        if (e.PropertyName == nameof(CouncilViewModel.Directory)) Directory();
    });

    /// <summary>
    /// Rebuilds the grid from the model's directory, also when it is null: with no rooms every
    /// placed card is removed and the empty state is shown if the user is signed in.
    /// </summary>
    private void Directory()
    {
        var directory = _model.Directory;
        RenderClosedRooms();
        _create.Text = directory?.Own is null ? CreateText : L.LoungeDirectory_EnterOwn(directory.Own.Name);
        // Duplicate ids are dropped, keeping the first occurrence, so each cached card view is
        // placed in the grid only once.
        var rooms = (directory?.Rooms ?? []).DistinctBy(room => room.Id).ToArray();
        _empty.IsVisible = rooms.Length == 0 && _model.Authenticated;
        _more.IsVisible = directory?.HasMore ?? false;
        var pass = ++_renderPass;
        // The cache is trimmed only once it passes CardsKept, and only of rooms absent from this
        // list, so it can still exceed the limit when the current list is larger.
        if (_cardViews.Count > CardsKept)
            foreach (var id in _cardViews.Keys.Except(rooms.Select(room => room.Id)).ToArray()) _cardViews.Remove(id);
        var views = new View[rooms.Length];
        Fill(0);

        // Fills views from index next onward. New cards count toward CardsAtOnce, cached ones are
        // refreshed for free, and the filled prefix is laid out after each batch. With 14 uncached
        // rooms the passes add 6, 6, then 2, with later passes queued through the dispatcher.
        void Fill(int next)
        {
            if (pass != _renderPass) return;
            var changed = 0;
            while (next < rooms.Length && changed < CardsAtOnce)
            {
                var room = rooms[next];
                if (_cardViews.TryGetValue(room.Id, out var card)) card.Refresh(room);
                else
                {
                    _cardViews[room.Id] = card = new DirectoryCard(room, Enter);
                    ++changed;
                }
                views[next++] = card.View;
            }
            // Laying out after each batch lets the first cards appear before the rest are built.
            Layout(views, next);
            if (next < rooms.Length) Dispatcher.Dispatch(() => Fill(next));
        }
    }

    /// <summary>
    /// Places the first visible views in a two-column grid. The leading run of views already in
    /// place is kept; everything after it is removed and re-added, and the row count is set to
    /// (visible + 1) / 2, so 5 views need 3 rows with the fifth at column 0, row 2.
    /// </summary>
    private void Layout(View[] views, int visible)
    {
        // No change at all: same count and same views in the same order.
        if (_placed.Count == visible && _placed.SequenceEqual(views.Take(visible))) return;
        var prefix = 0;
        while (prefix < _placed.Count && prefix < visible && ReferenceEquals(_placed[prefix], views[prefix])) ++prefix;
        // Removal runs backwards from the end of the old list down to the first mismatch.
        for (var index = _placed.Count - 1; index >= prefix; --index) _cards.Remove(_placed[index]);
        while (_cards.RowDefinitions.Count < (visible + 1) / 2) _cards.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        while (_cards.RowDefinitions.Count > (visible + 1) / 2) _cards.RowDefinitions.RemoveAt(_cards.RowDefinitions.Count - 1);
        for (var index = prefix; index < visible; ++index) _cards.Add(views[index], index % 2, index / 2);
        _placed = views.Take(visible).ToList();
    }

    /// <summary>
    /// The pending action is read before RetryAsync runs, so the action that was retried decides
    /// whether a successful result opens the lounge from the ID and voice ticket in the result.
    /// </summary>
    private async Task Retry()
    {
        var action = _model.Pending?.Action;
        var result = await _model.RetryAsync();
        if (result?.Success == true && action is CouncilAction.Create or CouncilAction.Join or CouncilAction.ReopenRoom or CouncilAction.RestoreRoom)
            await Open(result.CouncilId, result.Voice);
    }

    /// <summary>
    /// A user with their own lounge enters it; a signed-out user goes to the account page;
    /// otherwise the editor opens with the shared model.
    /// </summary>
    private async Task Create()
    {
        if (_model.Directory?.Own is { } own) await Enter(own);
        else if (!_model.Authenticated) await Navigation.PushAsync(new AccountPage());
        else await Navigation.PushAsync(new CouncilEditorPage(_model));
    }

    /// <summary>
    /// Private rooms ask for a code unless the current player owns them; cancelling the prompt
    /// aborts the join, and background music is suppressed only while the prompt is open.
    /// </summary>
    private async Task Enter(CouncilCard room)
    {
        string? code = null;
        if (room.Private && room.OwnerId != OnlineServices.Current.Player?.PlayerId)
        {
            using (BackgroundMusicSession.Suppress(this))
            {
                code = await DisplayPromptAsync(L.LoungeDirectory_PrivateTitle, L.LoungeDirectory_Code, L.LoungeDirectory_Enter, L.Common_Cancel, maxLength: 32);
                if (code is null) return;
            }
        }
        DeviceDiagnostics.Record(Brand.DiagnosticsCouncils, Brand.DiagnosticsJoin, room.Id.ToString(Brand.GuidFormat));
        // A fresh Guid is created for each join command; the entered code is passed along (null
        // for public or owned rooms).
        var result = await _model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.Join, room.Id, null, null, null, code, null, 1,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null), false, false, false);
        // Opens the lounge only after a successful join, passing along any voice ticket from the
        // result.
        if (result is null || !result.Success) return;
        DeviceDiagnostics.Record(Brand.DiagnosticsCouncils, Brand.DiagnosticsJoined, room.Id.ToString(Brand.GuidFormat),
            (Brand.DiagnosticsVoice, result.Voice is not null));
        await Open(room.Id, result.Voice);
    }

    /// <summary>
    /// Concurrent calls return at once while an open is running; the finally block clears the flag
    /// even when opening throws, so later opens still work.
    /// </summary>
    private async Task Open(Guid id, CouncilVoiceTicket? voice = null)
    {
        if (_opening) return;
        _opening = true;
        try
        {
            await LabShell.OpenCouncilAsync(id, voice);
        }
        finally
        {
            _opening = false;
        }
    }

    /// <summary>
    /// Rebuilds the closed-room list from scratch on every directory update. It is visible only on
    /// the Mine tab and only when the directory reports closed rooms.
    /// </summary>
    private void RenderClosedRooms()
    {
        _closedRooms.Clear();
        var closed = _model.Directory?.ClosedOwn ?? [];
        _closedRooms.IsVisible = _selected == CouncilTab.Mine && closed.Length != 0;
        foreach (var room in closed)
        {
            var card = new VerticalStackLayout { Spacing = 10 };
            card.Add(GameStyle.Label($"{room.Name}{Brand.TitleSeparator}{room.Number}", 19, null, true));
            // Any state other than Paused, Admin or Legacy is shown as deleted, with its restore
            // fee in diamonds.
            card.Add(GameStyle.Label(room.State switch
            {
                CouncilLifecycleState.Paused => L.LoungeLifecycle_PausedState,
                CouncilLifecycleState.Admin => L.LoungeLifecycle_AdminState,
                CouncilLifecycleState.Legacy => L.LoungeLifecycle_LegacyState,
                _ => L.LoungeLifecycle_DeletedFee(GrowthAmountText.Amount(GrowthCatalog.Diamonds, room.RestoreDiamonds))
            }, 16));
            if (room.RestoreUntil is { } deadline)
                card.Add(GameStyle.Label(L.LoungeLifecycle_Deadline(deadline.ToOffset(TimeSpan.FromHours(3))), 14, GameStyle.Muted));
            // Maps known review strings to text; any other value gives empty text, and no review
            // line is added.
            var state = room.Review switch
            {
                "pending" => L.LoungeLifecycle_PendingState,
                "approved" => L.LoungeLifecycle_ApprovedState,
                "declined" => L.LoungeLifecycle_RejectedState,
                _ => AppText.Empty
            };
            if (state.Length > 0) card.Add(GameStyle.Label(state, 16));
            if (!string.IsNullOrWhiteSpace(room.DecisionReason))
                card.Add(GameStyle.Label(L.LoungeLifecycle_SupportReply(room.DecisionReason), 15));
            // A paused room gets both Reopen and Delete; restore request and paid restore depend
            // on CanRequestRestore and an approved review, independently of the state.
            if (room.State == CouncilLifecycleState.Paused) Action(L.LoungeLifecycle_Reopen, CouncilAction.ReopenRoom);
            if (room.State == CouncilLifecycleState.Paused) Action(L.LoungeLifecycle_Delete, CouncilAction.DeleteRoom);
            if (room.CanRequestRestore) Action(L.LoungeLifecycle_RequestRestore, CouncilAction.RequestRoomRestore);
            if (room.Review == "approved") Action(L.LoungeLifecycle_RestorePrice(GrowthAmountText.Amount(GrowthCatalog.Diamonds, room.RestoreDiamonds)), CouncilAction.RestoreRoom);
            _closedRooms.Add(GameStyle.Surface(card, null, 24));

            // Local helper that adds an action button to this room's card; its AutomationId
            // combines the action and the room number so each button is unique.
            void Action(string label, CouncilAction action)
            {
                card.Add(CouncilVisual.AccentButton(label, $"{Brand.CouncilLifecyclePrefix}{action}{Brand.NumberSeparator}{room.Number}",
                    () => Lifecycle(room, action), false));
            }
        }
    }

    /// <summary>
    /// Runs one lifecycle action at a time and only when the model allows actions. Delete uses its
    /// own confirmation with the delete restore fee; the other actions use a generic alert with the
    /// normal restore fee. A successful reopen or restore opens the lounge.
    /// </summary>
    private async Task Lifecycle(CouncilClosedRoom room, CouncilAction action)
    {
        if (_lifecycleWorking || !_model.CanAct) return;
        _lifecycleWorking = true;
        try
        {
            if (action == CouncilAction.DeleteRoom)
            {
                if (await CouncilLifecycleDialogs.Confirm(this, room.Name, room.Number, room.DeleteRestoreDiamonds))
                    await _model.PerformAsync(CouncilLifecycleDialogs.Command(action, room.Id, room.Number, room.Version, room.DeleteRestoreDiamonds), false, false, true);
                return;
            }
            // Anything other than reopen or request falls to the restore confirmation, which
            // includes the room name and fee.
            var message = action switch
            {
                CouncilAction.ReopenRoom => L.LoungeLifecycle_ReopenConfirm,
                CouncilAction.RequestRoomRestore => L.LoungeLifecycle_RequestConfirm(GrowthAmountText.Amount(GrowthCatalog.Diamonds, room.RestoreDiamonds)),
                _ => L.LoungeLifecycle_RestoreConfirm(room.Name, GrowthAmountText.Amount(GrowthCatalog.Diamonds, room.RestoreDiamonds))
            };
            if (!await DisplayAlertAsync(L.LoungeLifecycle_YourLounge, message, L.LoungeLifecycle_Confirm, L.Common_Cancel)) return;
            var result = await _model.PerformAsync(CouncilLifecycleDialogs.Command(action, room.Id, room.Number, room.Version, room.RestoreDiamonds), false, false, true);
            if (result?.Success == true && action is CouncilAction.ReopenRoom or CouncilAction.RestoreRoom) await Open(room.Id);
        }
        finally
        {
            // Cleared in finally so a failed or cancelled action doesn't lock out later ones.
            _lifecycleWorking = false;
        }
    }

    /// <summary>
    /// Submitting search copies the bar text (empty when null) into the model and reloads from the
    /// first page.
    /// </summary>
    private async void Search(object? sender, EventArgs e)
    {
        _model.Search = _search.Text ?? AppText.Empty;
        _model.Page = 0;
        await _model.RefreshAsync();
    }

    /// <summary>
    /// Typing alone doesn't search; only clearing the bar while the model still has a search term
    /// resets the search and reloads.
    /// </summary>
    private async void SearchText(object? sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.NewTextValue) || _model.Search.Length <= 0) return;
        _model.Search = AppText.Empty;
        _model.Page = 0;
        await _model.RefreshAsync();
    }

    /// <summary>
    /// Handler given to the keyboard search registration: shows the search bar and returns it as
    /// the view to focus.
    /// </summary>
    private View Search()
    {
        _search.IsVisible = true;
        return _search;
    }

    /// <summary>
    /// _visible is set before activation so model events raised during ActivateAsync are applied;
    /// if the page was hidden meanwhile nothing more runs, and with no directory loaded Directory()
    /// shows the empty state.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        await _model.ActivateAsync();
        if (_visible && _model.Directory is null) Directory();
    }

    /// <summary>
    /// _visible is cleared before deactivation so events raised while deactivating are ignored.
    /// </summary>
    protected override void OnDisappearing()
    {
        _visible = false;
        _model.Deactivate();
        base.OnDisappearing();
    }

    /// <summary>
    /// Announcements are spoken only while the page is shown.
    /// </summary>
    private void Announce(string text)
    {
        if (_visible) SemanticScreenReader.Default.Announce(text);
    }
}
