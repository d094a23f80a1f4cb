/*
 * Shows the player's tournaments as a featured card above a tabbed, filterable list, with a join
 * action for open events. LoadAsync fetches summaries into _data and calls Refresh. Refresh
 * recomputes the tab badge, picks the featured tournament and filters the remaining ones into the
 * list; tab changes and search edits also call Refresh. While the page is visible, a one-second
 * dispatcher timer rewrites the featured card's time label. After each await, the page checks the
 * captured Visit and Current, so results that arrive after the user navigates away are dropped.
 */
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Colors = Microsoft.Maui.Graphics.Colors;
using L = Alsatix.Localization.L;
using Alsatix.Presentation.Services;
namespace Alsatix.AccessibilityLab.Pages;
internal sealed class TournamentsPage : TournamentPageBase
{
    private readonly StableSocialList<TournamentSummary> _items;
    private readonly GrowthTabs _tabs;
    private readonly Entry _search;
    private readonly VerticalStackLayout _featured;
    private readonly Label _featuredTime;
    private readonly Label _none;
    private TournamentSummary[] _data = [];
    /// <summary>
    /// The featured tournament currently rendered. ShowFeatured compares against it to avoid
    /// rebuilding the card.
    /// </summary>
    private TournamentSummary? _shown;
    private IDispatcherTimer? _clock;

    public TournamentsPage() : base(L.Tournaments_Title)
    {
        Body.Add(GameStyle.Title(L.Tournaments_Title));
        Body.Add(GameStyle.Label(L.Tournaments_Intro, 17, GameStyle.Muted));
        Body.Add(Status);
        _featuredTime = CardLabel(string.Empty, 15);
        _featured = new VerticalStackLayout { Spacing = 12 };
        _none = GameStyle.Label(L.TournamentHub_NoneOpen, 17, GameStyle.Muted);
        _tabs = new GrowthTabs("Tournaments", 0, L.Tournaments_Upcoming, L.Tournaments_Running, L.Tournaments_Completed, L.Tournaments_Mine);
        _tabs.Changed += Refresh;
        _search = new Entry { Placeholder = L.Tournaments_Filter, AutomationId = "Tournaments_Filter", IsVisible = false };
        _search.TextChanged += Changed;
        _items = new StableSocialList<TournamentSummary>(L.Tournaments_Empty, c => c.Id, c => new SocialCard("Tournament_" + c.Id), Populate);
        Body.Add(_featured);
        Body.Add(_none);
        Body.Add(_tabs);
        Body.Add(_search);
        Body.Add(_items);
        Body.Add(GameStyle.Button(L.Tournaments_MyTitles, "Tournaments_Titles", Titles, true));
        Body.Add(GameStyle.Button(L.TournamentHonors_Title, "Tournaments_Honors", Honors, true));
        Body.Add(GameStyle.Button(L.Tournaments_RefreshList, "Tournaments_Refresh", async () => await RefreshAsync(), true));
    }

    protected override async Task LoadAsync()
    {
        var visit = Visit;
        var items = await Client.List(visit);
        // A newer visit or a hidden page makes this result stale, so it is discarded without
        // touching _data.
        if (!Current || visit != Visit) return;
        _data = items;
        Refresh();
    }

    /// <summary>
    /// Joinable means registering, not joined, with seats left, and with registration open (a null
    /// Progress counts as open). The player must also not already be joined to any registering,
    /// live or expired-active tournament. For example, 8 registered of 8 capacity gives false.
    /// </summary>
    private bool CanCreate(TournamentSummary c)
        => c.Status == "Registering" && !c.Joined && c.Registered < c.Capacity && (c.Progress?.RegistrationOpen ?? true) && !_data.Any(x => x.Joined && x.Status is "Registering" or "Live" or "ActiveExpired" or "PausedExpired");

