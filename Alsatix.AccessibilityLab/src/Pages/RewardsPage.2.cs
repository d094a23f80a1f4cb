/*
 * Builds and refreshes a three-tab rewards screen for today's rewards, the week's and the level
 * rewards, reading everything from Model. Render sets a ready count on each tab and shows only the
 * selected section. It then fills that section alone, so the hidden sections keep whatever they
 * last showed until they are selected and rendered again. Rows come from template and show pairs:
 * each template builds a MissionRow or RewardCard bound to a claim handler, and each show method
 * refreshes it with the current view. The toggle handlers flip a page flag and call Render again,
 * and paying to finish the day's missions goes through ConfirmCompletionAsync.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// The reward surface: today's rewards, the week's and the level rewards as
/// tabs, with the ad reward among today's.
/// </summary>
public sealed partial class RewardsPage : GrowthPage
{
    /// <summary>
    /// Render compares Selected with RewardsSection values cast to int, while SetReady writes the
    /// counts to indexes 0, 1 and 2 for today, week and levels, so the tab order and the enum
    /// values have to line up.
    /// </summary>
    readonly GrowthTabs _tabs;
    readonly VerticalStackLayout _today;
    readonly VerticalStackLayout _week;
    readonly VerticalStackLayout _levels;

    readonly RewardCard _daily;
    readonly MissionRow _activity;

    readonly View _missionsHead;
    readonly Label _missionsSummary;
    readonly GrowthTrack _missionsTrack;
    readonly GrowthList<GrowthEventView> _missions;
    readonly AdRewardCard _ad;
    readonly Button _completeMissions;
    readonly Label _completionText;
    readonly View _completionCard;
    /// <summary>
    /// True from the moment the payment dialog opens until the payment call has finished, so a
    /// second tap cannot stack another dialog or payment on top.
    /// </summary>
    bool _confirmingCompletion;

    readonly Button _rulesToggle;
    readonly View _rules;
    /// <summary>
    /// Stays set across renders; RenderToday shows the rules only while the toggle itself is
    /// visible.
    /// </summary>
    bool _showRules;

    readonly View _trailHead;
    readonly View _goalsHead;
    readonly Label _trailSummary;
    readonly GrowthTrack _trailTrack;
    readonly GrowthList<GrowthEventView> _trail;
    readonly GrowthList<GrowthEventView> _goals;
    readonly View _weekEmpty;

    readonly LevelProgressCard _level;
    readonly HorizontalStackLayout _titles;
    readonly View _titlesScroll;
    /// <summary>
    /// The level the title chips were last built for. RenderTitles compares against it and skips
    /// the rebuild when the level is unchanged.
    /// </summary>
    int _titlesLevel;

    readonly Label _readyTitle;
    readonly Label _comingTitle;
    readonly GrowthList<GrowthRewardView> _ready;
    readonly GrowthList<GrowthRewardView> _coming;
    readonly GrowthList<GrowthRewardView> _claimed;
    readonly Button _claimedToggle;
    readonly Button _xpHelpToggle;
    readonly View _xpHelp;
    readonly View _levelsEmpty;
    /// <summary>
    /// Both flags live only on the page, are flipped by ToggleClaimed and ToggleXpHelp, and are
    /// read by RenderLevels.
    /// </summary>
    bool _showClaimed;
    bool _showXpHelp;

    public RewardsPage() : this(RewardsSection.Today) { }

    // One mission row of the day's list, claiming and following its link.
    View MissionTemplate(GrowthEventView view) =>
        new MissionRow(view.Id, ClaimMissionAsync, OpenMissionTarget);

    /// <summary>
    /// Every claim handler on this page, this one included, passes the id straight to
    /// Model.ClaimAsync; they differ only in which template hands them out.
    /// </summary>
    async Task ClaimMissionAsync(string id)
    {
        await Model.ClaimAsync(id);
    }

    /// <summary>
    /// The cast holds because the daily missions list builds its items with MissionTemplate; an
    /// item from any other template would throw here.
    /// </summary>
    void ShowMission(View item, GrowthEventView view)
    {
        ((MissionRow)item).Show(view, Model.CanAct, Model.Catalog);
    }

    // Opens where a mission row's link leads: the councils for their route,
    // the lobby for everything else.
    void OpenMissionTarget(string target)
    {
        // Only the Lounges section opens the councils; any other target, including an unknown one,
        // falls back to the lobby.
        Open(target == LabSection.Lounges ? new CouncilsPage(null) : new LobbyPage());
    }

    // Paying to finish the day's missions asks first. The answer only counts
    // if nothing changed while the dialog was open: same player, same server,
    // same offer.
    async Task ConfirmCompletionAsync()
    {
        // Returns silently on a second tap during the dialog, when the model cannot act, or when
        // there is no completion offer to pay for.
        if (_confirmingCompletion || !Model.CanAct || Model.MissionCompletion is not { } completion)
        {
            return;
        }

        // Player and server are captured before the dialog so they can be compared with what holds
        // after the user answers.
        _confirmingCompletion = true;
        var player = Model.Profile?.PlayerId;
        var server = OnlineServices.Current.Server;
        try
        {
            var pay = await DisplayAlertAsync(
                L.Rewards_CompleteTitle,
                L.Rewards_ConfirmCompletion(
                    GrowthVisual.WithDiamondSymbol(completion.Diamonds),
                    completion.IncompleteCount,
                    GrowthVisual.RewardText(completion.Reward, Model.Catalog)),
                L.Rewards_CompletePay,
                L.Common_Back);
            if (!pay)
            {
                return;
            }

            // The offer is compared using its type's equality, so any change to the offer while
            // the dialog was open drops the payment instead of charging for something the user did
            // not see.
            if (!Model.CanAct
                || player != Model.Profile?.PlayerId
                || server != OnlineServices.Current.Server
                || completion != Model.MissionCompletion)
            {
                return;
            }

            await Model.CompleteMissionsAsync(completion);
        }
        finally
        {
            // Runs on cancel, on a rejected recheck and if the payment throws, so the button is
            // never left locked out.
            _confirmingCompletion = false;
        }
    }

    protected override void Render()
    {
        var events = Model.Events;
        // The tab counts are refreshed on every render, even for tabs that are not shown.
        _tabs.SetReady(0, RewardSections.ReadyToday(Model.Snapshot, events));
        _tabs.SetReady(1, RewardSections.ReadyWeek(events));
        _tabs.SetReady(2, RewardSections.ReadyLevels(Model.LevelRewards).Count);

        _today.IsVisible = _tabs.Selected == (int)RewardsSection.Today;
        _week.IsVisible = _tabs.Selected == (int)RewardsSection.Week;
        _levels.IsVisible = _tabs.Selected == (int)RewardsSection.Levels;

        // Only the selected section is rebuilt, and any selection other than Today or Week renders
        // the levels.
        if (_today.IsVisible)
        {
            RenderToday(events);
        }
        else if (_week.IsVisible)
        {
            RenderWeek(events);
        }
        else
        {
            RenderLevels();
        }
    }

    void RenderToday(IReadOnlyList<GrowthEventView> events)
    {
        // The daily card hides whenever there is no snapshot and is refreshed only when one
        // exists.
        _daily.IsVisible = Model.Snapshot is not null;
        if (Model.Snapshot is { } snapshot)
        {
            _daily.Show(snapshot.DailyReward, Model.CanAct, Model.Catalog);
        }

        // The day's activity, then its missions with their progress.
        var activity = RewardSections.Activity(events);
        _activity.IsVisible = activity is not null;
        if (activity is not null)
        {
            _activity.Show(activity, Model.CanAct, Model.Catalog);
        }

        var missions = RewardSections.DailyMissions(events);
        _missionsHead.IsVisible = missions.Count > 0;
        // The guard also keeps the division below from running on zero missions. For example, 3 of
        // 5 claimed shows "3 of 5" and fills the track to 0.6.
        if (missions.Count > 0)
        {
            var done = missions.Count(m => m.Claimed);
            var progress = Model.Progress;
            // With progress known, the summary also names the local reset time; without it, only
            // the count is shown.
            _missionsSummary.Text = progress is not null
                ? L.Rewards_ProgressReset(
                    L.Rewards_Progress(GrowthVisual.Wrap(done), GrowthVisual.Wrap(missions.Count)),
                    progress.ResetsAt.ToLocalTime())
                : L.Rewards_Progress(GrowthVisual.Wrap(done), GrowthVisual.Wrap(missions.Count));
            _missionsTrack.Progress = (double)done / missions.Count;
        }
        // The list is updated even when empty, so rows from an earlier render are cleared.
        _missions.Update(missions);

        // Finishing the missions early costs diamonds; the brief says so when
        // the wallet falls short.
        _completionCard.IsVisible = Model.MissionCompletion is not null;
        if (Model.MissionCompletion is { } completion)
        {
            // With no wallet loaded, broke is false and the brief shows no shortfall.
            var broke = Model.Wallet is { } wallet && wallet.Diamonds < completion.Diamonds;
            _completionText.Text = L.Rewards_CompletionBrief(completion.IncompleteCount)
                + (broke ? L.Common_Sentence + L.Rewards_Insufficient : string.Empty);
            _completeMissions.Text = L.Rewards_CompleteButton(GrowthVisual.WithDiamondSymbol(completion.Diamonds));
            // The lifted comparison with a null wallet yields false, so the button stays disabled
            // until a wallet is known. For example, 40 diamonds against a cost of 50 disables it
            // and adds the shortfall sentence.
            _completeMissions.IsEnabled = Model.CanAct && Model.Wallet?.Diamonds >= completion.Diamonds;
            // A disabled button says nothing by itself, so its description
            // carries the brief and any shortfall.
            var speech = L.Rewards_CompleteSpeech(GrowthVisual.WithDiamondSymbol(completion.Diamonds))
                + L.Common_ListSeparator + L.Rewards_CompletionBrief(completion.IncompleteCount);
            // The shortfall is spoken only when the wallet is known to fall short, matching the
            // visible brief.
            SemanticProperties.SetDescription(
                _completeMissions,
                broke ? speech + L.Common_ListSeparator + L.Rewards_Insufficient : speech);
        }

        // The ad reward shows only while it is offered.
        _ad.IsVisible = Model.AdOffered;
        if (Model.AdOffered)
        {
            _ad.Show(Model);
        }

        // The explainer is offered only when there is something to explain.
        _rulesToggle.IsVisible = missions.Count > 0 || activity is not null;
        _rulesToggle.Text = _showRules ? L.Rewards_HideHowItCounts : L.Rewards_HowItCounts;
        // If missions and activity both vanish, the rules hide with the toggle, but _showRules
        // stays set and they return along with them.
        _rules.IsVisible = _showRules && _rulesToggle.IsVisible;
    }

    void RenderWeek(IReadOnlyList<GrowthEventView> events)
    {
        var trail = RewardSections.Trail(events);
        var goals = RewardSections.WeeklyGoals(events);

        _trailHead.IsVisible = trail.Count > 0;
        if (trail.Count > 0)
        {
            // The count guard keeps trail[0] and the division safe. The whole trail's end time is
            // taken from its first entry.
            var done = trail.Count(m => m.Claimed);
            _trailSummary.Text = L.Rewards_ProgressEnds(
                L.Rewards_Progress(GrowthVisual.Wrap(done), GrowthVisual.Wrap(trail.Count)),
                trail[0].EndsAt.ToLocalTime());
            _trailTrack.Progress = (double)done / trail.Count;
        }

        _trail.Update(trail);
        _goalsHead.IsVisible = goals.Count > 0;
        _goals.Update(goals);
        // The empty message appears only when HasData holds and both lists are empty.
        _weekEmpty.IsVisible = Model.HasData && trail.Count == 0 && goals.Count == 0;
    }

    void RenderLevels()
    {
        _level.Update(Model.Progress, Model.XpBoost);

        RenderTitles();

        var ready = RewardSections.ReadyLevels(Model.LevelRewards);
        var coming = RewardSections.ComingLevels(Model.LevelRewards);
        var claimed = RewardSections.ClaimedLevels(Model.LevelRewards);

        _readyTitle.IsVisible = ready.Count > 0;
        _ready.Update(ready);
        _comingTitle.IsVisible = coming.Count > 0;
        _coming.Update(coming);

        _claimedToggle.IsVisible = claimed.Count > 0;
        _claimedToggle.Text = _showClaimed
            ? L.Rewards_HideClaimed
            : L.Rewards_ClaimedCount(claimed.Count);
        _claimed.IsVisible = _showClaimed;
        // While collapsed, the claimed list is handed an empty collection, so none of its cards
        // are kept filled.
        _claimed.Update(_showClaimed ? claimed : []);

        _xpHelpToggle.Text = _showXpHelp ? L.Rewards_HideXpHelp : L.Rewards_XpHelpTitle;
        _xpHelp.IsVisible = _showXpHelp;
        // Only an empty reward list shows the level empty state. Ready and coming titles hide on
        // their own counts.
        _levelsEmpty.IsVisible = Model.HasData && Model.LevelRewards.Count == 0;
    }

    // The career titles as a roadmap: earned reads as earned, the next one is
    // named, and the rest are still to come — the same order they arrive in.
    void RenderTitles()
    {
        // With no progress the level becomes -1, which differs from the initial 0 and from any
        // real level, so the chips are cleared and the row hidden.
        var level = Model.Progress?.Level ?? -1;
        _titlesScroll.IsVisible = level > 0;
        // Unchanged levels keep the existing chips, so re-renders from toggles or claims do not
        // rebuild the row.
        if (level == _titlesLevel)
        {
            return;
        }

        _titlesLevel = level;
        _titles.Clear();
        if (level <= 0)
        {
            return;
        }

        var next = LevelMilestones.Next(level);
        foreach (var milestone in LevelMilestones.All)
        {
            // With the player at level 12, a milestone at level 10 is earned, with full opacity
            // and a gold stroke. The one LevelMilestones.Next returns gets 0.8 and teal, and any
            // later one 0.4 with no stroke.
            var earned = level >= milestone.Level;
            var isNext = milestone == next;

            var icon = GrowthVisual.Icon(Symbols.Level, size: 38);
            icon.HorizontalOptions = LayoutOptions.Center;
            icon.Opacity = earned ? 1d : isNext ? 0.8d : 0.4d;

            var levelText = GameStyle.Label(
                L.Profile_Header_Level(milestone.Level.ToString(UiText.Culture)),
                size: 13,
                colour: GameStyle.Muted);
            var name = GameStyle.Label(GrowthProgressText.Title(milestone), size: 15, bold: true);
            var status = GameStyle.Label(
                earned ? L.Rewards_TitleEarned : isNext ? L.Rewards_TitleNext : L.Rewards_TitleLater,
                size: 13,
                colour: earned || isNext ? GameStyle.Teal : GameStyle.Muted,
                bold: earned || isNext);

            foreach (var label in new[] { levelText, name, status })
            {
                label.HorizontalTextAlignment = TextAlignment.Center;
            }

            // One readout to the title rather than three: the level and the
            // name leave the tree, and the status speaks for all of them.
            AutomationProperties.SetIsInAccessibleTree(levelText, false);
            // Hiding these two labels from the accessible tree leaves the status as the chip's
            // only readout. Its description carries the level, the title and the status text
            // computed just above.
            AutomationProperties.SetIsInAccessibleTree(name, false);

            SemanticProperties.SetDescription(
                status,
                L.Rewards_TitleSpeech(milestone.Level, GrowthProgressText.Title(milestone), status.Text));

            var stack = new VerticalStackLayout
            {
                Spacing = 2,
                Children = { icon, levelText, name, status },
            };

            var chip = GameStyle.Surface(stack, padding: 10);
            // A fixed width keeps every chip the same size inside the horizontal row, whatever the
            // title's length.
            chip.WidthRequest = 124;
            chip.StrokeShape = new RoundRectangle { CornerRadius = 16 };
            if (earned || isNext)
            {
                chip.Stroke = new SolidColorBrush(earned ? GameStyle.Gold : GameStyle.Teal);
                chip.StrokeThickness = 2;
            }

            _titles.Add(chip);
        }
    }

    async Task ClaimDailyAsync(string id)
    {
        await Model.ClaimAsync(id);
    }

    async Task ClaimActivityAsync(string id)
    {
        await Model.ClaimAsync(id);
    }

    /// <summary>
    /// This handler wraps the confirmation for a callback with no return value; the guard inside
    /// ConfirmCompletionAsync still stops overlapping taps.
    /// </summary>
    async void CompleteMissions()
    {
        await ConfirmCompletionAsync();
    }

    async Task WatchAdAsync()
    {
        await Model.WatchAdAsync();
    }

    void ToggleRules()
    {
        _showRules = !_showRules;
        // Render rebuilds the whole selected section, not just the rules panel.
        Render();
    }

    View TrailTemplate(GrowthEventView view) =>
        new MissionRow(view.Id, ClaimTrailAsync, OpenMissionTarget);

    async Task ClaimTrailAsync(string id)
    {
        await Model.ClaimAsync(id);
    }

    void ShowTrail(View item, GrowthEventView view)
    {
        ((MissionRow)item).Show(view, Model.CanAct, Model.Catalog);
    }

    View GoalTemplate(GrowthEventView view) =>
        new MissionRow(view.Id, ClaimGoalAsync, OpenMissionTarget);

    async Task ClaimGoalAsync(string id)
    {
        await Model.ClaimAsync(id);
    }

    void ShowGoal(View item, GrowthEventView view)
    {
        ((MissionRow)item).Show(view, Model.CanAct, Model.Catalog);
    }

    void OpenLeaderboard()
    {
        Open(new LeaderboardPage());
    }

    void OpenRocketMoments()
    {
        Open(new RocketMomentsPageView());
    }

    void OpenStore()
    {
        Open(new StorePage(ContentRoutes.ActivitiesStore));
    }

    /// <summary>
    /// Ready cards pass false as RewardCard's third argument; coming and claimed cards pass true.
    /// </summary>
    View ReadyTemplate(GrowthRewardView view) =>
        new RewardCard(view.Id, ClaimReadyAsync, false);

    async Task ClaimReadyAsync(string id)
    {
        await Model.ClaimAsync(id);
    }

    void ShowReady(View item, GrowthRewardView view)
    {
        ((RewardCard)item).Show(view, Model.CanAct, Model.Catalog);
    }

    View ComingTemplate(GrowthRewardView view) =>
        new RewardCard(view.Id, ClaimComingAsync, true);

    async Task ClaimComingAsync(string id)
    {
        await Model.ClaimAsync(id);
    }

    void ShowComing(View item, GrowthRewardView view)
    {
        ((RewardCard)item).Show(view, Model.CanAct, Model.Catalog);
    }

    void ToggleClaimed()
    {
        _showClaimed = !_showClaimed;
        // Opening the list makes RenderLevels hand it the real claimed rewards and switches the
        // toggle to its hide wording.
        Render();
    }

    View ClaimedTemplate(GrowthRewardView view) =>
        new RewardCard(view.Id, ClaimFromClaimedAsync, true);

    async Task ClaimFromClaimedAsync(string id)
    {
        await Model.ClaimAsync(id);
    }

    void ShowClaimed(View item, GrowthRewardView view)
    {
        ((RewardCard)item).Show(view, Model.CanAct, Model.Catalog);
    }

    void ToggleXpHelp()
    {
        _showXpHelp = !_showXpHelp;
        // The XP help only changes visibility and the toggle's text; its content is not rebuilt.
        Render();
    }

    // Heading and eyebrow as separate labels, so the heading takes the row's
    // remaining width and its wording wraps inside it rather than pushing
    // whatever follows it sideways.
    static View Heading(string heading, Label eyebrow, GrowthTrack track)
    {
        // The star column takes the remaining width and the auto column sizes to the eyebrow, so a
        // long heading wraps instead of squeezing the eyebrow.
        var row = new Grid
        {
            ColumnSpacing = 10,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
            },
        };
        row.Add(GameStyle.SectionTitle(heading, 20));
        // The eyebrow sits on the row's bottom edge, next to the last line of a heading that has
        // wrapped.
        eyebrow.VerticalTextAlignment = TextAlignment.End;
        row.Add(eyebrow, column: 1);

        return new VerticalStackLayout
        {
            Spacing = 6,
            Margin = new Thickness(2, 6, 2, 0),
            Children = { row, track },
        };
    }

    sealed class AdRewardCard : ContentView
    {
        /// <summary>
        /// Both labels start empty and are filled by Show; each hides whenever its text is empty.
        /// </summary>
        readonly Label _summary = GameStyle.Label(L.Common_Empty, 13, GameStyle.Muted);
        readonly Label _message = GameStyle.Label(L.Common_Empty, 13, GameStyle.Muted);
        readonly Button _watch;

        public AdRewardCard(Func<Task> watch)
        {
            var column = new VerticalStackLayout
            {
                Spacing = 8,
            };

            // Icon beside the title and the status; the message and the
            // button stack below.
            var heading = new Grid
            {
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(52)),
                    new ColumnDefinition(GridLength.Star),
                },
            };
            heading.Add(GrowthVisual.Icon(Symbols.Ad, size: 52));
            var title = GameStyle.Label(L.Rewards_AdTitle(GrowthAmountText.AdReward), size: 17, bold: true);
            heading.Add(
                new VerticalStackLayout
                {
                    Spacing = 3,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { title, _summary },
                },
                column: 1);
            // One answer to speech rather than each label walked on its own.
            CardButton.GroupForSpeech(heading);

            column.Add(heading);
            column.Add(_message);

            // The button starts with empty text, and Show sets its wording, enabled state and
            // spoken description.
            _watch = GameStyle.Button(
                L.Common_Empty,
                Symbols.Check,
                async () => await watch(),
                filled: true);
            column.Add(_watch);

            Content = GrowthVisual.Charm(column, 14);
        }

        public void Show(GrowthViewModel model)
        {
            _summary.Text = model.AdSummary;
            // The visibility is checked against the assigned text, so an empty summary takes no
            // space in the heading.
            _summary.IsVisible = _summary.Text.Length > 0;

            _message.Text = model.AdMessage;
            _message.IsVisible = _message.Text.Length > 0;

            _watch.Text = model.IsWatchingAd ? L.Rewards_AdPlaying : L.Rewards_AdWatch;
            // The enabled state comes only from CanWatchAd; the playing wording changes the text
            // but does not disable the button by itself.
            _watch.IsEnabled = model.CanWatchAd;
            var title = L.Rewards_AdTitle(GrowthAmountText.AdReward);
            // Playing speaks only the playing state. Otherwise the title is spoken with the
            // summary when there is one, or alone.
            SemanticProperties.SetDescription(
                _watch,
                model.IsWatchingAd ? L.Rewards_AdPlaying
                    : model.AdSummary.Length > 0 ? L.Rewards_AdSpeech(title, model.AdSummary)
                        : title);
        }
    }
}
