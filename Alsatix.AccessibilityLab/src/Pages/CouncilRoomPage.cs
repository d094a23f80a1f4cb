/*
 * Builds the council room's person, seat and message action menus and its activity strip, as one
 * part of the page class. Action lists come from PersonActionPlan using the current snapshot in
 * _model, plus local voice and mute state. Each list item is wrapped in a Func<bool> that starts
 * an async task without awaiting it and returns true at once. UpdateActivities must run after
 * Activity has built the strip. It reuses the chip buttons while the running activity kinds stay
 * the same, and keeps a one-second timer alive only while the page is visible and a poll is
 * unfinished.
 */
using Microsoft.Maui.Accessibility;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Created lazily by SafetyActions on first use, so the page pays nothing until a safety action
    /// is needed.
    /// </summary>
    private PlayerSafetyActions? _safetyActions;
    private IDispatcherTimer? _activityClock;
    /// <summary>
    /// Assigned in Activity; UpdateActivities checks it for null, so calling UpdateActivities
    /// before Activity skips only the description step.
    /// </summary>
    private Button _activityStripButton;
    /// <summary>
    /// Exists only while UpdateActivities finds an urgent activity; it is created there and stopped
    /// and set to null there as well.
    /// </summary>
    private IDispatcherTimer? _activityStripClock;

    private const double SeatGap = 8;

    private static readonly GridLength SeatWidth = new(1, GridUnitType.Star);

    private readonly Guid _id;

    private readonly CouncilViewModel _model;

    private readonly Grid _root;

    private readonly Image _background;

    private readonly CouncilSeatView[] _seats;

    private readonly Grid _seatGrid;

    private readonly Label _name;

    private readonly Label _number;

    private readonly Label _status;

    private readonly Label _welcome;

    private readonly Label _notice;

    private readonly VerticalStackLayout _messages;

    private readonly ScrollView _chat;

    private readonly Grid _joining;

    private readonly Grid _dock;

    private readonly Grid _roomLayout;

    private readonly Button _follow;

    private readonly Button _members;

    private readonly Button _ranking;

    private readonly Button _join;

    private readonly Button _retry;

    private readonly Button _older;

    private readonly Button _listen;

    private readonly Button _microphone;

    private readonly Button _options;

    private readonly Button _reactions;

    private readonly Button _gifts;

    private readonly Editor _compose;

    private readonly Label _composeCount;

    private bool _voiceJoinedShown;

    private readonly Dictionary<long, View> _messageViews;

    private const int MessageStep = 60;

    private int _messageWindow;

    private readonly Dictionary<long, (Label, Label)> _messageFolds;

    /// <summary>
    /// Read together with _blockedPeers by SafetyMuted; a player in either set counts as muted for
    /// the action menus.
    /// </summary>
    private readonly HashSet<Guid> _mutedPeers;

    private readonly HashSet<Guid> _blockedPeers;

    private readonly HashSet<Guid> _pendingBlocks;

    private Border? _sheet;

    private View? _sheetContent;

    private ModalAccessibilityScope? _sheetAccessibility;

    private View? _sheetReturnTarget;

    private int _sheetGeneration;

    private int? _voiceSeat;

    private bool _visible;

    private bool _leaving;

    private VisibleWindowFrame? _visibleFrame;

    private CouncilVoiceService? _voice;

    private readonly CouncilBackgroundSession _backgroundSession;

    private readonly CouncilCarrySession _carry;

    private bool _keepVoiceOnNavigation;

    private bool _sessionStopped;

    private Window? _sessionWindow;

    private readonly LiveAnnouncementQueue _announcements;

    private readonly ChatMessageSound _chatSound;

    private readonly Button _latest;

    private readonly Grid _chatAnchor;

    private bool _nearBottom;

    private bool _chatPlaced;

    private double _fullHeight;

    private double _fullWidth;

    private readonly object _changeGate;

    private readonly GiftCombo _giftCombo;

    private readonly Dictionary<Guid, string> _giftNames;

    private readonly List<(string, Label)> _giftBadges;

    private Action<string>? _giftSentLine;

    private IDispatcherTimer? _giftRunEnd;

    private bool _changeQueued;

    private bool _renderQueued;

    private bool _mediaQueued;

    private bool _sampleQueued;

    private (CouncilVoiceTicket, DateTimeOffset)? _entryVoice;

    private static readonly string[] NameColours = new[]
    {
        "#D93025",
        "#F9A825",
        "#188038",
        "#0B8043",
        "#7E57C2",
        "#F06292"
    };

    private readonly CouncilListeningIntent _listenIntent;

    private string? _lastVoiceStatus;

    private bool _voiceCanSpeak;

    private Action? _economyUpdate;

    private HashSet<Guid>? _seenRockets;

    private Image? _rocketFlight;

    private bool _rocketAnimating;

    private int _rocketEpoch;

    private IDispatcherTimer? _turnTicker;

    private (DateTimeOffset, int) _tickedSecond;

    private static readonly int[] GiftCounts = new[]
    {
        1,
        2,
        5,
        10,
        20
    };

    private static readonly string[] GiftKinds = new[]
    {
        "Coin",
        "Jewel",
        "Rocket",
        "Party",
        "Golden",
        "Whale"
    };

    private Action? _giftWalletRefresh;

    private static readonly Color TileLight = Color.FromArgb("#F8F9FA");

    private static readonly Color TileDark = Color.FromArgb("#2D3338");

    private static readonly Color PriceLight = Color.FromArgb("#666B70");

    private static readonly Brush ChosenStroke = Color.FromArgb("#1A873B");

    private static readonly Brush ChosenFill = Color.FromArgb("#D9F2E8");

    private Border? _inviteCard;

    private Label? _inviteTitle;

    private Label? _inviteTime;

    private Button? _inviteAccept;

    private Image? _inviteFace;

    private BoxView? _inviteTrack;

    private IDispatcherTimer? _inviteClock;

    private CouncilSeatInvite? _invite;

    private DateTimeOffset _inviteShownAt;

    private DateTimeOffset _inviteDeadline;

    private string? _answeredInvite;

    private BoxView? _sheetScrim;

    private bool _lifecycleWorking;

    private CouncilMediaService? _media;

    private readonly ImageButton _roomPicture;

    private Guid? _pictureId;

    private byte[]? _pictureBytes;

    private VerticalStackLayout? _musicBody;

    private VerticalStackLayout? _musicList;

    private Label? _musicTitle;

    private Label? _musicState;

    private Label? _musicLocal;

    private Button? _musicListen;

    private Button? _musicPlay;

    private readonly Dictionary<Guid, View> _musicRows;

    private readonly List<Button> _musicManageButtons;

    private IDispatcherTimer? _musicClock;

    private const string SpeechPreference = "council.speech";

    private readonly Dictionary<long, (ItemActions, Button)> _messageActions;

    private bool? _ownerPresent;

    private Dictionary<Guid, string>? _presenceBefore;

    private readonly Queue<string> _presenceLines;

    private Border? _presencePill;

    private Label? _presenceText;

    private bool _presenceRunning;

    private const int PresenceQueueLimit = 3;

    private List<Action<CouncilProgressSnapshot>>? _progressBindings;

    private Label? _progressStatus;

    private readonly TableSoundPlayer _rewardAudio;

    private Window? _rewardWindow;

    private bool _rewardForeground;

    private readonly Label _entryText;

    private Border? _entryBanner;

    private readonly Image _entryArt;

    private HashSet<Guid>? _previousClubMembers;

    private int _entryEpoch;

    private long? _lastGift;

    private Border? _giftBanner;

    private readonly Image _giftArt;

    private readonly Microsoft.Maui.Controls.Shapes.Ellipse _giftGlow;

    private readonly Label _giftText;

    private int _giftEpoch;

    private SparkleLayer? _sparkles;

    private GiftLaneView? _giftLane;

    private DateTimeOffset _echoSoundUntil;

    private Grid? _entrySweep;

    private BoxView? _entryLight;

    private bool _ownEntranceShown;

    private CouncilMessage? _replyingTo;

    private readonly Grid _replyBar;

    private readonly Label _replyText;

    private AudioShareSource? _shareSource;

    private bool _shareStarting;

    private bool _shareRetried;

    private static readonly Color[] Medals = new[]
    {
        Color.FromArgb("#F9A825"),
        Color.FromArgb("#BDC1C6"),
        Color.FromArgb("#A87500")
    };

    private readonly (Border, Image)[] _supporterFaces;

    private readonly string[] _supporterFiles;

    private GameNavigationGroup? _activityNavigation;

    private Button[]? _activityCells;

    private Action? _arrangeActivityGame;

    private bool _activityGameSheet;

    /// <summary>
    /// The visibility callback reads _visible each time it is invoked, not once at creation, so the
    /// actions always see the page's current state.
    /// </summary>
    private PlayerSafetyActions SafetyActions => _safetyActions ??= new PlayerSafetyActions(
        this,
        () => _visible,
        Announce);

    /// <summary>
    /// Voice-joined falls back to false while no voice service exists, so voice-only actions are
    /// left out before the room's audio starts.
    /// </summary>
    private PersonActionItem[] CouncilMemberActions(CouncilSnapshot s, CouncilMember member) =>
        PersonActionPlan.CouncilMember(
            s,
            member,
            _voice?.Joined ?? false,
            SafetyMuted(member.PlayerId));

    /// <summary>
    /// Blocking implies muting here: a blocked player who was never muted still reports true.
    /// </summary>
    private bool SafetyMuted(Guid playerId) => _mutedPeers.Contains(playerId) || _blockedPeers.Contains(playerId);

    /// <summary>
    /// Re-reads a member from a newer snapshot by PlayerId; if that player has left, it returns the
    /// stale instance rather than null, so callers always get a member.
    /// </summary>
    private static CouncilMember Fresh(CouncilSnapshot s, CouncilMember shown) =>
        s.Members.FirstOrDefault(m => m.PlayerId == shown.PlayerId) ?? shown;

    /// <summary>
    /// Narrows the full plan with PersonActionPlan.Quick. Each entry starts RunMemberActionAsync
    /// and discards the task, so selecting an item returns true before the action finishes.
    /// </summary>
    private (string Label, Func<bool> Action)[] MenuActions(CouncilSnapshot s, CouncilMember member, View? origin)
    {
        return PersonActionPlan.Quick(CouncilMemberActions(s, member)).Select(item => (
            item.Label,
            new Func<bool>(() => { _ = RunMemberActionAsync(member, item, origin); return true; }))).ToArray();
    }

    /// <summary>
    /// Seat menus are keyed only by seat index; the item's behaviour is chosen later by
    /// ApplySeatActionAsync.
    /// </summary>
    private (string Label, Func<bool> Action)[] SeatActions(CouncilSnapshot s, int seat) =>
        PersonActionPlan.CouncilSeat(s, seat).Select(item => (
            item.Label,
            new Func<bool>(() => { _ = ApplySeatActionAsync(seat, item); return true; }))).ToArray();

    /// <summary>
    /// Unlike the member and seat menus, the caller supplies the items, so the caller decides which
    /// message actions appear.
    /// </summary>
    private (string Label, Func<bool> Action)[] MessageActions(
            PersonActionItem[] items,
            CouncilMessage message,
            View origin) =>
        items.Select(item => (
            item.Label,
            new Func<bool>(() => { _ = RunMessageActionAsync(message, item, origin); return true; }))).ToArray();

    /// <summary>
    /// Attaches a long-press style menu to a member button. The menu is built once from the
    /// snapshot current at this call and is not rebuilt when the snapshot changes.
    /// </summary>
    private void AddCouncilMemberAction(Button button, CouncilMember member)
    {
        var snapshot = _model.Snapshot;
        // With no snapshot yet, the button gets no menu at all, not an empty one.
        if (snapshot is null)
        {
            return;
        }
        var actions = new ItemActions(button);
        // A null origin is passed, so actions started from this menu have no view to return focus
        // to.
        actions.Set(member.Name, MenuActions(snapshot, member, null), null);
        _sheetActions.Add(actions);
    }

    /// <summary>
    /// Posts the work to the main thread and returns true straight away, so the caller's menu can
    /// close before the action runs; SafeSafetyAction wraps the task.
    /// </summary>
    private static bool Queue(Func<Task> action)
    {
        MainThread.BeginInvokeOnMainThread(() => _ = SafeSafetyAction(action));
        return true;
    }

    /// <summary>
    /// Guards an action against a stale menu: if the item is no longer in the current list, the
    /// screen reader hears waitingText and the caller gets false.
    /// </summary>
    private bool Ready(PersonActionItem[] items, PersonActionItem item, string waitingText)
    {
        if (items.Contains(item))
        {
            return true;
        }
        SemanticScreenReader.Default.Announce(waitingText);
        return false;
    }

    private async Task CouncilMemberAction(CouncilSnapshot snapshot, CouncilMember member, PersonAction action)
    {
        await ActivateCouncilMemberActionAsync(snapshot, member, action);
    }

    /// <summary>
    /// Renders groups in a fixed order: Main, then Management, then Danger, skipping any empty
    /// group. Only Management gets a heading. For example, one Main item and two Danger items give
    /// one plain row and then two Danger rows, each with an 8-unit top margin, and no heading.
    /// </summary>
    private static void MenuSection(VerticalStackLayout column, PersonActionItem[] items, Func<PersonActionItem, Task> perform)
    {
        foreach (var group in new[] { PersonActionGroup.Main, PersonActionGroup.Management, PersonActionGroup.Danger })
        {
            var own = items.Where(item => item.Group == group).ToArray();
            if (own.Length == 0)
            {
                continue;
            }
            if (group == PersonActionGroup.Management)
            {
                column.Add(GameStyle.GroupTitle(L.LoungeAction_Management));
            }
            foreach (var item in own)
            {
                // The fourth argument is true only for Profile and Gift; the fifth flags Danger
                // rows. Each row's closure calls perform with its own item.
                var row = CouncilVisual.Button(
                    item.Label,
                    item.Action.ToString(),
                    () => perform(item),
                    item.Action is PersonAction.Profile or PersonAction.Gift,
                    group == PersonActionGroup.Danger);
                if (group == PersonActionGroup.Danger)
                {
                    row.Margin = new Thickness(0, 8, 0, 0);
                }
                column.Add(row);
            }
        }
    }

    /// <summary>
    /// Lays out the strip with the button in column 0 and the chip scroller in column 1.
    /// </summary>
    private View Activity()
    {
        _activityStripButton = CouncilVisual.Button(
            L.LoungeRoom_Activities,
            ada.ctq.dI(),
            () => ShowActivities(),
            true,
            false);
        // The 44-unit minimum height keeps the button a comfortable touch target despite the small
        // font and padding.
        _activityStripButton.FontSize = 13;
        _activityStripButton.Padding = new Thickness(12, 4);
        _activityStripButton.MinimumHeightRequest = 44;
        var indicator = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            Content = _activityChips,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never
        };
        // The scrolling chips are hidden from assistive technology with their children. Screen
        // readers get the summary through the button's description, which UpdateActivities sets.
        AutomationProperties.SetExcludedWithChildren(indicator, true);
        _activityStrip.Add(_activityStripButton);
        _activityStrip.Add(indicator, 1, 0);
        return _activityStrip;
    }

    private void UpdateActivities()
    {
        // A missing snapshot and a snapshot without Activities both hide the strip and produce an
        // empty chip list.
        var activities = _model.Snapshot?.Activities;
        _activityStrip.IsVisible = activities is not null;
        var chips = activities is null
            ? Array.Empty<CouncilActivityChip>()
            : CouncilActivityStrip.Running(activities, EstimatedServerNow(activities), _model.Snapshot?.ViewerId);
        if (_activityStripButton is not null)
        {
            SemanticProperties.SetDescription(_activityStripButton, CouncilActivityStrip.Description(chips));
        }
        // When the chip kinds differ from the existing button keys, for example [Poll, Quiz]
        // against [Poll], every button is rebuilt. Otherwise the existing buttons are kept and
        // only their text is updated.
        if (!chips.Select(chip => chip.Kind).SequenceEqual(_activityChipButtons.Keys))
        {
            _activityChips.Clear();
            _activityChipButtons.Clear();
            foreach (var chip in chips)
            {
                var kind = chip.Kind;
                // The closure opens the tool for this chip's own kind. The kind is also appended
                // to the button's identifier and image source.
                var button = CouncilVisual.Button(chip.Text, ada.ctq.di() + kind, () => OpenTool(kind), false, false);
                button.FontSize = 13;
                button.Padding = new Thickness(10, 4);
                button.MinimumHeightRequest = 44;
                button.LineBreakMode = LineBreakMode.TailTruncation;
                button.ImageSource = ada.ctq.dJ() + kind + ada.ctq.dj();
                _activityChips.Add(button);
                _activityChipButtons.Add(kind, button);
            }
        }
        else
        {
            foreach (var chip in chips)
            {
                // Text is assigned only when it changed, which avoids a property update on every
                // refresh for unchanged chips.
                if (_activityChipButtons[chip.Kind].Text != chip.Text)
                {
                    _activityChipButtons[chip.Kind].Text = chip.Text;
                }
            }
        }
        // Urgent means the page is visible and a poll exists that has not finished. A hidden page
        // or a finished poll stops the timer.
        var urgent = _visible && activities?.Poll is { Finished: false };
        // The null check means repeated refreshes never start a second timer while one is already
        // running.
        if (urgent && _activityStripClock is null)
        {
            _activityStripClock = Dispatcher.CreateTimer();
            _activityStripClock.Interval = TimeSpan.FromSeconds(1);
            _activityStripClock.Tick += OnActivityStripTick;
            _activityStripClock.Start();
        }
        else if (!urgent && _activityStripClock is not null)
        {
            _activityStripClock.Stop();
            _activityStripClock = null;
        }
    }
}
