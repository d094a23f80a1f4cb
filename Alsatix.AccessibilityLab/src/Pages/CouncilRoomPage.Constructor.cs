/*
 * Builds the whole council room page in code and wires it to a freshly created view model. The
 * fields are created first. Then a dimmed background image is layered under a seven-row content
 * grid holding the top bar, tools row, seat grid, supporter faces, chat transcript, status line
 * and compose dock. Helper sessions (carry, background, gift combo, announcement queue) receive
 * callbacks into page methods, so their work flows back through the page. View-model events are
 * hooked only at the end, once every control those handlers may touch has been created.
 */
using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private readonly List<ItemActions> _sheetActions = [];
    /// <summary>
    /// Holds callbacks that each take an activities snapshot; the field is not readonly, so the
    /// whole list can be replaced, not only its contents.
    /// </summary>
    private List<Action<CouncilActivitiesSnapshot>> _activityBindings = [];
    /// <summary>
    /// Activity strip with an Auto column and a Star column; it starts hidden, so it takes no space
    /// until shown.
    /// </summary>
    private readonly Grid _activityStrip = new()
    {
        ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
        ColumnSpacing = 6,
        IsVisible = false
    };
    private readonly HorizontalStackLayout _activityChips = new() { Spacing = 6 };
    /// <summary>
    /// Maps a string key to its chip button, so one key can have at most one button.
    /// </summary>
    private readonly Dictionary<string, Button> _activityChipButtons = [];

    /// <summary>
    /// The id is kept in _id and also handed to the carry session. An optional entryVoice ticket is
    /// stored together with the moment the page received it.
    /// </summary>
    public CouncilRoomPage(Guid id, CouncilVoiceTicket? entryVoice = null)
    {
        _model = CouncilServices.CreateViewModel();
        _root = new Grid();
        _background = new Image
        {
            Source = "council-background.png",
            Aspect = Aspect.AspectFill,
            InputTransparent = true
        };
        // Sized for MaximumSeats views up front; the seat loop further down shows only the first
        // SeatCount of them.
        _seats = new CouncilSeatView[CouncilCatalog.MaximumSeats];
        // Starts with the generic lounge title, the same text as the page Title, until other text
        // is assigned.
        _name = GameStyle.Label(L.LoungeDisplay_Title, 17, CouncilVisual.Cream, true);
        _number = GameStyle.Label(string.Empty, 13, Color.FromArgb("#B8A98A"), true);
        _status = GameStyle.Label(string.Empty, 13, CouncilVisual.Cream);
        _welcome = GameStyle.Label(string.Empty, 17, GameStyle.Gold, true);
        _notice = GameStyle.Label(string.Empty, 15, GameStyle.Gold);
        _messages = new VerticalStackLayout { Spacing = 9 };
        _compose = new Editor
        {
            Placeholder = L.LoungeRoom_Compose,
            FontSize = 15,
            MaxLength = CouncilCatalog.MessageLength,
            AutoSize = EditorAutoSizeOption.TextChanges,
            MinimumHeightRequest = 44,
            MaximumHeightRequest = 112,
            BackgroundColor = Colors.Transparent,
            TextColor = CouncilVisual.Cream,
            PlaceholderColor = Color.FromArgb("#B8A98A")
        };
        _composeCount = GameStyle.Label(string.Empty, 13, Color.FromArgb("#B8A98A"));
        _messageViews = [];
        // The message window starts at one MessageStep.
        _messageWindow = MessageStep;
        _messageFolds = [];
        _mutedPeers = [];
        _blockedPeers = [];
        _pendingBlocks = [];
        _chatSound = new ChatMessageSound();
        _chatAnchor = new Grid
        {
            RowDefinitions =
            [
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            ]
        };
        // The transcript is treated as scrolled to the bottom at start, before any scroll event
        // has been seen.
        _nearBottom = true;
        // Plain object used only as a lock token for change handling.
        _changeGate = new object();
        _giftNames = [];
        _giftBadges = [];
        _listenIntent = new CouncilListeningIntent();
        _lastVoiceStatus = string.Empty;
        _roomPicture = new ImageButton
        {
            WidthRequest = 48,
            HeightRequest = 48,
            CornerRadius = 12,
            IsVisible = false,
            Aspect = Aspect.AspectFill,
            BackgroundColor = Colors.Transparent,
            AutomationId = "council-room-picture"
        };
        _musicRows = [];
        _musicManageButtons = [];
        _messageActions = [];
        // First-in, first-out queue of presence text lines.
        _presenceLines = new Queue<string>();
        _progressBindings = [];
        // The reward player is built with exactly the five GameSound values listed here.
        _rewardAudio = new TableSoundPlayer(
        [
            GameSound.RewardChest,
            GameSound.RewardLevel,
            GameSound.OwnTurn,
            GameSound.SocialTableStarted,
            GameSound.SocialOfficialMessage
        ]);
        _entryText = GameStyle.Label(string.Empty, 13, GameStyle.Gold, true);
        _entryArt = new Image
        {
            WidthRequest = 54,
            HeightRequest = 40,
            Aspect = Aspect.AspectFit,
            InputTransparent = true
        };
        _giftArt = new Image { WidthRequest = 120, HeightRequest = 120, Aspect = Aspect.AspectFit };
        // A 150-unit radial glow centred behind the 120-unit gift art, so about 15 units of halo
        // show on each side. Alpha falls from 0x88 at the centre to 0x55 at 55% of the radius,
        // then to fully transparent at the edge.
        _giftGlow = new Ellipse
        {
            WidthRequest = 150,
            HeightRequest = 150,
            InputTransparent = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Fill = new RadialGradientBrush
            {
                GradientStops =
                [
                    new GradientStop(Color.FromArgb("#88F5D36A"), 0f),
                    new GradientStop(Color.FromArgb("#55F5D36A"), 0.55f),
                    new GradientStop(Colors.Transparent, 1f)
                ]
            }
        };
        _giftText = GameStyle.Label(string.Empty, 17, CouncilVisual.Cream, true);
        // Reply bar columns: a 3-unit accent stripe, the quoted text, and a 48-unit button column.
        // The bar stays hidden until a reply is started.
        _replyBar = new Grid
        {
            ColumnDefinitions =
            [
                new ColumnDefinition(new GridLength(3)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(48))
            ],
            ColumnSpacing = 8,
            Padding = new Thickness(12, 6, 2, 0),
            IsVisible = false
        };
        _replyText = GameStyle.Label(string.Empty, 13, CouncilVisual.Cream);
        // Parallel arrays with three slots each: index i of _supporterFaces pairs with index i of
        // _supporterFiles.
        _supporterFaces = new (Border, Image)[3];
        _supporterFiles = new string[3];
        _activityCells = [];
        // The UTC timestamp is captured here, at page construction, rather than when the ticket
        // was issued.
        if (entryVoice is not null)
            _entryVoice = (entryVoice, DateTimeOffset.UtcNow);
        // Spoken announcements are queued and passed to SpeakAnnouncement with a 350 ms spacing,
        // so rapid updates do not talk over each other.
        _announcements = new LiveAnnouncementQueue(SpeakAnnouncement, null, TimeSpan.FromMilliseconds(350));

        // The carry session gets the room id plus four page callbacks: return, microphone toggle,
        // listen retry and stop.
        _carry = new CouncilCarrySession(id, ReturnToCouncilAsync, ToggleMicrophoneAsync, RetryListenAsync, StopSessionAsync);
        _giftCombo = new GiftCombo(SendGiftAsync, null);
        // Changed may fire off the UI thread, so the label update is dispatched. A streak of 3
        // shows "×3"; a streak of 0 or 1 leaves the current text untouched.
        _giftCombo.Changed += () => Dispatcher.Dispatch(() =>
        {
            int count = _giftCombo.Streak;
            _giftText.Text = count > 1
                ? string.Create(UiText.Culture, $"\u00D7{count}")
                : _giftText.Text;
        });
        _id = id;
        Title = L.LoungeDisplay_Title;
        this.BindFlowDirection();
        SafeAreaEdges = SafeAreaEdges.All;
        BackgroundMusicSession.BlockOn(this);
        // Background callbacks: the first mutes. The second forwards audio interruption to _voice,
        // or completes at once when no voice link exists yet. The third starts StopSessionAsync
        // without awaiting it.
        _backgroundSession = new CouncilBackgroundSession(
            () => MuteAsync(),
            interrupted => _voice?.SetAudioInterruptedAsync(interrupted) ?? Task.CompletedTask,
            () => _ = StopSessionAsync());
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetTabBarIsVisible(this, false);
        AutomationProperties.SetIsInAccessibleTree(_background, false);
        // Add order sets the z-order: background, then dim, then content (added near the end), so
        // the content is drawn on top.
        _root.Add(_background);
        var dim = new BoxView { InputTransparent = true };
        // Dim overlay alpha differs by theme: 0x9A in light and 0x8A in dark, both over black.
        dim.SetAppThemeColor(BoxView.ColorProperty, Color.FromArgb("#9A000000"), Color.FromArgb("#8A000000"));
        AutomationProperties.SetIsInAccessibleTree(dim, false);
        _root.Add(dim);
        // Rows: 0 top bar, 1 tools, 2 seats, 3 supporter faces, 4 transcript, 5 status, 6 compose
        // dock. Only row 4 is Star, so the transcript takes whatever height the others leave.
        var content = new Grid
        {
            Padding = new Thickness(10, 14, 10, 8),
            RowSpacing = 9,
            MaximumWidthRequest = 800,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        _roomLayout = content;
        // The title takes the Star column; the four fixed 44-unit columns hold follow, listen,
        // options and leave in that order.
        var top = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(44)),
                new ColumnDefinition(new GridLength(44)),
                new ColumnDefinition(new GridLength(44)),
                new ColumnDefinition(new GridLength(44))
            },
            ColumnSpacing = 2
        };
        var identity = new VerticalStackLayout { Spacing = 1, VerticalOptions = LayoutOptions.Center };
        identity.Add(_name);
        identity.Add(_number);
        // One line with tail truncation keeps a long room name from growing the title frame
        // vertically.
        _name.MaxLines = 1;
        _name.LineBreakMode = LineBreakMode.TailTruncation;

        var titleBar = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 8
        };
        // The room picture starts hidden; tapping it opens ShowPicture.
        _roomPicture.Clicked += (_, _) => ShowPicture();
        titleBar.Add(_roomPicture);
        titleBar.Add(identity, 1);
        var titleFrame = CouncilVisual.PanelBorder(titleBar, 26, 4);
        titleFrame.Padding = new Thickness(4, 4, 14, 4);
        titleFrame.HorizontalOptions = LayoutOptions.Start;
        titleFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#5EF8E26A"), Color.FromArgb("#72101010"));
        top.Add(titleFrame);
        _follow = CouncilVisual.ActionButton("follow.png", L.LoungeRoom_Follow, "action-follow", () => ToggleFollowAsync(), 42);
        top.Add(_follow, 1);
        _listen = CouncilVisual.ActionButton("sound-off.png", L.LoungeRoom_Sound, "action-listen", () => ToggleListeningAsync(), 42);
        top.Add(_listen, 2);
        _options = CouncilVisual.ActionButton("settings.png", L.LoungeRoom_Options, "action-options", () => ShowOptions(), 42);
        top.Add(_options, 3);
        top.Add(CouncilVisual.ActionButton("leave.png", L.LoungeRoom_Leave, "action-back", () => ConfirmLeaveAsync(), 42), 4);
        content.Add(top);

        // Tools row: ranking in column 0, the activity view in column 1, column 2 is an empty Star
        // spacer that pushes members to the far end in column 3.
        var tools = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 6
        };
        _ranking = CouncilVisual.Button(string.Empty, "ranking.png", () => ShowRanking(), compact: true);
        _ranking.ImageSource = "ranking.png";
        _ranking.FontSize = 17;
        _ranking.Padding = new Thickness(10, 4);
        _ranking.MinimumHeightRequest = 44;
        _ranking.BackgroundColor = Color.FromArgb("#5EF8E26A");
        _ranking.BorderWidth = 0;
        _ranking.HorizontalOptions = LayoutOptions.Start;
        // Tapping the members button calls RenderSnapshot.
        _members = CouncilVisual.Button(string.Empty, "people.png", () => RenderSnapshot(), compact: true);
        _members.ImageSource = "people.png";
        _members.FontSize = 15;
        _members.Padding = new Thickness(8, 4);
        _members.BackgroundColor = Colors.Transparent;
        _members.BorderWidth = 0;
        _members.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#C7F8E26A"), Color.FromArgb("#95F8E26A"));
        _members.CornerRadius = 18;
        _members.MinimumHeightRequest = 40;
        _ranking.CornerRadius = 18;
        _ranking.MinimumHeightRequest = 40;
        tools.Add(_ranking);
        tools.Add(Activity(), 1);
        tools.Add(_members, 3);
        content.Add(tools, 0, 1);

        // RightToLeft flow makes grid column 0 the rightmost one, so seat 0 sits at the right edge
        // of the first row.
        _seatGrid = new Grid
        {
            FlowDirection = FlowDirection.RightToLeft,
            ColumnSpacing = SeatGap,
            RowSpacing = SeatGap,
            Margin = new Thickness(0, 6, 0, 4),
            HorizontalOptions = LayoutOptions.Center,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        // Five fixed SeatWidth columns; SizeSeatColumns runs again on every page size change.
        for (int seatColumn = 0; seatColumn < 5; seatColumn++)
            _seatGrid.ColumnDefinitions.Add(new ColumnDefinition(SeatWidth));
        for (int look = 0; look < _seats.Length; look++)
        {
            // A for-loop variable is shared across iterations, so each lambda captures its own
            // copy. Without it, every seat tap would report the final index.
            int seat = look;
            _seats[look] = new CouncilSeatView(seat, () => ShowSeat(seat));
            // Seat index maps to column index % 5 and row index / 5. For example, seat 7 lands in
            // column 2 of row 1, which is the third from the right because of RightToLeft.
            _seatGrid.Add(_seats[look], look % 5, look / 5);
            // Every seat starts empty: no occupant and both flags false.
            _seats[look].SetSeat(seat, null, false, false);
            _seats[look].IsVisible = seat < CouncilCatalog.SeatCount;
        }
        // The older-messages button starts hidden.
        _older = CouncilVisual.Button(L.LoungeRoom_Older, "collapse.png", () => LoadOlderMessagesAsync(), compact: true);
        _older.FontSize = 13;
        _older.MinimumHeightRequest = 44;
        _older.IsVisible = false;
        content.Add(_seatGrid, 0, 2);
        content.Add(BuildSupporterFaces(), 0, 3);
        var chatArea = new VerticalStackLayout { Spacing = 10 };
        chatArea.Add(_welcome);
        chatArea.Add(CouncilVisual.PanelBorder(_notice, 18, 10));
        // The joining row splits its width evenly between join and follow. This follow button
        // calls the same ToggleFollowAsync as the one in the top bar.
        _joining = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 8,
            Behaviors = { new LanguageDirectionBehavior() }
        };
        _join = CouncilVisual.Button(L.LoungeRoom_Join, "join.png", () => ToggleMembershipAsync(), compact: true);
        _join.ImageSource = "people.png";
        _join.FontSize = 13;
        _join.Padding = 6;
        var follow = CouncilVisual.Button(L.LoungeRoom_FollowRoom, "follow.png", () => ToggleFollowAsync(),
            compact: true);
        follow.ImageSource = "follow.png";
        follow.FontSize = 13;
        follow.Padding = 6;
        _joining.Add(_join);
        _joining.Add(follow, 1);
        chatArea.Add(_joining);
        chatArea.Add(_older);
        chatArea.Add(_messages);
        _chatAnchor.Add(chatArea, 0, 1);
        _latest = CouncilVisual.Button(L.Chat_Latest, "collapse.png", () => ScrollToLatestAsync(true),
            compact: true);
        _latest.FontSize = 13;
        _latest.MinimumHeightRequest = 44;
        _latest.Padding = new Thickness(14, 4);
        _latest.HorizontalOptions = LayoutOptions.Center;
        _latest.VerticalOptions = LayoutOptions.End;
        _latest.Margin = new Thickness(0, 0, 0, 6);
        _latest.IsVisible = false;
        // The scroll bar is never drawn. The latest button and the overflow arrow signal unseen
        // content instead.
        _chat = new ScrollView
        {
            Content = _chatAnchor,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            AutomationId = "council-chat-scroll"
        };
        // Scroll position, viewport size and message content size are all tracked, because any of
        // them can change whether the view is near the bottom.
        _chat.Scrolled += OnChatScrolled;
        _chat.SizeChanged += OnChatSizeChanged;
        _messages.SizeChanged += OnChatContentSizeChanged;

        // A 34-unit fade at the top of the transcript hints that older content lies above. It
        // passes touches through and is hidden from screen readers.
        var moreAbove = new BoxView
        {
            HeightRequest = 34,
            VerticalOptions = LayoutOptions.Start,
            InputTransparent = true,
            Background = new LinearGradientBrush(
                [
                    new GradientStop(Color.FromArgb("#8A000000"), 0f),
                    new GradientStop(Colors.Transparent, 1f)
                ],
                new Point(0, 0), new Point(0, 1))
        };
        AutomationProperties.SetIsInAccessibleTree(moreAbove, false);
        // Children of the transcript grid overlap in add order: chat underneath, then the fade,
        // the arrow and the latest button on top.
        var transcript = new Grid();
        transcript.Add(_chat);
        transcript.Add(moreAbove);
        transcript.Add(overflowArrow());
        transcript.Add(_latest);
        content.Add(transcript, 0, 4);

        var statusBlock = new VerticalStackLayout { Spacing = 3 };
        statusBlock.Add(_status);
        // Tapping this button runs RetryPendingAsync.
        _retry = CouncilVisual.Button(L.LoungeRoom_Check, "back.png", () => RetryPendingAsync(), compact: true);
        statusBlock.Add(_retry);
        content.Add(statusBlock, 0, 5);

        // Dock columns: reactions (44), compose frame (Star), microphone (46), gifts (46).
        var controls = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(44)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(46)),
                new ColumnDefinition(new GridLength(46))
            },
            ColumnSpacing = 4
        };
        _dock = controls;
        _microphone = CouncilVisual.ActionButton("microphone.png", L.LoungeRoom_MicOff, "action-microphone",
            ToggleMicrophoneAsync, 46);

        SemanticProperties.SetDescription(_compose, L.LoungeRoom_Message);
        _compose.Focused += OnComposeFocused;
        _compose.Unfocused += OnComposeUnfocused;

        // Registers the editor and the chat log with the Windows keyboard regions; RecentMessages
        // is passed along with the chat view.
        WindowsKeyboardRegions.RegisterWriting(_compose);
        WindowsKeyboardRegions.RegisterMessageLog(_chat, RecentMessages);

        // MaxLength alone stops keying but not paste; clamp pasted text the
        // same way as live typing so no code path can transmit more
        _compose.TextChanged += (_, e) =>
        {
            // With a MaxLength of 10, pasting 14 characters keeps the first 10. Assigning Text
            // raises TextChanged again; that nested pass is within the limit, so the trim happens
            // at most once per edit.
            if ((_compose.Text ?? string.Empty).Length > _compose.MaxLength)
                _compose.Text = (_compose.Text ?? string.Empty)[.._compose.MaxLength];
            OnComposeTextChanged(_compose, e);
        };
        // The counter is hidden both visually and from the accessibility tree at start.
        AutomationProperties.SetIsInAccessibleTree(_composeCount, false);
        _composeCount.IsVisible = false;
        _composeCount.Margin = new Thickness(10, 0, 10, 2);
        _compose.HandlerChanged += OnComposeHandlerChanged;

        // Compose rows: reply bar, editor, character counter. The send button sits in column 1 and
        // spans the editor and counter rows.
        var composeColumn = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(44))
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        composeColumn.Add(CreateReplyBar());
        // Makes _replyBar span both the editor column and the send column.
        Grid.SetColumnSpan(_replyBar, 2);
        composeColumn.Add(_compose, 0, 1);
        composeColumn.Add(_composeCount, 0, 2);
        var send = CouncilVisual.ActionButton("paper-airplane.png", L.LoungeRoom_SendMessage, "action-send",
            () => SubmitCommentAsync(), 44);
        send.Padding = 11;
        send.VerticalOptions = LayoutOptions.End;
        composeColumn.Add(send, 1, 1);
        // Spanning two rows with End alignment keeps send level with the bottom of the editor or
        // counter as the editor grows.
        Grid.SetRowSpan(send, 2);
        _reactions = CouncilVisual.ActionButton("reaction.png", L.LoungeRoom_ReactionsSpeech, "action-reactions",
            () => ShowReactions(), 46);
        controls.Add(_reactions);
        var composeFrame = CouncilVisual.PanelBorder(composeColumn, 22);
        controls.Add(composeFrame, 1, 0);
        controls.Add(_microphone, 2, 0);
        _gifts = CouncilVisual.ActionButton("gift.png", L.LoungeRoom_SendGift, "action-gift", () => ShowGifts(), 46);
        _gifts.Background = new LinearGradientBrush(
            [
                new GradientStop(Color.FromArgb("#F8E26A"), 0), new GradientStop(Color.FromArgb("#C8102E"), .6f),
                new GradientStop(Color.FromArgb("#A10E2E"), 1)
            ], new Point(0, 0), new Point(1, 1));
        _gifts.Padding = 9;
        controls.Add(_gifts, 3, 0);
        content.Add(controls, 0, 6);
        // A 46×46 button with corner radius 23 (half of 46) renders as a circle.
        _microphone.WidthRequest = _microphone.HeightRequest = 46;
        _microphone.CornerRadius = 23;
        // The same border grey is used in both themes.
        _microphone.SetAppThemeColor(Button.BorderColorProperty, Color.FromArgb("#A8A8A8"), Color.FromArgb("#A8A8A8"));
        _microphone.BorderWidth = 1;
        // Bottom alignment keeps these buttons level with the compose frame's bottom while the
        // editor grows from 44 toward 112.
        foreach (var control in new View[] { _microphone, _reactions, _gifts })
            control.VerticalOptions = LayoutOptions.End;
        _root.Add(content);
        Content = _root;

        // Both Announcement and SeatRequestAnnouncement go through Announce; only urgent activity
        // takes the separate AnnounceUrgent path.
        _model.SocialSoundRequested += OnSoundRequested;
        _model.ChatMessageReceived += PlayChatSoundLater;
        _model.CommandAccepted += OnCommand;
        _model.PropertyChanged += Changed;
        _model.Announcement += Announce;
        _model.SeatRequestAnnouncement += Announce;
        _model.UrgentActivityAnnouncement += AnnounceUrgent;
        _model.SeatInviteChanged += OnSeatInvite;
        // The speech mode is read once here and pushed into the model before the page appears.
        _model.Speech = ReadSpeechMode();
        SizeChanged += (_, _) => SizeSeatColumns();

        // The arrow's IsVisible is bound to _latest.IsVisible, so it appears and disappears
        // together with the jump-to-latest button. It passes touches through and is hidden from
        // screen readers.
        View overflowArrow()
        {
            var arrow = GameStyle.Label("\u2304", 22, CouncilVisual.Cream, true);
            arrow.HorizontalOptions = LayoutOptions.End;
            arrow.VerticalOptions = LayoutOptions.End;
            arrow.InputTransparent = true;
            arrow.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisible), source: _latest));
            AutomationProperties.SetIsInAccessibleTree(arrow, false);
            return arrow;
        }
    }
}
