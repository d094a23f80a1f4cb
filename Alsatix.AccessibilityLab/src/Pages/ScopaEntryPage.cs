/*
 * Entry screen for Scopa that lets the player choose a player count and a rules mode, then start
 * an online match, open a private table, or start or resume offline practice. The mode picker is
 * saved to preferences and drives Rules, which every start action reads. OnAppearing keeps both
 * online buttons disabled, fetches the server's game catalog under a per-visit cancellation token,
 * and stores the served rules versions in _served. Availability then enables the buttons only when
 * that set holds the selected rules, and it reruns whenever the mode changes. Offline practice is
 * saved as JSON under SaveKey and is validated before it is resumed.
 */
using System.Text.Json;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using GameIds = Alsatix.Presentation.GameIds;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Scopa;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Play-with-friends table or offline practice.</summary>
public sealed class ScopaEntryPage : ClubPage
{
    internal const string SaveKey = "scopa.local.v1";
    private const string ModeKey = "scopa.mode";
    /// <summary>
    /// Picker index 1 selects the fifteen rules version, and any other index selects the standard
    /// version.
    /// </summary>
    private string Rules => _mode.SelectedIndex == 1 ? OnlineScopaRules.FifteenVersion : OnlineScopaRules.Version;
    private readonly Button _online;
    private readonly Button _friends;
    private readonly Button _resume;
    private readonly Picker _mode;
    private readonly Label _intro;
    private readonly Label _availability = GameStyle.Label(L.NinetyNineEntry_Checking, 15, GameStyle.Muted, false);
    private CancellationTokenSource? _visit;
    /// <summary>
    /// Stays null until a catalog has been read for the current visit, which leaves Availability
    /// doing nothing in the meantime.
    /// </summary>
    private IReadOnlySet<string>? _served;

    public ScopaEntryPage() : base(L.Games_Scopa)
    {
        GameStyle.BindGameBackground(this, GameIds.Scopa);
        var art = new Image { Source = GameStyle.GameArt(GameIds.Scopa), HeightRequest = 150, Aspect = Aspect.AspectFit };
        AutomationProperties.SetIsInAccessibleTree(art, false);
        Body.Add(art);
        var heading = GameStyle.Title(L.ScopaEntry_Heading, 30);
        heading.TextColor = GameStyle.GameTitle;
        Body.Add(heading);

        var c = new VerticalStackLayout { Spacing = 12 };
        // Player count is the picker index plus two, so the three entries give 2, 3 and 4 players.
        var count = new Picker { Title = L.NinetyNineEntry_Players, ItemsSource = new[] { L.NinetyNineEntry_Two, L.NinetyNineEntry_Three, L.ScopaEntry_FourTeams }, SelectedIndex = 0, MinimumHeightRequest = 50 };
        SemanticProperties.SetDescription(count, L.ScopaEntry_PlayersSpeech);
        c.Add(count);
        var savedMode = 0;
        // A stored value other than 1 falls back to 0 so the picker index stays in range, and a
        // failing preference store also leaves the mode at 0.
        try { savedMode = Preferences.Default.Get<int>(ModeKey, 0) == 1 ? 1 : 0; }
        catch { }
        _mode = new Picker { Title = L.ScopaEntry_Mode, ItemsSource = new[] { L.ScopaEntry_ModeMatch, L.ScopaEntry_ModeFifteen }, SelectedIndex = savedMode, MinimumHeightRequest = 50 };
        SemanticProperties.SetDescription(_mode, L.ScopaEntry_ModeSpeech);
        c.Add(_mode);
        _intro = GameStyle.Label(Intro(), 17, null, false);
        c.Add(_intro);
        _mode.SelectedIndexChanged += (_, _) =>
        {
            try { Preferences.Default.Set(ModeKey, _mode.SelectedIndex); }
            catch { }
            _intro.Text = Intro();
            Availability();
        };
        var start = new MatchStartOptions(GameIds.Scopa, false);
        c.Add(start);
        _online = MatchStartOptions.StartButton("Scopa.Online", () =>
            Open(OnlineGameNavigation.Quick(Rules, count.SelectedIndex + 2, true, true, start.TimeControl)));
        _friends = GameStyle.Button(L.NinetyNineEntry_Friends, "Scopa.Friends", () => Open(new PrivateTablePage(null, null, count.SelectedIndex + 2, Rules, false)));
        // Both network actions start disabled until Availability confirms that the server offers
        // the selected rules.
        _online.IsEnabled = _friends.IsEnabled = false;
        c.Add(_online);
        c.Add(new TableStartNotice());
        c.Add(_friends);
        c.Add(_availability);
        _resume = GameStyle.Button(L.NinetyNineEntry_Resume, "Scopa.Resume", Restore);
        c.Add(_resume);
        c.Add(GameStyle.Button(L.NinetyNineEntry_NewPractice, "Scopa.NewPractice", async () =>
        {
            // An existing save is overwritten only after the player confirms; declining leaves it
            // untouched.
            if (Preferences.Default.ContainsKey(SaveKey) &&
                !await DisplayAlertAsync(L.NinetyNineEntry_NewTitle, L.NinetyNineEntry_Replace, L.NinetyNineEntry_Yes, L.NinetyNineEntry_No))
                return;
            var deck = new ScopaGame(count.SelectedIndex + 2, rulesVersion: Rules).Save();
            Preferences.Default.Set(SaveKey, JsonSerializer.Serialize(deck));
            Open(new ScopaGamePage(deck));
        }));
        c.Add(GameStyle.Button(L.ScopaEntry_Rules, "Scopa.Rules", () => Open(new ScopaRulesPage(OnlineScopaRules.IsFifteen(Rules)))));
        Body.Add(GameStyle.Surface(c, null, 18));
    }

