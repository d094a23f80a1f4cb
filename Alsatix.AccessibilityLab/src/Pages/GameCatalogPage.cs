/*
 * Shows one guide card per game, with title, player counts and rules, starting from a catalog
 * built into the page and then replacing it with the current server's saved catalog and a fresh
 * download. Each appearance gets its own cancellation source, and results from a visit that was
 * cancelled or a server that changed are dropped. Apply is the single path to the screen. It skips
 * a catalog whose revision was already shown, and it reuses cards by game id instead of rebuilding
 * them.
 */
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.RaceGames;
using static Alsatix.Localization.L;
using GameIds = Alsatix.Presentation.GameIds;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class GameCatalogPage : ClubPage
{
    /// <summary>
    /// Progress line for the bundled, saved, updating and failed states set in OnAppearing.
    /// </summary>
    private readonly Label _status = GameStyle.Label("", 14, GameStyle.Muted);
    /// <summary>
    /// One card per game id, created on first sight and then only hidden or shown, never removed.
    /// </summary>
    private readonly Dictionary<string, (Microsoft.Maui.Controls.View View, Label Title, Label Players, Label Rules)> _guides = [];
    private readonly GameCatalog _bundled;
    /// <summary>
    /// Token source for the latest appearance. Cancelled when the page disappears and replaced on
    /// the next appearance.
    /// </summary>
    private CancellationTokenSource? _visit;
    /// <summary>
    /// Revision last passed to Apply. Null forces the next catalog to render.
    /// </summary>
    private string? _revision;
    private Uri? _server;

    public GameCatalogPage() : base(L.GameCatalog_Title)
    {
        Body.Add(GameStyle.Title(L.GameCatalog_Heading));
        Body.Add(GameStyle.Label(L.GameCatalog_Intro, 16, GameStyle.Muted));
        Body.Add(_status);
        // Offline fallback applied at construction and after any server switch. Each entry's list,
        // such as [2, 4], becomes the player-count line.
        _bundled = new(
            1,
            "bundled",
            [
                new(GameIds.Domino39, "bundled", L.GameCatalog_Domino, L.GameCatalog_DominoIntro, [2, 4], true, true),
                new(GameIds.Chess, "bundled", L.GameCatalog_Chess, L.GameCatalog_ChessIntro, [2], true, false),
                new(GameIds.Ludo, "bundled", L.GameCatalog_Ludo, RaceGamePage.Rules(RaceGameKind.Ludo, true, true, true, true, true, true, true), [2, 4], true, true),
                new(GameIds.Snakes, "bundled", L.GameCatalog_Snakes, RaceGamePage.Rules(RaceGameKind.Snakes, true, true, true, true, true, true, false), [2, 4], true, true),
                new(GameIds.MilleBornes, "bundled", L.GameCatalog_MilleBornes, Alsatix.Localization.L.Mille_Rules_Text, [2, 3, 4], true, true),
                new(GameIds.NinetyNine, "bundled", Games_NinetyNine, NinetyNine_Rules, [2, 3, 4], true, true),
                new(GameIds.Scopa, "bundled", Games_Scopa, Scopa_Rules, [2, 3, 4], true, true),
                new(GameIds.ScopaFifteen, "bundled", Games_ScopaFifteen, Scopa_RulesFifteen, [2, 3, 4], true, true),
                new(GameIds.Estimation, "bundled", Games_Estimation, Estimation_Rules, [4], true, true),
                new(GameIds.Splendor, "bundled", L.GameCatalog_Splendor, Splendor_Rules, [2, 3, 4], true, true),
                new(GameIds.Farkle, "bundled", L.GameCatalog_Farkle, Farkle_Rules, [2, 3, 4], true, true),
                new(GameIds.Jackaroo, "bundled", L.GameCatalog_Jackaroo, L.GameCatalog_JackarooIntro, [2, 4], true, true)
            ]);
        Apply(_bundled);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Cancelling the previous visit first makes any of its pending awaits see cancellation and
        // leave the screen alone.
        _visit?.Cancel();
        _visit?.Dispose();
        var visit = _visit = new();
        await OnlineServices.Current.InitializeAsync();
        // The page was left or reappeared during initialization, so this visit stops.
        if (visit.IsCancellationRequested) return;
        var server = OnlineServices.Current.Server;
        // On a server switch the revision is cleared so the bundled catalog redraws, and so the
        // new server's catalog applies even if its revision string matches the old one.
        if (_server != server)
        {
            _revision = null;
            _server = server;
            Apply(_bundled);
        }
        if (server is null)
        {
            _status.Text = L.GameCatalog_BundledOffline;
            return;
        }
        // The saved copy is shown at once, before the network refresh finishes.
        SavedGameCatalog? saved = GameCatalogService.Load(server);
        if (saved is not null) Apply(saved.Catalog);
        _status.Text = saved is null ? L.GameCatalog_CheckingBundled : L.GameCatalog_CheckingSaved;
        try
        {
            var catalog = await GameCatalogService.RefreshAsync(server, visit.Token);
            // The refresh finished after the page was left or the server changed, so its result is
            // discarded.
            if (visit.IsCancellationRequested || OnlineServices.Current.Server != server) return;
            Apply(catalog);
            _status.Text = L.GameCatalog_Updated;
        }
        catch (Exception)
        {
            // A failure, including cancellation, is reported only for the still-current visit. The
            // message differs by whether a saved catalog is on screen.
            if (!visit.IsCancellationRequested && OnlineServices.Current.Server == server)
                _status.Text = saved is null ? L.GameCatalog_UpdateFailed : L.GameCatalog_ConnectFailed;
        }
    }

    protected override void OnDisappearing()
    {
        // Only cancels here. The source is disposed when the next OnAppearing replaces it.
        _visit?.Cancel();
        base.OnDisappearing();
    }

    private void Apply(GameCatalog catalog)
    {
        if (_revision == catalog.Revision) return;
        _revision = catalog.Revision;
        // Cards for games missing from this catalog are hidden. The loop below shows the rest.
        foreach (var (id, view) in _guides)
            view.View.IsVisible = catalog.Games.Any(a => a.GameId == id);
        foreach (var game in catalog.Games)
        {
            // New cards are appended to Body, so card order follows first appearance across
            // catalogs, not the order of this catalog.
            if (!_guides.TryGetValue(game.GameId, out var view))
            {
                var title = GameStyle.SectionTitle(GameGuideText.Title(game));
                var players = GameStyle.Label("", 14, GameStyle.Muted);
                var rules = GameStyle.Label("", 16, GameStyle.Ink);
                var stack = new VerticalStackLayout { Spacing = 10 };
                stack.Children.Add(title);
                stack.Children.Add(players);
                stack.Children.Add(rules);
                view = (GameStyle.Surface(stack), title, players, rules);
                _guides.Add(game.GameId, view);
                Body.Add(view.View);
            }
            view.View.IsVisible = true;
            view.Title.Text = GameGuideText.Title(game);
            // For PlayerCounts [2, 4] this is L.GameCatalog_Players(2), then L.GameCatalog_Or,
            // then L.GameCatalog_Players(4).
            view.Players.Text = string.Join(L.GameCatalog_Or, game.PlayerCounts.Select(a => L.GameCatalog_Players(a)));
            view.Rules.Text = GameActionHelp.Append(GameGuideText.Instructions(game), game.GameId, GameControlHelp.ActionPlatform);
        }
    }
}
