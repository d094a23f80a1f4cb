/*
 * Runs a four-seat Estimation card table for either an online session or a local practice game
 * restored from saved state. The view model drives the page: every property change is coalesced
 * into one main-thread Render, which refreshes the seats, the call plate, the said bubbles, the
 * hand, the trick, the call or estimate chips and the round summary. A separate CardShown event
 * animates thrown cards and the sweep toward a trick winner; while `_sweeping` is set, Render
 * leaves the trick alone. Appearing, disappearing and window stop, resume and destroy events enter
 * and leave the model, run the countdown timer, chain communication shutdowns and dispose voice
 * once. A queued fit pass sizes the arena height from the scroll viewport, and the hand's card
 * width follows the page width.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Controls.Shapes;
using System.Text.Json;
using Alsatix.Client;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Estimation;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class EstimationGamePage : ClubPage
{
    private const double HandGap = 4;
    private const double HandCardMinimum = 36;
    private const double HandCardMaximum = 66;
    /// <summary>
    /// Height-to-width ratio used for every card view; a card 50 wide is about 72.2 tall.
    /// </summary>
    private const double CardRatio = 1.4444444444444444;
    /// <summary>
    /// The 13 hand slots fill a 7-column, 2-row grid as column slot % 7 and row slot / 7, so slot
    /// 12 sits in column 5 of row 1.
    /// </summary>
    private const int HandColumns = 7;
    /// <summary>
    /// Navigation row offset for hand cards, which keeps them after rows 0 to 3 used by the table
    /// stop and the choice controls; hand rows become 16 and 17.
    /// </summary>
    private const int HandRow = 16;
    private readonly EstimationGameViewModel _model;
    private readonly TableSoundPlayer _audio;
    private readonly GameNavigationGroup _navigation;
    /// <summary>
    /// Live hand card views keyed by card id, so ShowHand can diff the model's hand against what is
    /// on screen.
    /// </summary>
    private readonly Dictionary<int, PlayingCardView> _handCards = [];
    /// <summary>
    /// Maps each grid slot to the card id it holds, or null when free, so remaining cards stay put
    /// when others are played and new cards take the lowest free slot.
    /// </summary>
    private readonly int?[] _handSlots = new int?[13];
    /// <summary>
    /// Trick cards on the felt keyed by seat index; the stored card id lets ShowTrick detect that a
    /// seat's card changed.
    /// </summary>
    private readonly Dictionary<int, (int Card, Border View)> _trick = [];
    private readonly Label[] _tags = new Label[4];
    private readonly Border[] _said = new Border[4];
    private readonly Label[] _saidText = new Label[4];
    /// <summary>
    /// Last said text shown per place, so a bubble only pops again when its text changes; empty
    /// means no bubble.
    /// </summary>
    private readonly string[] _saidShown = Enumerable.Repeat("", 4).ToArray();
    private readonly TableSeatStrip _seats;
    private readonly TableTopBar _top;
    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit? _finish;
    private readonly TableResultCard _result;
    private readonly EstimationRoundCard _roundCard;
    private readonly TableStatusLine _status;
    private readonly AbsoluteLayout _felt;
    private readonly Grid _arena, _hand;
    private readonly Label _badge, _info, _callNumber;
    private readonly Border _callPlate;
    private readonly GraphicsView _callSuit;
    private readonly Button _tableStop;
    private readonly Border _choices;
    private readonly VerticalStackLayout _choiceBody;
    private readonly Grid _table;
    private readonly Grid _tableHeading;
    private readonly Grid _tableHost;
    private readonly Border _tableSurface, _dock;
    private readonly ScrollView _pageScroll;
    private readonly Button _retry, _withdraw;
    private readonly TableVoiceService _voice;
    private readonly TableCommunicationViewModel? _communication;
    /// <summary>
    /// Chain of pending communication deactivations; activation awaits it so a new session never
    /// starts before the previous shutdown finishes.
    /// </summary>
    private Task _communicationStop = Task.CompletedTask;
    /// <summary>
    /// Holds the single voice disposal task once started, so later callers await the same work.
    /// </summary>
    private Task? _voiceDisposal;
    private Window? _voiceWindow;
    private IDispatcherTimer? _countdown;
    /// <summary>
    /// Cancellation source of the running trick sweep; SweepTrickAsync compares its own source
    /// against this by reference to know whether it still owns the cleanup.
    /// </summary>
    private CancellationTokenSource? _sweep;
    private bool _visible, _renderQueued, _fitQueued, _allowLeave, _leaving, _windowStopped, _navigationReady, _dockLit, _sweeping;
    /// <summary>
    /// Arena height chosen by FitArena and used for card geometry instead of the arena's measured
    /// height; it stays 0 until the first fit.
    /// </summary>
    private double _arenaHeight;
    /// <summary>
    /// Starting at -1 makes the first view look like a new round to ShowHand; `_callSuitShown` is
    /// the suit the call plate's drawable currently paints.
    /// </summary>
    private int _handRound = -1, _callSuitShown;
    /// <summary>
    /// The chosen call survives the rebuilds of the call chips, so re-rendering does not reset the
    /// player's choice.
    /// </summary>
    private int _pickedTricks, _pickedTrump;
    private string? _choiceShown;
    /// <summary>
    /// Preferences key under which the local game state is stored as JSON.
    /// </summary>
    internal const string SaveKey = "estimation.local.v1";

    public EstimationGamePage(PlatformSession? online) : this(online, null) { }
    public EstimationGamePage(EstimationSavedState saved) : this(null, saved) { }

    private EstimationGamePage(PlatformSession? online, EstimationSavedState? saved) : base(TitleFor(online))
    {
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindGameBackground(this, EstimationGame.Identifier);
        // The viewer id is captured once; the online model's current-session check compares the
        // live platform and player against it and turns false after an account or platform change.
        var viewer = online?.EstimationSnapshot?.View.ViewerId;
        _model = online is null
            ? new EstimationGameViewModel(new PageDialogs(this), MainThread.BeginInvokeOnMainThread, saved)
            : new EstimationGameViewModel(online, new PageDialogs(this),
                () => ReferenceEquals(online, OnlineServices.Current.Platform) && OnlineServices.Current.Player?.PlayerId == viewer,
                MainThread.BeginInvokeOnMainThread);
        // Each local save replaces the stored JSON; serialization or storage errors are logged
        // rather than thrown.
        _model.LocalSaved += state =>
        {
            try { Preferences.Default.Set(SaveKey, JsonSerializer.Serialize(state)); }
            catch (Exception error) { AppFaultLog.Record("EstimationSave", error); }
        };
        _model.AnnouncementRequested += Announce;
        _model.AlertRequested += message => { if (_visible) _status.Show(message); };
        _model.LeaveRequested += LeaveTable;
        _model.CardShown += OnCardShown;
        // Any model change only requests a render; RequestRender collapses a burst of changes into
        // one pass.
        _model.PropertyChanged += (_, _) => RequestRender();
        _audio = new TableSoundPlayer(AdditionalGameSoundPlan.Bank);
        // Sounds play only while the page is visible, its window is running and the session is
        // still current.
        _model.SoundRequested += steps => { if (_visible && !_windowStopped && _model.IsCurrentSession) _audio.Play(steps); };
        _navigation = new GameNavigationGroup(() => { }) { HasSelection = () => false };
        if (online is not null)
        {
            // Voice and communication exist only online; offline they stay null, and the null
            // checks in Render, ShowVoiceStates and the lifecycle methods rely on that.
            _voice = new TableVoiceService(OnlineServices.Current);
            _communication = new TableCommunicationViewModel(online, _voice, () => _model.IsCurrentSession, MainThread.BeginInvokeOnMainThread);
            _communication.AnnouncementRequested += Announce;
            _communication.ReactionReceived += reaction =>
            {
                if (!_visible || !_model.IsCurrentSession) return;
                // A reaction is routed to a seat chip by matching the sender to a bound player and
                // that player's seat; unknown senders are ignored.
                var participant = _communication.Binding.Players.FirstOrDefault(player => player.PlayerId == reaction.SenderId);
                if (participant is not null && _seats.Seats.TryGetValue(participant.SeatIndex, out var chip)) chip.ShowReaction(reaction.ImageName);
            };
            _communication.Voice.PropertyChanged += (_, _) => ShowVoiceStates();
        }
        _sheet = new TableOptionsSheet(EstimationGame.Identifier, _communication);
        _top = new TableTopBar(TitleFor(online), "Estimation", () => _ = _model.LeaveAsync(), () => _sheet.Toggle(_top.OptionsButton));
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _navigation.Refresh();
        };
        _top.AddReadState(() => _model.StateDescription, Announce);
        _seats = new TableSeatStrip(4, _ => GameStyle.Gold);
        foreach (var (seat, chip) in _seats.Seats) chip.Tapped += () => _sheet.OpenProfile(seat);

        _badge = GameStyle.Label("", 15, GameStyle.OnFelt, true);
        _info = GameStyle.Label("", 15, GameStyle.Muted);
        _callNumber = GameStyle.Label("", 22, GameStyle.Ink, true);
        _callSuit = new DecorativeGraphicsView { Drawable = new SuitDrawable(() => _callSuitShown), WidthRequest = 24, HeightRequest = 24 };
        _callPlate = new Border
        {
            IsVisible = false, Padding = new Thickness(8, 2), BackgroundColor = Colors.White, StrokeShape = new RoundRectangle { CornerRadius = 10 },
            Content = new HorizontalStackLayout { Spacing = 4, Children = { _callNumber, _callSuit } }
        };
        // The call plate is hidden from screen readers because ShowCall puts the same call in the
        // table stop's description.
        AutomationProperties.SetIsInAccessibleTree(_callPlate, false);
        _tableHeading = new Grid { ColumnSpacing = 8, ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        _tableHeading.Add(_badge, 0, 0);
        _tableHeading.Add(_callPlate, 1, 0);
        // Left-to-right flow keeps the absolute trick and tag coordinates from being mirrored in
        // right-to-left languages.
        _felt = new AbsoluteLayout { FlowDirection = FlowDirection.LeftToRight };
        for (int place = 0; place < 4; place++)
        {
            _tags[place] = GameStyle.Label("", 12, GameStyle.OnFelt, true);
            AutomationProperties.SetIsInAccessibleTree(_tags[place], false);
            _felt.Add(_tags[place]);
            _saidText[place] = GameStyle.Label("", 14, GameStyle.Ink, true);
            _saidText[place].HorizontalTextAlignment = TextAlignment.Center;
            _said[place] = new Border
            {
                IsVisible = false, BackgroundColor = Colors.White, Padding = new Thickness(6, 2), ZIndex = 4,
                StrokeShape = new RoundRectangle { CornerRadius = 12 }, Content = _saidText[place]
            };
            AutomationProperties.SetIsInAccessibleTree(_said[place], false);
            _felt.Add(_said[place]);
        }
        // A transparent button laid over the felt acts as the table's one accessible focus stop at
        // navigation row 0; ShowCall keeps its description in step with the call and the trick.
        _tableStop = new Button { AutomationId = "estimation-table", Text = "", BackgroundColor = Colors.Transparent, BorderWidth = 0 };
        _navigation.Add(_tableStop, 0, 0);
        _arena = new Grid { Children = { _felt, _tableStop } };
        // Any arena resize re-places tags, bubbles and trick cards, because their bounds are
        // absolute positions derived from the arena size.
        _arena.SizeChanged += (_, _) => LayoutArena();
        _table = new Grid { RowSpacing = 6, RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
        _table.Add(_tableHeading, 0, 0);
        _table.Add(_arena, 0, 1);
        _tableSurface = new Border { Content = _table, Padding = 8, StrokeThickness = 1, Stroke = GameStyle.Gold.WithAlpha(.4f), StrokeShape = new RoundRectangle { CornerRadius = 18 } };
        _roundCard = new EstimationRoundCard(() => _ = _model.RequestNextRoundAsync());
        _tableHost = new Grid { Children = { _tableSurface, _roundCard } };
        // A host resize schedules a fit instead of fitting at once, so several size events in one
        // layout pass cause one fit.
        _tableHost.SizeChanged += (_, _) => RequestFit();

        _choiceBody = new VerticalStackLayout { Spacing = 8 };
        _choices = new Border { IsVisible = false, Padding = 10, StrokeThickness = 0, Content = _choiceBody };
        _hand = new Grid { ColumnSpacing = HandGap, RowSpacing = HandGap, HorizontalOptions = LayoutOptions.Center, FlowDirection = FlowDirection.LeftToRight };
        // Columns and rows start at the largest card size; SizeHand shrinks them to the page
        // width.
        for (int column = 0; column < HandColumns; column++) _hand.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(HandCardMaximum)));
        for (int row = 0; row < 2; row++) _hand.RowDefinitions.Add(new RowDefinition(new GridLength(HandCardMaximum * CardRatio)));
        _dock = new Border
        {
            Padding = 8, StrokeThickness = 2, Stroke = GameStyle.Gold.WithAlpha(.3f), StrokeShape = new RoundRectangle { CornerRadius = 18 },
            Content = new VerticalStackLayout { Spacing = 8, Children = { _choices, _hand } }
        };
        _status = new TableStatusLine(44);
        _retry = GameStyle.Button(L.Common_Retry, "estimation-retry", () => _ = _model.RetryAsync(), true);

        // FitArena adds up the heights of every visible body child except the table host, so
        // adding or reordering body children changes the arena height.
        Body.Add(_seats);
        Body.Add(_tableHost);
        Body.Add(_status);
        Body.Add(_retry);
        Body.Add(_dock);
        if (_voice is not null) Body.Add(_voice.Host);

        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, "estimation-sounds"));
        // Store and withdraw appear only for seated online players; otherwise `_withdraw` stays
        // null and Render skips it.
        if (online is not null && !online.IsSpectating)
            _sheet.AddGameItem(GameStyle.Button(L.Navigation_Store, "estimation-store", OpenStore, true));
        _sheet.AddGameItem(_info);
        _sheet.AddRules(L.EstimationTable_Rules, L.Estimation_Rules);
        if (online is not null && !online.IsSpectating)
        {
            _withdraw = GameStyle.Button(L.Table_Withdraw, "estimation-withdraw", () =>
            {
                _sheet.Close(false);
                _ = _model.LeaveAsync();
            }, true);
            _sheet.AddEndItem(_withdraw);
        }
        // Offline the result card gets no leave action.
        _result = new TableResultCard("Estimation", online is null ? null : () => _ = _model.LeaveAsync());
        _pageScroll = PageScroll;
        AddFrame(_top, _sheet);
        AddOverlay(_result);
        SizeChanged += (_, _) => AdaptToWidth();
        _pageScroll.SizeChanged += (_, _) => RequestFit();
        // The finish exit only exists online; it gets a finished-or-cancelled check and a busy
        // check that holds it off while the sheet is open, a leave is running or a sweep is
        // playing.
        if (online is not null)
            _finish = new TableFinishExit(this, () => _model.View?.Status is SessionState.Finished or SessionState.Cancelled,
                () => _sheet.IsOpen || _leaving || _sweeping, LeaveTable, _top);
        GameInteractionSession.Attach(this, _model, () => _model.Prompt, () => _model.View?.Status == SessionState.Playing,
            () => _model.StateDescription, () => _model.IsCurrentSession);
    }

    private static string TitleFor(PlatformSession? online)
    {
        return online is not null ? L.Games_Estimation : L.EstimationTable_Practice;
    }

    /// <summary>
    /// Render requests made while hidden are dropped, and OnAppearing renders directly; the flag
    /// keeps at most one render queued.
    /// </summary>
    private void RequestRender()
    {
        if (!_visible || _renderQueued) return;
        _renderQueued = true;
        MainThread.BeginInvokeOnMainThread(RenderQueued);
    }


    /// <summary>
    /// Applies the model state to every control; each helper compares before it writes, so a
    /// repeated render with no changes touches little.
    /// </summary>
    private void Render()
    {
        // The captured focus is disposed when Render returns.
        using var focus = WindowsGameFocus.Capture(this);
        _finish?.Check();
        var v = _model.View;
        _top.SetProblem(_model.ConnectionProblem);
        _status.Prompt = _model.Prompt;
        _result.Show(_model.Result);
        _retry.IsVisible = _model.ShowRetry;
        _retry.IsEnabled = !_model.IsBusy;
        if (_sheet.Social is { } social) social.IsVisible = _model.IsCurrentSession;
        if (_withdraw is not null)
        {
            string? status = v?.Status;
            // Withdraw shows during Playing, RoundOver or Waiting unless the viewer has withdrawn;
            // with no view the status is null, so the check stops before reading the players.
            _withdraw.IsVisible = (status == SessionState.Playing || status == SessionState.RoundOver || status == SessionState.Waiting) && !v.Players.Any(p => p.ParticipantId == v.ViewerId && p.Withdrawn);
        }
        // The hand dock is only for seated players, never for spectators.
        _dock.IsVisible = v is not null && !_model.IsSpectator;
        // With no view yet, every seat, label, choice and card is cleared instead of drawn.
        if (v is null)
        {
            _badge.Text = _info.Text = "";
            _roundCard.Close();
            _callPlate.IsVisible = _choices.IsVisible = false;
            foreach (var seat in _seats.Seats.Values) seat.IsVisible = false;
            ClearTable();
            return;
        }
        _badge.Text = _info.Text = L.EstimationTable_Badge(v.Round, v.Rounds);
        foreach (var player in v.Players)
        {
            if (!_seats.Seats.TryGetValue(player.SeatIndex, out var chip)) continue;
            chip.IsVisible = true;
            var said = _model.Said(player.SeatIndex);
            // Seat text prefers the said text; otherwise, during play with an estimate made, it
            // shows tricks against estimate (for example 1 of 3), and in any other case it shows
            // points.
            var score = said.Length > 0 ? said : player.Estimate >= 0 && v.Status == SessionState.Playing ? L.EstimationTable_TricksOf(player.Tricks, player.Estimate) : L.EstimationTable_SeatPoints(player.Score);
            // Marks joins only the non-empty parts: the caller label, and the points while the
            // seat text is showing tricks against estimate.
            var marks = string.Join(L.Common_ListSeparator, new[] { player.SeatIndex == v.Caller ? L.EstimationTable_Caller : "", said.Length == 0 && player.Estimate >= 0 && v.Status == SessionState.Playing ? L.EstimationTable_SeatPoints(player.Score) : "" }.Where(value => value.Length > 0));
            chip.Update(_model.SeatIdentity(player.SeatIndex), score, player.SeatIndex == v.CurrentPlayer && v.Status == SessionState.Playing, player.Withdrawn, L.NinetyNineTable_Withdrawn, marks);
        }
        // The hand is shown before the trick and the choices, and navigation is refreshed after
        // all of them, so new buttons are focusable in the same pass.
        ShowCall(v); ShowSaid(v); ShowHand(v); ShowTrick(v); ShowChoices(v); ShowRoundCard();
        _navigation.Refresh();
        // The dock border turns full gold only when it is the viewer's turn and the model allows
        // play; it is written only when that changes.
        var turn = v.TurnPlayerId == v.ViewerId && _model.CanPlay;
        if (turn != _dockLit)
        {
            _dockLit = turn;
            _dock.Stroke = turn ? GameStyle.Gold : GameStyle.Gold.WithAlpha(.3f);
        }
        ShowVoiceStates();
    }

    /// <summary>
    /// Rotates seats so the viewer sits at place 0 (bottom), and a negative viewer seat counts as
    /// 0; with the viewer at seat 2, seat 1 gives (1 - 2 + 4) % 4 = 3, the right side.
    /// </summary>
    private int Place(int seat) => (seat - Math.Max(0, _model.ViewerSeat) + 4) % 4;


    /// <summary>
    /// The side is the smaller of arena width / 5.2 and arena height / 3.4667, clamped to 34..96;
    /// at 520 by 260 that is min(100, 75) = 75, so the card is 75 by about 108.3.
    /// </summary>
    private (double Width, double Height) CardSize()
    {
        // Cards follow the felt, never outgrow it.
        double side = Math.Clamp(Math.Min(_arena.Width / 5.2, _arenaHeight / 3.4666666666666663), 34, 96);
        return (side, side * CardRatio);
    }


    /// <summary>
    /// Place 0 sits 0.56 card heights below the centre and place 2 the same distance above, while
    /// places 1 and 3 sit 1.2 card widths left and right; each has a small tilt in degrees, and any
    /// place of 3 or more lands on the right.
    /// </summary>
    private (double X, double Y, double Angle) TrickSpot(int place)
    {
        var (width, height) = CardSize();
        double x = _arena.Width / 2, y = _arenaHeight / 2;
        return place switch
        {
            0 => (x, y + height * 0.56, -2),
            1 => (x - width * 1.2, y, -7),
            2 => (x, y - height * 0.56, 3),
            _ => (x + width * 1.2, y, 7),
        };
    }



    /// <summary>
    /// Offsets that point from the centre out toward each place's edge; thrown cards start here and
    /// swept cards travel here.
    /// </summary>
    private (double X, double Y) ExitOffset(int place) => place switch
    {
        0 => (0, _arenaHeight * 0.6),
        1 => (-_arena.Width * .5, 0),
        2 => (0, -_arenaHeight * .6),
        _ => (_arena.Width * .5, 0),
    };

    /// <summary>
    /// Places each player's name tag beside its trick spot, a 140 by 36 said bubble centred on it,
    /// and re-places the current trick cards, all from the same CardSize and TrickSpot maths.
    /// </summary>
    private void LayoutArena()
    {
        // The negated comparison also skips an unmeasured or NaN width before the first layout.
        if (!(_arena.Width > 0)) return;
        var (width, height) = CardSize();
        for (int place = 0; place < _tags.Length; place++)
        {
            var (x, y, _) = TrickSpot(place);
            // Tags get at least 40 wide; place 0 gets an empty rect because the viewer's own tag
            // is blank.
            var bounds = place switch
            {
                1 => new Rect(2, y + height / 2 + 2, Math.Max(40, x + width / 2 - 2), 20),
                3 => new Rect(x - width / 2, y + height / 2 + 2, Math.Max(40, _arena.Width - x + width / 2 - 2), 20),
                2 => new Rect(x + width / 2 + 6, y - height / 2, Math.Max(40, _arena.Width - x - width / 2 - 8), 20),
                _ => new Rect(0, 0, 0, 0),
            };
            AbsoluteLayout.SetLayoutBounds(_tags[place], bounds);
            AbsoluteLayout.SetLayoutBounds(_said[place], new Rect(x - 70, y - 18, 140, 36));
        }
        foreach (var (seat, (_, view)) in _trick)
        {
            var (x, y, angle) = TrickSpot(Place(seat));
            AbsoluteLayout.SetLayoutBounds(view, new Rect(x - width / 2, y - height / 2, width, height));
            view.Rotation = angle;
        }
    }

    private void ShowCall(EstimationView view)
    {
        // The plate shows only once there is a caller and the round is in play or just over.
        bool shown = view.Caller >= 0 && (view.Status == SessionState.Playing || view.Status == SessionState.RoundOver);
        if (_callPlate.IsVisible != shown) _callPlate.IsVisible = shown;
        if (shown)
        {
            var number = view.CallTricks.ToString(UiText.Culture);
            if (_callNumber.Text != number) _callNumber.Text = number;
            // The suit drawable reads `_callSuitShown` when it draws, so changing the value needs
            // Invalidate to repaint.
            if (_callSuitShown != view.Trump)
            {
                _callSuitShown = view.Trump;
                _callSuit.Invalidate();
            }
        }
        var description = view.Caller >= 0 ? L.Estimation_CallerSet(_model.ShortName(view.Caller), _model.CallText) + T.Ch + _model.TrickLine : L.EstimationTable_Trick;
        // Rewriting an unchanged description is skipped, which avoids needless screen reader
        // updates on the focused stop.
        if (SemanticProperties.GetDescription(_tableStop) != description) SemanticProperties.SetDescription(_tableStop, description);
    }

    private void ShowSaid(EstimationView view)
    {
        // Bubbles are keyed by place, not seat, so they follow the viewer-relative layout.
        foreach (var player in view.Players)
        {
            int place = Place(player.SeatIndex);
            // The viewer's own place gets no tag unless they are spectating.
            var tag = place == 0 && !_model.IsSpectator ? "" : _model.ShortName(player.SeatIndex);
            if (_tags[place].Text != tag) _tags[place].Text = tag;
            // While choices are open, every bubble is cleared so it does not cover the table
            // during the decision.
            var said = _model.Choosing ? "" : _model.Said(player.SeatIndex);
            if (_saidShown[place] == said) continue;
            _saidShown[place] = said;
            var mark = _said[place];
            // Stops an unfinished pop from an earlier text before the bubble is reused.
            mark.AbortAnimation(T.Vt);
            if (said.Length == 0)
            {
                mark.IsVisible = false;
                continue;
            }
            _saidText[place].Text = said;
            mark.IsVisible = true;
            if (GameMotionPreferences.Reduced)
            {
                mark.Scale = 1; mark.Opacity = 1;
            }
            else
            {
                mark.Opacity = 0;
                // Over 360 ms the bubble grows from half size to full while its opacity reaches 1
                // halfway through; the finish callback sets the final values.
                new Animation(delegate(double value) { mark.Scale = .5 + .5 * value; mark.Opacity = Math.Min(1, value * 2); }, 0, 1, Easing.SpringOut)
                    .Commit(mark, T.Vt, 16, 360, null, delegate { mark.Scale = 1; mark.Opacity = 1; });
            }
        }
    }


    private Border CreateTrickCard(int cardId)
    {
        // Builds the image source from the CardAssets scheme, the lowercased suit, the separator,
        // the rank and the extension.
        var card = OnlineEstimationRules.Card(cardId);
        var front = new Border
        {
            BackgroundColor = Colors.White,
            Stroke = Color.FromArgb("#202020"),
            StrokeThickness = 1,
            Padding = 2,
            InputTransparent = true,
            StrokeShape = new RoundRectangle { CornerRadius = 7 },
            Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), .28f, 5, new Point(0, 2)),
            Content = new Image { Source = $"{Core.CardAssets.Scheme}{card.Suit.ToLowerInvariant()}{Core.CardAssets.Separator}{card.Rank}{Core.CardAssets.Extension}", Aspect = Aspect.AspectFit },
        };
        return front;
    }

    /// <summary>
    /// Puts a card at a seat's trick spot, replacing any card already there, and returns the new
    /// view.
    /// </summary>
    private Border PlaceTrickCard(int seat, int cardId, bool thrown)
    {
        if (_trick.Remove(seat, out var replaced)) _felt.Remove(replaced.View);
        var view = CreateTrickCard(cardId);
        _trick[seat] = (cardId, view);
        _felt.Add(view);
        var (x, y, turn) = TrickSpot(Place(seat));
        var (width, height) = CardSize();
        AbsoluteLayout.SetLayoutBounds(view, new Rect(x - width / 2, y - height / 2, width, height));
        view.Rotation = turn;
        // The throw is skipped under reduced motion or before the arena has a width, since the
        // offsets would be meaningless.
        if (thrown && !GameMotionPreferences.Reduced && _arena.Width > 0)
        {
            var (fromX, fromY) = ExitOffset(Place(seat));
            // A thrown card starts at its seat's exit offset, invisible and 12% oversized, with an
            // extra 10° twist whose sign depends on whether the place is even or odd.
            view.TranslationX = fromX; view.TranslationY = fromY; view.Opacity = 0; view.Scale = 1.12;
            var fly = new Animation(delegate(double value)
            {
                view.TranslationX = fromX * (1 - value);
                view.TranslationY = fromY * (1 - value);
                // Opacity reaches 1 after a third of the 240 ms flight, while position, scale and
                // twist ease in for the whole flight.
                view.Opacity = Math.Min(1, value * 3);
                view.Scale = 1.12 - .12 * value;
                view.Rotation = turn + (1 - value) * (Place(seat) % 2 == 0 ? 10 : -10);
            });
            fly.Commit(view, "card-throw", 16, 240, Easing.CubicOut, delegate
            {
                view.TranslationX = view.TranslationY = 0; view.Opacity = 1; view.Scale = 1; view.Rotation = turn;
            });
        }
        return view;
    }

    private void ShowTrick(EstimationView view)
    {
        // Motion owns the trick until it has settled.
        if (_sweeping) return;
        // Outside Playing the trick counts as empty, so leftover cards are removed.
        var cards = view.Status == SessionState.Playing ? view.Trick : Array.Empty<EstimationTrickCard>();
        // A seat's card is removed when the view has no card for that seat or has a different card
        // id there; the keys are copied first because the loop changes the dictionary.
        foreach (var seat in _trick.Keys.Where(seat => !cards.Any(card => card.Seat == seat && card.Card.Id == _trick[seat].Card)).ToArray())
        {
            _felt.Remove(_trick[seat].View);
            _trick.Remove(seat);
        }
        // Missing cards are added without the throw animation; only OnCardShown throws.
        foreach (var card in cards) if (!_trick.ContainsKey(card.Seat)) PlaceTrickCard(card.Seat, card.Card.Id, false);
    }


    /// <summary>
    /// Animates a single played card, and when it finishes a trick, shows the whole trick before
    /// sweeping it toward the winner.
    /// </summary>
    private void OnCardShown(EstimationCardShown shown)
    {
        if (!_visible || _windowStopped || _model.View is not { } before) return;
        // Any running sweep is finished first so its cards are gone before the new card arrives.
        SettleSweep();
        if (shown.TrickWinner is not { } winner)
        {
            // A mid-trick card is drawn from the current trick minus the shown seat, and then
            // thrown in separately so it animates instead of just appearing.
            ShowTrick(before with { Trick = before.Trick.Where(card => card.Seat != shown.Seat).ToArray() });
            PlaceTrickCard(shown.Seat, shown.CardId, true);
            return;
        }
        // For a finished trick the other cards come from LastTrick, skipping seats already on the
        // felt and the shown seat, which is thrown in next.
        foreach (var card in before.LastTrick)
        {
            if (card.Seat == shown.Seat || _trick.ContainsKey(card.Seat)) continue;
            PlaceTrickCard(card.Seat, card.Card.Id, false);
        }
        PlaceTrickCard(shown.Seat, shown.CardId, true);
        // Setting `_sweeping` before the sweep starts keeps ShowTrick from redrawing the felt
        // until the sweep settles.
        _sweeping = true;
        var visit = _sweep = new();
        _ = SweepTrickAsync(winner, visit);
    }


    /// <summary>
    /// Waits 420 ms (500 under reduced motion), outlines the winner's card in gold at a higher
    /// z-index, waits 260 ms (300), then over 280 ms slides every trick card toward the winner's
    /// exit offset while fading and shrinking it; reduced motion skips the slide.
    /// </summary>
    private async Task SweepTrickAsync(int winner, CancellationTokenSource visit)
    {
        try
        {
            var reduced = GameMotionPreferences.Reduced;
            await Task.Delay(reduced ? 500 : 420, visit.Token);
            if (_trick.TryGetValue(winner, out var entry))
            {
                entry.View.Stroke = GameStyle.Gold;
                entry.View.StrokeThickness = 3;
                entry.View.ZIndex = 5;
            }
            await Task.Delay(reduced ? 300 : 260, visit.Token);
            if (!reduced)
            {
                var views = _trick.Values.Select(t => t.View).ToArray();
                var exit = ExitOffset(Place(winner));
                var toX = exit.X;
                var toY = exit.Y;
                var done = new TaskCompletionSource();
                new Animation(delegate(double value)
                {
                    foreach (var view in views)
                    {
                        view.TranslationX = toX * value;
                        view.TranslationY = toY * value;
                        view.Opacity = 1 - value;
                        view.Scale = 1 - .35 * value;
                    }
                }).Commit(_felt, "trick-sweep", 16, 280, Easing.CubicIn, delegate { done.TrySetResult(); });
                // Waiting on the animation with the token lets SettleSweep cut the sweep short at
                // any point.
                await done.Task.WaitAsync(visit.Token);
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Cleanup runs only if this sweep is still current; if SettleSweep already ran,
            // `_sweep` no longer matches and the trick is not cleared twice.
            if (ReferenceEquals(_sweep, visit)) SettleSweep();
        }
    }

    /// <summary>
    /// Ends a sweep: it cancels the delay, stops the animation, drops every trick card and redraws
    /// from the model's current view; with no sweep running it does nothing.
    /// </summary>
    private void SettleSweep()
    {
        if (!_sweeping) return;
        _sweeping = false;
        _sweep?.Cancel();
        _sweep = null;
        _felt.AbortAnimation("trick-sweep");
        foreach (var view in _trick.Values) _felt.Remove(view.View);
        _trick.Clear();
        if (_visible && _model.View is { } v) ShowTrick(v);
    }
    private void ShowChoices(EstimationView view)
    {
        var choosing = _model.Choosing && view.Status == SessionState.Playing;
        var moves = choosing ? _model.LegalMoves : Array.Empty<EstimationMove>();
        // The key changes when the phase, the round or the legal moves change; each move is
        // encoded as kind * 1000 + tricks * 10 + trump, so kind 1, 5 tricks and trump 3 give 1053.
        var shown = choosing ? $"{view.Phase}:{view.Round}:{string.Join(',', moves.Select(move => (int)move.Kind * 1000 + move.Tricks * 10 + move.Trump))}" : "";
        // With unchanged moves the chips are kept and only dimmed to 0.6 while the player may not
        // act.
        if (shown == _choiceShown) { if (choosing) _choices.Opacity = _model.CanPlay ? 1 : .6; return; }
        _choiceShown = shown;
        // Old chips must leave the navigation group before the body is cleared, or focus could
        // land on detached buttons.
        foreach (var item in Descendants<Button>(_choiceBody)) _navigation.Remove(item);
        _choiceBody.Clear();
        if (!choosing) { _choices.AbortAnimation("choices-in"); _choices.IsVisible = false; return; }
        if (view.Phase == EstimationGame.Calling) ShowCalls(moves); else ShowDeclarations(moves);
        _choices.IsVisible = true;
        _choices.Opacity = 1;
        if (!GameMotionPreferences.Reduced)
        {
            _choices.Scale = .9; _choices.Opacity = 0;
            new Animation(delegate(double value) { _choices.Scale = .9 + .1 * value; _choices.Opacity = value; }).Commit(_choices, "choices-in", 16, 220, Easing.CubicOut, delegate { _choices.Scale = 1; _choices.Opacity = 1; });
        }
        // Focus moves to the first new control after 250 ms so screen readers land on the choices.
        var first = Descendants<Button>(_choiceBody).FirstOrDefault();
        if (first is not null) ScreenReaderFocus.EnsureFocus(first, 250);
    }
    private static IEnumerable<T> Descendants<T>(Element root) where T : Element
    {
        foreach (var item in root.GetVisualTreeDescendants().OfType<T>()) yield return item;
    }
    /// <summary>
    /// Builds a round 46 by 46 chip with heavy 17-point text and a spoken description.
    /// </summary>
    private static Button CreateChip(string text, string automationId, Action clicked, string description)
    {
        var button = GameStyle.Button(text, automationId, clicked, true, false, false);
        button.Padding = new Thickness(4, 2);
        button.MinimumWidthRequest = button.WidthRequest = 46;
        button.MinimumHeightRequest = button.HeightRequest = 46;
        button.CornerRadius = 23;
        button.FontSize = 17;
        button.FontFamily = GameStyle.Fonts.Heavy;
        SemanticProperties.SetDescription(button, description);
        return button;
    }
    private static void MarkChip(Button button, bool selected)
    {
        button.BorderWidth = selected ? 3 : 1;
        // The same colours are given for the light and dark themes, so chips look the same in
        // both.
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, selected ? GameStyle.Gold : Color.FromArgb("#FFF8E1"), selected ? GameStyle.Gold : Color.FromArgb("#FFF8E1"));
        button.SetAppThemeColor(Button.BorderColorProperty, selected ? Colors.White : Color.FromArgb("#202020"), selected ? Colors.White : Color.FromArgb("#202020"));
        button.SetAppThemeColor(Button.TextColorProperty, SuitDrawable.Black, SuitDrawable.Black);
    }
    private static ScrollView CenteredRow(View content) => new()
    {
        Orientation = ScrollOrientation.Horizontal,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
        Content = content,
        HorizontalOptions = LayoutOptions.Center,
        FlowDirection = FlowDirection.LeftToRight,
    };
    private void ShowCalls(IReadOnlyList<EstimationMove> moves)
    {
        // Only calls move the chip choice; the passes travel apart so a single tap
        // stays on a call and nobody passes one away by accident.
        var calls = moves.Where(move => move.Kind == EstimationMoveKind.Call).ToArray();
        if (calls.Length == 0)
        {
            if (_model.CanPass) _choiceBody.Add(CreatePassButton());
            return;
        }
        // If the remembered call is no longer legal, the choice falls back to the first legal
        // call.
        if (!calls.Any(move => move.Tricks == _pickedTricks && move.Trump == _pickedTrump)) { _pickedTricks = calls[0].Tricks; _pickedTrump = calls[0].Trump; }
        var trumps = new HorizontalStackLayout { Spacing = 6 };
        var tricks = new HorizontalStackLayout { Spacing = 6 };
        var numberChips = new Dictionary<int, Button>();
        var trumpChips = new Dictionary<int, (Button Button, View Glyph)>();
        // The call button reads the chosen number and trump when it is tapped, so it always plays
        // the current choice.
        var call = GameStyle.Button("", T.u, delegate { _model.PlayAsync(EstimationMove.Call(_pickedTricks, _pickedTrump)); }, false, true, false);
        call.MinimumHeightRequest = 48;
        call.CornerRadius = 24;
        call.Padding = new Thickness(18, 6);
        void Refresh()
        {
            // If the trump is not legal with the chosen number, the lowest legal trump for that
            // number is taken; one always exists because number chips come from the calls. For 7
            // with trump 4 not allowed but 1 and 2 allowed, trump 1 is chosen.
            if (!calls.Any(move => move.Tricks == _pickedTricks && move.Trump == _pickedTrump)) _pickedTrump = calls.Where(move => move.Tricks == _pickedTricks).Min(move => move.Trump);
            foreach (var (number, button) in numberChips) MarkChip(button, number == _pickedTricks);
            foreach (var (trump, tile) in trumpChips)
            {
                var available = calls.Any(move => move.Tricks == _pickedTricks && move.Trump == trump);
                MarkChip(tile.Button, trump == _pickedTrump);
                tile.Button.IsEnabled = available;
                tile.Button.Opacity = tile.Glyph.Opacity = available ? 1 : .35;
                SemanticProperties.SetDescription(tile.Button, trump == _pickedTrump ? L.Common_SelectedSpeech(EstimationGameViewModel.TrumpName(trump)) : EstimationGameViewModel.TrumpName(trump));
            }
            foreach (var (value, button) in numberChips) SemanticProperties.SetDescription(button, value == _pickedTricks ? L.Common_SelectedSpeech(L.EstimationTable_TricksCount(value)) : L.EstimationTable_TricksCount(value));
            call.Text = L.EstimationTable_CallAction(EstimationGameViewModel.DescribeCall(_pickedTricks, _pickedTrump));
        }
        var sorted = 0;
        // Number chips appear in ascending order on navigation row 1, one per distinct trick count
        // among the calls.
        foreach (int value in calls.Select(move => move.Tricks).Distinct().Order())
        {
            var number = value;
            var button = CreateChip(number.ToString(UiText.Culture), T.v + number, delegate { _pickedTricks = number; Refresh(); }, L.EstimationTable_TricksCount(number));
            numberChips[number] = button;
            tricks.Add(button);
            _navigation.Add(button, 1, sorted++);
        }
        // All five trump chips (0 to 4) are always built on navigation row 2; Refresh disables and
        // dims those not legal with the chosen number.
        for (var trump = 0; trump <= 4; trump++)
        {
            var suit = trump;
            var tile = CreateChip("", T.w + suit, delegate { _pickedTrump = suit; Refresh(); }, EstimationGameViewModel.TrumpName(suit));
            GameStyle.QuietDisabled(tile);
            var glyph = new DecorativeGraphicsView
            {
                Drawable = new SuitDrawable(() => suit),
                WidthRequest = 28,
                HeightRequest = 28,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            trumpChips[suit] = (tile, glyph);
            trumps.Add(new Grid { Children = { tile, glyph } });
            _navigation.Add(tile, 2, suit);
        }
        _choiceBody.Add(CenteredRow(tricks));
        _choiceBody.Add(CenteredRow(trumps));
        // Pass shares the call's row.
        var actions = new Grid { ColumnSpacing = 8, ColumnDefinitions = { new(GridLength.Auto), new(GridLength.Star) } };
        if (_model.CanPass)
        {
            var pass = CreatePassButton();
            actions.Add(pass);
            _navigation.Add(pass, 3, 0);
        }
        actions.Add(call, 1, 0);
        _navigation.Add(call, 3, 1);
        _choiceBody.Add(actions);
        // Refresh runs once after building so the first render already shows a choice,
        // descriptions and the call label.
        Refresh();
    }

    private Button CreatePassButton()
    {
        var button = GameStyle.Button(L.Estimation_Pass, T.x, Pass, true, false, false);
        button.MinimumHeightRequest = 48;
        button.CornerRadius = 24;
        button.Padding = new Thickness(18, 6);
        return button;
    }

    /// <summary>
    /// Lists the legal estimates as chips in ascending order; a tap plays that estimate at once,
    /// with no separate confirm.
    /// </summary>
    private void ShowDeclarations(IReadOnlyList<EstimationMove> moves)
    {
        var stack = new HorizontalStackLayout { Spacing = 6 };
        var sorted = 0;
        foreach (var chosen in moves.Where(move => move.Kind == EstimationMoveKind.Estimate).OrderBy(move => move.Tricks))
        {
            var bid = CreateChip(chosen.Tricks.ToString(UiText.Culture), T.y + chosen.Tricks, delegate { _model.PlayAsync(chosen); }, L.EstimationTable_EstimateAction(chosen.Tricks));
            MarkChip(bid, false);
            stack.Add(bid);
            _navigation.Add(bid, 1, sorted++);
        }
        _choiceBody.Add(CenteredRow(stack));
    }
    /// <summary>
    /// Syncs the hand grid with the model's hand and returns whether a removed card held navigation
    /// focus.
    /// </summary>
    private bool ShowHand(EstimationView view)
    {
        // The deal animation runs only on the first render of a new round that has a full 13-card
        // hand.
        bool dealt = view.Round != _handRound && _model.Hand.Count == 13;
        if (view.Round != _handRound) { _handRound = view.Round; ClearHand(); }
        var ids = _model.Hand.Select(card => card.Id).ToHashSet();
        bool keepFocus = false;
        foreach (var id in _handCards.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            var cardView = _handCards[id];
            keepFocus |= _navigation.IsFocused(cardView.Button);
            _navigation.Remove(cardView.Button);
            _hand.Remove(cardView);
            _handCards.Remove(id);
            // Freeing the slot lets a later card reuse that grid position.
            _handSlots[Array.IndexOf(_handSlots, id)] = null;
        }
        // New cards take slots in this order: suit 3, then 2, then 0, then the rest, strongest
        // first; cards already shown keep their slots.
        foreach (var card in _model.Hand
            .OrderBy(card => OnlineEstimationRules.Suit(card.Id) switch { 3 => 0, 2 => 1, 0 => 2, _ => 3 })
            .ThenByDescending(card => OnlineEstimationRules.Strength(card.Id)))
        {
            if (!_handCards.TryGetValue(card.Id, out var cardView))
            {
                var cardId = card.Id;
                int slot = Array.IndexOf(_handSlots, null);
                // With all 13 slots taken, any extra card is not shown.
                if (slot < 0) continue;
                cardView = new PlayingCardView(card, delegate { _model.ActivateCardAsync(cardId); }, T.z, true);
                _handSlots[slot] = card.Id;
                _handCards.Add(card.Id, cardView);
                _hand.Add(cardView, slot % 7, slot / 7);
                _navigation.Add(cardView.Button, HandRow + slot / 7, slot % 7);
                SemanticProperties.SetDescription(cardView.Button, EstimationGameViewModel.DescribeCard(card));
                if (dealt && !GameMotionPreferences.Reduced) DealIn(cardView, slot);
            }
            // Playable ones read brighter than the rest.
            double target = _model.Playable(card.Id) ? 1 : .42;
            // Playable cards stay at full opacity and others drop to 0.42, but not during a deal
            // animation, which sets the final opacity itself.
            if (!cardView.AnimationIsRunning("burst") && Math.Abs(cardView.Opacity - target) > .01) cardView.Opacity = target;
        }
        SizeHand();
        return keepFocus;
    }

    /// <summary>
    /// Staggers each card's rise by 28 ms per slot, so slot 12 starts after 336 ms, then fades it
    /// up 26 px over 200 ms.
    /// </summary>
    private void DealIn(PlayingCardView card, int slot)
    {
        card.Opacity = 0;
        card.TranslationY = 26;
        Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(28 * slot), delegate
        {
            // If the page went away before the delay ended, the card is snapped into place instead
            // of animated.
            if (!_visible) { card.Opacity = 1; card.TranslationY = 0; return; }
            // At the end the opacity is worked out again from the current hand, so a card that
            // became unplayable during the animation ends at 0.42.
            new Animation(delegate(double value) { card.Opacity = value; card.TranslationY = 26 * (1 - value); }).Commit(card, "burst", 16, 200, Easing.CubicOut, delegate { card.TranslationY = 0; card.Opacity = _model.Hand.Any(held => _handCards.TryGetValue(held.Id, out var view) && ReferenceEquals(view, card) && !_model.Playable(held.Id)) ? .42 : 1; });
        });
    }

    private void SizeHand()
    {
        // Card width is floor((min(page width, or 376 if unmeasured, 560) - 4 * 7 - 24) / 7)
        // clamped to 36..66; at 376 that is floor(324 / 7) = 46, and from 560 up it is 72, clamped
        // to 66.
        double width = Math.Clamp(Math.Floor((Math.Min(Width > 0 ? Width : 376, 560) - HandGap * HandColumns - 24) / 7), HandCardMinimum, HandCardMaximum);
        // Rows and columns are written only when off by more than half a point, which avoids
        // layout churn.
        foreach (var column in _hand.ColumnDefinitions) if (Math.Abs(column.Width.Value - width) > .5 || !column.Width.IsAbsolute) column.Width = new GridLength(width);
        double height = width * CardRatio;
        foreach (var row in _hand.RowDefinitions) if (Math.Abs(row.Height.Value - height) > .5 || !row.Height.IsAbsolute) row.Height = new GridLength(height);
        foreach (var view in _handCards.Values) view.SetCardWidth(width, HandCardMinimum, HandCardMaximum);
    }
    private void ShowRoundCard()
    {
        // The round badge hides while the round summary covers the table.
        _badge.IsVisible = _model.SettledRound is null;
        if (_model.SettledRound is { } round)
            _roundCard.Show(L.ScopaTable_RoundTitle(round.Round), _model.RoundLines, _model.RoundDescription, _model.CanRequestNextRound, L.ScopaTable_NextIn(_model.NextRoundSeconds));
        else
            _roundCard.Close();
    }
    private void RequestFit()
    {
        // Many size events in a row collapse into one dispatched fit.
        if (_fitQueued) return;
        _fitQueued = true;
        Dispatcher.Dispatch(FitQueued);
    }
    private void FitArena()
    {
        // The arena stops growing while the options sheet is open, keeping the board
        // and its action rows from jumping around mid-use.
        if (_sheet.IsOpen) return;
        double page = _pageScroll.Height - _pageScroll.Padding.VerticalThickness;
        // Before the viewport, the table frame and the heading have been measured there is nothing
        // to fit against.
        if (page <= 0 || _tableSurface.Height <= 0 || _tableHeading.Height <= 0) return;
        // The arena's cap is the page minus the heading, the table's frame and
        // every other visible part of the body.
        double above = _tableSurface.Padding.VerticalThickness + 2 * _tableSurface.StrokeThickness + _table.RowSpacing + _tableHeading.Height;
        foreach (var child in Body.Children.OfType<View>())
            if (!ReferenceEquals(child, _tableHost) && child.IsVisible) above += Math.Max(0, child.Height) + child.Margin.VerticalThickness + Body.Spacing;
        double fit = GameViewportLayout.DominoArenaFit(page, above, 0);
        // Changes under half a point are ignored; setting HeightRequest causes another size
        // change, and this keeps the fit from looping.
        if (Math.Abs(fit - _arenaHeight) < .5) return;
        _arenaHeight = fit;
        _arena.HeightRequest = fit;
        LayoutArena();
    }
    private void AdaptToWidth()
    {
        // From 960 wide the page gets wider side padding.
        _pageScroll.Padding = Width >= 960 ? new Thickness(20, 4, 20, 6) : new Thickness(6, 4, 6, 6);
        SizeHand(); RequestFit();
    }
    private void ClearHand()
    {
        // Running deal animations are stopped so their finish callbacks do not touch views that
        // have been removed.
        foreach (var view in _handCards.Values) { _navigation.Remove(view.Button); view.AbortAnimation("burst"); }
        _handCards.Clear();
        _hand.Clear();
        Array.Clear(_handSlots);
    }
    private void ClearTable()
    {
        // The sweep is settled first, since it redraws the trick, and the trick is cleared after
        // it; resetting `_handRound` makes the next view count as a new round.
        SettleSweep();
        ClearHand();
        _handRound = -1;
        foreach (var view in _trick.Values) _felt.Remove(view.View);
        _trick.Clear();
        for (int i = 0; i < _said.Length; i++) { _said[i].IsVisible = false; _saidShown[i] = ""; _tags[i].Text = ""; }
    }
    /// <summary>
    /// Closes the options sheet and then pushes the store; a failed push is logged instead of
    /// crashing.
    /// </summary>
    private async void OpenStore()
    {
        _sheet.Close(false);
        try
        {
            await Navigation.PushAsync(new StorePage());
        }
        catch (Exception error)
        {
            AppFaultLog.Record(T.aBb, error);
        }
    }

    private void Announce(string text)
    {
        // The text goes through TableSpeech before the visibility check, and nothing is spoken
        // while the page is hidden or its window stopped.
        text = TableSpeech.SpeechText(_model, text);
        if (!_visible || _windowStopped) return;
        // Spoken text gets priority over game sounds, then goes both to the interaction session
        // and to the platform screen reader.
        _audio.Sounds.GiveSpeechPriority(text);
        GameInteractionSession.Speak(text);
        SemanticScreenReader.Default.Announce(text);
    }

    private void OnAccountChanged()
    {
        _model.AccountChanged();
        _communication?.AccountChanged();
        // After an account change that ends the current session, game sounds stop.
        if (!_model.IsCurrentSession) _audio.Stop();
    }

    private void ShowVoiceStates()
    {
        if (_communication is null) return;
        // Each bound player's chip shows its voice peer's state, or nothing when the session is no
        // longer current.
        foreach (var p in _communication.Binding.Players)
            if (_seats.Seats.TryGetValue(p.SeatIndex, out var c))
                c.UpdateVoice(_model.IsCurrentSession ? _communication.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == p.PlayerId)?.StateText : null);
    }
    /// <summary>
    /// Handlers are hooked before the async steps; after each await the page checks it is still
    /// visible and running before entering the model or starting communication.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += OnAccountChanged;
        if (Shell.Current is { } shell) shell.Navigating += OnShellNavigating;
        if (Window is { } window)
        {
            _voiceWindow = window;
            window.Stopped += OnWindowStopped;
            window.Resumed += OnWindowResumed;
            window.Destroying += OnWindowDestroying;
        }
        _countdown ??= Dispatcher.CreateTimer();
        _countdown.Interval = TimeSpan.FromMilliseconds(500);
        // The tick handler is removed before it is added, so appearing more than once does not add
        // duplicate handlers to the reused timer.
        _countdown.Tick -= OnCountdownTick;
        _countdown.Tick += OnCountdownTick;
        _countdown.Start();
        await _audio.Sounds.PrepareAsync();
        if (!_visible || _windowStopped) return;
        _model.Enter();
        Render();
        // Pending deactivations finish before Activate, so a quick return to the page does not
        // overlap the old and new connections.
        await _communicationStop;
        if (!_visible || _windowStopped || !_model.IsCurrentSession) return;
        _communication?.Activate();
    }
    /// <summary>
    /// Every 500 ms the next-round countdown text is updated while a round summary is showing.
    /// </summary>
    private void OnCountdownTick(object? sender, EventArgs e)
    {
        if (_visible && _model.SettledRound is not null)
            _roundCard.Countdown(L.ScopaTable_NextIn(_model.NextRoundSeconds));
    }
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Until navigation to the page completes, OnShellNavigating lets every navigation through.
        _navigationReady = true;
    }
    /// <summary>
    /// Reverses OnAppearing: it stops sound, timer and sweep, unhooks account, shell and window
    /// handlers, clears reactions, queues a communication stop and leaves the model.
    /// </summary>
    protected override void OnDisappearing()
    {
        _navigationReady = _visible = false;
        _audio.Stop();
        _countdown?.Stop();
        SettleSweep();
        OnlineServices.Current.Changed -= OnAccountChanged;
        if (Shell.Current is { } shell) shell.Navigating -= OnShellNavigating;
        if (_voiceWindow is { } window) { window.Stopped -= OnWindowStopped; window.Resumed -= OnWindowResumed; window.Destroying -= OnWindowDestroying; _voiceWindow = null; }
        foreach (var chip in _seats.Seats.Values)
            chip.ClearReaction();
        StopCommunication(); _model.Leave(); base.OnDisappearing();
    }
    private void StopCommunication()
    {
        // Each stop is added to the chain, not swapped in, so awaiting it waits for every earlier
        // deactivation too.
        if (_communication is not null)
            _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }
    /// <summary>
    /// A stopped window is treated like leaving the page, but the window handlers stay hooked so
    /// OnWindowResumed can re-enter.
    /// </summary>
    private void OnWindowStopped(object? sender, EventArgs e)
    {
        _windowStopped = true;
        _audio.Stop();
        SettleSweep();
        _model.Leave();
        StopCommunication();
    }
    private async void OnWindowResumed(object? sender, EventArgs e)
    {
        _windowStopped = false;
        if (_visible) _model.Enter();
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }
    /// <summary>
    /// Destroying the window marks the page hidden and disposes audio and voice through the shared
    /// one-time task.
    /// </summary>
    private async void OnWindowDestroying(object? sender, EventArgs e)
    {
        _visible = false;
        _windowStopped = true;
        _model.Leave();
        await DisposeVoiceOnceAsync();
    }
    private Task DisposeVoiceOnceAsync() => _voiceDisposal ??= DisposeVoiceAsync();

    /// <summary>
    /// Audio is released first, then communication is stopped and awaited, and only then is the
    /// voice service disposed.
    /// </summary>
    private async Task DisposeVoiceAsync()
    {
        _audio.Dispose();
        StopCommunication();
        await _communicationStop;
        if (_voice is not null)
            await _voice.DisposeAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // The page stays in the stack when another page is pushed on top, such as the store, so
        // voice is disposed only once the page is gone for good.
        if (Navigation.NavigationStack.Contains(this)) return;
        await DisposeVoiceOnceAsync();
    }
    private void OnShellNavigating(object? sender, ShellNavigatingEventArgs args)
    {
        // Pushes, navigation before the page is ready, leaves allowed by LeaveTable, hidden pages
        // and navigations that cannot be cancelled all pass through.
        if (args.Source == ShellNavigationSource.Push || !_navigationReady || _allowLeave || !_visible || !args.CanCancel) return;
        // A back pop first collapses an open communication panel and stays on the page.
        if (args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot && TableCommunicationPanel.TryCollapse(this))
        {
            args.Cancel();
            return;
        }
        // Any other leave is cancelled and handed to the model, whose leave flow can raise
        // LeaveRequested and so call LeaveTable.
        args.Cancel();
        _model.LeaveAsync();
    }
    /// <summary>
    /// Back collapses the communication panel if it is open; otherwise it only passes through
    /// during LeaveTable's own pop.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (TableCommunicationPanel.TryCollapse(this))
            return true;
        if (_allowLeave) return base.OnBackButtonPressed();
        _model.LeaveAsync();
        return true;
    }

    private async void LeaveTable()
    {
        if (!_visible || _leaving) return;
        // `_allowLeave` lets the pop past OnShellNavigating and the back handler, and `_leaving`
        // blocks a second leave; both are reset even if the pop throws.
        _allowLeave = _leaving = true;
        try
        {
            await Navigation.PopAsync();
        }
        finally
        {
            _allowLeave = _leaving = false;
        }
    }

    /// <summary>
    /// The flag is cleared before rendering, so a change raised during Render queues a new pass
    /// instead of being lost.
    /// </summary>
    private void RenderQueued() { _renderQueued = false; if (_visible) Render(); }
    private void Pass() => _model.PlayAsync(EstimationMove.Pass);
    /// <summary>
    /// Clears the fit flag first so that size changes caused by this fit can schedule another one.
    /// </summary>
    private void FitQueued() { _fitQueued = false; FitArena(); }
}
