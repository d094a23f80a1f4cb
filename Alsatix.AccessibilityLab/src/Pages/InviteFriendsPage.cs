/*
 * Builds the invite-friends screen. The constructor creates every view once, in the order they
 * appear on screen. Render then sets visibility, text, enabled state and screen-reader
 * descriptions from Model.Invites and two local flags, _showRules and _sharing. The share, send
 * and rules handlers change that state and call Render again, so the screen follows it. Friend
 * rows are keyed by player id: NewFriendRow builds a FriendRow tied to that id for claiming, and
 * UpdateFriendRow refills it with the current required match count and whether the player can act.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class InviteFriendsPage : GrowthPage
{
    private readonly Button _share;
    private readonly Button _rulesToggle;
    private readonly Button _sendCode;
    private readonly Label _code = GameStyle.Label(string.Empty, 17, bold: true);
    private readonly Label _month = GameStyle.Label(string.Empty, 13, GameStyle.Muted);
    private readonly Label _reward = GameStyle.Label(string.Empty, 15, GameStyle.Muted);
    private readonly Label _rulesText = GameStyle.Label(string.Empty, 15, GameStyle.Muted);
    private readonly View _rules;
    private readonly View _enterCard;
    private readonly View _friendsTitle;
    private readonly View _empty;
    private readonly Entry _entry;
    private readonly GrowthList<InviteFriendView> _friends;
    private bool _showRules;
    private bool _sharing;
    public InviteFriendsPage() : base(L.Invite_Title)
    {
        Model.IncludeInvites = true;
        Body.Add(GrowthVisual.Header(L.Invite_Title, null, "InviteFriends"));
        _share = GameStyle.Button(L.Invite_Share, "InviteShare", async () => await ShareAsync());
        foreach (var label in new[] { _reward, _code, _month }) label.HorizontalTextAlignment = TextAlignment.Center;
        // The reward text is kept out of the screen-reader tree because Render folds it into the
        // share button's description, so it would otherwise be read twice.
        AutomationProperties.SetIsInAccessibleTree(_reward, false);
        _code.AutomationId = "InviteCode";
        Body.Add(GrowthVisual.Card(new VerticalStackLayout
        {
            Spacing = 10,
            Children = { _reward, _share, _code, _month }
        }));
        var enter = new VerticalStackLayout { Spacing = 8 };
        var enterLabel = GameStyle.SeenOnly(GameStyle.SectionTitle(L.Invite_EnterTitle));
        _entry = new Entry
        {
            Placeholder = L.Invite_EnterPlaceholder,
            AutomationId = "InviteEntry",
            Keyboard = Keyboard.Numeric,
            MaxLength = 20,
            MinimumHeightRequest = 50,
            FlowDirection = FlowDirection.LeftToRight
        };
        // The entry repeats the section title as its own description, so focusing it announces its
        // purpose.
        SemanticProperties.SetDescription(_entry, L.Invite_EnterTitle);
        _entry.TextChanged += Updates;
        // Pressing return follows the same gate as the send button (signed in, no accept in
        // flight, non-blank text). The lambda reads _sendCode only when it fires, so assigning it
        // on the next line is enough.
        _entry.Completed += async (_, _) => { if (_sendCode.IsEnabled) await SendAsync(); };
        _sendCode = GameStyle.Button(L.Invite_EnterSend, "InviteSend", async () => await SendAsync(), true, false, false);
        enter.Add(enterLabel);
        enter.Add(_entry);
        enter.Add(_sendCode);
        _enterCard = GrowthVisual.Card(enter);
        Body.Add(_enterCard);
        _friendsTitle = GameStyle.SectionTitle(L.Invite_Friends);
        AutomationProperties.SetIsInAccessibleTree(_friendsTitle, false);
        Body.Add(_friendsTitle);
        // Rows are identified by the player id in 32-digit "N" form. NewFriendRow creates a row
        // and UpdateFriendRow fills it.
        _friends = new(row => row.PlayerId.ToString("N"), NewFriendRow, UpdateFriendRow)
        {
            Spacing = 10
        };
        Body.Add(_friends);
        _empty = GrowthVisual.EmptyState(L.Invite_Empty);
        Body.Add(_empty);
        // The label starts empty because Render sets it from _showRules; each tap flips the flag
        // and re-renders.
        _rulesToggle = GameStyle.Button(string.Empty, "InviteRules", () =>
        {
            _showRules = !_showRules;
            Render();
        }, true, false, false);
        Body.Add(_rulesToggle);
        _rules = GrowthVisual.Card(_rulesText);
        Body.Add(_rules);
        Body.Add(RewardSoundToggle());
        ScreenReaderFocus.FocusIntent(_share);
    }

    protected override void Render()
    {
        var data = Model.Invites;
        // Sharing needs loaded data with a positive code and no share already running. Null data
        // or Code 0 disables the button.
        _share.IsEnabled = data is { Code: > 0 } && !_sharing;
        // Before invite data loads, the default reward is shown.
        var reward = GrowthVisual.Speech(data?.Reward ?? InviteRules.Reward);
        _reward.Text = L.Invite_Subtitle(reward);
        SemanticProperties.SetDescription(_share, L.Accessibility_Detail(L.Invite_Share, _reward.Text));
        _code.IsVisible = data is { Code: > 0 };
        if (data is { Code: > 0 })
        {
            _code.Text = L.Invite_YourCode(PublicPlayerNumber.Format(data.Code));
            // The visible text uses the formatted number, while the spoken description uses the
            // spoken form of the same code.
            SemanticProperties.SetDescription(_code, L.Invite_YourCode(PublicPlayerNumber.Spoken(data.Code)));
        }
        _month.IsVisible = data is not null;
        _month.Text = data is null ? string.Empty : L.Invite_Month(data.RewardedThisMonth, data.MonthlyLimit);
        _enterCard.IsVisible = data?.CanEnterCode == true;
        // This must stay the same rule as Updates, which reapplies it on every keystroke without a
        // full Render.
        _sendCode.IsEnabled = Model.IsAuthenticated && !Model.IsAcceptingInvite && !string.IsNullOrWhiteSpace(_entry.Text);
        _entry.IsEnabled = !Model.IsAcceptingInvite;
        // OrderBy is stable, so friends in the same group keep their order. For example, [Claimed
        // A, Ready B, InProgress C, Ready D] becomes B, D, C, A.
        var friends = (data?.Friends ?? []).OrderBy(friend => friend.State switch
        {
            InviteStates.Ready => 0,
            InviteStates.Playing => 1,
            _ => 2
        }).ToArray();
        _friendsTitle.IsVisible = friends.Length > 0;
        _friends.Sync(friends);
        // The empty message appears only once data has loaded, not while Invites is still null.
        _empty.IsVisible = data is not null && friends.Length == 0;
        _rulesToggle.Text = _showRules ? L.Invite_HideRules : L.Invite_Rules;
        // Falls back to 3 matches and a monthly limit of 20 when there is no data.
        _rulesText.Text = L.Invite_RulesText(data?.MatchesRequired ?? 3, data?.MonthlyLimit ?? 20);
        _rules.IsVisible = _showRules;
    }

    private async Task ShareAsync()
    {
        // Guards against a second tap while a share is running; Render also disables the button.
        if (_sharing) return;
        var data = Model.Invites;
        // Code and link are read once, before the await, so the share uses the values from the
        // moment of the tap.
        if (data is not { Code: > 0 }) return;
        _sharing = true;
        Render();
        try
        {
            await AppShare.ShareInviteAsync(data.Code, data.Link);
        }
        finally
        {
            // Runs even if sharing throws, so the button is never left disabled.
            _sharing = false;
            Render();
        }
    }

    private void Updates(object? _, TextChangedEventArgs __) => _sendCode.IsEnabled = Model.IsAuthenticated
        && !Model.IsAcceptingInvite && !string.IsNullOrWhiteSpace(_entry.Text);

    /// <summary>
    /// Each row gets a callback that claims by its own player id.
    /// </summary>
    private View NewFriendRow(InviteFriendView friend) => new FriendRow(friend.PlayerId, id => Model.ClaimInviteAsync(id));

    private void UpdateFriendRow(View view, InviteFriendView friend)
    {
        ((FriendRow)view).Set(friend, Model.Invites?.MatchesRequired ?? 3, Model.CanAct);
    }

    private async Task SendAsync()
    {
        var first = _entry.Text ?? string.Empty;
        // On failure the typed code stays in place so the player can correct it, and the screen
        // re-renders to show the model's new state.
        if (!await Model.AcceptInviteCodeAsync(first)) { Render(); return; }
        InviteAttribution.Clear();
        // Clearing the text raises TextChanged, so Updates disables the send button again.
        _entry.Text = string.Empty;
        Render();
    }

    /// <summary>
    /// One card per friend; the player id is fixed at creation and later Set calls only change what
    /// is displayed.
    /// </summary>
    private sealed class FriendRow : ContentView
    {
        private readonly Border _card;
        private readonly Button _claim;
        private readonly Guid _friend;
        private readonly Image _avatar = new() { WidthRequest = 48, HeightRequest = 48, Aspect = Aspect.AspectFit };
        private readonly Label _name = GameStyle.Label(string.Empty, 17, bold: true);
        private readonly Label _state = GameStyle.Label(string.Empty, 13, GameStyle.Muted);
        private readonly GrowthTrack _track = new(true, 10);
        public FriendRow(Guid friend, Func<Guid, Task> claim)
        {
            _friend = friend;
            var grid = new Grid { ColumnSpacing = 10 };
            grid.ColumnDefinitions.Add(new(48));
            grid.ColumnDefinitions.Add(new(GridLength.Star));
            grid.Add(_avatar);
            grid.Add(new VerticalStackLayout { Spacing = 3, VerticalOptions = LayoutOptions.Center, Children = { _name, _state, _track } }, 1, 0);
            AutomationProperties.SetIsInAccessibleTree(_avatar, false);
            AutomationProperties.SetIsInAccessibleTree(_state, false);
            // The claim action uses the id stored in the constructor, not the friend passed to
            // later Set calls.
            _claim = GameStyle.Button(L.Rewards_Claim, "InviteClaim_" + friend.ToString("N"), async () => await claim(_friend));
            _card = GrowthVisual.Card(new VerticalStackLayout { Spacing = 10, Children = { grid, _claim } });
            Content = _card;
        }

        public void Set(InviteFriendView friend, int required, bool canAct)
        {
            var ready = friend.State == InviteStates.Ready;
            var state = InviteText.State(friend, required);
            _avatar.Source = GrowthVisual.AvatarArt(friend.AvatarId);
            _name.Text = friend.DisplayName;
            _state.Text = state;
            _track.IsVisible = friend.State == InviteStates.Playing;
            // Match progress as a fraction; 2 of 3 matches gives about 0.667. A required count of
            // zero or less gives 0 instead of dividing by zero.
            _track.Progress = required <= 0 ? 0 : (double)friend.Matches / required;
            _claim.IsVisible = ready;
            // A ready row still shows its claim button when the player cannot act, but the button
            // is disabled.
            _claim.IsEnabled = ready && canAct;
            var reward = GrowthVisual.Speech(InviteRules.Reward);
            SemanticProperties.SetDescription(_claim, L.Invite_ClaimSpeech(friend.DisplayName, reward));
            SemanticProperties.SetDescription(_name, L.Accessibility_Detail(friend.DisplayName, state));
            // When ready, the name leaves the accessible tree because the claim button's
            // description already speaks the name and reward.
            AutomationProperties.SetIsInAccessibleTree(_name, !ready);
            // Ready rows get a gold 2-point border.
            _card.Stroke = new SolidColorBrush(ready ? GameStyle.Gold : Colors.Transparent);
            if (ready) _card.StrokeThickness = 2;
            else
            {
                _card.StrokeThickness = 1;
                // Non-ready rows go back to a 1-point border bound to the theme's line brush,
                // replacing the transparent brush set above.
                GameStyle.BindBrush(_card, Border.StrokeProperty, GameStyle.Line);
            }
            // Claimed, expiring and expired invites are dimmed to 0.78 opacity; all other states
            // stay fully opaque.
            _card.Opacity = friend.State is InviteStates.Collected or InviteStates.DeviceRefused or InviteStates.Expired ? 0.78 : 1;
        }
    }
}