    /// <summary>
    /// On success the page plays a sound and announces the registration to screen readers. It then
    /// reloads the whole list, so the joined flag and counts come from the server.
    /// </summary>
    private Task Register(TournamentSummary c) => RunAsync(async () =>
    {
        var visit = Visit;
        await Client.Register(c.Id, c.Version, false, visit);
        if (!Current || visit != Visit) return;
        SocialSoundSession.Play(GameSound.TournamentJoined);
        SemanticScreenReader.Default.Announce(L.Notifications_TournamentRegistration(c.Name));
        await LoadAsync();
    });

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The timer is created once and reused. Removing Tick before adding it keeps a single
        // handler across repeated appearances.
        _clock ??= Dispatcher.CreateTimer();
        _clock.Interval = TimeSpan.FromSeconds(1);
        _clock.Tick -= Tick;
        _clock.Tick += Tick;
        _clock.Start();
    }
    protected override void OnDisappearing()
    {
        _clock?.Stop();
        base.OnDisappearing();
    }

    private void Tick(object? sender, EventArgs e)
    {
        var c = _shown;
        // Only a registering tournament shows a start countdown; every other status shows the live
        // label.
        if (c != null) _featuredTime.Text = c.Status == "Registering"
            ? FormatStart(c.StartsAt, DateTimeOffset.Now) : L.TournamentHub_Live;
    }

    private void Refresh()
    {
        // Tab and search handlers are attached in the constructor before _items is assigned, so a
        // call arriving then returns here.
        if (_items == null) return;
        // The first tab's badge counts the tournaments the player could join now.
        _tabs.SetReady(0, _data.Count(CanCreate));
        // Priority order: the earliest-starting joined live, active-expired or registering
        // tournament. Failing that, the earliest joinable one. Failing that, the earliest
        // registering one.
        var featured = _data.Where(c => c.Joined && c.Status is "Live" or "ActiveExpired" or "Registering").OrderBy(c => c.StartsAt).FirstOrDefault()
            ?? _data.Where(CanCreate).OrderBy(c => c.StartsAt).FirstOrDefault()
            ?? _data.Where(c => c.Status == "Registering").OrderBy(c => c.StartsAt).FirstOrDefault();
        ShowFeatured(featured);
        // The empty message shows whenever nothing is featured, which includes an empty list.
        _none.IsVisible = featured == null && _data.Length != 0 || _data.Length == 0;
        _search.IsVisible = _data.Length > 8;
        var query = _search.Text?.Trim() ?? "";
        // The featured tournament is left out of the list. The remaining ones are matched by name
        // ignoring case, then by tab: the last tab shows joined tournaments of any status. At most
        // 40 are passed on.
        var page = _data.Where(c => c.Id != featured?.Id && (query.Length == 0 || c.Name.Contains(query, StringComparison.CurrentCultureIgnoreCase)) && _tabs.Selected switch
        {
            0 => c.Status == "Registering",
            1 => c.Status is "Live" or "ActiveExpired" or "PausedExpired",
            2 => c.Status is "Completed" or "FinishedExpired",
            _ => c.Joined
        }).Take(40).ToArray();
        _items.Update(page);
    }

    private void ShowFeatured(TournamentSummary? c)
    {
        // A reference comparison, so the same instance skips the rebuild and keeps the current
        // controls.
        if (_shown == c) return;
        _shown = c;
        _featured.Clear();
        if (c == null) return;
        _featured.Add(GameStyle.SectionTitle(L.TournamentHub_Featured, 22));
        // A zero capacity would divide by zero, so it shows an empty bar; 3 of 12 gives 0.25.
        var progress = new GrowthTrack(false, 8) { Progress = c.Capacity == 0 ? 0 : (double)c.Registered / c.Capacity };
        var title = new VerticalStackLayout { Spacing = 4, VerticalOptions = LayoutOptions.Center,
            Children = { CardLabel(c.Name, 20, true),
            CardLabel(OnlineGameNavigation.GameName(c.RulesVersion) + (c.Joined ? "  •  " + L.TournamentHub_Joined : ""), 15, false),
            _featuredTime, progress, CardLabel(L.TournamentHub_Players(c.Registered, c.Capacity), 13, false) } };
        // The card's texts are hidden from the accessibility tree because the overlay button below
        // speaks one combined description.
        foreach (var view in title.Children.OfType<View>()) AutomationProperties.SetIsInAccessibleTree(view, false);
        var card = Card(GameIcon(c.RulesVersion), title);
        // Fills the time label at once instead of waiting up to a second for the timer.
        Tick(null, EventArgs.Empty);
        // A transparent, borderless button shares the Grid cell with the card, so tapping anywhere
        // on the card opens its details.
        var open = GameStyle.Button("", "", () => Open(new TournamentDetailsPage(c.Id, false)), false, false, false);
        open.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        open.BorderWidth = 0; open.CornerRadius = 20;
        SemanticProperties.SetDescription(open, c.Name + ", " + OnlineGameNavigation.GameName(c.RulesVersion) + ", " + L.TournamentHub_Players(c.Registered, c.Capacity) + ", " + (c.Status == "Registering" ? FormatStart(c.StartsAt, DateTimeOffset.Now) : L.TournamentHub_Live));
        _featured.Add(new Grid { Children = { card, open } });
        if (CanCreate(c))
        {
            var join = GameStyle.Button(L.TournamentHub_JoinNow, "", async () => await Register(c), false, true, false);
            join.MinimumHeightRequest = 52;
            join.FontSize = 17;
            _featured.Add(join);
        }
    }

    private void Changed(object? sender, TextChangedEventArgs e) => Refresh();
    private void Populate(SocialCard c, TournamentSummary e)
    {
        // StableSocialList calls this for each summary, with cards keyed by Id, to set the view
        // action and text.
        c.SetPrimary(L.Tournaments_View, () => { Open(new TournamentDetailsPage(e.Id, false)); return Task.CompletedTask; });
        // The start time is converted to local time and formatted with the full "f" pattern in the
        // UI culture.
        c.Update(e.Name, L.Tournaments_Summary(OnlineGameNavigation.GameName(e.RulesVersion), Alsatix.Presentation.Services.LocalizedTournamentText.Status(e.Status), e.StartsAt.ToLocalTime().ToString("f", Alsatix.Localization.UiText.Culture), e.Registered, e.Capacity) + (e.Joined ? L.Tournaments_JoinedSuffix : ""));
    }

    private void Titles() => Open(new TournamentTitlesPage());
    private void Honors() => Open(new TournamentHonorsPage());
}
