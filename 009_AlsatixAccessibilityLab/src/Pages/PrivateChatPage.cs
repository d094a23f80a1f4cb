using Microsoft.Maui.Accessibility;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class PrivateChatPage : SocialPage
{
    private PrivateChatViewModel Model => (PrivateChatViewModel)ViewModel;
    private readonly VerticalStackLayout _messages;
    private readonly ScrollView _scroll;
    private readonly Dictionary<long, Row> _rows = [];
    private readonly VerticalStackLayout _giftPanel;
    private readonly Picker _quantity;
    private CouncilGift[] _catalog = [];
    private readonly Editor _input;
    private readonly Label _state;
    private readonly Label _name;
    private readonly Image _avatar;
    private readonly Button _older;
    private readonly Button _send;
    private readonly Button _giftButton;
    private readonly Button _call;
    private readonly Button _newMessages;
    private readonly PrivateMediaComposer _media;
    private readonly VerticalStackLayout _tools;
    private readonly Grid _replyBar;
    private readonly Label _replyText;
    private bool _visible;
    private bool _rendering;
    private bool _initial = true;
    private bool _nearBottom = true;
    private long _latest;

    private Task StartCallAsync() => Model.CanAct && Model.IsFriend && PrivateCallSession.Current is { } session
        ? session.StartAsync(Model.PeerId)
        : Task.CompletedTask;

    private async Task OpenActionsAsync()
    {
        var action = await DisplayActionSheetAsync(L.Chat_Conversation, L.Common_Back, null, [L.Chat_Profile, L.Chat_InviteGame, L.Chat_SendGift]);
        if (action == L.Chat_Profile && Model.Peer is { } profile) Open(new PublicPlayerPage(profile));
        if (action == L.Chat_InviteGame && Model.Peer is { } friend) Open(new PrivateTablePage(null, new AccountProfile(friend.PlayerId, friend.UserName, friend.Name)));
        if (action == L.Chat_SendGift)
        {
            _tools.IsVisible = true;
            await GiftAsync();
        }
    }

    protected override void OnAppearing()
    {
        _visible = true;
        base.OnAppearing();
        _media.Enter();
        if (Services.OnlineServices.Current.Player is { } player)
            NotificationActivity.A(this, player.PlayerId, NotificationSource.PrivateMessage, Model.PeerId);
        CallScreenPrompt.A(this);
    }

    protected override void OnDisappearing()
    {
        _visible = false;
        _media.Leave();
        NotificationActivity.A(this);
        base.OnDisappearing();
    }

    protected override void RenderSnapshot(SocialSnapshot snapshot) => Render();

    protected override void ClearSnapshot()
    {
        foreach (var row in _rows.Values) row.Actions.Dispose();
        _rows.Clear();
        _messages.Clear();
        _messages.Add(_older);
        _initial = true;
        _latest = 0;
        _input.IsEnabled = false;
    }

    private void Render(Row row, PrivateMessage message)
    {
        var voice = message.Attachment?.Kind == PrivateAttachmentKind.Voice;
        var playing = voice && message.Attachment!.Id == _media.PlayingAttachmentId;
        var icon = voice ? playing ? "stop_icon.png" : "play_icon.png" : null;
        if ((row.Text.ImageSource as FileImageSource)?.File != icon)
            row.Text.ImageSource = icon;
        var sender = message.Sender == Model.ActorId ? L.Common_You : Model.Peer?.Name ?? "";
        var description = L.Chat_MessageSpeech(sender, row.Text.Text, row.Time.Text);
        if (playing)
            description = string.Concat(description, L.Common_ListSeparator, L.ChatMedia_StopPlayback);
        SemanticProperties.SetDescription(row.Text, description);
    }

    private PrivateMessage? Find(long id) => Model.Messages.FirstOrDefault(message => message.Sequence == id);

    private PersonActionItem[] MessageActions()
    {
        return PersonActionPlan.PrivateMessage(Model.CanAct && Model.IsFriend && Model.PendingCommunity is null);
    }

    private bool RunAction(long id, PersonAction action)
    {
        if (Find(id) is null || !MessageActions().Any(item => item.Action == action))
            return false;

        switch (action)
        {
            case PersonAction.Reply: Reply(id); break;
            case PersonAction.Copy: _ = CopyAsync(id); break;
            case PersonAction.React: _ = ReactAsync(id); break;
            default: return false;
        }

        return true;
    }

    private void Reply(long id)
    {
        if (Find(id) is { } message)
        {
            Model.ReplyTo(message);
            _input.Focus();
        }
    }

	private async Task CopyAsync(long id)
	{
		if (Find(id) is { } message)
		{
			await global::Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(PrivateChatText.Body(message));
			SemanticScreenReader.Default.Announce(L.Chat_Copied);
		}
	}

	private async Task OpenMessageActionsAsync(long id)
	{
        var message = Find(id);
		if (message?.Attachment is { } attachment)
		{
            if (attachment.Kind != PrivateAttachmentKind.Voice) _tools.IsVisible = true;
			await _media.OpenAsync(attachment);
			return;
		}

		var items = MessageActions();

		var action = await DisplayActionSheetAsync(L.Chat_MessageActions, L.Common_Back, null, [.. items.Select(item => item.Label)]);

		var item = items.FirstOrDefault(item => item.Label == action);

		if (item is not null)
			RunAction(id, item.Action);

	}

	private async Task ReactAsync(long id)
	{
        var raw = PrivateReactions.Emojis;
        var catalog = raw.Select(emoji => emoji + " " + PrivateChatText.Reaction(emoji)).ToArray();
        var choices = catalog.Append(L.Chat_RemoveReaction).ToArray();
        var selected = await DisplayActionSheetAsync(L.Chat_React, L.Common_Back, null, choices);
		var choice = Array.IndexOf(catalog, selected);
        if (selected == L.Chat_RemoveReaction || choice >= 0)
			await Model.ReactAsync(id, choice < 0 ? "" : PrivateReactions.Emojis[choice]);
	}

    private Task ShowReactionsAsync(long id) => DisplayAlertAsync(L.Chat_Reactions,
        string.Join(Punctuation.SpaceBullet, (Find(id)?.Reactions ?? []).Select(ReactionLine)),
        L.Common_Ok);

    private async Task ScrollToMessageAsync(long id)
    {
        if (await Model.FindMessageAsync(id) is null || !_rows.TryGetValue(id, out var row)) return;
        await _scroll.ScrollToAsync(row.Layout, ScrollToPosition.Center, true);
        row.Text.Focus();
        var opacity = row.Layout.Opacity;
        row.Layout.Opacity = .55;
        await Task.Delay(250);
        if (_rows.ContainsKey(id)) row.Layout.Opacity = opacity;
    }

    private async Task ScrollToBottomAsync()
    {
        await _scroll.ScrollToAsync(0, Math.Max(0, _scroll.ContentSize.Height), false);
        _nearBottom = true;
        _newMessages.IsVisible = false;
        await AnnounceReadAsync();
    }

    private async Task LoadOlderAsync()
    {
        var first = Model.Messages.FirstOrDefault()?.Sequence;
        _nearBottom = false;
        await Model.LoadMessagesAsync(true);
        if (first is { } sequence && _rows.TryGetValue(sequence, out var row))
            Dispatcher.Dispatch(() => _ = _scroll.ScrollToAsync(row.Layout, ScrollToPosition.Start, false));
    }

    private Task AnnounceReadAsync()
    {
        if (!_visible || _scroll.Height <= 0 || Navigation.ModalStack.Count > 0)
            return Task.CompletedTask;

        var visible = Model.Messages
            .Where(IsInView)
            .Select(message => message.Sequence)
            .ToArray();
        Model.SetVisibleMessages(visible);
        var latest = Model.Messages
            .Where(IsLatestInView)
            .Select(message => message.Sequence)
            .DefaultIfEmpty()
            .Max();

        if (Services.OnlineServices.Current.Player is { } player && NotificationActivity.A(player.PlayerId,
                NotificationSource.PrivateMessage, Model.PeerId))
            NotificationActivity.A(player.PlayerId,
                NotificationSource.PrivateMessage, Model.PeerId, latest);

        return Model.AcknowledgeAsync(latest, true);
    }

    private Task GiftAsync()
    {
        _giftPanel.IsVisible = !_giftPanel.IsVisible;
        _giftButton.Text = _giftPanel.IsVisible ? L.Chat_CloseGifts : L.Chat_SendGift;
        return Task.CompletedTask;
    }

    private void RenderColleagues()
    {
        var gifts = Model.Snapshot?.Community?.Gifts ?? [];
        _giftButton.IsVisible = gifts.Length > 0;
        _giftButton.IsEnabled = Model.CanAct && Model.IsFriend && Model.PendingCommunity is null;
        _giftPanel.IsEnabled = _giftButton.IsEnabled;
        if (!Model.IsFriend || gifts.Length == 0)
        {
            _giftPanel.IsVisible = false;
            _giftButton.Text = L.Chat_SendGift;
        }
        if (_catalog.SequenceEqual(gifts))
            return;

        _catalog = gifts;
        _giftPanel.Clear();
        SemanticProperties.SetDescription(_quantity, L.Chat_GiftQuantity);
        _giftPanel.Add(_quantity);
        Grid gifts2 = new()
        {
            ColumnDefinitions = { new(GridLength.Star), new(GridLength.Star) },
            ColumnSpacing = 10,
            RowSpacing = 10
        };
        for (var index = 0; index < gifts.Length; index++)
        {
            if (index % 2 == 0) gifts2.RowDefinitions.Add(new(GridLength.Auto));
            var gift = gifts[index];
            VerticalStackLayout it = new() { Spacing = 8 };
            if (CouncilCatalog.Gifts.Any(item => item.Asset == gift.Asset))
                it.Add(CouncilVisual.A(gift.Asset + ".png", 64));
            it.Add(GameStyle.Label(GrowthCatalogText.Gift(gift), 17, null, true));
            it.Add(CommunityButtonSemantics.A(
                ActionButton(GrowthAmountText.Amount(gift.Currency, gift.Price), "council-gift-" + gift.Id,
                    () => Model.SendGiftAsync(gift, new[] { 1, 5, 10, 20, 99 }[Math.Clamp(_quantity.SelectedIndex, 0, 4)]), true),
                L.Chat_GiftPrice(GrowthCatalogText.Gift(gift), GrowthAmountText.Amount(gift.Currency, gift.Price))));
            gifts2.Add(GameStyle.Surface(it, null, 12), index % 2, index / 2);
        }
        _giftPanel.Add(gifts2);
    }

    private string ReactionText(PrivateMessageReaction reaction) =>
        (reaction.Actor == Model.ActorId ? L.Common_You : Model.Peer?.Name)
        + Punctuation.CommaSpace + PrivateChatText.Reaction(reaction.Emoji);

    private async void ScrollToBottom() => await ScrollToBottomAsync();

    private async void AcknowledgeLatest()
    {
        var latest = Model.Messages.Where(IsFromPeer).Select(message => message.Sequence).DefaultIfEmpty().Max();
        await Model.AcknowledgeAsync(latest, false);
        await AnnounceReadAsync();
    }

    private bool IsFromPeer(PrivateMessage message) => message.Sender == Model.PeerId;

    private string ReactionLine(PrivateMessageReaction reaction) => (reaction.Actor == Model.ActorId ? L.Common_You : Model.Peer?.Name)
        + Punctuation.CommaSpace + PrivateChatText.Reaction(reaction.Emoji);

    private bool IsInView(PrivateMessage message) => _rows.TryGetValue(message.Sequence, out var row)
        && row.Layout.Y + row.Layout.Height >= _scroll.ScrollY
        && row.Layout.Y <= _scroll.ScrollY + _scroll.Height;

    private bool IsLatestInView(PrivateMessage message) => message.Sender == Model.PeerId
        && _rows.TryGetValue(message.Sequence, out var row)
        && row.Layout.Height > 0
        && (row.Layout.Y >= _scroll.ScrollY - 1 || row.Layout.Height > _scroll.Height)
        && row.Layout.Y + row.Layout.Height >= _scroll.ScrollY
        && row.Layout.Y + row.Layout.Height <= _scroll.ScrollY + _scroll.Height + 1;

    sealed record Row(VerticalStackLayout Layout, Button Text, Button Quote, Button Reactions, Label Time, ItemActions Actions);
}