    private void Restore()
    {
        try
        {
            // A missing key deserializes the empty default, which throws, and a null result is
            // turned into a JsonException, so both end in the catch.
            var deck = JsonSerializer.Deserialize<ScopaSavedState>(Preferences.Default.Get(SaveKey, string.Empty))
                ?? throw new JsonException();
            // ScopaGame.Restore is called only as a check that the saved state can be rebuilt; the
            // game it returns is discarded.
            _ = ScopaGame.Restore(deck);
            Open(new ScopaGamePage(deck));
        }
        catch
        {
            _availability.Text = L.NinetyNineEntry_RestoreFailed;
        }
    }

    private string Intro() =>
        OnlineScopaRules.IsFifteen(Rules) ? L.ScopaEntry_IntroFifteen : L.ScopaEntry_Intro;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Cancels the previous visit's catalog request so a late reply cannot update this visit,
        // and _served is reset so the buttons stay off until the new reply arrives.
        _visit?.Cancel();
        _visit?.Dispose();
        var visit = _visit = new CancellationTokenSource();
        _resume.IsVisible = Preferences.Default.ContainsKey(SaveKey);
        _online.IsEnabled = _friends.IsEnabled = false;
        _served = null;
        await OnlineServices.Current.InitializeAsync();
        var server = OnlineServices.Current.Server;
        if (visit.IsCancellationRequested)
            return;
        if (server is null)
        {
            _availability.Text = L.NinetyNineEntry_NoServer;
            return;
        }
        try
        {
            var catalog = await GameCatalogService.RefreshAsync(server, visit.Token);
            // A result is dropped if the page has disappeared meanwhile or the configured server
            // changed during the request.
            if (visit.IsCancellationRequested || server != OnlineServices.Current.Server)
                return;
            // Collects the rules versions of online, supported Scopa or Scopa fifteen entries, so
            // Rules can be checked by a simple set lookup.
            _served = catalog.Games.Where(d => d.GameId is GameIds.Scopa or GameIds.ScopaFifteen &&
                    OnlineScopaRules.Supports(d.RulesVersion) && d.Online)
                .Select(d => d.RulesVersion)
                .ToHashSet();
            Availability();
        }
        catch (Exception)
        {
            // Errors caused by cancellation stay silent, and only a real failure shows the
            // check-failed text.
            if (!visit.IsCancellationRequested)
            {
                _availability.Text = L.NinetyNineEntry_CheckFailed;
            }
        }
    }

    protected override void OnDisappearing()
    {
        // The token is only cancelled here; it is disposed on the next OnAppearing.
        _visit?.Cancel();
        base.OnDisappearing();
    }

    /// <summary>Online availability for the selected rules.</summary>
    private void Availability()
    {
        if (_served is null)
            return;
        var supported = _served.Contains(Rules);
        _online.IsEnabled = _friends.IsEnabled = supported;
        // When the server serves other Scopa versions but not the selected one, such as only the
        // standard version while fifteen is chosen, the fifteen-unsupported text is shown; with
        // none served, the general unsupported text is shown.
        _availability.Text = supported
            ? L.NinetyNineEntry_Online
            : _served.Count > 0 ? L.ScopaEntry_FifteenUnsupported : L.ScopaEntry_Unsupported;
    }
}

/// <summary>Scopa rules citation.</summary>
public sealed class ScopaRulesPage : ClubPage
{
    /// <summary>
    /// The fifteen flag picks the heading, the rules text and the origin line as one matching set.
    /// </summary>
    public ScopaRulesPage(bool fifteen = false) : base(L.ScopaEntry_Rules)
    {
        Body.Add(GameStyle.Title(fifteen ? L.ScopaEntry_RulesHeadingFifteen : L.ScopaEntry_RulesHeading, 28));
        Body.Add(GameStyle.Label(fifteen ? L.Scopa_RulesFifteen : L.Scopa_Rules, 18));
        Body.Add(GameStyle.Label(fifteen ? L.ScopaEntry_RulesOriginFifteen : L.ScopaEntry_RulesOrigin, 15, GameStyle.Muted, false));
    }
}
