/*
 * Shows one tournament's details page: LoadAsync reads a TournamentDetail through Client, and
 * Apply caches it with the server clock skew and a player-name map, then redraws the summary
 * texts, the bracket, the paged fixture and participant lists, and the player's own status card. A
 * one-second dispatcher timer reruns UpdateMine so countdowns move without server calls.
 * PerformMainAction takes one step in a fixed order (register, check in, confirm attendance, enter
 * the match, or watch a live final), and UpdateMine labels the card's button with matching checks.
 * Each async step captures Visit and stops once the page is no longer Current or Visit has
 * changed.
 */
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
    /// <summary>
    /// Maps player id to display name, rebuilt on every Apply; PlayerName reads it for fixtures,
    /// cards and the bracket.
    /// </summary>
    private readonly Dictionary<Guid, string> _names = [];
    /// <summary>
    /// Fixture ids already entered by Enter, so repeated loads of the same fixture do not navigate
    /// into the match again.
    /// </summary>
    private readonly HashSet<Guid> _entered = [];
    /// <summary>
    /// Zero-based page index shared by the fixture and participant lists; ShowPage clamps it into
    /// range.
    /// </summary>
    private int _page;
    private readonly StableSocialList<TournamentFixture> _fixtures;
    private readonly TournamentBracketView _bracket;
    private const int PageSize = 25;
    internal Guid Id { get; }
    /// <summary>
    /// Last detail passed to Apply; null until the first load, and most helpers return early or
    /// give null while it is null.
    /// </summary>
    private TournamentDetail? _data;
    /// <summary>
    /// Server time minus device time at the last Apply, added by Now so countdowns follow the
    /// server clock.
    /// </summary>
    private TimeSpan _skew;
    /// <summary>
    /// When set, the next LoadAsync runs PerformMainAction once if there is something to act on,
    /// then clears the flag.
    /// </summary>
    private bool _act;
    /// <summary>
    /// Created on first appearance and reused; it only drives UpdateMine.
    /// </summary>
    private IDispatcherTimer? _clock;
    /// <summary>
    /// Passing waiting as true sets _act, so the first load can act on the player's behalf without
    /// a tap.
    /// </summary>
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
        // Index 0 shows all fixtures and index 1 only the player's own; ShowPage reads
        // SelectedIndex directly.
        _round = new Picker { Title = L.Tournaments_Fixtures, ItemsSource = new[] { L.TournamentSchedule_AllRounds, L.TournamentSchedule_MyFixture }, SelectedIndex = 0 };
        _round.SelectedIndexChanged += OnRoundChanged;
        _fixtures = new StableSocialList<TournamentFixture>(L.Tournaments_NoFixtures, fixture => fixture.Id, CreateFixtureCard, UpdateFixtureCard);
        _search = new Entry { Placeholder = L.TournamentSchedule_SearchParticipants, AutomationId = "Tournament_Search", IsVisible = false };
        _search.TextChanged += OnSearchChanged;
        // Players are keyed by PlayerId; the second line shows the place only when Place has a
        // value, otherwise it is empty.
        _players = new StableSocialList<TournamentPlayer>(string.Empty, player => player.PlayerId,
            player => new SocialCard("TournamentPlayer_" + player.PlayerId),
            (card, player) => card.Update(player.Name, player.Place is int place ? L.Tournaments_Place(place) : string.Empty));
        _previous = GameStyle.Button(L.TournamentSchedule_PreviousPage, "Tournament_Previous", PreviousPage, true);
        _paging = GameStyle.Label(string.Empty, 15, GameStyle.Muted);
        _next = GameStyle.Button(L.TournamentSchedule_NextPage, "Tournament_Next", NextPage, true);
        // The order of these Add calls sets the top-to-bottom layout of the page.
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

    /// <summary>
    /// Polls every 5 seconds while the player's own fixture has one of the three listed statuses,
    /// and every 15 seconds otherwise, including when there is no fixture.
    /// </summary>
    protected override TimeSpan PollEvery => MyFixture() is { } fixture
        && (fixture.Status == ada.ctq.Du() || fixture.Status == ada.ctq.acM() || fixture.Status == ada.ctq.DS())
        ? TimeSpan.FromSeconds(5)
        : TimeSpan.FromSeconds(15);
    /// <summary>
    /// Server-aligned current time. Example: device at 10:00:00 and ServerNow at 10:00:05 give a
    /// skew of +5 s, so Now reads 10:00:05.
    /// </summary>
    private DateTimeOffset Now => DateTimeOffset.UtcNow + _skew;
    /// <summary>
    /// A null id means an empty slot and gets the bye text; an id missing from _names falls back to
    /// the generic player text.
    /// </summary>
    private string PlayerName(Guid? id) => id is Guid player ? _names.GetValueOrDefault(player, L.Tournaments_Player) : L.Tournaments_Bye;
    /// <summary>
    /// Uses the ada.ctq.aBE() format when the time falls on today's local date, and ada.ctq.YM()
    /// for other days.
    /// </summary>
    private static string FormatTime(DateTimeOffset time)
    {
        DateTimeOffset local = time.ToLocalTime();
        return local.ToString((time.ToLocalTime().Date == DateTimeOffset.Now.Date ? ada.ctq.aBE() : ada.ctq.YM()), UiText.Culture);
    }
    /// <summary>
    /// True only when the tournament status equals ada.ctq.dt(), the fixture status equals
    /// ada.ctq.Du(), Now lies in [StartsAt, DueAt), Actor is known and not yet in Present.
    /// </summary>
    private bool NeedsAttendance(TournamentFixture fixture)
    {
        if (_data is TournamentDetail detail && detail.Summary.Status == ada.ctq.dt() && fixture.Status == ada.ctq.Du()
            && Now >= fixture.StartsAt && Now < fixture.DueAt && Actor is Guid actor) return !fixture.Present.Contains(actor);
        return false;
    }
    /// <summary>
    /// Among fixtures with the player on either side, takes the highest round; within a round a
    /// non-bronze fixture sorts before a bronze one, because false orders first.
    /// </summary>
    private TournamentFixture? MyFixture()
    {
        if (_data is not TournamentDetail detail) return null;
        return detail.Fixtures.Where(IsMine).OrderByDescending(f => f.Round).ThenBy(f => f.Bronze).FirstOrDefault();
    }
    private string FixtureTitle(TournamentFixture fixture) => fixture.Bronze ? L.Tournaments_BronzeFixture : RoundName(fixture.Round);
    /// <summary>
    /// Names a round by its distance from the last round. Example: 8 non-bronze first-round
    /// fixtures give Log2(16) = 4 rounds, so round 4 is the final, 3 the semifinal, 2 the
    /// quarterfinal, 1 a numbered round.
    /// </summary>
    private string RoundName(int round)
    {
        int firstRound = _data?.Fixtures.Count(f => f.Round == 1 && !f.Bronze) ?? 0;
        // Rounding covers counts that are not powers of two, e.g. 5 fixtures give Log2(10) ≈ 3.32,
        // so 3 rounds; with no data, rounds is 0 and every round gets a numbered name.
        int rounds = firstRound <= 0 ? 0 : (int)Math.Round(Math.Log2(firstRound * 2));
        return (rounds - round) switch { 0 => L.TournamentRound_Final, 1 => L.TournamentRound_Semi, 2 => L.TournamentRound_Quarter, _ => L.Tournaments_Round(round) };
    }
    // Финал, который идет сейчас и в котором игрок не участвует.
    private TournamentFixture? LiveFinal()
    {
        // Only applies while the tournament status equals ada.ctq.dt() or ada.ctq.HR().
        if (_data is not TournamentDetail detail || detail.Summary.Status != ada.ctq.dt() && detail.Summary.Status != ada.ctq.HR()) return null;
        int firstRound = detail.Fixtures.Count(f => f.Round == 1 && !f.Bronze), rounds = firstRound <= 0 ? 0 : (int)Math.Round(Math.Log2(firstRound * 2));
        // Requires more than one round, so a tournament whose first round is already its only
        // fixture never offers a final to watch.
        TournamentFixture? final = detail.Fixtures.FirstOrDefault(f => !f.Bronze && f.Round == rounds && rounds > 1);
        if (final is null || final.Status != ada.ctq.DS() || final.MatchId is null || final.First == Actor || final.Second == Actor) return null;
        return final;
    }
    private async Task Enter(TournamentFixture fixture)
    {
        Guid? match = fixture.MatchId;
        // Set.Add returns false for a fixture already entered, which makes this a one-time step
        // per fixture id until OpenFixture removes it.
        if (match is null || !_entered.Add(fixture.Id)) return;
        CancellationToken visit = Visit;
        PlatformSession platform = await OnlineServices.Current.GetPlatformAsync();
        // Checked after every await, because the platform call can finish after the user has left
        // or reloaded the page.
        if (!Current || visit != Visit) return;
        await platform.ResumeMatchAsync(match.Value, Visit);
        if (!Current || visit != Visit) return;
        await OnlineGameNavigation.Navigate(Navigation, platform);
    }
    /// <summary>
    /// Public entry that both arms _act and starts the action at once; if this run finds nothing to
    /// do, the flag stays set for the next load.
    /// </summary>
    internal void Act() { _act = true; _ = RunAsync(PerformMainAction); }
    /// <summary>
    /// Runs only the first matching step; UpdateMine uses the same conditions to choose the button
    /// label.
    /// </summary>
    private async Task PerformMainAction()
    {
        if (_data is not TournamentDetail detail) return;
        CancellationToken visit = Visit;
        // Joining sends the summary Version from the last read along with the id, then reloads,
        // announces and plays a sound.
        if (detail.Summary.Status == ada.ctq.ack() && !detail.Summary.Joined)
        {
            await Client.Register(Id, detail.Summary.Version, false, visit);
            if (!Current || visit != Visit) return;
            SocialSoundSession.Play(GameSound.TournamentJoined);
            SemanticScreenReader.Default.Announce(L.Notifications_TournamentRegistration(detail.Definition.Name));
            await LoadAsync();
            return;
        }
        // Check-in applies in phase ada.ctq.acQ() when the player's state is ada.ctq.Ry() or
        // ada.ctq.acq().
        if (detail.Summary.Progress is { } p && p.Phase == ada.ctq.acQ() && (p.MyState == ada.ctq.Ry() || p.MyState == ada.ctq.acq()))
        {
            await Client.CheckIn(Id, visit);
            await LoadAsync();
            return;
        }
        // Attendance is preferred over entering; a fixture with status ada.ctq.DS() and a match id
        // is entered; failing both, a live final is watched.
        TournamentFixture? fixture = MyFixture();
        if (fixture != null && NeedsAttendance(fixture))
        {
            await Client.Attend(Id, fixture.Id, visit);
            if (!Current || visit != Visit) return;
            await LoadAsync();
        }
        else if (fixture != null && fixture.Status == ada.ctq.DS() && fixture.MatchId.HasValue)
        {
            await Enter(fixture);
        }
        else if (LiveFinal() is TournamentFixture final)
        {
            await Watch(final);
        }
    }
    /// <summary>
    /// Apply runs before any fixture checks, so MyFixture, NeedsAttendance and LiveFinal all see
    /// the fresh data.
    /// </summary>
    protected override async Task LoadAsync()
    {
        CancellationToken visit = Visit;
        TournamentDetail? detail = await Client.Read(Id, visit);
        if (!Current || visit != Visit) return;
        Apply(detail!);
        TournamentFixture? fixture = MyFixture();
        // With _act set, acts once when the player must attend, their fixture has status
        // ada.ctq.DS(), or a final is live; _act is cleared first so the nested call cannot repeat
        // it.
        if (_act && (fixture != null && (NeedsAttendance(fixture) || fixture.Status == ada.ctq.DS()) || LiveFinal() != null))
        {
            _act = false;
            await PerformMainAction();
        }
        else if (fixture != null && fixture.Status == ada.ctq.DS() && fixture.Present.Contains(Actor!.Value)) await Enter(fixture);
    }
    /// <summary>
    /// Does nothing when the fixture has no match id yet.
    /// </summary>
    private async Task Watch(TournamentFixture f)
    {
        if (f.MatchId is not Guid match) return;
        CancellationToken visit = Visit;
        PlatformSession platform = await OnlineServices.Current.GetPlatformAsync();
        if (!Current || visit != Visit) return;
        SpectatingResult result = await platform.RequestSpectatingAsync(match, Visit);
        // A failed spectate request throws with a localized message instead of navigating; error
        // code ada.ctq.aDo() selects the full-room text.
        if (!result.Success) throw new InvalidOperationException(result.ErrorCode == ada.ctq.aDo()
            ? L.Tournaments_Full : L.Tournaments_WatchUnavailable);
        if (!Current || visit != Visit) return;
        await OnlineGameNavigation.Navigate(Navigation, platform);
    }
    /// <summary>
    /// Only for a joined player; declining the confirmation, or leaving the page while it is open,
    /// cancels the withdrawal.
    /// </summary>
    private async Task Withdraw()
    {
        if (_data is not { Summary.Joined: true } detail) return;
        CancellationToken visit = Visit;
        if (!await DisplayAlertAsync(L.Tournaments_WithdrawTitle, L.Tournaments_WithdrawQuestion,
            L.Tournaments_Withdraw, L.Tournaments_Back) || !Current || visit != Visit) return;
        // Withdrawal uses the same Register call as joining, with the third argument true and the
        // version from the last read.
        await Client.Register(Id, detail.Summary.Version, true, Visit);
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
        // The ??= keeps one timer across repeated appearances.
        _clock ??= Dispatcher.CreateTimer();
        _clock.Interval = TimeSpan.FromSeconds(1);
        // Removing the handler before adding it keeps a single subscription however often the page
        // appears.
        _clock.Tick -= OnTick;
        _clock.Tick += OnTick;
        _clock.Start();
    }
    protected override void OnDisappearing()
    {
        // Stops countdown updates while hidden; OnAppearing restarts the same timer.
        _clock?.Stop();
        base.OnDisappearing();
    }
    private void OnTick(object? sender, EventArgs e) => UpdateMine();
    // Только обратный отсчет и состояние, без обращений к серверу.
    private void UpdateMine()
    {
        // Builds three values: line for the card's first row, time for its second, and action,
        // which when non-null becomes the main button's label.
        if (_data is not TournamentDetail detail) return;
        TournamentSummary summary = detail.Summary;
        TournamentFixture? fixture = MyFixture();
        TournamentPlayer? me = detail.Players.FirstOrDefault(IsMe);
        string line;
        string time = ada.ctq.an();
        string? action = null;
        // Status ada.ctq.ack() covers the stage before play: not joined shows the player count and
        // start; joined with check-in pending counts down to CheckInEnds; otherwise it shows
        // joined and the start.
        if (summary.Status == ada.ctq.ack())
        {
            if (!summary.Joined)
            {
                line = L.TournamentHub_Players(summary.Registered, summary.Capacity); time = FormatStart(detail.Definition.StartsAt, Now);
                if (_registration != null && CanRegister(detail)) action = L.TournamentHub_JoinNow;
            }
            else if (summary.Progress is { } p && p.Phase == ada.ctq.acQ() && (p.MyState == ada.ctq.Ry() || p.MyState == ada.ctq.acq()))
            {
                line = L.TournamentSchedule_ConfirmAttendance; time = p.CheckInEnds is { } t ? FormatCountdown(t - Now) : ada.ctq.an();
                action = L.TournamentSchedule_ConfirmAttendance;
            }
            else { line = L.TournamentHub_Joined; time = FormatStart(detail.Definition.StartsAt, Now); }
        }
        else if ((summary.Status == ada.ctq.dt() || summary.Status == ada.ctq.HR()) && fixture != null)
        {
            // For a running tournament the fixture status decides: play now, attend with a
            // countdown to DueAt, wait for the opponent, count down to StartsAt, knocked out, or a
            // winner line.
            if (fixture.Status == ada.ctq.DS())
            { line = L.TournamentMy_Playing; action = L.TournamentAlert_Enter; }
            else if (NeedsAttendance(fixture))
            { line = FixtureTitle(fixture) + ada.ctq.CH() + PlayerName(fixture.First == Actor ? fixture.Second : fixture.First); time = L.TournamentMy_AttendBy(FormatCountdown(fixture.DueAt - Now));
                action = L.TournamentAlert_Attend; }
            else if (fixture.Status == ada.ctq.Du() && Actor is Guid actor && fixture.Present.Contains(actor))
            { line = L.TournamentMy_WaitingOpponent;
                time = FormatCountdown(fixture.DueAt - Now); }
            else if (fixture.Status == ada.ctq.Du() || fixture.Status == ada.ctq.acM()) line = L.TournamentMy_NextMatch(FixtureTitle(fixture), FormatCountdown(fixture.StartsAt - Now));
            else if (fixture.Status == ada.ctq.DW() && fixture.Winner != Actor) line = L.TournamentMy_Out;
            else line = L.Tournaments_Winner(PlayerName(Actor)) + ada.ctq.CH() + FixtureTitle(fixture);
        }
        else if (summary.Status == ada.ctq.dt() || summary.Status == ada.ctq.HR()) line = LocalizedTournamentText.Status(summary.Status);
        else if (me is { Place: 1 }) line = L.TournamentMy_Champion;
        else if (me?.Place is int place) line = L.TournamentMy_Place(place);
        else line = LocalizedTournamentText.Status(summary.Status);
        // Offers watching a live final only when no other action applies and the player has no
        // fixture or their fixture has status ada.ctq.DW().
        if (action == null && (fixture == null || fixture.Status == ada.ctq.DW()) && LiveFinal() != null)
        {
            time = L.TournamentMy_FinalLive;
            action = L.TournamentAlert_Watch;
        }
        // Assignments happen only on change, because this runs every second and unchanged text
        // need not be reset.
        if (_myLine.Text != line) _myLine.Text = line;
        if (_myTime.Text != time) { _myTime.Text = time; _myTime.IsVisible = time.Length > 0; }
        _main.IsVisible = action != null;
        if (action != null && _main.Text != action) _main.Text = action;
        // Joins the non-empty parts only, so an empty time string does not leave a dangling
        // separator.
        string spoken = string.Join(ada.ctq.IJ(), new[] { line, time }.Where(text => text.Length > 0));
        SemanticProperties.SetDescription(_main, action == null ? spoken : action + ada.ctq.IJ() + spoken);
        // When a button is shown, the card leaves the accessibility tree and its text is folded
        // into the button description, so screen readers hear it once.
        AutomationProperties.SetIsInAccessibleTree(_myCard, action == null); SemanticProperties.SetDescription(_myCard, spoken);
    }
    /// <summary>
    /// Uses ServerNow from the detail rather than Now, so it reflects the server's clock at read
    /// time.
    /// </summary>
    private static bool CanRegister(TournamentDetail detail)
    {
        TournamentProgress? progress = detail.Summary.Progress;
        TournamentDefinition definition = detail.Definition;
        // Open means inside [RegistrationOpens, RegistrationCloses) and also before check-in ends
        // when a check-in end is set.
        bool open = detail.ServerNow >= definition.RegistrationOpens && detail.ServerNow < definition.RegistrationCloses
            && detail.ServerNow < (progress?.CheckInEnds ?? definition.RegistrationCloses);
        // Registration is possible when seats remain, or when a schedule exists and its waitlist
        // still has room.
        return open && (detail.Summary.Registered < definition.Capacity || definition.Schedule is { } schedule && progress!.Waitlisted < schedule.WaitlistCapacity);
    }
    private void ShowPage()
    {
        if (_data is not TournamentDetail detail) return;
        string query = _search.Text?.Trim() ?? ada.ctq.an();
        // Round picker filter: index 0 or below keeps all fixtures, 1 keeps the player's, other
        // indexes keep round index minus one; results run from the latest round down.
        TournamentFixture[] fixtures = detail.Fixtures.Where(f => _round.SelectedIndex switch { <= 0 => true, 1 => f.First == Actor || f.Second == Actor, _ => f.Round == _round.SelectedIndex - 1 }).OrderByDescending(f => f.Round).ThenBy(f => f.Bronze).ToArray();
        // Case-insensitive name search in the current culture; unplaced players sort last via
        // int.MaxValue.
        TournamentPlayer[] players = detail.Players.Where(p => query.Length == 0 || p.Name.Contains(query, StringComparison.CurrentCultureIgnoreCase)).OrderBy(p => p.Place ?? int.MaxValue).ToArray();
        // Both lists share one pager sized by the longer one. Example: 40 fixtures and 60 players
        // give (60 + 24) / 25 = 3 pages, and page 3 shows players 51 to 60 and no fixtures.
        int pages = Math.Max(1, (Math.Max(fixtures.Length, players.Length) + PageSize - 1) / PageSize);
        _page = Math.Clamp(_page, 0, pages - 1);
        _paging.Text = L.TournamentSchedule_Page(_page + 1, pages);
        _previous.IsEnabled = _page > 0; _next.IsEnabled = _page < pages - 1;
        // Pager controls are hidden when there is one page; the search box appears only for more
        // than 12 players.
        _previous.IsVisible = _next.IsVisible = _paging.IsVisible = pages > 1; _search.IsVisible = detail.Players.Length > 12;
        _fixtures.Update(fixtures.Skip(_page * PageSize).Take(PageSize)); _players.Update(players.Skip(_page * PageSize).Take(PageSize));
    }
    private void Apply(TournamentDetail detail)
    {
        _data = detail;
        // The skew is measured at this moment, so network delay before Apply counts as part of it.
        _skew = detail.ServerNow - DateTimeOffset.UtcNow;
        // Clearing before refilling drops names of players no longer listed.
        _names.Clear();
        foreach (TournamentPlayer player in detail.Players) _names[player.PlayerId] = player.Name;
        TournamentDefinition definition = detail.Definition;
        _name.Text = definition.Name;
        _art.Source = GameStyle.GameArt(GameDisplayName.KeyForRules(definition.RulesVersion));
        TournamentProgress? progress = detail.Summary.Progress;
        // The remaining count is floored at zero, e.g. a target of 16 with 20 registered shows 0;
        // the waitlist position is appended only when the player has one.
        _progress.Text = progress == null ? ada.ctq.an() : L.TournamentSchedule_Progress(detail.Summary.Registered,
            progress.TargetPlayers, Math.Max(0, progress.TargetPlayers - detail.Summary.Registered), progress.Ready, progress.Waitlisted)
            + (progress.MyWaitlistPosition is int p ? ada.ctq.aV() + L.TournamentSchedule_WaitPosition(p) : ada.ctq.an());
        _progress.IsVisible = progress != null;
        _checkIn.IsVisible = false;
        _details.Text = L.Tournaments_Details(LocalizedTournamentText.Status(detail.Summary.Status), OnlineGameNavigation.GameName(definition.RulesVersion),
            definition.Description, LocalizedTimeControls.Label(definition.TimeControl), definition.RegistrationOpens.ToLocalTime().ToString(ada.ctq.YM(), UiText.Culture),
            definition.RegistrationCloses.ToLocalTime().ToString(ada.ctq.YM(), UiText.Culture), definition.StartsAt.ToLocalTime().ToString(ada.ctq.YM(), UiText.Culture),
            definition.MinimumPlayers, definition.MinimumLevel, definition.AttendanceMinutes, definition.RoundBreakMinutes, definition.DrawRetries)
            + (definition.BronzeMatch ? L.Tournaments_HasBronze : L.Tournaments_SharedThird) + L.Tournaments_FreeNote
            + LocalizedTournamentText.Notice(detail.Notice);
        // Schedule details are appended only when a schedule exists; the shortfall text depends on
        // whether ShortfallAction equals ada.ctq.acR().
        if (definition.Schedule is { } schedule)
            _details.Text += ada.ctq.aV()
                + L.TournamentSchedule_Policy(LocalizedTournamentText.Mode(schedule.Mode), definition.MinimumPlayers,
                    schedule.CheckInMinutes, FormatTime(schedule.Deadline), schedule.MaxConcurrentMatches) + ada.ctq.aV()
                + (schedule.ShortfallAction == ada.ctq.acR() ? L.TournamentSchedule_ExtensionPolicy(
                    schedule.ExtensionMinutes, schedule.MaxExtensions, progress?.Extensions ?? 0) : L.TournamentSchedule_CancelPolicy);
        // Prizes are listed by place, each with item and title parts added only when set.
        _prizes.Text = definition.Prizes.Length == 0 ? L.Tournaments_NoPrizes : string.Join(ada.ctq.aV(), definition.Prizes.OrderBy(prize => prize.Place)
            .Select(prize => L.Tournaments_Prize(prize.Place, prize.Gold, prize.Diamonds) + (prize.ItemId == null ? ada.ctq.an()
                : L.Tournaments_PrizeItems(prize.Quantity, prize.ItemName ?? L.Tournaments_CosmeticItem)) + (prize.Title == null ? ada.ctq.an()
                : L.Tournaments_PrizeTitle(prize.Title, prize.TitleDays))));
        // The withdraw button is only for joined players while status equals ada.ctq.ack().
        _registration.IsVisible = detail.Summary.Status == ada.ctq.ack() && detail.Summary.Joined;
        // ?? binds looser than ||: progress.CanWithdraw decides when progress exists, otherwise
        // CanRegister or Joined does.
        _registration.IsEnabled = progress?.CanWithdraw ?? CanRegister(detail) || detail.Summary.Joined;
        // Runs after _names is rebuilt, since all three read PlayerName.
        UpdateMine(); ShowPage(); _bracket.Update(detail.Fixtures, PlayerName, RoundName, Actor);
    }
    /// <summary>
    /// Reloads first so the tap acts on current status, then finds the fixture by id and stops if
    /// it is gone.
    /// </summary>
    private Task OpenFixture(Guid id) => RunAsync(async () =>
    {
        CancellationToken visit = Visit;
        await LoadAsync();
        if (!Current || visit != Visit || _data?.Fixtures.FirstOrDefault(f => f.Id == id) is not TournamentFixture fixture) return;
        bool mine = fixture.First == Actor || fixture.Second == Actor;
        // Order: attend if the player must, show a status alert when there is no playable match,
        // enter one's own match, or watch another's.
        if (mine && NeedsAttendance(fixture))
        {
            await Client.Attend(Id, id, Actor is null ? CancellationToken.None : Visit);
            await LoadAsync();
        }
        else if (fixture.Status != ada.ctq.DS() || fixture.MatchId is null)
        {
            await DisplayAlertAsync(L.Tournaments_FixtureTitle, LocalizedTournamentText.Fixture(fixture.Status), L.Tournaments_Okay);
        }
        else if (mine)
        {
            // Clearing the id lets an explicit tap enter again even after an earlier automatic
            // entry.
            _entered.Remove(fixture.Id);
            await Enter(fixture);
        }
        else
        {
            await Watch(fixture);
        }
    });
    /// <summary>
    /// Changing the round filter returns to the first page.
    /// </summary>
    private void OnRoundChanged(object? sender, EventArgs e) { _page = 0; ShowPage(); }
    private SocialCard CreateFixtureCard(TournamentFixture fixture)
    {
        // The card's identifier is the ada.ctq.acr() prefix joined with the fixture id.
        SocialCard card = new(ada.ctq.acr() + fixture.Id);
        card.SetPrimary(L.Tournaments_FixtureOptions, () => OpenFixture(fixture.Id));
        return card;
    }
    private void UpdateFixtureCard(SocialCard card, TournamentFixture fixture)
    {
        // The primary label is recomputed each update because fixture status and attendance change
        // between loads.
        bool mine = fixture.First == Actor || fixture.Second == Actor; string main =
            fixture.Status == ada.ctq.DS() ? mine ? L.Tournaments_EnterMatch : L.Tournaments_WatchFree
            : NeedsAttendance(fixture) && mine ? L.TournamentAlert_Attend : L.Tournaments_ViewFixture;
        card.SetPrimary(main, () => OpenFixture(fixture.Id));
        // Status ada.ctq.acM() shows only the two names; other statuses add start and due times,
        // then the winner and the checked-in note when they apply.
        card.Update(FixtureTitle(fixture) + ada.ctq.NW() + LocalizedTournamentText.Fixture(fixture.Status),
            (fixture.Status == ada.ctq.acM() ? PlayerName(fixture.First) + L.Common_ListSeparator + PlayerName(fixture.Second)
            : L.Tournaments_Fixture(PlayerName(fixture.First), PlayerName(fixture.Second), FormatTime(fixture.StartsAt), FormatTime(fixture.DueAt)))
            + (fixture.Winner is Guid winner ? L.Tournaments_Winner(PlayerName(winner)) : ada.ctq.an())
            + (Actor is Guid actor && fixture.Present.Contains(actor) ? L.Tournaments_CheckedIn : ada.ctq.an()));
    }
    private void PreviousPage() { _page = Math.Max(0, _page - 1); ShowPage(); }
    /// <summary>
    /// May run past the last page; ShowPage clamps it back.
    /// </summary>
    private void NextPage() { _page++; ShowPage(); }
    private void OnSearchChanged(object? sender, TextChangedEventArgs e) { _page = 0; ShowPage(); }
    /// <summary>
    /// False when Actor is null, so a player who is not signed in owns no fixtures.
    /// </summary>
    private bool IsMine(TournamentFixture fixture) => Actor is Guid actor && (fixture.First == actor || fixture.Second == actor);
    private bool IsMe(TournamentPlayer player) => player.PlayerId == Actor;
}
