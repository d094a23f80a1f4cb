/*
 * Builds a menu page where a player picks a player count and either individual or team mode, then
 * opens an online Mille Bornes match or a private friend table. Both launch buttons start
 * disabled. Each time the page appears, it initializes online services, refreshes the server's
 * game catalog, and enables the buttons only if the catalog lists Mille Bornes as online with a
 * rules version this client supports. Each appearance gets its own cancellation source, so a check
 * left over from an earlier appearance drops its result.
 */
using Alsatix.Presentation;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// Launches Mille Bornes matches or private tables from the normal club menu.
/// </summary>
public sealed class MilleBornesEntryPage : ClubPage
{
    private readonly Button _online;
    private readonly Button _friends;
    private readonly Label _availability = GameStyle.Label(
        L.Mille_Entry_Checking, 15, GameStyle.Muted, false);
    /// <summary>
    /// Belongs to the current appearance: OnAppearing replaces it and OnDisappearing cancels it, so
    /// an older catalog check cannot update the label or buttons.
    /// </summary>
    private CancellationTokenSource? _visit;

    /// <inheritdoc/>
    public MilleBornesEntryPage()
        : base(L.Games_MilleBornes)
    {
        GameStyle.BindGameBackground(this, GameIds.MilleBornes);

        Image screenshot = new()
        {
            Source = GameStyle.GameArt(GameIds.MilleBornes),
            HeightRequest = 150,
            Aspect = Aspect.AspectFit,
        };
        AutomationProperties.SetIsInAccessibleTree(screenshot, false);
        Body.Add(screenshot);

        Label tagline = GameStyle.Title(L.Mille_Entry_Tagline, 22);
        tagline.TextColor = GameStyle.GameTitle;
        Body.Add(tagline);
        VerticalStackLayout controls = new() { Spacing = 12 };

        Picker count = new()
        {
            Title = L.GameEntry_PlayerCount,
            ItemsSource = new string[] { L.GameEntry_TwoPlayers, L.GameEntry_ThreePlayers, L.GameEntry_FourPlayers },
            SelectedIndex = 0,
            MinimumHeightRequest = 50,
        };
        SemanticProperties.SetDescription(count, L.Mille_Entry_PlayerCount);
        controls.Add(count);
        controls.Add(GameStyle.Label(L.Mille_Entry_Intro, 17));
        Picker mode = new()
        {
            Title = L.GameEntry_Mode,
            ItemsSource = new string[] { L.GameEntry_Individual, L.GameEntry_TwoTeams },
            SelectedIndex = 0,
            MinimumHeightRequest = 50,
        };
        SemanticProperties.SetDescription(mode, L.Mille_Entry_Mode);
        controls.Add(mode);
        // Team mode locks the count picker at index 2, which is four players. Switching back to
        // individual re-enables the picker but keeps four selected.
        mode.SelectedIndexChanged += (_, _) =>
        {
            count.IsEnabled = mode.SelectedIndex == 0;
            if (mode.SelectedIndex == 1)
            {
                count.SelectedIndex = 2;
            }
        };
        MatchStartOptions start = new(GameIds.MilleBornes, false);
        controls.Add(start);
        _online = MatchStartOptions.StartButton(L.Mille_Entry_Online, () =>
        {
            // The player count is the picker index plus 2, so index 0 gives two players and index
            // 2 gives four. Team mode selects the teams rules version; otherwise the standard
            // version is used.
            Open(OnlineGameNavigation.CreatePage(
                mode.SelectedIndex == 1 ? OnlineMilleBornesRules.TeamsVersion : OnlineMilleBornesRules.Version,
                count.SelectedIndex + 2,
                true,
                true,
                start.TimeControl));
        });
        _friends = GameStyle.Button(L.GameEntry_FriendTable, L.Mille_Entry_Friends, () => Open(new PrivateTablePage(
            null, null, count.SelectedIndex + 2,
            mode.SelectedIndex == 1 ? OnlineMilleBornesRules.TeamsVersion : OnlineMilleBornesRules.Version)));
        // Both buttons stay disabled until OnAppearing confirms that the server supports the game.
        _online.IsEnabled = _friends.IsEnabled = false;
        controls.Add(_online);
        controls.Add(new TableStartNotice());
        controls.Add(_friends);
        controls.Add(_availability);

        controls.Add(GameStyle.Button(L.Mille_RulesTitle, L.Mille_Entry_Rules, () => Open(new MilleBornesRulesPage())));
        Body.Add(GameStyle.Surface(controls));
    }

    /// <inheritdoc/>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Cancels the previous visit's check before replacing it, so its pending awaits see
        // cancellation and return without touching the UI.
        _visit?.Cancel();
        _visit?.Dispose();
        // The local copy keeps this visit's source even after a later appearance overwrites the
        // field.
        CancellationTokenSource visit = _visit = new();
        _online.IsEnabled = _friends.IsEnabled = false;
        await OnlineServices.Current.InitializeAsync();
        Uri? server = OnlineServices.Current.Server;
        // Checked after the await because the page may have disappeared or reappeared in the
        // meantime.
        if (visit.IsCancellationRequested)
        {
            return;
        }
        if (server is null)
        {
            _availability.Text = L.Mille_Entry_Connect;
            return;
        }
        try
        {
            GameCatalog catalog = await GameCatalogService.RefreshAsync(server, visit.Token);
            // Also drops the result if the configured server changed while loading, since the
            // catalog would describe the old server.
            if (visit.IsCancellationRequested || server != OnlineServices.Current.Server)
            {
                return;
            }
            // A single catalog entry must meet all three conditions together.
            bool supported = catalog.Games.Any(game => game.GameId == GameIds.MilleBornes
                && OnlineMilleBornesRules.Supports(game.RulesVersion)
                && game.Online);
            _online.IsEnabled = _friends.IsEnabled = supported;
            _availability.Text = supported
                ? L.Mille_Entry_Available
                : L.Mille_Entry_Unsupported;
        }
        catch (Exception)
        {
            // Errors caused by cancelling this visit stay silent; only other failures show the
            // check-failed text.
            if (!visit.IsCancellationRequested)
            {
                _availability.Text = L.Mille_Entry_CheckFailed;
            }
        }
    }

    /// <inheritdoc/>
    protected override void OnDisappearing()
    {
        // Cancels the source without disposing it; the next OnAppearing disposes it before
        // creating a new one.
        _visit?.Cancel();
        base.OnDisappearing();
    }

}
