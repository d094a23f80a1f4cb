using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
namespace Alsatix.AccessibilityLab.Pages;
internal sealed class TournamentDetailsPage : TournamentPageBase
{
    private readonly Label _name;
    private readonly Label _details;
    private readonly Label _prizes;
    private readonly Label _progress;
    private readonly Label _paging;
    private readonly Label _myLine;
    private readonly Label _myTime;
    private readonly Image _art;
    private readonly Button _registration;
    private readonly Button _checkIn;
    private readonly Button _main;
    private readonly Button _previous;
    private readonly Button _next;
    private readonly Border _myCard;
    private readonly Entry _search;
    private readonly Picker _round;
    private readonly StableSocialList<TournamentPlayer> _players;
    private readonly Dictionary<Guid, string> _names = [];
    private readonly HashSet<Guid> _entered = [];
    private int _page;
    private readonly StableSocialList<TournamentFixture> _fixtures;
    private readonly TournamentBracketView _bracket;
    private const int PageSize = 25;
    internal Guid Id { get; }
    private TournamentDetail? _data;
    private TimeSpan _skew;
    private bool _act;
    private IDispatcherTimer? _clock;
    public TournamentDetailsPage(Guid id, bool waiting = false) : base(L.Tournaments_DetailsTitle)
    {
        Id = id;
        _act = waiting;
        _name = GameStyle.Title(string.Empty);
        _art = new Image { WidthRequest = 64, HeightRequest = 56, Aspect = Aspect.AspectFit };
        AutomationProperties.SetIsInAccessibleTree(_art, false);
        _myLine = CardLabel(string.Empty, 17, true);
        _myTime = CardLabel(string.Empty, 15);
        _myCard = Card(_art, new VerticalStackLayout { Spacing = 4, Children = { _myLine, _myTime } });
        _main = GameStyle.Button(string.Empty, "Tournament_Main", OnMainClicked, false, true);
        _main.IsVisible = false;
        _checkIn = GameStyle.Button(L.Tournaments_CheckIn, "Tournament_CheckIn", OnCheckInClicked);
        _checkIn.IsVisible = false;
        _registration = GameStyle.Button(L.Tournaments_CancelRegistration, "Tournament_Registration", OnRegistrationClicked, true);
        _registration.IsVisible = false;
        _details = GameStyle.Label(string.Empty, 16);
        _progress = GameStyle.Label(string.Empty, 16);
        _prizes = GameStyle.Label(string.Empty, 16);
        _bracket = new TournamentBracketView();
        _round = new Picker { Title = L.Tournaments_Fixtures, ItemsSource = new[] { L.TournamentSchedule_AllRounds, L.TournamentSchedule_MyFixture }, SelectedIndex = 0 };
        _round.SelectedIndexChanged += OnRoundChanged;
        _fixtures = new StableSocialList<TournamentFixture>(L.Tournaments_NoFixtures, fixture => fixture.Id, CreateFixtureCard, UpdateFixtureCard);
        _search = new Entry { Placeholder = L.TournamentSchedule_SearchParticipants, AutomationId = "Tournament_Search", IsVisible = false };
        _search.TextChanged += OnSearchChanged;
        _players = new StableSocialList<TournamentPlayer>(string.Empty, player => player.PlayerId,
            player => new SocialCard("TournamentPlayer_" + player.PlayerId),
            (card, player) => card.Update(player.Name, player.Place is int place ? L.Tournaments_Place(place) : string.Empty));
        _previous = GameStyle.Button(L.TournamentSchedule_PreviousPage, "Tournament_Previous", PreviousPage, true);
        _paging = GameStyle.Label(string.Empty, 15, GameStyle.Muted);
        _next = GameStyle.Button(L.TournamentSchedule_NextPage, "Tournament_Next", NextPage, true);
        Body.Add(_name);
        Body.Add(Status);
        Body.Add(_myCard);
        Body.Add(_main);
        Body.Add(_checkIn);
        Body.Add(_registration);
        Body.Add(_details);
        Body.Add(_progress);
        Body.Add(GameStyle.SectionTitle(L.Tournaments_Prizes));
        Body.Add(_prizes);
        Body.Add(GameStyle.SectionTitle(L.TournamentBracket_Title));
        Body.Add(_bracket);
        Body.Add(GameStyle.SectionTitle(L.Tournaments_Fixtures));
        Body.Add(_round);
        Body.Add(_fixtures);
        Body.Add(GameStyle.SectionTitle(L.Tournaments_Participants));
        Body.Add(_search);
        Body.Add(_players);
        Body.Add(new HorizontalStackLayout { Spacing = 12, Children = { _previous, _paging, _next } });
        Body.Add(GameStyle.Button(L.Tournaments_Refresh, "Tournament_Refresh", async () => await RefreshAsync(), true));
    }

