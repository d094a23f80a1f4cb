/*
 * Shows one reward as a card and refreshes it from each reward view passed to Show. The
 * constructor fixes the size: compact cards use 40-unit art, 12 padding and reward chips, while
 * full cards use 56-unit art, 14 padding and a reward grid. Show localizes the view and treats the
 * reward as available when it is eligible and not yet claimed. Availability chooses between the
 * claim button and a status badge, and it also sets the border and screen-reader text. The claim
 * handler passes the id stored by the latest Show.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

internal sealed class RewardCard : ContentView
{
    readonly Label _title = GameStyle.Label(string.Empty, 17, null, true),
        _description = GameStyle.Label(string.Empty, 13, GameStyle.Muted, false);
    readonly Image _art;
    readonly ContentView _items = new();
    readonly Button _claim;
    readonly Border _card, _state;
    readonly Label _stateText;
    readonly bool _compact;
    GrowthReward? _lastReward;
    string _id = string.Empty;
    public RewardCard(string rewardId, Func<string, Task> claim, bool compact = false)
    {
        _compact = compact;
        _art = GrowthVisual.Art("reward_level.png", compact ? 40 : 56);
        var stack = new VerticalStackLayout { Spacing = 8 };
        var head = new Grid { ColumnSpacing = 10, ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(compact ? 40 : 56)), new ColumnDefinition(GridLength.Star)) };
        head.Add(_art);
        var title = new VerticalStackLayout { Spacing = 3, VerticalOptions = LayoutOptions.Center, Children = { _title, _description } };
        head.Add(title, 1, 0);
        stack.Add(head);
        stack.Add(_items);
        _state = GameStyle.Badge(string.Empty, GameStyle.Mint, GameStyle.Ink);
        _state.HorizontalOptions = LayoutOptions.Start;
        // The badge's label is kept so that Show can change the status text in place.
        _stateText = (Label)_state.Content;
        stack.Add(_state);
        _claim = GameStyle.Button(L.Rewards_Claim, "RewardClaim-" + rewardId.Replace(':', '-'), async () =>
            await claim(_id), false, true);
        stack.Add(_claim);
        CardButton.Prepare(_description); CardButton.Prepare(_state);
        _card = GrowthVisual.Card(stack, compact ? 12 : 14);
        Content = _card;
    }
    public void Show(GrowthRewardView view, bool eligible, GrowthCatalog catalog)
    {
        view = GrowthRewardText.Localize(view);
        _id = view.Id; _title.Text = view.Title;
        var available = view.Eligible && !view.Claimed;
        // The description appears only for rewards that are unavailable, unclaimed and have no
        // required level. A level-gated reward explains itself through its badge instead.
        var description = !available && !view.Claimed && view.RequiredLevel is null
            ? view.Description : string.Empty;
        _description.Text = description; _description.IsVisible = description.Length > 0;
        // Art switches between the gift image and the level image depending on whether a required
        // level is set.
        _art.Source = view.RequiredLevel is null ? "reward_gift.png" : "reward_level.png";
        // The item views are rebuilt only when the reward changes, and compact mode uses chips
        // where the full card uses a grid.
        if (!Equals(_lastReward, view.Reward)) { _lastReward = view.Reward; var items = _compact ? GrowthVisual.RewardChips(view.Reward, catalog) : GrowthVisual.RewardGrid(view.Reward, catalog); CardButton.Prepare(items); _items.Content = items; }
        _claim.IsVisible = available; _claim.IsEnabled = eligible && available;
        _state.IsVisible = !available; _stateText.Text = view.Claimed ? L.Rewards_Collected
            : view.RequiredLevel is { } level ? L.Rewards_UnlockLevel(level) : L.Rewards_NotEligible;
        _card.Stroke = new SolidColorBrush(available ? GameStyle.Gold : Colors.Transparent);
        if (available) _card.StrokeThickness = 2;
        else { _card.StrokeThickness = 1; GameStyle.BindBrush(_card, Border.StrokeProperty, GameStyle.Line); }
        _card.Opacity = view.Claimed ? 0.78 : 1;
        var reward = GrowthVisual.Speech(view.Reward, catalog);
        // An available reward is spoken as ready. Otherwise the badge text is spoken, followed by
        // the description with its trailing periods trimmed when there is one.
        var state = available ? L.Rewards_Ready : description.Length > 0 ? _stateText.Text + L.Common_ListSeparator + description.TrimEnd('.') : _stateText.Text;
        SemanticProperties.SetDescription(_title, L.Rewards_MissionSpeech(view.Title!, state, reward));
        SemanticProperties.SetDescription(_claim, L.Rewards_ActionSpeech(L.Rewards_Claim, view.Title!, reward));
        // The title is hidden from the accessible tree while the claim button shows, since that
        // button's description repeats the title and reward.
        AutomationProperties.SetIsInAccessibleTree(_title, !available);
    }
}
