/*
 * Builds the entry screen for the estimation card game, where a practice game kept as JSON in
 * Preferences under the game's saved key can be resumed or replaced, and the online and friends
 * buttons unlock only after a server catalog check. Each time the page appears it creates a new
 * cancellation source, and leaving the page cancels it, so results from an outdated check are
 * dropped rather than written to the controls. A separate page shows the rules text.
 */
using System.Text.Json;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

using Alsatix.AccessibilityLab.Controls;
namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Restores a checkpoint, or starts a new practice or online hand.</summary>
public sealed class EstimationEntryPage : ClubPage {
    readonly Button _online, _friends, _resume;
    readonly Label _availability = GameStyle.Label(L.NinetyNineEntry_Checking, 15, GameStyle.Muted);
    /// <summary>
    /// Token source for the current visit. It is replaced on each appearance and cancelled on
    /// disappearance, so it tells async work whether its visit is still current.
    /// </summary>
    CancellationTokenSource? _visit;

    public EstimationEntryPage() : base(L.Games_Estimation) {
        GameStyle.BindGameBackground(this, Alsatix.Estimation.EstimationGame.Identifier);
        var art = new Image { Source = GameStyle.GameArt(Alsatix.Estimation.EstimationGame.Identifier), HeightRequest = 150, Aspect = Aspect.AspectFit };
        AutomationProperties.SetIsInAccessibleTree(art, false);
        Body.Add(art);
        var title = GameStyle.Title(L.EstimationEntry_Heading, 30);
        title.TextColor = GameStyle.GameTitle;
        Body.Add(title);
        var stack = new VerticalStackLayout { Spacing = 12 };
        stack.Add(GameStyle.Label(L.EstimationEntry_Intro, 17));
        stack.Add(GameStyle.Label(L.EstimationEntry_FourPlayers, 15, GameStyle.Muted));
        var start = new MatchStartOptions(Alsatix.Estimation.EstimationGame.Identifier);
        stack.Add(start);
        _online = MatchStartOptions.StartButton(L.Fidanken_Start, () => Open(OnlineGameNavigation.CreatePage(Alsatix.Estimation.EstimationGame.Identifier, 4, true, false, start.TimeControl)));
        _friends = GameStyle.Button(L.NinetyNineEntry_Friends, "estimation.friends", () => Open(new PrivateTablePage(playerCount: 4)));
        // Both start buttons stay disabled until a catalog check in OnAppearing confirms the game
        // is offered online.
        _online.IsEnabled = _friends.IsEnabled = false;
        stack.Add(_online);
        stack.Add(new TableStartNotice());
        stack.Add(_friends);
        stack.Add(_availability);
        _resume = GameStyle.Button(L.NinetyNineEntry_Resume, "estimation.resume", Restore);
        stack.Add(_resume);
        stack.Add(GameStyle.Button(L.NinetyNineEntry_NewPractice, "estimation.practice", NewGame));
        stack.Add(GameStyle.Button(L.EstimationTable_Rules, "estimation.rules", () => Open(new EstimationRulesPage())));
        Body.Add(GameStyle.Surface(stack));
    }

    void Restore() {
        try {
            // When no save exists, the stored value is null and deserializing it throws, so that
            // case falls into the catch below.
            var restored = JsonSerializer.Deserialize<Alsatix.Estimation.EstimationSavedState>(
                Microsoft.Maui.Storage.Preferences.Default.Get(Alsatix.Estimation.EstimationGame.SavedGameKey, (string?)null));
            // The JSON literal null deserializes to null without throwing, so it is forced into
            // the same failure path.
            if (restored is null) throw new JsonException();
            var game = Alsatix.Estimation.EstimationGame.Restore(restored);
            Open(new EstimationGamePage(restored));
        } catch {
            // Any failure leaves the user on this page with a restore-failed message instead of
            // opening a game.
            _availability.Text = L.NinetyNineEntry_RestoreFailed;
        }
    }

    protected override async void OnAppearing() {
        base.OnAppearing();
        _visit?.Cancel();
        _visit?.Dispose();
        var visit = _visit = new CancellationTokenSource();
        // Resume is offered only while a saved game key exists.
        _resume.IsVisible = Preferences.Default.ContainsKey(Alsatix.Estimation.EstimationGame.SavedGameKey);
        _online.IsEnabled = _friends.IsEnabled = false;
        await OnlineServices.Current.InitializeAsync();
        var server = OnlineServices.Current.Server;
        // If the page was left or shown again during initialization, this visit stops without
        // touching the controls.
        if (visit.IsCancellationRequested) return;
        if (server is null) {
            _availability.Text = L.NinetyNineEntry_NoServer;
            return;
        }
        try {
            var catalog = await GameCatalogService.RefreshAsync(server, visit.Token);
            // Results are also dropped if the active server changed while the catalog was loading.
            if (visit.IsCancellationRequested || server != OnlineServices.Current.Server) return;
            // All three conditions must hold for one entry. For example, an entry with this game's
            // id and Online set but an unsupported rules version leaves both buttons disabled and
            // shows the unsupported text.
            var available = catalog.Games.Any(entry => entry.GameId == Alsatix.Estimation.EstimationGame.Identifier
                && Alsatix.Contracts.OnlineEstimationRules.Supports(entry.RulesVersion) && entry.Online);
            _online.IsEnabled = _friends.IsEnabled = available;
            _availability.Text = available ? L.NinetyNineEntry_Online : L.EstimationEntry_Unsupported;
        } catch (Exception) {
            // A cancellation caused by leaving the page is silent, and other errors report that
            // the check failed.
            if (!visit.IsCancellationRequested) _availability.Text = L.NinetyNineEntry_CheckFailed;
        }
    }

    protected override void OnDisappearing() {
        // Only cancels here. The source is disposed when the page next appears.
        _visit?.Cancel();
        base.OnDisappearing();
    }

    async void NewGame() {
        // Replacing an existing save needs confirmation, and answering No keeps the old game.
        if (Preferences.Default.ContainsKey(Alsatix.Estimation.EstimationGame.SavedGameKey) && !await DisplayAlertAsync(L.NinetyNineEntry_NewTitle, L.NinetyNineEntry_Replace, L.NinetyNineEntry_Yes, L.NinetyNineEntry_No)) return;
        var saved = new Alsatix.Estimation.EstimationGame().Save();
        // The fresh game is saved before navigating, so Resume finds it even if the user leaves at
        // once.
        Microsoft.Maui.Storage.Preferences.Default.Set(Alsatix.Estimation.EstimationGame.SavedGameKey, JsonSerializer.Serialize(saved));
        Open(new EstimationGamePage(saved));
    }
}

/// <summary>Shows the play order and scoring rules.</summary>
public sealed class EstimationRulesPage : ClubPage {
    public EstimationRulesPage() : base(L.EstimationTable_Rules) {
        Body.Add(GameStyle.Title(L.EstimationEntry_RulesHeading, 28));
        Body.Add(GameStyle.Label(L.Estimation_Rules, 18));
        Body.Add(GameStyle.Label(L.EstimationEntry_RulesOrigin, 15, GameStyle.Muted));
    }
}
