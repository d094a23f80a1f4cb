/*
 * Builds a three-tab rewards screen (today, week, levels) and keeps it in step with the shared
 * Model by redrawing from scratch on every Render call. Render refreshes the ready badges of all
 * three tabs, shows only the selected section and fills only that one. The Toggle methods flip a
 * bool field and call Render again, so those flags are the only view state kept between passes.
 * Paying diamonds for unfinished missions goes through RefreshAsync, which shows a confirmation
 * and re-checks account, server and offer before paying. The level title strip is rebuilt only
 * when the level changes, and the nested AdRewardCard draws the ad offer from the model.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Daily and weekly game goals, periodic progress, and rewards.</summary>
public sealed partial class RewardsPage : GrowthPage
{
	private readonly GrowthTabs _tabs;
	private readonly VerticalStackLayout _today = new();
	private readonly VerticalStackLayout _week = new();
	private readonly VerticalStackLayout _levels = new();

	/// <summary>
	/// The row, list and toggle fields below are built once and only have their contents and
	/// visibility changed by the Render methods.
	/// </summary>
	private readonly RewardCard _daily;
	private readonly MissionRow _activity;
	private readonly View _missionsHead;
	private readonly Label _missionsSummary;
	private readonly GrowthTrack _missionsTrack = new();
	private readonly GrowthList<GrowthEventView> _missions;
	private readonly AdRewardCard _ad;
	private readonly Button _completeMissions;
	private readonly Label _completionText;
	private readonly View _completionCard;
	/// <summary>
	/// Set while the pay-for-missions dialog is open, so a second tap cannot open another dialog or
	/// pay twice.
	/// </summary>
	private bool _confirmingCompletion;
	private readonly Button _rulesToggle;
	private readonly View _rules;
	private bool _showRules;

	private readonly View _trailHead;
	private readonly View _goalsHead;
	private readonly Label _trailSummary;
	private readonly GrowthTrack _trailTrack = new();
	private readonly GrowthList<GrowthEventView> _trail;
	private readonly GrowthList<GrowthEventView> _goals;
	private readonly View _weekEmpty;

	private readonly LevelProgressCard _level = new();
	private readonly HorizontalStackLayout _titles = new() { Spacing = 10 };
	private readonly View _titlesScroll;
	/// <summary>
	/// The level the title strip was last built for. Starting at -2 means it differs from both -1
	/// (no progress yet) and any real level, so the first RenderTitles always runs.
	/// </summary>
	private int _titlesLevel = -2;
	private readonly Label _readyTitle;
	private readonly Label _comingTitle;
	private readonly GrowthList<GrowthRewardView> _ready;
	private readonly GrowthList<GrowthRewardView> _coming;
	private readonly GrowthList<GrowthRewardView> _claimed;
	private readonly Button _claimedToggle;
	private readonly Button _xpHelpToggle;
	private readonly View _xpHelp;
	private readonly View _levelsEmpty;
	private bool _showClaimed;
	private bool _showXpHelp;

	public RewardsPage() : this(RewardsSection.Today) { }

	public RewardsPage(RewardsSection section) : base(L.Rewards_Title)
	{
		_tabs = new GrowthTabs("Rewards", (int)section, L.Rewards_Today, L.Rewards_Week, L.Rewards_Levels);
		_tabs.Changed += Render;
		Body.Add(_tabs);
		Body.Add(_today);
		Body.Add(_week);
		Body.Add(_levels);
		_today.Spacing = _week.Spacing = _levels.Spacing = 12;

		_daily = new RewardCard("daily", ClaimRewardAsync);
		_activity = new MissionRow("activity", ClaimMissionAsync, Open);
		_missionsSummary = GameStyle.Label(string.Empty, 13, GameStyle.Muted);
		_missionsHead = Tracked(L.Rewards_DailyMissions, _missionsSummary, _missionsTrack);
		_missions = new GrowthList<GrowthEventView>(item => item.Id, MissionRow, RenderMission) { Spacing = 10 };
		_completionText = GameStyle.Label(string.Empty, 15);
		_completeMissions = GameStyle.Button(L.Rewards_CompleteMissions, "RewardsCompleteMissions", CompleteMissions, false, true);
		_completionCard = GrowthVisual.Card(new VerticalStackLayout
		{
			Spacing = 8,
			Children = { GameStyle.SectionTitle(L.Rewards_CompleteHeading, 20), _completionText, _completeMissions }
		}, 14);
		_ad = new AdRewardCard(WatchAdAsync);
		_rulesToggle = GameStyle.Button(L.Rewards_HowItCounts, "RewardsRules", ToggleRules, true);
		_rules = GrowthVisual.Card(GameStyle.Label(L.Rewards_Details, 15), 14);
		foreach (var view in new View[] { _daily, _activity, _missionsHead, _missions, _completionCard, _ad, _rulesToggle, _rules, RewardSoundToggle() })
			_today.Add(view);

		_trailSummary = GameStyle.Label(string.Empty, 13, GameStyle.Muted);
		_trailHead = Tracked(L.Rewards_Trail, _trailSummary, _trailTrack);
		_trail = new GrowthList<GrowthEventView>(item => item.Id, Row, RenderRow) { Spacing = 10 };
		_goalsHead = GameStyle.SectionTitle(L.Rewards_WeeklyGoals, 20);
		_goals = new GrowthList<GrowthEventView>(item => item.Id, GoalRow, RenderGoal) { Spacing = 10 };
		_weekEmpty = GrowthVisual.EmptyState(L.Rewards_WeekEmpty);
		foreach (var view in new View[] { _trailHead, _trail, _goalsHead, _goals, _weekEmpty,
			GameStyle.Button(L.Rewards_Ranking, "RewardsRanking", ShowLeaderboard, true),
			GameStyle.Button(L.Rewards_RocketMoments, "RewardsRocketMoments", ShowMoments, true) })
			_week.Add(view);

		_titlesScroll = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = _titles };
		_readyTitle = GameStyle.SectionTitle(L.Rewards_Ready, 20);
		_ready = new GrowthList<GrowthRewardView>(item => item.Id, Row, Render) { Spacing = 10 };
		_comingTitle = GameStyle.SectionTitle(L.Rewards_Coming, 20);
		_coming = new GrowthList<GrowthRewardView>(item => item.Id, XpCard, RenderXpCard) { Spacing = 10 };
		_claimedToggle = GameStyle.Button(string.Empty, "RewardsClaimed", ToggleClaimed, true);
		_claimed = new GrowthList<GrowthRewardView>(item => item.Id, Claimed, RenderClaimed) { Spacing = 10 };
		_xpHelpToggle = GameStyle.Button(L.Rewards_XpHelpTitle, "RewardsXpHelp", ToggleXpHelp, true);
		_xpHelp = GrowthVisual.Card(new VerticalStackLayout
		{
			Spacing = 8,
			Children = { GameStyle.Label(L.Rewards_XpHelp, 15), GameStyle.Button(L.Rewards_XpCards, "RewardsXpCards", ShowStore, true) }
		}, 14);
		_levelsEmpty = GrowthVisual.EmptyState(L.Rewards_LevelsEmpty);
		foreach (var view in new View[] { _level, _titlesScroll, _readyTitle, _ready, _comingTitle, _coming, _claimedToggle, _claimed,
			_xpHelpToggle, _xpHelp, _levelsEmpty })
			_levels.Add(view);
	}

	/// <summary>
	/// Stacks a two-column header over a progress track: the title takes the star column and the
	/// summary sits in the auto column at the right, aligned to the bottom so its text lines up
	/// with the title.
	/// </summary>
	private static View Tracked(string title, Label summary, GrowthTrack track)
	{
		var header = new Grid { ColumnSpacing = 10 };
		header.ColumnDefinitions.Add(new(GridLength.Star));
		header.ColumnDefinitions.Add(new(GridLength.Auto));
		header.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(title, 20)));
		summary.VerticalTextAlignment = TextAlignment.End;
		header.Add(GameStyle.SeenOnly(summary), 1);

		return new VerticalStackLayout
		{
			Spacing = 6,
			Margin = new(2, 6, 2, 0),
			Children = { header, track }
		};
	}

	/// <summary>
	/// The council id opens CouncilsPage; any other destination falls back to LobbyPage.
	/// </summary>
	private void Open(string destination) => Open(destination == LabSection.Lounges ? new CouncilsPage(null) : new LobbyPage());

	/// <summary>
	/// Pays diamonds to finish the open missions. Does nothing while Model.CanAct is false, while a
	/// dialog is already open, or when no completion offer exists.
	/// </summary>
	private async Task RefreshAsync()
	{
		if (!Model.CanAct || _confirmingCompletion)
			return;
		var expected = Model.MissionCompletion;
		if (expected is null)
			return;

		_confirmingCompletion = true;
		// Player and server are captured before the dialog so the check after it can tell whether
		// either changed while it was open.
		var profile = Model.Profile?.PlayerId;
		var server = OnlineServices.Current.Server;
		try
		{
			if (!await DisplayAlertAsync(L.Rewards_CompleteTitle,
				L.Rewards_ConfirmCompletion(GrowthVisual.Amount(GrowthCatalog.Diamonds, expected.Diamonds), expected.IncompleteCount,
					GrowthVisual.Speech(expected.Reward, Model.Catalog)), L.Rewards_CompletePay, L.Common_Back))
				return;
			// The buyer may switch accounts or servers while this confirmation
			// is open. Complete only the state that was actually confirmed.
			if (!Model.CanAct || profile != Model.Profile?.PlayerId || server != OnlineServices.Current.Server ||
				expected != Model.MissionCompletion)
				return;
			// Pays for the captured offer, not whatever Model.MissionCompletion holds by now.
			await Model.CompleteMissionsAsync(expected);
		}
		finally
		{
			// Cleared on every exit path, including Back and a failed completion, so the button
			// works again afterwards.
			_confirmingCompletion = false;
		}
	}

	protected override void Render()
	{
		var all = Model.Events;
		// Ready counts are set for all three tabs on every pass, so hidden tabs still show current
		// badges, but only the selected section's contents are rebuilt below.
		_tabs.SetReady(0, RewardSections.ReadyToday(Model.Snapshot, all));
		_tabs.SetReady(1, RewardSections.ReadyWeek(all));
		_tabs.SetReady(2, RewardSections.ReadyLevels(Model.LevelRewards).Count);
		_today.IsVisible = _tabs.Selected == 0;
		_week.IsVisible = _tabs.Selected == 1;
		_levels.IsVisible = _tabs.Selected == 2;
		if (_today.IsVisible)
			RenderToday(all);
		else if (_week.IsVisible)
			RenderWeek(all);
		else
			RenderLevels();
	}

	private void RenderToday(IReadOnlyList<GrowthEventView> all)
	{
		// With no snapshot the daily card is hidden and keeps whatever it last showed.
		_daily.IsVisible = Model.Snapshot is not null;
		if (Model.Snapshot is { } daily)
			_daily.Show(daily.DailyReward, Model.CanAct, Model.Catalog);
		var activity = RewardSections.Activity(all);
		_activity.IsVisible = activity is not null;
		if (activity is not null)
			_activity.Show(activity, Model.CanAct, Model.Catalog);

		var missions = RewardSections.DailyMissions(all);
		_missionsHead.IsVisible = missions.Count > 0;
		if (missions.Count > 0)
		{
			var done = missions.Count(m => m.Claimed);
			// With progress loaded the summary adds the reset time, converted to local time;
			// otherwise it shows only the done/total count.
			_missionsSummary.Text = Model.Progress is { } progress
				? L.Rewards_ProgressReset(L.Rewards_Progress(GrowthVisual.FormatWhole(done), GrowthVisual.FormatWhole(missions.Count)),
					progress.ResetsAt.ToLocalTime())
				: L.Rewards_Progress(GrowthVisual.FormatWhole(done), GrowthVisual.FormatWhole(missions.Count));
			// The cast avoids integer division: 3 claimed of 5 gives 0.6, where 3 / 5 would give
			// 0.
			_missionsTrack.Progress = (double)done / missions.Count;
		}
		_missions.Sync(missions);
		_completionCard.IsVisible = Model.MissionCompletion is not null;
		if (Model.MissionCompletion is { } completion)
		{
			// With no wallet loaded this is false, so no shortfall note is shown. Example: 40
			// diamonds against a cost of 50 makes it true and appends the insufficient text.
			var unaffordable = Model.Wallet is { } wallet && wallet.Diamonds < completion.Diamonds;
			_completionText.Text = L.Rewards_CompletionBrief(completion.IncompleteCount) +
				(unaffordable ? " " + L.Rewards_Insufficient : string.Empty);
			_completeMissions.Text = L.Rewards_CompleteButton(GrowthVisual.Amount(GrowthCatalog.Diamonds, completion.Diamonds));
			// The lifted comparison with a null wallet is false, so the button stays disabled
			// until the wallet loads, even though no shortfall note is shown.
			_completeMissions.IsEnabled = Model.CanAct &&
				Model.Wallet?.Diamonds >= completion.Diamonds;
			// The spoken description repeats the cost and the count of unfinished missions, and
			// adds the shortfall when diamonds are short, so screen reader users hear what sighted
			// users see.
			var speech = L.Rewards_CompleteSpeech(GrowthVisual.Amount(GrowthCatalog.Diamonds, completion.Diamonds)) +
				L.Common_ListSeparator + L.Rewards_CompletionBrief(completion.IncompleteCount);
			SemanticProperties.SetDescription(_completeMissions, unaffordable
				? speech + L.Common_ListSeparator + L.Rewards_Insufficient : speech);
		}
		_ad.IsVisible = Model.AdOffered;
		if (Model.AdOffered)
			_ad.Show(Model);
		_rulesToggle.IsVisible = missions.Count > 0 || activity is not null;
		_rulesToggle.Text = _showRules ? L.Rewards_HideHowItCounts : L.Rewards_HowItCounts;
		// Rules show only while their toggle is visible, so a leftover _showRules stays hidden
		// once no missions or activity remain.
		_rules.IsVisible = _showRules && _rulesToggle.IsVisible;
	}

	private void RenderWeek(IReadOnlyList<GrowthEventView> all)
	{
		var trail = RewardSections.Trail(all);
		var goals = RewardSections.WeeklyGoals(all);
		_trailHead.IsVisible = trail.Count > 0;
		if (trail.Count > 0)
		{
			var done = trail.Count(t => t.Claimed);
			// The first trail entry's end time stands for the whole trail. Indexing is safe
			// because this runs only when the trail is not empty.
			_trailSummary.Text = L.Rewards_ProgressEnds(L.Rewards_Progress(GrowthVisual.FormatWhole(done), GrowthVisual.FormatWhole(trail.Count)),
				trail[0].EndsAt.ToLocalTime());
			_trailTrack.Progress = (double)done / trail.Count;
		}
		_trail.Sync(trail);
		_goalsHead.IsVisible = goals.Count > 0;
		_goals.Sync(goals);
		// Requiring HasData keeps the empty message hidden until data has loaded.
		_weekEmpty.IsVisible = Model.HasData && trail.Count == 0 && goals.Count == 0;
	}

	private void RenderLevels()
	{
		_level.Update(Model.Progress, Model.XpBoost);
		RenderTitles();
		var ready = RewardSections.ReadyLevels(Model.LevelRewards);
		var coming = RewardSections.ComingLevels(Model.LevelRewards);
		var claimed = RewardSections.ClaimedLevels(Model.LevelRewards);
		_readyTitle.IsVisible = ready.Count > 0;
		_ready.Sync(ready);
		_comingTitle.IsVisible = coming.Count > 0;
		_coming.Sync(coming);
		_claimedToggle.IsVisible = claimed.Count > 0;
		// When collapsed, the toggle shows how many rewards were claimed; when expanded, it offers
		// to hide them.
		_claimedToggle.Text = _showClaimed ? L.Rewards_HideClaimed : L.Rewards_ClaimedCount(claimed.Count);
		_claimed.IsVisible = _showClaimed;
		// An empty list is passed while collapsed, so no claimed rows are built until the user
		// expands them.
		_claimed.Sync(_showClaimed ? claimed : []);
		_xpHelpToggle.Text = _showXpHelp ? L.Rewards_HideXpHelp : L.Rewards_XpHelpTitle;
		_xpHelp.IsVisible = _showXpHelp;
		// As with the week tab, the empty note waits for HasData so it does not flash before
		// loading.
		_levelsEmpty.IsVisible = Model.HasData && Model.LevelRewards.Count == 0;
	}

	private void RenderTitles()
	{
		// A missing profile progress maps to -1, which hides the strip and, once cached, skips
		// rebuilding until a level arrives.
		var level = Model.Progress?.Level ?? -1;
		_titlesScroll.IsVisible = level > 0;
		if (level == _titlesLevel)
			return;
		_titlesLevel = level;
		_titles.Clear();
		// The strip is cleared before this return, so dropping back to no level leaves it empty.
		if (level <= 0)
			return;
		var next = LevelMilestones.Next(level);
		foreach (var milestone in LevelMilestones.All)
		{
			// A milestone counts as earned once the level reaches it; the milestone equal to
			// LevelMilestones.Next(level) is emphasised as the next one.
			var earned = level >= milestone.Level;
			var emphasised = milestone == next;
			var glyph = GrowthVisual.Art(AlsatixAssets.Growth.LevelIcon, 38);
			glyph.HorizontalOptions = LayoutOptions.Center;
			// Full opacity for earned, 0.8 for the next milestone, 0.4 for later ones.
			glyph.Opacity = earned ? 1.0 : emphasised ? 0.8 : 0.4;
			var levelLabel = GameStyle.Label(L.Profile_Header_Level(milestone.Level.ToString(UiText.Culture)),
				13, GameStyle.Muted);
			var title = GameStyle.Label(GrowthProgressText.Title(milestone), 15, bold: true);
			var state = GameStyle.Label(earned ? L.Rewards_TitleEarned :
				emphasised ? L.Rewards_TitleNext : L.Rewards_TitleLater,
				13, earned || emphasised ? GameStyle.Teal : GameStyle.Muted, earned || emphasised);
			foreach (var label in new[] { levelLabel, title, state })
				label.HorizontalTextAlignment = TextAlignment.Center;
			// The return value of SeenOnly is discarded; it is applied to each label only for its
			// effect.
			foreach (var label in new[] { levelLabel, title, state })
				_ = GameStyle.SeenOnly(label);
			var content = new VerticalStackLayout
			{
				Spacing = 2,
				Children = { glyph, levelLabel, title, state }
			};
			var card = GameStyle.Surface(content, padding: 10);
			card.WidthRequest = 124;
			card.StrokeShape = new RoundRectangle { CornerRadius = 16 };
			// Earned cards get a gold border and the next milestone a teal one; later cards keep
			// the default surface border.
			if (earned || emphasised)
			{
				card.Stroke = new SolidColorBrush(earned ? GameStyle.Gold : GameStyle.Teal);
				card.StrokeThickness = 2;
			}
			_titles.Add(card);
		}
	}

	/// <summary>
	/// Missions and level rewards are both claimed through Model.ClaimAsync by id.
	/// </summary>
	private async Task ClaimMissionAsync(string id) => await Model.ClaimAsync(id);
	private async Task ClaimRewardAsync(string id) => await Model.ClaimAsync(id);
	/// <summary>
	/// These row factories create a row from the item's id only; the matching Render method fills
	/// it later. The cast there assumes the view came from the paired factory.
	/// </summary>
	private View MissionRow(GrowthEventView id) => new MissionRow(id.Id, ClaimMissionAsync, Open);
	private void RenderMission(View view, GrowthEventView item) => ((MissionRow)view).Show(item, Model.CanAct, Model.Catalog);
	private async void CompleteMissions() => await RefreshAsync();
	private async Task WatchAdAsync() => await Model.WatchAdAsync();
	/// <summary>
	/// Flipping the flag redraws the whole page so the toggle text and rules visibility stay in
	/// step.
	/// </summary>
	private void ToggleRules()
	{
		_showRules = !_showRules;
		Render();
	}
	private View Row(GrowthEventView id) => new MissionRow(id.Id, ClaimMissionAsync, Open);
	private void RenderRow(View view, GrowthEventView item) => ((MissionRow)view).Show(item, Model.CanAct, Model.Catalog);
	private View GoalRow(GrowthEventView id) => new MissionRow(id.Id, ClaimMissionAsync, Open);
	private void RenderGoal(View view, GrowthEventView item) => ((MissionRow)view).Show(item, Model.CanAct, Model.Catalog);
	private void ShowLeaderboard() => Open(new LeaderboardPage());
	private void ShowMoments() => Open(new RocketMomentsPageView());
	private void ShowStore() => Open(new StorePage(GrowthCategories.XpCards));
	private View Row(GrowthRewardView id) => new RewardCard(id.Id, ClaimRewardAsync, false);
	private void Render(View view, GrowthRewardView item) => ((RewardCard)view).Show(item, Model.CanAct, Model.Catalog);
	private View Claimed(GrowthRewardView id) => new RewardCard(id.Id, ClaimRewardAsync, true);
	private void RenderClaimed(View view, GrowthRewardView item) => ((RewardCard)view).Show(item, Model.CanAct, Model.Catalog);
	private void ToggleClaimed()
	{
		_showClaimed = !_showClaimed;
		Render();
	}
	private View XpCard(GrowthRewardView id) => new RewardCard(id.Id, ClaimRewardAsync, true);
	private void RenderXpCard(View view, GrowthRewardView item) => ((RewardCard)view).Show(item, Model.CanAct, Model.Catalog);
	private void ToggleXpHelp()
	{
		_showXpHelp = !_showXpHelp;
		Render();
	}

	/// <summary>
	/// Shows the rewarded ad offer with a mute switch and a watch button, and is redrawn from the
	/// model by Show.
	/// </summary>
	private sealed class AdRewardCard : ContentView
	{
		private readonly Button _watch;
		private readonly Switch _mute;
		private readonly Label _summary = GameStyle.Label(string.Empty, 13, GameStyle.Muted);
		private readonly Label _message = GameStyle.SeenOnly(GameStyle.Label(string.Empty, 13, GameStyle.Muted));

		public AdRewardCard(Func<Task> watch)
		{
			var content = new VerticalStackLayout { Spacing = 8 };
			var header = new Grid { ColumnSpacing = 10 };
			header.ColumnDefinitions.Add(new(new GridLength(52)));
			header.ColumnDefinitions.Add(new(GridLength.Star));
			header.Add(GrowthVisual.Art(AlsatixAssets.Growth.AdIcon, 52));
			var text = new VerticalStackLayout
			{
				Spacing = 3,
				VerticalOptions = LayoutOptions.Center,
				Children = { GameStyle.Label(L.Rewards_AdTitle(GrowthAmountText.AdReward), 17, bold: true), _summary }
			};
			header.Add(text, 1);
			CardButton.Prepare(header);
			content.Add(header);
			content.Add(_message);

			_mute = new Switch
			{
				IsToggled = AdAudioSettings.Preference.Muted,
				AutomationId = WelcomePage.AdMuteAutomationId,
				VerticalOptions = LayoutOptions.Center
			};
			SemanticProperties.SetDescription(_mute, L.Ads_Mute);
			// A change is written to the preference right away, not held until the ad starts.
			_mute.Toggled += (_, e) => AdAudioSettings.Preference.Muted = e.Value;
			var muteText = new VerticalStackLayout
			{
				Spacing = 3,
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					GameStyle.Label(L.Ads_Mute, 15),
					GameStyle.Label(L.Ads_MuteDescription, 13, GameStyle.Muted)
				}
			};
			CardButton.Prepare(muteText);
			var muteRow = new Grid { ColumnSpacing = 8 };
			muteRow.ColumnDefinitions.Add(new(GridLength.Star));
			muteRow.ColumnDefinitions.Add(new(GridLength.Auto));
			muteRow.Add(muteText);
			muteRow.Add(_mute, 1);
			content.Add(muteRow);

			// The button starts with no text; Show sets its text and enabled state on every pass.
			_watch = GameStyle.Button(string.Empty, "RewardsAdWatch", async () => await watch(), true);
			content.Add(_watch);
			Content = GrowthVisual.Card(content, 14);
		}

		public void Show(GrowthViewModel model)
		{
			// Reading the preference again lets the switch reflect changes made elsewhere; muting
			// is locked while an ad plays.
			_mute.IsToggled = AdAudioSettings.Preference.Muted;
			_mute.IsEnabled = !model.IsWatchingAd;
			_summary.Text = model.AdSummary;
			_summary.IsVisible = _summary.Text.Length > 0;
			_message.Text = model.AdMessage;
			_message.IsVisible = _message.Text.Length > 0;
			_watch.Text = model.IsWatchingAd ? L.Rewards_AdPlaying : L.Rewards_AdWatch;
			_watch.IsEnabled = model.CanWatchAd;
			// The title is still spoken when nothing adds to it.
			var title = L.Rewards_AdTitle(GrowthAmountText.AdReward);
			// Trim removes the leftover newline when one part is empty: an empty summary and a
			// message "x" gives "x", and two empty parts give an empty detail, so only the title
			// is spoken.
			var detail = string.Join(Environment.NewLine,
				new[] { model.AdSummary, model.AdMessage }).Trim();
			SemanticProperties.SetDescription(_watch, model.IsWatchingAd ? L.Rewards_AdPlaying :
				detail.Length > 0 ? L.Rewards_AdSpeech(title, detail) : title);
		}
	}
}
