/*
 * Builds the Splendor entry screen, where a player-count picker feeds the online, private-table
 * and local practice starts, alongside resume and rules buttons. The two online buttons start
 * disabled. OnAppearing enables them only after it initializes online services, refreshes the game
 * catalog from the current server and finds Splendor at this rules version marked online. A local
 * game is stored as JSON under one preferences key: new practice writes it and resume reads and
 * restores it. Each appearance replaces a cancellation source, so a check left over from an
 * earlier visit cannot overwrite the status text.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Graphics;
using System.Text.Json;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Splendor;
using Button = Microsoft.Maui.Controls.Button;

namespace Alsatix.AccessibilityLab.Pages;
public sealed class SplendorEntryPage : ClubPage
{
    /// <summary>
    /// Preferences key for the serialized local game; whether it exists decides if resume is shown.
    /// </summary>
    internal const string SaveKey = "splendor.local.v1";
    private readonly Button _online, _friends, _resume; private CancellationTokenSource? _visit; private readonly Label _availability = GameStyle.Label(L.SplendorEntry_Checking, 15, GameStyle.Muted);
    public SplendorEntryPage() : base(L.SplendorEntry_Name)
    {
        GameStyle.BindGameBackground(this, Alsatix.Presentation.GameIds.Splendor);
        Image emblem = new() { Source = GameStyle.GameArt(Alsatix.Presentation.GameIds.Splendor), HeightRequest = 150, Aspect = Aspect.AspectFit }; AutomationProperties.SetIsInAccessibleTree(emblem, false); Body.Add(emblem);
        Label heading = GameStyle.Title(L.SplendorEntry_Heading, 30);
        heading.TextColor = GameStyle.GameTitle;
        Body.Add(heading);
        VerticalStackLayout panel = new() { Spacing = 12 };
        // Index 0 to 2 becomes 2 to 4 players through SelectedIndex + 2, so index 1 starts a
        // three-player game.
        Picker count = new() { Title = L.SplendorEntry_Players, ItemsSource = new[] { L.SplendorEntry_Two, L.SplendorEntry_Three, L.SplendorEntry_Four }, SelectedIndex = 0, MinimumHeightRequest = 50 }; SemanticProperties.SetDescription(count, L.SplendorEntry_PlayersSpeech);
        panel.Add(count); panel.Add(GameStyle.Label(L.SplendorEntry_Intro, 17));
        MatchStartOptions start = new(Alsatix.Presentation.GameIds.Splendor); panel.Add(start);
        // Both online buttons stay disabled until OnAppearing confirms that the server supports
        // Splendor.
        _online = MatchStartOptions.StartButton("SplendorOnline", () => Open(OnlineGameNavigation.CreatePublic(OnlineSplendorRules.Version, count.SelectedIndex + 2, shareLink: true, countdownEnabled: true, timeControl: start.TimeControl))); _friends = GameStyle.Button(L.SplendorEntry_Friends, "SplendorFriends", () => Open(new PrivateTablePage(rulesVersion: OnlineSplendorRules.Version, playerCount: count.SelectedIndex + 2))); _online.IsEnabled = _friends.IsEnabled = false; panel.Add(_online); panel.Add(new TableStartNotice()); panel.Add(_friends); panel.Add(_availability);
        // A missing key hands null to the deserializer, which throws. That failure, malformed
        // JSON, a null result or a throw from Restore all land in the catch and show the
        // restore-failed text instead of opening a page.
        _resume = GameStyle.Button(L.SplendorEntry_Resume, "SplendorResume", ()=> { try { SplendorSavedState state=JsonSerializer.Deserialize<SplendorSavedState>(Preferences.Default.Get(SaveKey,(string?)null)!) ?? throw new JsonException(); SplendorGame.Restore(state); Open(new SplendorGamePage(state)); } catch { _availability.Text=L.SplendorEntry_RestoreFailed; } }); panel.Add(_resume);
        // When a save exists, declining the prompt returns with the save untouched. The new state
        // is written before the page opens, so resume can find it.
        panel.Add(GameStyle.Button(L.SplendorEntry_NewPractice, "SplendorNewPractice", async()=> { if(Preferences.Default.ContainsKey(SaveKey) && !await DisplayAlertAsync(L.SplendorEntry_NewTitle,L.SplendorEntry_Replace,L.SplendorEntry_Yes,L.SplendorEntry_No)) return; SplendorGame game=new(count.SelectedIndex+2); SplendorSavedState state=game.Save(); Preferences.Default.Set(SaveKey,JsonSerializer.Serialize(state)); Open(new SplendorGamePage(state)); })); panel.Add(GameStyle.Button(L.SplendorEntry_Rules, "SplendorRules", () => Open(new SplendorRulesPage())));
        Body.Add(GameStyle.Surface(panel));
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Cancelling the previous visit makes its pending check return without touching the UI.
        _visit?.Cancel();
        _visit?.Dispose();
        CancellationTokenSource visit = _visit = new();
        // Visibility is recomputed on every appearance because the save may have changed while the
        // page was hidden.
        _resume.IsVisible = Preferences.Default.ContainsKey(SaveKey);
        _online.IsEnabled = _friends.IsEnabled = false;
        await OnlineServices.Current.InitializeAsync();
        Uri? server = OnlineServices.Current.Server;
        // The checks use the local visit rather than _visit, so they test this visit's own token
        // even after a later appearance replaces the field.
        if (visit.IsCancellationRequested) return;
        if (server is null) { _availability.Text = L.SplendorEntry_NoServer; return; }
        try
        {
            GameCatalog catalog = await GameCatalogService.RefreshAsync(server, visit.Token);
            // The result is also dropped if the server changed during the refresh, so availability
            // always describes the current server.
            if (visit.IsCancellationRequested || server != OnlineServices.Current.Server) return;
            bool supported = catalog.Games.Any(c => c.GameId == Alsatix.Presentation.GameIds.Splendor && c.RulesVersion == OnlineSplendorRules.Version && c.Online);
            _online.IsEnabled = _friends.IsEnabled = supported; _availability.Text = supported ? L.SplendorEntry_Online : L.SplendorEntry_Unsupported;
        }
        catch (Exception) { if (!visit.IsCancellationRequested) _availability.Text = L.SplendorEntry_CheckFailed; }
    }
    /// <summary>
    /// This only cancels; the next OnAppearing disposes the source.
    /// </summary>
    protected override void OnDisappearing() { _visit?.Cancel(); base.OnDisappearing(); }
}
/// <summary>
/// Static page showing the rules heading, the rules text and a muted note.
/// </summary>
public sealed class SplendorRulesPage : ClubPage { public SplendorRulesPage() : base(L.SplendorEntry_Rules) { Body.Add(GameStyle.Title(L.SplendorEntry_RulesHeading,28));Body.Add(GameStyle.Label(L.Splendor_Rules));Body.Add(GameStyle.Label(L.SplendorEntry_RulesOrigin, 15, GameStyle.Muted)); } }