    protected override TimeSpan PollEvery => MyFixture() is { } h
        && (h.Status == ada.ctq.Du() || h.Status == ada.ctq.acM() || h.Status == ada.ctq.DS())
        ? TimeSpan.FromSeconds(5)
        : TimeSpan.FromSeconds(15);
    private DateTimeOffset Now => DateTimeOffset.UtcNow + _skew;
    private string PlayerName(Guid? h) => h is Guid i ? _names.GetValueOrDefault(i, L.Tournaments_Player) : L.Tournaments_Bye;
    private static string FormatTime(DateTimeOffset h)
    {
        DateTimeOffset i = h.ToLocalTime();
        return i.ToString((h.ToLocalTime().Date == DateTimeOffset.Now.Date ? ada.ctq.aBE() : ada.ctq.YM()), UiText.Culture);
    }
    private bool NeedsAttendance(TournamentFixture h)
    {
        if (_data is TournamentDetail i && i.Summary.Status == ada.ctq.dt() && h.Status == ada.ctq.Du()
            && Now >= h.StartsAt && Now < h.DueAt && Actor is Guid j) return !h.Present.Contains(j);
        return false;
    }
    private TournamentFixture? MyFixture()
    {
        if (_data is not TournamentDetail h) return null;
        return h.Fixtures.Where(IsMine).OrderByDescending(h => h.Round).ThenBy(h => h.Bronze).FirstOrDefault();
    }
    private string FixtureTitle(TournamentFixture h) => h.Bronze ? L.Tournaments_BronzeFixture : RoundName(h.Round);
    private string RoundName(int h)
    {
        int i = _data?.Fixtures.Count(h => h.Round == 1 && !h.Bronze) ?? 0;
        int j = i <= 0 ? 0 : (int)Math.Round(Math.Log2(i * 2));
        return (j - h) switch { 0 => L.TournamentRound_Final, 1 => L.TournamentRound_Semi, 2 => L.TournamentRound_Quarter, _ => L.Tournaments_Round(h) };
    }
    // Финал, который идет сейчас и в котором игрок не участвует.
    private TournamentFixture? LiveFinal()
    {
        if (_data is not TournamentDetail h || h.Summary.Status != ada.ctq.dt() && h.Summary.Status != ada.ctq.HR()) return null;
        int i = h.Fixtures.Count(h => h.Round == 1 && !h.Bronze), rounds = i <= 0 ? 0 : (int)Math.Round(Math.Log2(i * 2));
        TournamentFixture? j = h.Fixtures.FirstOrDefault(h => !h.Bronze && h.Round == rounds && rounds > 1);
        if (j is null || j.Status != ada.ctq.DS() || j.MatchId is null || j.First == Actor || j.Second == Actor) return null;
        return j;
    }
    private async Task Enter(TournamentFixture h)
    {
        Guid? q = h.MatchId;
        if (q is null || !_entered.Add(h.Id)) return;
        CancellationToken v = Visit;
        PlatformSession w = await OnlineServices.Current.GetPlatformAsync();
        if (!Current || v != Visit) return;
        await w.ResumeMatchAsync(q.Value, Visit);
        if (!Current || v != Visit) return;
        await OnlineGameNavigation.Navigate(Navigation, w);
    }
    internal void Act() { _act = true; _ = RunAsync(PerformMainAction); }
    private async Task PerformMainAction()
    {
        if (_data is not TournamentDetail h) return;
        CancellationToken i = Visit;
        if (h.Summary.Status == ada.ctq.ack() && !h.Summary.Joined)
        {
            await Client.Register(Id, h.Summary.Version, false, i);
            if (!Current || i != Visit) return;
            SocialSoundSession.Play(GameSound.TournamentJoined);
            SemanticScreenReader.Default.Announce(L.Notifications_TournamentRegistration(h.Definition.Name));
            await LoadAsync();
            return;
        }
        if (h.Summary.Progress is { } p && p.Phase == ada.ctq.acQ() && (p.MyState == ada.ctq.Ry() || p.MyState == ada.ctq.acq()))
        {
            await Client.CheckIn(Id, i);
            await LoadAsync();
            return;
        }
        TournamentFixture? j = MyFixture();
        if (j != null && NeedsAttendance(j))
        {
            await Client.Attend(Id, j.Id, i);
            if (!Current || i != Visit) return;
            await LoadAsync();
        }
        else if (j != null && j.Status == ada.ctq.DS() && j.MatchId.HasValue)
        {
            await Enter(j);
        }
        else if (LiveFinal() is TournamentFixture k)
        {
            await Watch(k);
        }
    }
    protected override async Task LoadAsync()
    {
        CancellationToken h = Visit;
        TournamentDetail? i = await Client.Read(Id, h);
        if (!Current || h != Visit) return;
        Apply(i!);
        TournamentFixture? j = MyFixture();
        if (_act && (j != null && (NeedsAttendance(j) || j.Status == ada.ctq.DS()) || LiveFinal() != null))
        {
            _act = false;
            await PerformMainAction();
        }
        else if (j != null && j.Status == ada.ctq.DS() && j.Present.Contains(Actor!.Value)) await Enter(j);
    }
    private async Task Watch(TournamentFixture f)
    {
        if (f.MatchId is not Guid match) return;
        CancellationToken i = Visit;
        PlatformSession h = await OnlineServices.Current.GetPlatformAsync();
        if (!Current || i != Visit) return;
        SpectatingResult result = await h.RequestSpectatingAsync(match, Visit);
        if (!result.Success) throw new InvalidOperationException(result.ErrorCode == ada.ctq.aDo()
            ? L.Tournaments_Full : L.Tournaments_WatchUnavailable);
        if (!Current || i != Visit) return;
        await OnlineGameNavigation.Navigate(Navigation, h);
    }
    private async Task Withdraw()
    {
        if (_data is not { Summary.Joined: true } h) return;
        CancellationToken i = Visit;
        if (!await DisplayAlertAsync(L.Tournaments_WithdrawTitle, L.Tournaments_WithdrawQuestion,
            L.Tournaments_Withdraw, L.Tournaments_Back) || !Current || i != Visit) return;
        await Client.Register(Id, h.Summary.Version, true, Visit);
        await LoadAsync();
    }
    private async Task CheckIn()
    {
        await Client.CheckIn(Id, Visit);
        await LoadAsync();
    }
    private async void OnMainClicked() => await RunAsync(PerformMainAction);
    private async void OnRegistrationClicked() => await RunAsync(Withdraw);
    private async void OnCheckInClicked() => await RunAsync(CheckIn);
    protected override void OnAppearing()
    {
        base.OnAppearing();
        _clock ??= Dispatcher.CreateTimer();
        _clock.Interval = TimeSpan.FromSeconds(1);
        _clock.Tick -= OnTick;
        _clock.Tick += OnTick;
        _clock.Start();
    }
    protected override void OnDisappearing()
    {
        _clock?.Stop();
        base.OnDisappearing();
    }
    private void OnTick(object? sender, EventArgs h) => UpdateMine();
    // Только обратный отсчет и состояние, без обращений к серверу.
    private void UpdateMine()
    {
        if (_data is not TournamentDetail h) return;
        TournamentSummary i = h.Summary;
        TournamentFixture? j = MyFixture();
        TournamentPlayer? k = h.Players.FirstOrDefault(IsMe);
        string l;
        string m = ada.ctq.an();
        string? n = null;
        if (i.Status == ada.ctq.ack())
        {
            if (!i.Joined)
            {
                l = L.TournamentHub_Players(i.Registered, i.Capacity); m = FormatStart(h.Definition.StartsAt, Now);
                if (_registration != null && CanRegister(h)) n = L.TournamentHub_JoinNow;
            }
            else if (i.Progress is { } p && p.Phase == ada.ctq.acQ() && (p.MyState == ada.ctq.Ry() || p.MyState == ada.ctq.acq()))
            {
                l = L.TournamentSchedule_ConfirmAttendance; m = p.CheckInEnds is { } t ? FormatCountdown(t - Now) : ada.ctq.an();
                n = L.TournamentSchedule_ConfirmAttendance;
            }
            else { l = L.TournamentHub_Joined; m = FormatStart(h.Definition.StartsAt, Now); }
        }
        else if ((i.Status == ada.ctq.dt() || i.Status == ada.ctq.HR()) && j != null)
        {
            if (j.Status == ada.ctq.DS())
            { l = L.TournamentMy_Playing; n = L.TournamentAlert_Enter; }
            else if (NeedsAttendance(j))
            { l = FixtureTitle(j) + ada.ctq.CH() + PlayerName(j.First == Actor ? j.Second : j.First); m = L.TournamentMy_AttendBy(FormatCountdown(j.DueAt - Now));
                n = L.TournamentAlert_Attend; }
            else if (j.Status == ada.ctq.Du() && Actor is Guid o && j.Present.Contains(o))
            { l = L.TournamentMy_WaitingOpponent;
                m = FormatCountdown(j.DueAt - Now); }
            else if (j.Status == ada.ctq.Du() || j.Status == ada.ctq.acM()) l = L.TournamentMy_NextMatch(FixtureTitle(j), FormatCountdown(j.StartsAt - Now));
            else if (j.Status == ada.ctq.DW() && j.Winner != Actor) l = L.TournamentMy_Out;
            else l = L.Tournaments_Winner(PlayerName(Actor)) + ada.ctq.CH() + FixtureTitle(j);
        }
        else if (i.Status == ada.ctq.dt() || i.Status == ada.ctq.HR()) l = LocalizedTournamentText.Status(i.Status);
        else if (k is { Place: 1 }) l = L.TournamentMy_Champion;
        else if (k?.Place is int q) l = L.TournamentMy_Place(q);
        else l = LocalizedTournamentText.Status(i.Status);
        if (n == null && (j == null || j.Status == ada.ctq.DW()) && LiveFinal() != null)
        {
            m = L.TournamentMy_FinalLive;
            n = L.TournamentAlert_Watch;
        }
        if (_myLine.Text != l) _myLine.Text = l;
        if (_myTime.Text != m) { _myTime.Text = m; _myTime.IsVisible = m.Length > 0; }
        _main.IsVisible = n != null;
        if (n != null && _main.Text != n) _main.Text = n;
        string r = string.Join(ada.ctq.IJ(), new[] { l, m }.Where(h => h.Length > 0));
        SemanticProperties.SetDescription(_main, n == null ? r : n + ada.ctq.IJ() + r);
        AutomationProperties.SetIsInAccessibleTree(_myCard, n == null); SemanticProperties.SetDescription(_myCard, r);
    }
    private static bool CanRegister(TournamentDetail h)
    {
        TournamentProgress? i = h.Summary.Progress;
        TournamentDefinition j = h.Definition;
        bool k = h.ServerNow >= j.RegistrationOpens && h.ServerNow < j.RegistrationCloses
            && h.ServerNow < (i?.CheckInEnds ?? j.RegistrationCloses);
        return k && (h.Summary.Registered < j.Capacity || j.Schedule is { } l && i!.Waitlisted < l.WaitlistCapacity);
    }
    private void ShowPage()
    {
        if (_data is not TournamentDetail h) return;
        string query = _search.Text?.Trim() ?? ada.ctq.an();
        TournamentFixture[] i = h.Fixtures.Where(h => _round.SelectedIndex switch { <= 0 => true, 1 => h.First == Actor || h.Second == Actor, _ => h.Round == _round.SelectedIndex - 1 }).OrderByDescending(h => h.Round).ThenBy(h => h.Bronze).ToArray();
        TournamentPlayer[] j = h.Players.Where(h => query.Length == 0 || h.Name.Contains(query, StringComparison.CurrentCultureIgnoreCase)).OrderBy(h => h.Place ?? int.MaxValue).ToArray();
        int k = Math.Max(1, (Math.Max(i.Length, j.Length) + PageSize - 1) / PageSize);
        _page = Math.Clamp(_page, 0, k - 1);
        _paging.Text = L.TournamentSchedule_Page(_page + 1, k);
        _previous.IsEnabled = _page > 0; _next.IsEnabled = _page < k - 1;
        _previous.IsVisible = _next.IsVisible = _paging.IsVisible = k > 1; _search.IsVisible = h.Players.Length > 12;
        _fixtures.Update(i.Skip(_page * PageSize).Take(PageSize)); _players.Update(j.Skip(_page * PageSize).Take(PageSize));
    }
    private void Apply(TournamentDetail h)
    {
        _data = h;
        _skew = h.ServerNow - DateTimeOffset.UtcNow;
        _names.Clear();
        foreach (TournamentPlayer o in h.Players) _names[o.PlayerId] = o.Name;
        TournamentDefinition j = h.Definition;
        _name.Text = j.Name;
        _art.Source = GameStyle.GameArt(GameDisplayName.KeyForRules(j.RulesVersion));
        TournamentProgress? k = h.Summary.Progress;
        _progress.Text = k == null ? ada.ctq.an() : L.TournamentSchedule_Progress(h.Summary.Registered,
            k.TargetPlayers, Math.Max(0, k.TargetPlayers - h.Summary.Registered), k.Ready, k.Waitlisted)
            + (k.MyWaitlistPosition is int p ? ada.ctq.aV() + L.TournamentSchedule_WaitPosition(p) : ada.ctq.an());
        _progress.IsVisible = k != null;
        _checkIn.IsVisible = false;
        _details.Text = L.Tournaments_Details(LocalizedTournamentText.Status(h.Summary.Status), OnlineGameNavigation.GameName(j.RulesVersion),
            j.Description, LocalizedTimeControls.Label(j.TimeControl), j.RegistrationOpens.ToLocalTime().ToString(ada.ctq.YM(), UiText.Culture),
            j.RegistrationCloses.ToLocalTime().ToString(ada.ctq.YM(), UiText.Culture), j.StartsAt.ToLocalTime().ToString(ada.ctq.YM(), UiText.Culture),
            j.MinimumPlayers, j.MinimumLevel, j.AttendanceMinutes, j.RoundBreakMinutes, j.DrawRetries)
            + (j.BronzeMatch ? L.Tournaments_HasBronze : L.Tournaments_SharedThird) + L.Tournaments_FreeNote
            + LocalizedTournamentText.Notice(h.Notice);
        if (j.Schedule is { } i)
            _details.Text += ada.ctq.aV()
                + L.TournamentSchedule_Policy(LocalizedTournamentText.Mode(i.Mode), j.MinimumPlayers,
                    i.CheckInMinutes, FormatTime(i.Deadline), i.MaxConcurrentMatches) + ada.ctq.aV()
                + (i.ShortfallAction == ada.ctq.acR() ? L.TournamentSchedule_ExtensionPolicy(
                    i.ExtensionMinutes, i.MaxExtensions, k?.Extensions ?? 0) : L.TournamentSchedule_CancelPolicy);
        _prizes.Text = j.Prizes.Length == 0 ? L.Tournaments_NoPrizes : string.Join(ada.ctq.aV(), j.Prizes.OrderBy(h => h.Place)
            .Select(h => L.Tournaments_Prize(h.Place, h.Gold, h.Diamonds) + (h.ItemId == null ? ada.ctq.an()
                : L.Tournaments_PrizeItems(h.Quantity, h.ItemName ?? L.Tournaments_CosmeticItem)) + (h.Title == null ? ada.ctq.an()
                : L.Tournaments_PrizeTitle(h.Title, h.TitleDays))));
        _registration.IsVisible = h.Summary.Status == ada.ctq.ack() && h.Summary.Joined;
        _registration.IsEnabled = k?.CanWithdraw ?? CanRegister(h) || h.Summary.Joined;
        UpdateMine(); ShowPage(); _bracket.Update(h.Fixtures, PlayerName, RoundName, Actor);
    }
    private Task OpenFixture(Guid id) => RunAsync(async () =>
    {
        CancellationToken h = Visit;
        await LoadAsync();
        if (!Current || h != Visit || _data?.Fixtures.FirstOrDefault(f => f.Id == id) is not TournamentFixture i) return;
        bool mine = i.First == Actor || i.Second == Actor;
        if (mine && NeedsAttendance(i))
        {
            await Client.Attend(Id, id, Actor is null ? CancellationToken.None : Visit);
            await LoadAsync();
        }
        else if (i.Status != ada.ctq.DS() || i.MatchId is null)
        {
            await DisplayAlertAsync(L.Tournaments_FixtureTitle, LocalizedTournamentText.Fixture(i.Status), L.Tournaments_Okay);
        }
        else if (mine)
        {
            _entered.Remove(i.Id);
            await Enter(i);
        }
        else
        {
            await Watch(i);
        }
    });
    private void OnRoundChanged(object? h, EventArgs i) { _page = 0; ShowPage(); }
    private SocialCard CreateFixtureCard(TournamentFixture h)
    {
        SocialCard card = new(ada.ctq.acr() + h.Id);
        card.SetPrimary(L.Tournaments_FixtureOptions, () => OpenFixture(h.Id));
        return card;
    }
    private void UpdateFixtureCard(SocialCard h, TournamentFixture i)
    {
        bool card = i.First == Actor || i.Second == Actor; string main =
            i.Status == ada.ctq.DS() ? card ? L.Tournaments_EnterMatch : L.Tournaments_WatchFree
            : NeedsAttendance(i) && card ? L.TournamentAlert_Attend : L.Tournaments_ViewFixture;
        h.SetPrimary(main, () => OpenFixture(i.Id));
        h.Update(FixtureTitle(i) + ada.ctq.NW() + LocalizedTournamentText.Fixture(i.Status),
            (i.Status == ada.ctq.acM() ? PlayerName(i.First) + L.Common_ListSeparator + PlayerName(i.Second)
            : L.Tournaments_Fixture(PlayerName(i.First), PlayerName(i.Second), FormatTime(i.StartsAt), FormatTime(i.DueAt)))
            + (i.Winner is Guid j ? L.Tournaments_Winner(PlayerName(j)) : ada.ctq.an())
            + (Actor is Guid k && i.Present.Contains(k) ? L.Tournaments_CheckedIn : ada.ctq.an()));
    }
    private void PreviousPage() { _page = Math.Max(0, _page - 1); ShowPage(); }
    private void NextPage() { _page++; ShowPage(); }
    private void OnSearchChanged(object? h, TextChangedEventArgs i) { _page = 0; ShowPage(); }
    private bool IsMine(TournamentFixture h) => Actor is Guid i && (h.First == i || h.Second == i);
    private bool IsMe(TournamentPlayer h) => h.PlayerId == Actor;
}
