/*
 * Shows a private conversation with one peer: a header with the peer's avatar, name, status, call
 * and options buttons; a scrollable list of message rows; and a composer with a reply bar, media
 * and gift tools, a text editor and a send button. The view model drives the page. Its property
 * changes queue Render on the dispatcher, and Render reconciles a dictionary of rows keyed by
 * message sequence with the children of the message stack, refreshes the gift panel and decides
 * whether to scroll. Scrolling and rendering feed visible and read messages back to the model
 * through AnnounceReadAsync. OnAppearing and OnDisappearing toggle the visibility flag that gates
 * those read reports, and ClearSnapshot resets the rows and the scroll state.
 */
using Microsoft.Maui.Accessibility;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class PrivateChatPage : SocialPage
{
    /// <summary>
    /// The base constructor receives a factory that builds a PrivateChatViewModel, so this cast
    /// matches the model the page creates.
    /// </summary>
    private PrivateChatViewModel Model => (PrivateChatViewModel)ViewModel;
    private readonly VerticalStackLayout _messages;
    private readonly ScrollView _scroll;
    /// <summary>
    /// Holds one Row per message sequence. The older-messages button stays at child 0 of _messages,
    /// so the message at list index i is kept at child i + 1.
    /// </summary>
    private readonly Dictionary<long, Row> _rows = [];
    private readonly VerticalStackLayout _giftPanel;
    private readonly Picker _quantity;
    /// <summary>
    /// Holds the gift list last built into the panel. RenderColleagues compares against it to skip
    /// rebuilding when nothing changed.
    /// </summary>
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
    /// <summary>
    /// True between OnAppearing and OnDisappearing. AnnounceReadAsync reports nothing while this is
    /// false.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// Guards Render against re-entry while a pass is already running.
    /// </summary>
    private bool _rendering;
    /// <summary>
    /// Makes the first batch of messages scroll to the bottom whatever the scroll position.
    /// ClearSnapshot sets it back to true.
    /// </summary>
    private bool _initial = true;
    private bool _nearBottom = true;
    /// <summary>
    /// Highest message sequence rendered so far. It is 0 after ClearSnapshot, so the next batch
    /// counts as new.
    /// </summary>
    private long _latest;

    /// <summary>
    /// The view model posts its callbacks to the main thread and uses the shared community store.
    /// </summary>
    public PrivateChatPage(AccountProfile peer)
        : base(dialogs => new PrivateChatViewModel(Services.OnlineServices.Current, dialogs, peer.PlayerId,
            action => MainThread.BeginInvokeOnMainThread(action), null, CommunityServices.Store))
    {
        Title = L.Chat_Title;
        _avatar = GrowthVisual.Art(GrowthVisual.AvatarArt(""), 48);
        _name = GameStyle.Label(peer.Name, 20, null, true);
        _state = GameStyle.Label("", 15, GameStyle.Muted);
        _call = ActionButton(L.Chat_Call, "Chat_Call", StartCallAsync);
        var options = ActionButton(L.Chat_Options, "Chat_Options", OpenActionsAsync);
        var header = new Grid { ColumnSpacing = 12, Padding = new Thickness(16, 8) };
        header.ColumnDefinitions.Add(new(GridLength.Auto));
        header.ColumnDefinitions.Add(new(GridLength.Star));
        header.ColumnDefinitions.Add(new(GridLength.Auto));
        header.ColumnDefinitions.Add(new(GridLength.Auto));
        // With no column given, the avatar lands in column 0 next to the name and status stack.
        header.Add(_avatar);
        header.Add(new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { _name, _state } }, 1);
        header.Add(_call, 2);
        header.Add(options, 3);

        _older = ActionButton(L.Chat_Older, "Chat_Older", LoadOlderAsync);
        _messages = new VerticalStackLayout { Spacing = 10 };
        _messages.Add(_older);
        Body.Add(_messages);
        _scroll = PageScroll;
        _scroll.Scrolled += (_, _) =>
        {
            // Counts as near the bottom within 48 units. For example, ScrollY 900 and Height 600
            // give 1500, and content of height 1540 needs 1492 or more, so this is true.
            _nearBottom = _scroll.ScrollY + _scroll.Height >= _scroll.ContentSize.Height - 48;
            if (_nearBottom) _newMessages.IsVisible = false;
            // Every scroll reports the messages now in view and may acknowledge reads, without
            // awaiting the result.
            _ = AnnounceReadAsync();
        };

        // Stays hidden until a peer message arrives while the user is scrolled away from the
        // bottom.
        _newMessages = GameStyle.Button(L.Chat_Latest, "Chat_Latest", ScrollToBottom, true);
        _newMessages.IsVisible = false;
        _replyText = GameStyle.Label("", 15, GameStyle.Muted);
        _replyBar = new Grid { ColumnSpacing = 8, IsVisible = false };
        _replyBar.ColumnDefinitions.Add(new(GridLength.Star));
        _replyBar.ColumnDefinitions.Add(new(GridLength.Auto));
        _replyBar.Add(_replyText);
        _replyBar.Add(GameStyle.Button(L.Chat_CancelReply, "Chat_CancelReply", () => Model.ReplyTo(null), true), 1);
        // Disabled until Render finds the user can act and is a friend of the peer.
        _input = new Editor { Placeholder = L.Chat_Draft, AutoSize = EditorAutoSizeOption.TextChanges, MaxLength = CommunityLimits.MessageLength, IsEnabled = false };
        SemanticProperties.SetDescription(_input, L.Chat_InputSpeech);
        // Binds two-way to the model's Draft, so the send action reads the typed text from the
        // model.
        _input.SetBinding(Editor.TextProperty, nameof(PrivateChatViewModel.Draft), BindingMode.TwoWay);
        _send = ActionButton(L.Chat_Send, "Chat_Send", Model.SendAsync);
        var inputRow = new Grid { ColumnSpacing = 8 };
        inputRow.ColumnDefinitions.Add(new(GridLength.Star));
        inputRow.ColumnDefinitions.Add(new(GridLength.Auto));
        inputRow.Add(_input);
        inputRow.Add(_send, 1);

        _media = new PrivateMediaComposer(Model);
        // Re-renders when playback changes, so a voice message's play or stop icon and its spoken
        // description follow the player.
        _media.PlaybackChanged += (_, _) => Render();
        // The picker's order must match the number array used when a gift is sent, because only
        // the selected index is mapped.
        _quantity = new Picker { ItemsSource = new[] { "1", "5", "10", "20", "99" }, SelectedIndex = 0 };
        _giftPanel = new VerticalStackLayout { Spacing = 10, IsVisible = false };
        _giftButton = ActionButton(L.Chat_SendGift, "Chat_Gifts", GiftAsync);
        _tools = new VerticalStackLayout { Spacing = 10, IsVisible = false, Children = { _media, _giftButton, _giftPanel } };
        var attachments = GameStyle.Button(L.Chat_Attachments, "Chat_Attachments", () => _tools.IsVisible = !_tools.IsVisible, true);
        var composer = new VerticalStackLayout
        {
            Spacing = 8, Padding = new Thickness(16, 8),
            Children = { _newMessages, _replyBar, _tools, attachments, inputRow }
        };
        AddFrame(header, composer);
        // Only these properties trigger a render. Dispatcher.Dispatch queues the render on the
        // page's UI thread.
        Model.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(PrivateChatViewModel.Messages) or nameof(PrivateChatViewModel.ReplyingTo)
                or nameof(PrivateChatViewModel.Peer) or nameof(PrivateChatViewModel.Before) or nameof(PrivateChatViewModel.ReadThrough))
                Dispatcher.Dispatch(Render);
        };
    }

    private void Render()
    {
        if (_rendering) return;
        _rendering = true;
        try
        {
            var peer = Model.Peer;
            if (peer is not null)
            {
                _name.Text = peer.Name;
                _avatar.Source = GrowthVisual.AvatarArt(peer.Avatar);
            }
            // Status precedence: not a friend shows friends-only; otherwise online with
            // PlayingRules set shows playing; then online; anything else, including a null peer,
            // shows offline.
            _state.Text = !Model.IsFriend ? L.Chat_FriendsOnly
                : peer is { Online: true, PlayingRules: not null } ? L.Chat_Playing
                : peer?.Online == true ? L.Chat_Online : L.Chat_Offline;
            _call.IsEnabled = Model.CanAct && Model.IsFriend;
            _input.IsEnabled = _send.IsEnabled = Model.CanAct && Model.IsFriend;
            _older.IsVisible = Model.Before is not null;
            _replyBar.IsVisible = Model.ReplyingTo is not null;
            _replyText.Text = Model.ReplyingTo is { } replying
                ? L.Chat_Reply(replying.Sender == Model.ActorId ? L.Common_You : peer?.Name ?? "", PrivateChatText.Body(replying)) : "";
            var messages = Model.Messages;
            // Rows whose sequence is no longer in the model are removed from the layout, and their
            // item actions are disposed.
            var kept = messages.Select(message => message.Sequence).ToHashSet();
            foreach (var stale in _rows.Keys.Where(id => !kept.Contains(id)).ToArray())
            {
                _messages.Remove(_rows[stale].Layout);
                _rows[stale].Actions.Dispose();
                _rows.Remove(stale);
            }
            for (var index = 0; index < messages.Count; index++)
            {
                var message = messages[index];
                // Creates missing rows, then moves any row that is not at child index + 1. For
                // example, with messages [5, 7, 9], row 9 must be child 3. Math.Min clamps the
                // insert position when the stack has fewer children, as happens when a new row is
                // not yet added.
                if (!_rows.TryGetValue(message.Sequence, out var row)) _rows[message.Sequence] = row = CreateRow(message.Sequence);
                if (_messages.IndexOf(row.Layout) != index + 1)
                {
                    _messages.Remove(row.Layout);
                    _messages.Insert(Math.Min(index + 1, _messages.Count), row.Layout);
                }
                Fill(row, message);
                Render(row, message);
            }
            RenderColleagues();
            // DefaultIfEmpty yields 0 for an empty list, so an empty conversation never counts as
            // newer than _latest.
            var latest = messages.Select(message => message.Sequence).DefaultIfEmpty().Max();
            if (latest > _latest)
            {
                // Computed before _latest is updated, so only newly arrived sequences are checked
                // for a peer sender.
                var fromPeer = messages.Any(message => message.Sequence > _latest && IsFromPeer(message));
                _latest = latest;
                // The scroll is queued rather than run inline, so it happens after this render
                // pass.
                if (_initial || _nearBottom) Dispatcher.Dispatch(ScrollToBottom);
                else if (fromPeer) _newMessages.IsVisible = true;
                _initial = false;
                // Acknowledgement runs only when a higher sequence arrives, not on every render.
                AcknowledgeLatest();
            }
        }
        finally { _rendering = false; }
    }

    /// <summary>
    /// Builds the controls for one message. Tapping the text opens actions, tapping the quote jumps
    /// to the replied message, and tapping the reactions lists who reacted.
    /// </summary>
    private Row CreateRow(long id)
    {
        var text = GameStyle.Button("", "Chat_Message_" + id, () => _ = OpenMessageActionsAsync(id), true);
        text.LineBreakMode = LineBreakMode.WordWrap;
        var quote = GameStyle.Button("", "Chat_Quote_" + id, () =>
        {
            if (Find(id)?.Reply is { } reply) _ = ScrollToMessageAsync(reply.Sequence);
        }, true);
        var reactions = GameStyle.Button("", "Chat_Reactions_" + id, () => _ = ShowReactionsAsync(id), true);
        var time = GameStyle.Label("", 13, GameStyle.Muted);
        // The time is left out of the accessibility tree because Render(Row, PrivateMessage)
        // includes it in the text button's description.
        AutomationProperties.SetIsInAccessibleTree(time, false);
        var layout = new VerticalStackLayout { Spacing = 4, Children = { quote, text, reactions, time } };
        // Disposed when the row is removed in Render or cleared in ClearSnapshot.
        var actions = new ItemActions(text);
        return new Row(layout, text, quote, reactions, time, actions);
    }

    private void Fill(Row row, PrivateMessage message)
    {
        var own = message.Sender == Model.ActorId;
        // The user's own messages align to Start, and the peer's messages align to End.
        row.Layout.HorizontalOptions = own ? LayoutOptions.Start : LayoutOptions.End;
        row.Text.Text = PrivateChatText.Body(message);
        row.Quote.IsVisible = message.Reply is not null;
        if (message.Reply is { } reply)
            row.Quote.Text = L.Chat_Reply(reply.Sender == Model.ActorId ? L.Common_You : Model.Peer?.Name ?? "", PrivateChatText.Body(reply));
        row.Reactions.IsVisible = message.Reactions.Length > 0;
        row.Reactions.Text = string.Concat(message.Reactions.Select(reaction => reaction.Emoji));
        SemanticProperties.SetDescription(row.Reactions, string.Join(L.Common_ListSeparator, message.Reactions.Select(ReactionText)));
        var time = message.SentAt.ToLocalTime().ToString("t", UiText.Culture);
        // Own messages also show a delivery status. For example, with ReadThrough 40 and
        // DeliveredThrough 45, sequence 38 reads as read, 43 as delivered and 47 as sent.
        row.Time.Text = !own ? time : L.Chat_TimestampStatus(time, message.Sequence <= Model.ReadThrough ? L.Chat_Read
            : message.Sequence <= Model.DeliveredThrough ? L.Chat_Delivered : L.Chat_SentStatus);
        // Each action closure captures this message's sequence. RunAction rechecks the current
        // permissions when the action is chosen.
        row.Actions.Set(L.Chat_MessageActions, MessageActions().Select(item =>
            (item.Label, new Func<bool>(() => RunAction(message.Sequence, item.Action)))), message.Sequence);
    }

    /// <summary>
    /// Starts a call only when the user can act, is a friend and a call session exists. Otherwise
    /// it completes at once.
    /// </summary>
    private Task StartCallAsync() => Model.CanAct && Model.IsFriend && PrivateCallSession.Current is { } session
        ? session.StartAsync(Model.PeerId)
        : Task.CompletedTask;

    private async Task OpenActionsAsync()
    {
        // The result is compared with the localized labels, so Back or dismissing the sheet
        // matches no branch.
        var action = await DisplayActionSheetAsync(L.Chat_Conversation, L.Common_Back, null, [L.Chat_Profile, L.Chat_InviteGame, L.Chat_SendGift]);
        if (action == L.Chat_Profile && Model.Peer is { } profile) Open(new PublicPlayerPage(profile));
        if (action == L.Chat_InviteGame && Model.Peer is { } friend) Open(new PrivateTablePage(null, new AccountProfile(friend.PlayerId, friend.UserName, friend.Name)));
        // Opens the tools area before toggling the gift panel, so the panel becomes visible inside
        // it.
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
        // Registers this page as showing messages from this peer when a player is signed in.
        // OnDisappearing calls Leave to undo this.
        if (Services.OnlineServices.Current.Player is { } player)
            NotificationActivity.Visible(this, player.PlayerId, NotificationKinds.Message, Model.PeerId);
        _ = CallScreenPrompt.PromptAsync(this);
    }

    protected override void OnDisappearing()
    {
        _visible = false;
        _media.Leave();
        NotificationActivity.Leave(this);
        base.OnDisappearing();
    }

    protected override void RenderSnapshot(SocialSnapshot snapshot) => Render();

    /// <summary>
    /// Disposes and drops every row, then re-adds the older button as child 0 to keep the index + 1
    /// layout. Resetting _initial and _latest makes the next batch scroll to the bottom and be
    /// acknowledged again.
    /// </summary>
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

    /// <summary>
    /// Sets the voice play or stop icon and the row's spoken description.
    /// </summary>
    private void Render(Row row, PrivateMessage message)
    {
        var voice = message.Attachment?.Kind == PrivateMedia.Voice;
        var playing = voice && message.Attachment!.Id == _media.PlayingAttachmentId;
        var icon = voice ? playing ? "stop_icon.png" : "play_icon.png" : null;
        // Reassigns the image only when the file differs. A text message compares null with null
        // and is left alone.
        if ((row.Text.ImageSource as FileImageSource)?.File != icon)
            row.Text.ImageSource = icon;
        var sender = message.Sender == Model.ActorId ? L.Common_You : Model.Peer?.Name ?? "";
        // Sender, text and time go into one description because the time label is hidden from
        // screen readers.
        var description = L.Chat_MessageSpeech(sender, row.Text.Text, row.Time.Text);
        if (playing)
            description = string.Concat(description, L.Common_ListSeparator, L.ChatMedia_StopPlayback);
        SemanticProperties.SetDescription(row.Text, description);
    }

    private PrivateMessage? Find(long id) => Model.Messages.FirstOrDefault(message => message.Sequence == id);

    private PersonActionItem[] MessageActions()
    {
        // Actions are enabled only when the user can act, is a friend and no community action is
        // pending.
        return PersonActionPlan.PrivateMessage(Model.CanAct && Model.IsFriend && Model.PendingCommunity is null);
    }

    private bool RunAction(long id, PersonAction action)
    {
        // Returns false when the message has gone or the action is no longer offered. Copy and
        // react start without being awaited, and true means only that they were dispatched.
        if (Find(id) is null || !MessageActions().Any(item => item.Action == action))
            return false;

        switch (action)
        {
            case PersonAction.ReplyMessage: Reply(id); break;
            case PersonAction.CopyMessage: _ = CopyAsync(id); break;
            case PersonAction.ReactMessage: _ = ReactAsync(id); break;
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
		// Messages with an attachment open in the media composer instead of the action sheet. The
		// tools area is shown for every attachment kind except voice.
		if (message?.Attachment is { } attachment)
		{
            if (attachment.Kind != PrivateMedia.Voice) _tools.IsVisible = true;
			await _media.OpenAsync(attachment);
			return;
		}

		var items = MessageActions();

		var action = await DisplayActionSheetAsync(L.Chat_MessageActions, L.Common_Back, null, [.. items.Select(item => item.Label)]);

		// Matches the chosen label back to its item. Back or dismissing the sheet leaves item
		// null, so nothing runs.
		var item = items.FirstOrDefault(item => item.Label == action);

		if (item is not null)
			RunAction(id, item.Action);

	}

	private async Task ReactAsync(long id)
	{
        var raw = PrivateReactions.Emojis;
        // Each catalog entry pairs an emoji with its text. The remove option is appended only to
        // the choices, so IndexOf in the catalog returns -1 for it.
        var catalog = raw.Select(emoji => emoji + " " + PrivateChatText.Reaction(emoji)).ToArray();
        var choices = catalog.Append(L.Chat_RemoveReaction).ToArray();
        var selected = await DisplayActionSheetAsync(L.Chat_React, L.Common_Back, null, choices);
		var choice = Array.IndexOf(catalog, selected);
        // Remove sends an empty emoji. Back gives -1 without matching remove, so nothing is sent.
        if (selected == L.Chat_RemoveReaction || choice >= 0)
			await Model.ReactAsync(id, choice < 0 ? "" : PrivateReactions.Emojis[choice]);
	}

    private Task ShowReactionsAsync(long id) => DisplayAlertAsync(L.Chat_Reactions,
        string.Join(UiText.SentenceSeparator, (Find(id)?.Reactions ?? []).Select(ReactionLine)),
        L.Common_Ok);

    private async Task ScrollToMessageAsync(long id)
    {
        // Asks the model to find the message first. It scrolls only if a row exists for that
        // sequence afterward.
        if (await Model.FindMessageAsync(id) is null || !_rows.TryGetValue(id, out var row)) return;
        await _scroll.ScrollToAsync(row.Layout, ScrollToPosition.Center, true);
        row.Text.Focus();
        var opacity = row.Layout.Opacity;
        // Dims the row for 250 ms as a visual cue, then restores the old opacity only if the row
        // still exists.
        row.Layout.Opacity = .55;
        await Task.Delay(250);
        if (_rows.ContainsKey(id)) row.Layout.Opacity = opacity;
    }

    private async Task ScrollToBottomAsync()
    {
        // Math.Max keeps the target at zero or above before content has a height.
        await _scroll.ScrollToAsync(0, Math.Max(0, _scroll.ContentSize.Height), false);
        _nearBottom = true;
        _newMessages.IsVisible = false;
        await AnnounceReadAsync();
    }

    private async Task LoadOlderAsync()
    {
        var first = Model.Messages.FirstOrDefault()?.Sequence;
        // Clearing the near-bottom flag keeps Render from jumping to the bottom while older
        // messages are inserted.
        _nearBottom = false;
        await Model.LoadMessagesAsync(true);
        // Scrolls back to the message that was first before loading, so the view keeps its place
        // above the rows just added.
        if (first is { } sequence && _rows.TryGetValue(sequence, out var row))
            Dispatcher.Dispatch(() => _ = _scroll.ScrollToAsync(row.Layout, ScrollToPosition.Start, false));
    }

    private Task AnnounceReadAsync()
    {
        // Reports nothing while the page is hidden, not laid out yet or covered by a modal page.
        if (!_visible || _scroll.Height <= 0 || Navigation.ModalStack.Count > 0)
            return Task.CompletedTask;

        var visible = Model.Messages
            .Where(IsInView)
            .Select(message => message.Sequence)
            .ToArray();
        Model.SetVisibleMessages(visible);
        // Gives the highest peer message fully in view, or 0 when none is.
        var latest = Model.Messages
            .Where(IsLatestInView)
            .Select(message => message.Sequence)
            .DefaultIfEmpty()
            .Max();

        if (Services.OnlineServices.Current.Player is { } player && NotificationActivity.Suppressed(player.PlayerId,
                NotificationKinds.Message, Model.PeerId))
            NotificationActivity.Mark(player.PlayerId,
                NotificationKinds.Message, Model.PeerId, latest);

        // Passes true so the model treats this as a read of what is on screen.
        return Model.AcknowledgeAsync(latest, true);
    }

    private Task GiftAsync()
    {
        // Toggles the panel and switches the button text between close and send.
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
        // Hides the panel and resets the button text when the peer is not a friend or there are no
        // gifts.
        if (!Model.IsFriend || gifts.Length == 0)
        {
            _giftPanel.IsVisible = false;
            _giftButton.Text = L.Chat_SendGift;
        }
        // Rebuilds the panel only when the gift list changed, which keeps the quantity picker's
        // selection.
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
            // Uses two columns. Index 0 goes to column 0 row 0, index 1 to column 1 row 0, and
            // index 2 to column 0 row 1; a row definition is added on each even index.
            if (index % 2 == 0) gifts2.RowDefinitions.Add(new(GridLength.Auto));
            var gift = gifts[index];
            VerticalStackLayout it = new() { Spacing = 8 };
            // Art is shown only for assets listed in CouncilCatalog.Gifts.
            if (CouncilCatalog.Gifts.Any(item => item.Asset == gift.Asset))
                it.Add(GrowthVisual.Art(gift.Asset + ".png", 64));
            it.Add(GameStyle.Label(GrowthCatalogText.Gift(gift), 17, null, true));
            it.Add(CommunityButtonSemantics.WithSemanticDescription(
                ActionButton(GrowthAmountText.Amount(gift.Currency, gift.Price), "council-gift-" + gift.Id,
                    () => Model.SendGiftAsync(gift, new[] { 1, 5, 10, 20, 99 }[Math.Clamp(_quantity.SelectedIndex, 0, 4)]), true),
                L.Chat_GiftPrice(GrowthCatalogText.Gift(gift), GrowthAmountText.Amount(gift.Currency, gift.Price))));
            gifts2.Add(GameStyle.Surface(it, null, 12), index % 2, index / 2);
        }
        _giftPanel.Add(gifts2);
    }

    private string ReactionText(PrivateMessageReaction reaction) =>
        (reaction.Actor == Model.ActorId ? L.Common_You : Model.Peer?.Name)
        + L.Common_ListSeparator + PrivateChatText.Reaction(reaction.Emoji);

    /// <summary>
    /// Wraps ScrollToBottomAsync for callbacks that take a plain action.
    /// </summary>
    private async void ScrollToBottom() => await ScrollToBottomAsync();

    private async void AcknowledgeLatest()
    {
        // Acknowledges the highest peer sequence with false, or 0 when the peer sent nothing. It
        // then reports what is actually in view.
        var latest = Model.Messages.Where(IsFromPeer).Select(message => message.Sequence).DefaultIfEmpty().Max();
        await Model.AcknowledgeAsync(latest, false);
        await AnnounceReadAsync();
    }

    private bool IsFromPeer(PrivateMessage message) => message.Sender == Model.PeerId;

    private string ReactionLine(PrivateMessageReaction reaction) => (reaction.Actor == Model.ActorId ? L.Common_You : Model.Peer?.Name)
        + L.Common_ListSeparator + PrivateChatText.Reaction(reaction.Emoji);

    /// <summary>
    /// True when any part of the row overlaps the viewport. For example, with ScrollY 1000 and
    /// Height 600, a row at Y 950 with height 80 ends at 1030, so it is in view.
    /// </summary>
    private bool IsInView(PrivateMessage message) => _rows.TryGetValue(message.Sequence, out var row)
        && row.Layout.Y + row.Layout.Height >= _scroll.ScrollY
        && row.Layout.Y <= _scroll.ScrollY + _scroll.Height;

    /// <summary>
    /// Requires a laid-out peer row whose top is not above the viewport (with 1 unit of slack)
    /// unless the row is taller than the viewport, and whose bottom is inside the viewport. For
    /// example, with a viewport of 1000–1600, a row at 1500 with height 120 ends at 1620, so it is
    /// excluded.
    /// </summary>
    private bool IsLatestInView(PrivateMessage message) => message.Sender == Model.PeerId
        && _rows.TryGetValue(message.Sequence, out var row)
        && row.Layout.Height > 0
        && (row.Layout.Y >= _scroll.ScrollY - 1 || row.Layout.Height > _scroll.Height)
        && row.Layout.Y + row.Layout.Height >= _scroll.ScrollY
        && row.Layout.Y + row.Layout.Height <= _scroll.ScrollY + _scroll.Height + 1;

    /// <summary>
    /// Keeps a row's controls together, so Fill and Render update them without searching the
    /// layout.
    /// </summary>
    sealed record Row(VerticalStackLayout Layout, Button Text, Button Quote, Button Reactions, Label Time, ItemActions Actions);
}
