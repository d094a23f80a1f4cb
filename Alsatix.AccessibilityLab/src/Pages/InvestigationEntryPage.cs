/*
 * Builds the entry screen for the investigation game and a small rules page. The table-size and
 * level picker indices are saved to preferences and read back clamped. Each time the page appears
 * it cancels the previous visit's check, disables the online and friends buttons, and refreshes
 * the server catalog into the set of rule strings it can serve. UpdateAvailability then combines
 * that set with the chosen level to enable those buttons and set the status text. Practice and the
 * guided lesson write a fresh save before opening the game, and Resume rebuilds the game from that
 * save.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Investigation;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using System.Text.Json;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class InvestigationEntryPage : ClubPage
{
    private const string CountKey = "investigation.players";
    private const string LevelKey = "investigation.level";
    private readonly Button _online;
    private readonly Button _friends;
    private readonly Button _resume;
    private readonly Picker _count;
    private readonly Picker _level;
    private readonly Label _intro;
    private readonly Label _availability = GameStyle.Label(L.NinetyNineEntry_Checking, 15, GameStyle.Muted);
    /// <summary>
    /// Holds one token source per appearance, so leaving or reappearing cancels it and a late
    /// catalog reply cannot overwrite the status.
    /// </summary>
    private CancellationTokenSource? _visit;
    /// <summary>
    /// Stays null until this visit's catalog check finishes, and UpdateAvailability does nothing
    /// while it is null.
    /// </summary>
    private IReadOnlySet<string>? _served;
    /// <summary>
    /// Index 1 means four players, and any other index, including -1 for no selection, gives two.
    /// </summary>
    private int Players => _count.SelectedIndex == 1 ? 4 : 2;
    /// <summary>
    /// Index 0 maps to training, 2 to expert, and 1 or -1 to standard; these strings are matched
    /// against _served.
    /// </summary>
    private string Rules => _level.SelectedIndex switch { 0 => OnlineInvestigationRules.TrainingVersion, 2 => OnlineInvestigationRules.ExpertVersion, _ => OnlineInvestigationRules.Version };

    public InvestigationEntryPage() : base(L.Games_Investigation)
    {
        GameStyle.BindGameBackground(this, Presentation.GameIds.Investigation);
        var icon = new Image { Source = GameStyle.GameArt(Presentation.GameIds.Investigation), HeightRequest = 150, Aspect = Aspect.AspectFit };
        AutomationProperties.SetIsInAccessibleTree(icon, false);
        Body.Add(icon);
        var title = GameStyle.SeenOnly(GameStyle.Title(L.Games_Investigation, 30));
        title.TextColor = GameStyle.GameTitle;
        Body.Add(title);
        var setup = new VerticalStackLayout { Spacing = 12 };
        setup.Add(GameStyle.Label(L.Investigation_EntryIntro, 17));
        // Read clamps the stored index to 0..1 and defaults to two players.
        _count = new Picker { Title = L.NinetyNineEntry_Players, ItemsSource = new[] { L.NinetyNineEntry_Two, L.Investigation_EntryFour }, SelectedIndex = Read(CountKey, 0, 1), MinimumHeightRequest = 50 };
        SemanticProperties.SetDescription(_count, L.NinetyNineEntry_Players);
        setup.Add(_count);
        // Index 1, the standard level, is the default.
        _level = new Picker { Title = L.Investigation_EntryLevel, ItemsSource = new[] { L.Investigation_LevelTraining, L.Investigation_LevelStandard, L.Investigation_LevelExpert }, SelectedIndex = Read(LevelKey, 1, 2), MinimumHeightRequest = 50 };
        SemanticProperties.SetDescription(_level, L.Investigation_EntryLevel);
        setup.Add(_level);
        _intro = GameStyle.Label(HelpText(), 15, GameStyle.Muted);
        setup.Add(_intro);
        // Saving is best effort, and the table size needs no availability check because
        // availability depends only on Rules.
        _count.SelectedIndexChanged += (_, _) => { try { Preferences.Default.Set(CountKey, _count.SelectedIndex); } catch { } };
        _level.SelectedIndexChanged += (_, _) => { try { Preferences.Default.Set(LevelKey, _level.SelectedIndex); } catch { } _intro.Text = HelpText(); UpdateAvailability(); };
        var start = new MatchStartOptions(Presentation.GameIds.Investigation);
        setup.Add(start);
        // Players and Rules are read when the button is pressed, so the current picker choices
        // apply.
        _online = MatchStartOptions.StartButton(L.Online_StartNow, () => Open(OnlineGameNavigation.CreatePage(Rules, Players, true, true, start.TimeControl)));
        _friends = GameStyle.Button(L.NinetyNineEntry_Friends, "investigation.friends", () => Open(new PrivateTablePage(null, null, Players, Rules, false)));
        // Both buttons stay off until the catalog check for this visit enables them.
        _online.IsEnabled = _friends.IsEnabled = false;
        setup.Add(_online);
        setup.Add(new TableStartNotice());
        setup.Add(_friends);
        setup.Add(_availability);
        _resume = GameStyle.Button(L.NinetyNineEntry_Resume, "investigation.resume", Resume);
        setup.Add(_resume);
        setup.Add(GameStyle.Button(L.Investigation_EntryPractice, "investigation.practice.start", async () => await Start(Players, Rules, false)));
        // The lesson ignores the pickers and always uses two players with training rules.
        setup.Add(GameStyle.Button(L.Investigation_EntryLearn, "investigation.practice.guided", async () => await Start(2, OnlineInvestigationRules.TrainingVersion, true)));
        setup.Add(GameStyle.Button(L.Investigation_RulesTitle, "investigation.rules", () => Open(new InvestigationRulesPage())));
        Body.Add(GameStyle.Surface(setup));
    }

    private string HelpText() => _level.SelectedIndex switch
    {
        0 => L.Investigation_LevelTrainingHelp,
        2 => L.Investigation_LevelExpertHelp,
        _ => L.Investigation_LevelStandardHelp,
    };

    private void UpdateAvailability()
    {
        if (_served is null)
        {
            return;
        }
        bool online = OnlineInvestigationRules.Online(Rules);
        // _served never contains training rules, so that level never enables the buttons.
        bool visible = online && _served.Contains(Rules);
        _online.IsEnabled = _friends.IsEnabled = visible;
        _availability.Text = !online ? L.Investigation_TrainingLocal : visible ? L.NinetyNineEntry_Online : L.Investigation_EntryUnsupported;
    }

    private void Resume()
    {
        try
        {
            // A missing save deserializes from an empty string and throws, so it reaches the
            // restore-failed message like malformed JSON does.
            var local = JsonSerializer.Deserialize<InvestigationLocalSave>(Preferences.Default.Get(InvestigationGamePage.SaveKey, string.Empty));
            if (local?.Game is null)
            {
                throw new JsonException();
            }
            // Any exception from Restore also lands in the catch, and then no page is opened.
            InvestigationGame.Restore(local.Game);
            Open(new InvestigationGamePage(local));
        }
        catch
        {
            _availability.Text = L.NinetyNineEntry_RestoreFailed;
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The new source is kept in a local, so the checks after each await test this visit and
        // not a later one.
        _visit?.Cancel(); _visit?.Dispose(); var visit = _visit = new();
        _resume.IsVisible = Preferences.Default.ContainsKey(InvestigationGamePage.SaveKey);
        // Clearing _served stops a picker change during the refresh from using the previous
        // visit's result.
        _online.IsEnabled = _friends.IsEnabled = false; _served = null;
        await OnlineServices.Current.InitializeAsync();
        Uri? server = OnlineServices.Current.Server;
        // The page may have disappeared or reappeared while services were initializing.
        if (visit.IsCancellationRequested)
        {
            return;
        }
        if (server is null)
        {
            _availability.Text = L.NinetyNineEntry_NoServer;
            return;
        }
        try
        {
            var catalog = await GameCatalogService.RefreshAsync(server, visit.Token);
            // The result is also dropped if the configured server changed during the refresh.
            if (visit.IsCancellationRequested || server != OnlineServices.Current.Server)
            {
                return;
            }
            // Standard and expert are both served only when a catalog entry matches the game id,
            // has a supported rules version and is online; otherwise the empty set makes
            // UpdateAvailability report unsupported.
            _served = catalog.Games.Any(g => g.GameId == Presentation.GameIds.Investigation && OnlineInvestigationRules.Supports(g.RulesVersion) && g.Online) ? new HashSet<string> { OnlineInvestigationRules.Version, OnlineInvestigationRules.ExpertVersion } : new HashSet<string>();
            UpdateAvailability();
        }
        catch (Exception)
        {
            // Cancelling the token ends the refresh with an exception, which shows no message for
            // a visit that is already over.
            if (!visit.IsCancellationRequested)
            {
                _availability.Text = L.NinetyNineEntry_CheckFailed;
            }
        }
    }

    protected override void OnDisappearing()
    {
        _visit?.Cancel();
        base.OnDisappearing();
    }

    internal static int Read(string key, int fallback, int maximum)
    {
        // For example, a stored 5 with maximum 2 gives 2, and a stored -3 gives 0; if preferences
        // throw, the fallback is returned.
        try { return Math.Clamp(Preferences.Default.Get(key, fallback), 0, maximum); }
        catch { return fallback; }
    }

    private async Task Start(int players, string rules, bool guided)
    {
        // Declining the prompt keeps the existing save untouched.
        if (Preferences.Default.ContainsKey(InvestigationGamePage.SaveKey) && !await DisplayAlertAsync(L.NinetyNineEntry_NewTitle, L.NinetyNineEntry_Replace, L.NinetyNineEntry_Yes, L.NinetyNineEntry_No))
        {
            return;
        }
        var state = InvestigationGameViewModel.NewPractice(players, rules, guided);
        // The state is saved before the page opens, so Resume can find it later.
        Preferences.Default.Set(InvestigationGamePage.SaveKey, JsonSerializer.Serialize(state));
        Open(new InvestigationGamePage(state));
    }
}

public sealed class InvestigationRulesPage : ClubPage
{
    public InvestigationRulesPage() : base(L.Investigation_RulesTitle)
    {
        Body.Add(GameStyle.SeenOnly(GameStyle.Title(L.Investigation_RulesTitle, 28)));
        Body.Add(GameStyle.Label(L.Investigation_Rules, 18));
    }
}
