/*
 * Builds the 99 entry screen, where the player picker's index plus two sets the table size for
 * every start path, so two to four players. One local practice game is stored as JSON in
 * Preferences under a single key: new practice writes it and resume reads it back. The online and
 * friend buttons start disabled, and are enabled only after each appearance finds the server's
 * catalog listing 99 with a supported rules version. A per-visit cancellation source lets a later
 * appearance or a disappearance discard an older check's result.
 */
using System.Text.Json;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.NinetyNine;
using GameIds = Alsatix.Presentation.GameIds;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Start, restore, and resume practice, online, and friend 99 tables.</summary>
public sealed class NinetyNineEntryPage : ClubPage
{
	/// <summary>
	/// Preferences key for the one saved practice game. Starting a new practice overwrites it, and
	/// its presence decides whether Resume is shown.
	/// </summary>
	internal const string SaveKey = "ninety-nine.local.v1";
	private readonly Label _availability = GameStyle.Label(L.NinetyNineEntry_Checking, 15, GameStyle.Muted);
	private readonly Button _online;
	private readonly Button _friends;
	private readonly Button _resume;
	/// <summary>
	/// Token source for the current visit. It is replaced on each appearance so that results of an
	/// earlier catalog check are ignored.
	/// </summary>
	private CancellationTokenSource? _visit;

	public NinetyNineEntryPage() : base(L.Games_NinetyNine)
	{
		GameStyle.BindGameBackground(this, GameIds.NinetyNine);
		Image hero = new() { Source = GameStyle.GameArt(GameIds.NinetyNine), HeightRequest = 150, Aspect = Aspect.AspectFit };
		AutomationProperties.SetIsInAccessibleTree(hero, false);
		Body.Add(hero);
		Label title = GameStyle.Title(L.NinetyNineEntry_Heading, 30); title.TextColor = GameStyle.GameTitle; Body.Add(title);
		VerticalStackLayout settings = new() { Spacing = 12 };
		Picker count = new() { Title = L.NinetyNineEntry_Players, ItemsSource = new[] { L.NinetyNineEntry_Two, L.NinetyNineEntry_Three, L.NinetyNineEntry_Four }, SelectedIndex = 0, MinimumHeightRequest = 50 };
		SemanticProperties.SetDescription(count, L.NinetyNineEntry_PlayersSpeech);
		settings.Add(count); settings.Add(GameStyle.Label(L.NinetyNineEntry_Intro, 17));
		MatchStartOptions start = new(GameIds.NinetyNine);
		settings.Add(start);
		_online = MatchStartOptions.StartButton("NinetyNine.Online", () => Open(OnlineGameNavigation.Create(OnlineNinetyNineRules.Current, count.SelectedIndex + 2, true, true, start.TimeControl)));
		// Both online buttons stay disabled until OnAppearing confirms that the server supports
		// the game.
		_friends = GameStyle.Button(L.NinetyNineEntry_Friends, "NinetyNine.Friends", () => Open(new PrivateTablePage(playerCount: count.SelectedIndex + 2, rulesVersion: OnlineNinetyNineRules.Current, managementFocus: false))); _online.IsEnabled = _friends.IsEnabled = false;
		settings.Add(_online); settings.Add(new TableStartNotice()); settings.Add(_friends); settings.Add(_availability);
		_resume = GameStyle.Button(L.NinetyNineEntry_Resume, "NinetyNine.Resume", () => Resume()); settings.Add(_resume);
		settings.Add(GameStyle.Button(L.NinetyNineEntry_NewPractice, "NinetyNine.NewPractice", async () =>
		{
			// Asks for confirmation only when a save already exists. Declining keeps the old save
			// and opens nothing.
			if (Preferences.Default.ContainsKey(SaveKey) && !await DisplayAlertAsync(L.NinetyNineEntry_NewTitle, L.NinetyNineEntry_Replace, L.NinetyNineEntry_Yes, L.NinetyNineEntry_No)) return;
			// Picker index 0, 1 or 2 becomes 2, 3 or 4 players. The fresh game is saved before the
			// page opens, so it can be resumed at once.
			NinetyNineSavedState state = new NinetyNineGame(count.SelectedIndex + 2).Save();
			Preferences.Default.Set(SaveKey, JsonSerializer.Serialize(state));
			Open(new NinetyNineGamePage(state));
		}));
		settings.Add(GameStyle.Button(L.NinetyNineEntry_Rules, "NinetyNine.Rules", () => Open(new NinetyNineRulesPage())));
		Body.Add(GameStyle.Surface(settings));
	}

	private void Resume()
	{
		try
		{
			// With no saved key, Deserialize receives null and throws, and a null result is turned
			// into a throw. Either case reaches the catch.
			NinetyNineSavedState state = JsonSerializer.Deserialize<NinetyNineSavedState>(Preferences.Default.Get<string?>(SaveKey, null)) ?? throw new JsonException();
			// Restore runs first, so a state that makes it throw shows the failure text instead of
			// opening the game page.
			NinetyNineGame.Restore(state); Open(new NinetyNineGamePage(state));
		}
		catch { _availability.Text = L.NinetyNineEntry_RestoreFailed; }
	}
	protected override async void OnAppearing()
	{
		// The local copy keeps this visit's token for later checks, even after a newer appearance
		// replaces _visit.
		base.OnAppearing(); _visit?.Cancel(); _visit?.Dispose(); CancellationTokenSource visit = _visit = new();
		_resume.IsVisible = Preferences.Default.ContainsKey(SaveKey); _online.IsEnabled = _friends.IsEnabled = false;
		await OnlineServices.Current.InitializeAsync();
		Uri? server = OnlineServices.Current.Server;
		if (visit.IsCancellationRequested) return;
		if (server is null) { _availability.Text = L.NinetyNineEntry_NoServer; return; }
		try
		{
			GameCatalog catalog = await GameCatalogService.RefreshAsync(server, visit.Token);
			// Drops the result if the visit ended or the configured server changed while the
			// refresh ran.
			if (visit.IsCancellationRequested || server != OnlineServices.Current.Server) return;
			// One catalog entry must match the game id, a supported rules version and the online
			// flag together.
			bool supported = catalog.Games.Any(c => c.GameId == GameIds.NinetyNine && OnlineNinetyNineRules.Supports(c.RulesVersion) && c.Online);
			_online.IsEnabled = _friends.IsEnabled = supported; _availability.Text = supported ? L.NinetyNineEntry_Online : L.NinetyNineEntry_Unsupported;
		}
		catch (Exception) { if (!visit.IsCancellationRequested) _availability.Text = L.NinetyNineEntry_CheckFailed; }
	}
	/// <summary>
	/// Only cancels here; the source is disposed when the next appearance replaces it.
	/// </summary>
	protected override void OnDisappearing() { _visit?.Cancel(); base.OnDisappearing(); }
}

/// <summary>Rules.</summary>
public sealed class NinetyNineRulesPage : ClubPage
{
	/// <summary>
	/// Static page showing the heading, the localized rules text and a muted closing note.
	/// </summary>
	public NinetyNineRulesPage() : base(L.NinetyNineEntry_Rules)
	{
		Body.Add(GameStyle.Title(L.NinetyNineEntry_RulesHeading, 28));
		Body.Add(GameStyle.Label(L.NinetyNine_Rules, 18));
		Body.Add(GameStyle.Label(L.NinetyNineEntry_RulesOrigin, 15, GameStyle.Muted));
	}
}
