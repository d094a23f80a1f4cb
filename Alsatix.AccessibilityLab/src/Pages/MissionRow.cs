/*
 * Shows one mission as a card and refreshes it from each event view passed to Show. The
 * constructor builds the layout once: a title row with reward chips or a collected badge, a hint
 * line, a progress row with a play button, and a claim button. Show localizes the view and works
 * out whether the mission is claimed, ready to claim, or finished but waiting on an earlier stage.
 * It then sets visibility, border and screen-reader text to match. The button handlers read the id
 * and destination stored by the most recent Show call.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

internal sealed class MissionRow : ContentView
{
    readonly Label _title = GameStyle.Label(string.Empty, 17, null, true), _detail = GameStyle.Label(string.Empty, 13, GameStyle.Muted, false),
        _count = GameStyle.Label(string.Empty, 13, GameStyle.Muted, true);
    readonly GrowthTrack _track = new(false, 10);
    readonly Grid _progress;
    readonly Button _claim, _go;
    readonly ContentView _reward = new() { VerticalOptions = LayoutOptions.Center };
    readonly Border _card, _done;
    readonly Action<string> _open;
    GrowthReward? _lastReward;
    string _id = string.Empty;
    string? _destination;
    public MissionRow(string id, Func<string, Task> claim, Action<string> open)
    {
        // Colons in the id become dashes in the automation ids built below.
        _open = open; var safe = id.Replace(':', '-');
        _done = GameStyle.Badge(L.Rewards_Collected, GameStyle.Mint, GameStyle.Ink);
        _done.VerticalOptions = LayoutOptions.Center;
        var head = new Grid { ColumnSpacing = 8, ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)) };
        _title.VerticalOptions = LayoutOptions.Center; head.Add(_title);
        head.Add(_reward, 1, 0);
        // The reward chips and the collected badge share the same cell, and Show makes only one of
        // them visible.
        head.Add(_done, 1, 0);
        _progress = new Grid { ColumnSpacing = 8, ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto)) };
        _track.VerticalOptions = _count.VerticalOptions = LayoutOptions.Center;
        _progress.Add(_track);
        _progress.Add(_count, 1, 0);
        // The destination is read when the button is clicked, so the button follows whatever the
        // latest Show stored.
        _go = GameStyle.Button(L.Rewards_Play, "MissionGo-" + safe, () => { if (_destination is not null) _open(_destination); }, true);
        _go.FontSize = 13; _go.Padding = new Thickness(12, 6); _go.MinimumHeightRequest = 48;
        _progress.Add(_go, 2, 0);
        _claim = GameStyle.Button(L.Rewards_Claim, "MissionClaim-" + safe, async () => await claim(_id), false, true);
        CardButton.Prepare(_detail); CardButton.Prepare(_count); CardButton.Prepare(_done);
        _card = GrowthVisual.Card(new VerticalStackLayout { Spacing = 8, Children = { head, _detail, _progress,
            _claim } }, 14);
        Content = _card;
    }
    public void Show(GrowthEventView e, bool eligible, GrowthCatalog catalog)
    {
        e = GrowthRewardText.Localize(e);
        _id = e.Id; _destination = e.Destination; _title.Text = e.Title;
        // The chips are rebuilt only when the reward no longer equals the last one shown, so
        // repeated refreshes keep the existing views.
        if (!Equals(_lastReward, e.Reward)) { _lastReward = e.Reward; var art = GrowthVisual.RewardChips(e.Reward, catalog); CardButton.Prepare(art); _reward.Content = art; }
        // An activity mission marked claimed counts as unclaimed again while progress is below
        // target, so its progress shows once more. A mission that is not ready and not claimed but
        // has reached a nonzero target (for example 10 of 10) is flagged next and gets the
        // previous-stage hint.
        bool claimed = e.Claimed && !(RewardSections.IsActivity(e) && e.Progress < e.Target), unlocked = e.Eligible && !claimed,
            next = !unlocked && !claimed && e.Target > 0 && e.Progress >= e.Target;
        var hint = claimed ? string.Empty : next ? L.Rewards_PreviousStage : RewardSections.Hint(e);
        _detail.Text = hint; _detail.IsVisible = hint.Length > 0;
        _progress.IsVisible = !claimed;
        // A target of 3 with progress 3 fills the track to 1.0. A target of 0 gives 0 and avoids
        // dividing by zero.
        _count.Text = L.Rewards_Progress(GrowthVisual.FormatWhole(e.Progress), GrowthVisual.FormatWhole(e.Target)); _track.Progress = e.Target > 0 ? (double)e.Progress / e.Target : 0;
        _reward.IsVisible = !claimed; _done.IsVisible = claimed;
        _claim.IsVisible = unlocked; _claim.IsEnabled = eligible && unlocked;
        _claim.Text = RewardSections.IsActivity(e) ? L.Rewards_ClaimBundle(GrowthVisual.Speech(e.Reward, catalog)) : L.Rewards_Claim;
        _go.IsVisible = _destination is not null && !unlocked && !claimed && !next; _go.IsEnabled = eligible;
        _go.Text = _destination == LabSection.Lounges ? L.Rewards_Lounges : L.Rewards_Play;
        _card.Stroke = new SolidColorBrush(unlocked ? GameStyle.Gold : Colors.Transparent);
        if (unlocked) _card.StrokeThickness = 2;
        else { _card.StrokeThickness = 1; GameStyle.BindBrush(_card, Border.StrokeProperty, GameStyle.Line); }
        _card.Opacity = claimed ? 0.78 : 1;
        var reward = GrowthVisual.Speech(e.Reward, catalog);
        // Trailing periods are trimmed from the hint before it is joined to the title for speech.
        var state = hint.Length > 0 ? e.Title + L.Common_ListSeparator + hint.TrimEnd('.') : e.Title;
        var speech = L.Rewards_MissionSpeech(state, claimed ? L.Rewards_Collected : unlocked ? L.Rewards_Ready : _count.Text!, reward);
        SemanticProperties.SetDescription(_title, speech);
        SemanticProperties.SetDescription(_claim, L.Rewards_ActionSpeech(_claim.Text!, state, reward));
        SemanticProperties.SetDescription(_go, L.Rewards_GoSpeech(_go.Text!, speech));
        // The title is spoken only when neither button is visible, because both buttons'
        // descriptions already carry the mission state.
        AutomationProperties.SetIsInAccessibleTree(_title, !_claim.IsVisible && !_go.IsVisible);
    }
}
