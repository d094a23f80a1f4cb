/*
 * Hosts a Scopa table, either for an online session or for a local practice game resumed from
 * saved state, and turns the view model's events and property changes into screen updates, speech,
 * sounds and short move animations. A property change queues one main-thread Render, which syncs
 * seats, table cards, hand cards and per-card capture actions, all keyed by card id so existing
 * views survive between renders. FitChrome sizes the arena from the scroll viewport, and
 * LayoutTable then positions table cards in slots kept by _places. OnAppearing enters the model
 * and activates communication, and OnDisappearing or a stopped window leaves it. Voice resources
 * are disposed once, either when the page leaves the navigation stack or when its window is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Localization;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Scopa;
using ScopaStatus = Alsatix.Presentation.ScopaStatus;
using GameIds = Alsatix.Presentation.GameIds;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class ScopaGamePage : ClubPage
{
    /// <summary>
    /// Hand card widths are clamped to 72–96 with 8 between columns; LayoutHand divides the usable
    /// width between three cards and two gaps.
    /// </summary>
    const double HandGap = 8, HandCardMinimum = 72, HandCardMaximum = 96;

    readonly ScopaGameViewModel _model;
    readonly TableSoundPlayer _audio;
    readonly GameNavigationGroup _navigation;
    /// <summary>
    /// Card views keyed by card id, kept across renders so a card that stays on the table or in the
    /// hand keeps its view and focus.
    /// </summary>
    readonly Dictionary<int, PlayingCardView> _tableCards = new(), _handCards = new();
    /// <summary>
    /// Screen-reader capture actions for each hand card, stored with the joined play description so
    /// SyncCapturePlays can tell when the actions must be rebuilt; every replaced or removed entry
    /// is disposed.
    /// </summary>
    readonly Dictionary<int, (string Description, PieceAccessibilityActions Actions)> _cardActions = new();
    /// <summary>
    /// Maps table card ids to layout slot indexes; cleared when the round number changes or the
    /// cards are cleared.
    /// </summary>
    readonly ScopaTablePlaces _places = new();
    /// <summary>
    /// Each entry holds the id of the hand card in that column, or null when free; a card keeps its
    /// slot until it leaves the hand, so the other cards do not shift.
    /// </summary>
    readonly int?[] _handSlots = new int?[5];
    readonly TableSeatStrip _seats;
    readonly TableTopBar _top;
    readonly TableOptionsSheet _sheet;
    readonly TableFinishExit? _finish;
    readonly TableResultCard _result;
    readonly ScopaRoundCard _roundCard;
    readonly TableStatusLine _status;
    /// <summary>
    /// Table cards live here; _ghosts sits above it, input-transparent, and only shows the
    /// temporary overlays from ShowMove.
    /// </summary>
    readonly AbsoluteLayout _cards = new() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
    readonly AbsoluteLayout _ghosts = new() { InputTransparent = true, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
    readonly Grid _arena, _hand;
    readonly Label _empty, _badge, _info;
    readonly Grid _table, _tableHeading;
    readonly Grid _tableHost;
    readonly Border _tableSurface, _dock;
    readonly ScrollView _pageScroll;
    readonly Button _retry;
    readonly Button? _withdraw;
    readonly TableVoiceService? _voice;
    readonly TableCommunicationViewModel? _communication;
    /// <summary>
    /// Chains every pending communication deactivation, so Activate is only called after all
    /// earlier stops have finished.
    /// </summary>
    Task _communicationStop = Task.CompletedTask;
    /// <summary>
    /// Set by DisposeVoiceOnceAsync so the voice teardown runs at most once, however many lifecycle
    /// events request it.
    /// </summary>
    Task? _voiceDisposal;
    Window? _voiceWindow;
    IDispatcherTimer? _countdown;
    /// <summary>
    /// The current move animation; cancelled when a newer move arrives or the page disappears.
    /// </summary>
    CancellationTokenSource? _ghostVisit;
    bool _visible, _renderQueued, _fitQueued, _allowLeave, _leaving, _windowStopped, _navigationReady, _choosingPlay, _dockLit;
    /// <summary>
    /// Arena height computed by FitChrome; zero until the first successful fit.
    /// </summary>
    double _arenaHeight;
    /// <summary>
    /// Starts at -1 so the first SyncTable always clears the slot map.
    /// </summary>
    int _tableRound = -1;
    /// <summary>
    /// Navigation row for hand cards, apart from the table rows that LayoutTable assigns.
    /// </summary>
    const int HandRow = 16;

    public ScopaGamePage(PlatformSession online)
        : this(online, null)
    {
    }

    public ScopaGamePage(ScopaSavedState saved)
        : this(null, saved)
    {
    }

    /// <summary>
    /// Called only through the two public constructors, so exactly one of online and saved is
    /// non-null.
    /// </summary>
    ScopaGamePage(PlatformSession? online, ScopaSavedState? saved)
        : base(Section(online, saved))
    {
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this);
        // The viewer id is captured now; Current() later reports whether the same platform session
        // and the same player are still active.
        var viewer = online?.ScopaSnapshot?.View.ViewerId;
        bool Current() => online == OnlineServices.Current.Platform && viewer == OnlineServices.Current.Player?.PlayerId;
        // A local game takes its player count from the number of saved hands.
        _model = online is null
            ? new ScopaGameViewModel(saved!.Hands.Length, new PageDialogs(this), MainThread.BeginInvokeOnMainThread, saved)
            : new ScopaGameViewModel(online, new PageDialogs(this), Current, MainThread.BeginInvokeOnMainThread);
        _audio = new TableSoundPlayer(AdditionalGameSoundPlan.Bank);
        _status = new TableStatusLine();
        _model.LocalSaved += state =>
        {
            // Each local save is serialized to preferences under the entry page's key; a failure
            // is announced instead of being thrown.
            try { Preferences.Default.Set(ScopaEntryPage.SaveKey, JsonSerializer.Serialize(state)); }
            catch { Announce(L.NinetyNineTable_SaveFailed); }
        };
        _model.AnnouncementRequested += Announce;
        _model.AlertRequested += text =>
        {
            if (_visible) _status.Show(text);
        };
        _model.SoundRequested += steps =>
        {
            // Sounds play only while the page is visible, its window is running and the session is
            // still current.
            if (_visible && !_windowStopped && _model.IsCurrentSession) _audio.Play(steps);
        };
        _model.MoveShown += ShowMove;
        _model.LeaveRequested += LeaveAsync;
        // Every property change asks for a render; QueueRender collapses bursts into one pass.
        _model.PropertyChanged += (_, _) => QueueRender();
        _navigation = new GameNavigationGroup(() => { });
        if (online is not null)
        {
            _voice = new TableVoiceService(OnlineServices.Current);
            _communication = new TableCommunicationViewModel(online, _voice, Current, MainThread.BeginInvokeOnMainThread);
            _communication.AnnouncementRequested += Announce;
            // _seats is assigned later in this constructor; this handler only runs when a reaction
            // arrives after construction.
            _communication.ReactionReceived += reaction =>
            {
                if (!_visible || !_model.IsCurrentSession) return;
                // The reaction is shown on the chip of the sender's seat; unknown senders or seats
                // are ignored.
                var sender = _communication.Binding.Players.FirstOrDefault(p => p.PlayerId == reaction.SenderId);
                if (sender is not null && _seats!.Seats.TryGetValue(sender.SeatIndex, out var chip)) chip.ShowReaction(reaction.ImageName);
            };
            _communication.Voice.PropertyChanged += (_, _) => SyncVoicePeers();
        }

        _sheet = new TableOptionsSheet(GameIds.Scopa, _communication);
        _top = new TableTopBar(Title, GameIds.Scopa, () => _ = _model.LeaveAsync(), () => _sheet.Toggle(_top!.OptionsButton));
        // Opening or closing the options sheet refreshes navigation and refits, because FitChrome
        // does nothing while the sheet is open.
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _navigation.Refresh();
            FitComponents();
        };
        _top.AddReadState(() => _model.StateDescription, Announce);
        // Falls back to two seats when no view is available yet.
        _seats = new TableSeatStrip(_model.View?.Players.Count ?? 2, index => JackarooBoardDrawable.Colours[index]);
        foreach (var (index, chip) in _seats.Seats)
            chip.Tapped += () => _sheet.OpenProfile(index);
        _result = new TableResultCard(GameIds.Scopa, online is null ? null : () => _ = _model.LeaveAsync());
        _roundCard = new ScopaRoundCard(() => _ = _model.RequestNextRoundAsync());
        _retry = GameStyle.Button(L.NinetyNineTable_Retry, "Scopa.Retry", () => _ = _model.RetryAsync(), true);

        _badge = GameStyle.Label(string.Empty, 15, GameStyle.OnFelt, true);
        _info = GameStyle.Label(string.Empty, 15, GameStyle.OnFelt);
        _empty = GameStyle.Label(L.ScopaTable_EmptyTable, 15, GameStyle.OnFelt);
        _empty.HorizontalTextAlignment = TextAlignment.Center;
        _empty.VerticalOptions = LayoutOptions.Center;
        _tableHeading = new Grid { ColumnSpacing = 8 };
        _tableHeading.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _tableHeading.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        _tableHeading.Add(_info, 0, 0);
        _tableHeading.Add(_badge, 1, 0);
        _arena = new Grid { Children = { _empty, _cards, _ghosts } };
        _table = new Grid { RowSpacing = 6 };
        _table.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        _table.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        _table.Add(_tableHeading, 0, 0);
        _table.Add(_arena, 0, 1);
        _tableSurface = new Border { Content = _table, Padding = 8, StrokeThickness = 1, StrokeShape = new RoundRectangle { CornerRadius = 18 } };
        _tableHost = new Grid { Children = { _tableSurface, _roundCard } };
        _hand = new Grid { ColumnSpacing = HandGap, HorizontalOptions = LayoutOptions.Center, FlowDirection = FlowDirection.LeftToRight };
        // Three columns start at the maximum card width; LayoutHand later resizes them to fit the
        // page.
        for (var column = 0; column < 3; column++)
            _hand.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(HandCardMaximum)));
        _dock = new Border { Content = _hand, Padding = 8, StrokeThickness = 1.5, Stroke = GameStyle.Gold.WithAlpha(0.3f), StrokeShape = new RoundRectangle { CornerRadius = 18 } };
        _pageScroll = PageScroll;
        Body.Spacing = 8;
        Body.Add(_seats);
        Body.Add(_tableHost);
        Body.Add(_status);
        Body.Add(_dock);
        Body.Add(_retry);

        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, "Scopa.Sounds"));
        if (online is not null && !_model.IsSpectator)
            _sheet.AddGameItem(GameStyle.Button(L.NinetyNineTable_Store, "Scopa.Store", ShowProfile, true));
        // The rules text follows the rules version of the current view.
        _sheet.AddRules(L.ScopaTable_Rules, OnlineScopaRules.IsFifteen(_model.View?.RulesVersion) ? L.Scopa_RulesFifteen : L.Scopa_Rules);
        if (online is not null && !_model.IsSpectator)
        {
            _withdraw = GameStyle.Button(L.NinetyNineTable_Withdraw, "Scopa.Withdraw", async () =>
            {
                _sheet.Close(false);
                await _model.LeaveAsync();
            }, danger: true);
            _sheet.AddEndItem(_withdraw);
        }
        AddFrame(_top, _sheet);
        AddOverlay(_result);
        // The finish exit applies only to online games that are complete or cancelled, and is held
        // back while the sheet is open or a leave is in progress.
        _finish = new TableFinishExit(this, () => !_model.IsLocal && _model.View?.Status is ScopaStatus.Complete or ScopaStatus.Cancelled,
            () => _sheet.IsOpen || _leaving, () => _ = _model.LeaveAsync(), _top);
        SizeChanged += (_, _) => PagePadding();
        _arena.SizeChanged += (_, _) => LayoutTable();
        GameInteractionSession.Attach(this, _model, () => _model.Status,
            () => _model.IsCurrentSession && _model.View?.Status == ScopaStatus.Playing, () => _model.SummaryDescription);
        // Nothing is visible yet, so QueueRender would do nothing; this direct render fills the
        // page before it first appears.
        Render();
    }

    /// <summary>
    /// Picks the page title from the online snapshot's rules version, or from the saved state's,
    /// with a fifteen-variant title for either.
    /// </summary>
    static string Section(PlatformSession? online, ScopaSavedState? local)
    {
        if (online is not null)
            return OnlineScopaRules.IsFifteen(online.ScopaSnapshot?.View.RulesVersion) ? L.Games_ScopaFifteen : L.Games_Scopa;
        return OnlineScopaRules.IsFifteen(local?.RulesVersion) ? L.ScopaTable_PracticeFifteen : L.ScopaTable_Practice;
    }

    /// <summary>
    /// Queues at most one pending Apply and ignores requests while hidden; OnAppearing renders
    /// directly to catch up.
    /// </summary>
    void QueueRender()
    {
        if (!_visible || _renderQueued)
            return;

        _renderQueued = true;

        MainThread.BeginInvokeOnMainThread(Apply);
    }

    void Apply()
    {
        // The flag is cleared before rendering, so changes raised during Render queue a fresh
        // pass.
        _renderQueued = false;

        if (_visible)
            Render();
    }

    void Render()
    {
        // The WindowsGameFocus.Capture scope is held for the whole render and disposed on return.
        using var _ = WindowsGameFocus.Capture(this);
        _finish?.Check();
        var v = _model.View;

        _top.SetProblem(_model.ConnectionProblem);
        _status.Prompt = _model.Prompt;
        _result.Show(_model.Result);
        _retry.IsVisible = _model.ShowRetry;
        _retry.IsEnabled = !_model.IsBusy;

        if (_sheet.Social is { } communicationPanel)
            communicationPanel.IsVisible = _model.IsCurrentSession;

        if (_withdraw is not null)
        {
            // Withdraw shows only in the playing, awaiting-next-round or complete states and only
            // while the viewer has not withdrawn; a null view makes the pattern false, so Players
            // is never read.
            _withdraw.IsVisible = v?.Status is ScopaStatus.Playing or ScopaStatus.AwaitingNextRound or ScopaStatus.Complete
                && !v.Players.Any(p => p.ParticipantId == v.ViewerId && p.Withdrawn);
        }

        _dock.IsVisible = v is not null && !_model.IsSpectator;

        // Without a view the page hides the heading text, round card, seats and every card.
        if (v is null)
        {
            _badge.Text = _info.Text = string.Empty;
            _empty.IsVisible = false;
            _roundCard.Hide();

            foreach (var seat in _seats.Seats.Values)
                seat.IsVisible = false;

            ClearCards();
            return;
        }

        _badge.Text = _info.Text = L.ScopaTable_Badge(v.Round, v.DeckCount);

        foreach (var player in v.Players)
            if (_seats.Seats.TryGetValue(player.SeatIndex, out var seat))
            {
                seat.IsVisible = true;
                // A seat is a partner only in team play, when it is not the viewer's own seat and
                // shares the viewer's side.
                var partner = v.TeamPlay
                    && player.ParticipantId != v.ViewerId
                    && v.Players.FirstOrDefault(p => p.ParticipantId == v.ViewerId)?.Side == player.Side;
                // Joins the partner mark and the sweep count with the list separator, dropping
                // empty parts; a seat with neither gets an empty string.
                var team = string.Join(L.Common_ListSeparator, new[] { partner ? L.Scopa_Partner : string.Empty, player.Sweeps > 0 ? L.Scopa_SeatSweeps(player.Sweeps) : string.Empty }
                    .Where(x => x.Length > 0));
                seat.Update(_model.SeatIdentity(player.SeatIndex),
                    L.ScopaTable_Seat(player.Points, player.Captured), player.SeatIndex == v.CurrentPlayer && v.Status == ScopaStatus.Playing,
                    player.Withdrawn, L.NinetyNineTable_Withdrawn, team);
            }

        SyncTable(v);
        SyncHand();
        RefreshSeatStatus();
        _navigation.Refresh();

        // The dock border turns fully gold on the viewer's turn while a play is allowed, and the
        // stroke is only replaced when that state flips.
        var lit = v.TurnPlayerId == v.ViewerId && _model.CanPlay;

        if (lit != _dockLit)
        {
            _dockLit = lit;
            _dock.Stroke = lit ? GameStyle.Gold : GameStyle.Gold.WithAlpha(0.3f);
        }

        SyncVoicePeers();
    }

    /// <summary>
    /// Diffs the view's table against the shown cards: removes views whose ids are gone, updates
    /// slots, adds views for new ids, then lays out. Returns whether a removed card held navigation
    /// focus.
    /// </summary>
    bool SyncTable(ScopaView view)
    {
        // A new round starts with a fresh slot map.
        if (view.Round != _tableRound)
        {
            _tableRound = view.Round;
            _places.Clear();
        }

        var ids = view.Table.Select(card => card.Id).ToArray();
        var focused = false;

        foreach (var id in _tableCards.Keys.Except(ids).ToArray())
        {
            var removed = _tableCards[id];
            focused |= _navigation.IsFocused(removed.Button);
            _navigation.Remove(removed.Button);
            _cards.Remove(removed);
            _tableCards.Remove(id);
        }

        // Slots are updated after removals and before views are added, so the map matches the
        // current id list.
        _places.Update(ids);

        foreach (var card in view.Table)
        {
            // Existing cards are left alone, so their views and focus survive the render.
            if (_tableCards.ContainsKey(card.Id))
            {
                continue;
            }

            var cardId = card.Id;
            var element = new PlayingCardView(card, () => _model.ActivateTableCard(cardId), "scopa-table-", true);
            SemanticProperties.SetDescription(element.Button, ScopaGameViewModel.DescribeCard(card));

            _tableCards.Add(card.Id, element);
            _cards.Add(element);
            // Registered at 0,0; LayoutTable assigns the real row and column.
            _navigation.Add(element.Button, 0, 0);
        }

        _empty.IsVisible = ids.Length == 0;
        LayoutTable();
        return focused;
    }

    /// <summary>Places every card from its layout slot, coherently in both axes.</summary>
    void LayoutTable()
    {
        var width = _arena.Width;
        var height = _arenaHeight;

        // Before the arena has a width, or with no cards, there is nothing to place; the arena's
        // SizeChanged calls back here later.
        if (width <= 0 || _tableCards.Count == 0)
        {
            return;
        }

        // The fit is computed from slot capacity rather than card count.
        var fit = ScopaTableLayout.Fit(_places.Capacity, width, height);
        var cells = ScopaTableLayout.Places(fit);

        foreach (var (id, element) in _tableCards)
        {
            // A slot past the last computed cell is clamped onto the last cell.
            var step = cells[Math.Min(_places[id], cells.Count - 1)];
            var (x, y) = ScopaTableLayout.Position(step, fit, width, height);

            AbsoluteLayout.SetLayoutBounds(element, new Rect(x, y, fit.CardWidth, fit.CardHeight));
            element.SetCardWidth(fit.CardWidth, 0, HandCardMaximum);
            _navigation.SetPosition(element.Button, step.Row, step.Column);
        }

        // Reorders the layout's children into row-then-column order and moves only misplaced ones.
        // For children [B, A] with A at row 0, column 0, order 0 finds A at index 1, removes it
        // and inserts it at 0.
        var ordered = _tableCards.OrderBy(pair => cells[Math.Min(_places[pair.Key], cells.Count - 1)].Row)
            .ThenBy(pair => cells[Math.Min(_places[pair.Key], cells.Count - 1)].Column)
            .Select(pair => pair.Value).ToArray();
        for (var order = 0; order < ordered.Length; order++)
        {
            var index = _cards.IndexOf(ordered[order]);
            if (index != order)
            {
                _cards.RemoveAt(index);
                _cards.Insert(order, ordered[order]);
            }
        }
    }

    /// <summary>
    /// Mirrors the model's hand: removes departed cards (their views, navigation entries, actions
    /// and slots), adds new cards into free slots, refreshes each card's capture actions, then
    /// sizes the hand. Returns whether a removed card had focus.
    /// </summary>
    bool SyncHand()
    {
        var ids = _model.Hand.Select(card => card.Id).ToHashSet();
        var focused = false;

        foreach (var id in _handCards.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            var removed = _handCards[id];
            focused |= _navigation.IsFocused(removed.Button);
            _navigation.Remove(removed.Button);
            _hand.Remove(removed);
            _handCards.Remove(id);
            if (_cardActions.Remove(id, out var removedActions))
            {
                removedActions.Actions.Dispose();
            }

            // Frees the column the departed card occupied.
            _handSlots[Array.IndexOf(_handSlots, id)] = null;
        }

        foreach (var card in _model.Hand)
        {
            if (!_handCards.TryGetValue(card.Id, out var element))
            {
                var cardId = card.Id;
                // A new card takes the first free slot; if all five are taken it is skipped for
                // this render.
                var slot = Array.IndexOf(_handSlots, null);
                if (slot < 0)
                {
                    continue;
                }

                element = new PlayingCardView(card, () => ActivateCardAsync(cardId), "scopa-hand-", true);
                _handSlots[slot] = card.Id;
                _handCards.Add(card.Id, element);
                _hand.Add(element, slot, 0);
                _navigation.Add(element.Button, HandRow, slot);
                SemanticProperties.SetDescription(element.Button, ScopaGameViewModel.DescribeCard(card));
            }

            // Runs for every hand card on each render; SyncCapturePlays returns early when the
            // plays are unchanged.
            SyncCapturePlays(card.Id, element.Button, _model.PlaysFor(card.Id));
        }

        LayoutHand();
        return focused;
    }

    void LayoutHand()
    {
        // With no measured width, 376 is assumed. Example: 376 gives 376 − 40 = 336, then (336 −
        // 16) / 3 ≈ 106.7, clamped to 96; a width of 300 gives (260 − 16) / 3 ≈ 81.3.
        var pageWidth = Width > 0 ? Width : 376d;
        var maximumWidth = Math.Min(pageWidth, 560d) - 40d;
        var width = Math.Clamp((maximumWidth - HandGap * 2) / 3d, HandCardMinimum, HandCardMaximum);

        foreach (var column in _hand.ColumnDefinitions)
            if (Math.Abs(column.Width.Value - width) > 0.5 || !column.Width.IsAbsolute)
                column.Width = new GridLength(width);

        // Card height is the width times the fixed ratio, so 96 wide gives about 138.7 tall.
        var height = width * 1.4444444444444444;

        if (Math.Abs(_hand.HeightRequest - height) > 0.5)
            _hand.HeightRequest = height;

        foreach (var element in _handCards.Values)
        {
            element.SetCardWidth(width, HandCardMinimum, HandCardMaximum);
        }
    }

    /// <summary>
    /// Shows the round summary card while a settled round exists, and hides the round badge during
    /// that time.
    /// </summary>
    void RefreshSeatStatus()
    {
        _badge.IsVisible = _model.SettledRound is null;

        if (_model.SettledRound is { } score)
        {
            _roundCard.Show(L.ScopaTable_RoundTitle(score.Round), _model.RoundNames, _model.RoundRows,
                _model.RoundDescription, _model.CanRequestNextRound, L.ScopaTable_NextIn(_model.NextRoundSeconds));
        }
        else
        {
            _roundCard.Hide();
        }
    }

    void SyncCapturePlays(int cardId, Button button, IReadOnlyList<ScopaPlay> plays)
    {
        // With fewer than two plays there is no choice to offer, so the description is empty and
        // any existing actions are only disposed.
        var description = plays.Count < 2 ? string.Empty : string.Join('|', plays.Select(ScopaGameViewModel.DescribePlay));
        if (_cardActions.TryGetValue(cardId, out var existing) && existing.Description == description)
        {
            return;
        }

        if (_cardActions.Remove(cardId, out existing))
        {
            existing.Actions.Dispose();
        }

        if (description.Length == 0)
        {
            return;
        }

        _cardActions[cardId] = (
            description,
            new PieceAccessibilityActions(
                button,
                plays.Select(play => (ScopaGameViewModel.DescribePlay(play), new Func<bool>(() =>
                {
                    // Each action checks again when invoked that the page is visible and the play
                    // is still legal; a stale play reports failure.
                    if (!_visible || !_model.PlaysFor(cardId).Contains(play))
                    {
                        return false;
                    }

                    Dispatcher.Dispatch(() => _model.PlayAsync(play));
                    return true;
                }))).ToArray()));
    }

    /// <summary>
    /// Asks the model to activate the card. When two or more plays come back, an action sheet lets
    /// the user pick one. _choosingPlay blocks a second sheet while one is open.
    /// </summary>
    async Task ActivateCardAsync(int cardId)
    {
        if (_choosingPlay)
        {
            return;
        }

        var plays = await _model.ActivateCardAsync(cardId);

        if (plays.Count < 2 || !_visible)
        {
            return;
        }

        _choosingPlay = true;

        try
        {
            var combinations = plays;
            var choices = combinations.Select(ScopaGameViewModel.DescribePlay).ToArray();
            var selected = await DisplayActionSheetAsync(L.ScopaTable_ChooseCapture, L.NinetyNineTable_Cancel, null, choices);
            // The choice is found by its text, so identical descriptions resolve to the first
            // match; cancel gives -1.
            var index = Array.IndexOf(choices, selected);

            // Between opening the sheet and choosing, the page may have hidden or the plays may
            // have changed, so legality is checked again.
            if (index >= 0 && _visible && _model.PlaysFor(cardId).Contains(combinations[index]))
            {
                await _model.PlayAsync(combinations[index]);
            }
        }
        finally
        {
            _choosingPlay = false;
        }
    }

    /// <summary>
    /// Draws overlays for a move: captured cards at their current slots, the played card at its
    /// slot or at the next free one, and a banner on a sweep. FinishMoveAsync then clears them.
    /// </summary>
    void ShowMove(ScopaMoveShown move)
    {
        if (!_visible || _windowStopped || _arena.Width <= 0)
        {
            return;
        }

        // A newer move cancels the previous overlay timer and replaces the overlays.
        _ghostVisit?.Cancel();
        var visit = _ghostVisit = new CancellationTokenSource();
        _ghosts.Clear();
        _empty.Opacity = 1;

        var fit = ScopaTableLayout.Fit(_places.Capacity, _arena.Width, _arenaHeight);
        var cells = ScopaTableLayout.Places(fit);
        Border Ghost(int card, int index)
        {
            var (x, y) = ScopaTableLayout.Position(
                cells[Math.Min(index, cells.Count - 1)], fit, _arena.Width, _arenaHeight);
            var scopa = Alsatix.Scopa.ScopaGame.Card(card);
            var frame = new Border
            {
                BackgroundColor = Colors.White,
                Stroke = GameStyle.Gold,
                StrokeThickness = 2.5,
                Padding = 3,
                StrokeShape = new RoundRectangle { CornerRadius = 8 },
                Content = new Image { Source = $"{Core.CardAssets.Scheme}{scopa.Suit.ToLowerInvariant()}{Core.CardAssets.Separator}{scopa.Rank}{Core.CardAssets.Extension}", Aspect = Aspect.AspectFit },
            };
            AbsoluteLayout.SetLayoutBounds(frame, new Rect(x, y, fit.CardWidth, fit.CardHeight));
            _ghosts.Add(frame);
            return frame;
        }

        foreach (var card in move.Captured)
        {
            if (_places.Holds(card))
            {
                Ghost(card, _places[card]);
            }
        }

        // The played card may not hold a slot yet, so it is drawn where the next card would land.
        var freeIndex = _places.NextFree;
        Ghost(move.CardId, _places.Holds(move.CardId) ? _places[move.CardId] : freeIndex);

        if (move.Sweep)
        {
            var sweep = GameStyle.Title(L.Games_Scopa, 34);
            sweep.TextColor = GameStyle.Gold;
            sweep.HorizontalTextAlignment = TextAlignment.Center;
            AbsoluteLayout.SetLayoutBounds(sweep, new Rect(0, 4, _arena.Width, 56));
            _ghosts.Add(sweep);
            // The banner covers the empty-table label, which is hidden until the overlays clear.
            _empty.Opacity = 0;
        }

        _ = FinishMoveAsync(visit);
    }

    /// <summary>
    /// Holds the overlays for 800 ms, or 500 ms with reduced motion, fades them over 220 ms unless
    /// motion is reduced, then clears them. Cancellation during the delay ends silently, and a
    /// cancelled visit leaves cleanup to the newer one.
    /// </summary>
    async Task FinishMoveAsync(CancellationTokenSource visit)
    {
        try
        {
            _ghosts.Opacity = 1;
            await Task.Delay(GameMotionPreferences.Reduced ? 500 : 800, visit.Token);
            if (!GameMotionPreferences.Reduced)
            {
                await _ghosts.FadeToAsync(0, 220, Easing.CubicIn);
            }

            if (!visit.IsCancellationRequested)
            {
                _ghosts.Clear();
                _ghosts.Opacity = 1;
                _empty.Opacity = 1;
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>Keeps the page visible, with the table directly after the game status strip.</summary>
    void FitComponents()
    {
        // Coalesces fit requests into one dispatched Fit.
        if (_fitQueued)
        {
            return;
        }

        _fitQueued = true;
        Dispatcher.Dispatch(Fit);
    }

    void Fit()
    {
        _fitQueued = false;
        FitChrome();
    }

    void FitChrome()
    {
        // While the options sheet is open the layout is left alone; closing it triggers a refit.
        if (_sheet.IsOpen)
        {
            return;
        }

        var availableHeight = _pageScroll.Height - _pageScroll.Padding.VerticalThickness;

        // Fitting needs measured sizes; unmeasured parts defer it to a later size change.
        if (availableHeight <= 0 || _tableSurface.Height <= 0 || _tableHeading.Height <= 0)
        {
            return;
        }

        // The table wrapper has no fixed height: its surface is content-sized. Remove the
        // padding, border and row gap once, then add the measured heading as one content height.
        var otherContent = _tableSurface.Padding.VerticalThickness + 2d * _tableSurface.StrokeThickness + _table.RowSpacing
            + _tableHeading.Height;
        // Siblings before or after the table still consume their requested heights.
        foreach (var child in Body.Children.OfType<View>())
        {
            if (!ReferenceEquals(child, _tableHost) && child.IsVisible)
            {
                // Each visible sibling adds its height, its vertical margin and one body spacing
                // gap.
                otherContent += Math.Max(0, child.Height) + child.Margin.VerticalThickness + Body.Spacing;
            }
        }

        var arenaHeight = GameViewportLayout.DominoArenaFit(availableHeight, otherContent, 0d);
        // Changes under half a unit are ignored, so setting HeightRequest and the size change it
        // causes cannot loop.
        if (Math.Abs(arenaHeight - _arenaHeight) < 0.5)
            return;

        _arenaHeight = arenaHeight;
        _arena.HeightRequest = arenaHeight;

        LayoutTable();
    }

    void PagePadding()
    {
        // Pages at least 960 wide get wider side padding.
        _pageScroll.Padding = Width >= 960 ? new Thickness(20, 4, 20, 6) : new Thickness(6, 4, 6, 6);
        LayoutHand();
        FitComponents();
    }

    /// <summary>
    /// Removes every card view, navigation entry, slot and capture action, for when no view is
    /// available.
    /// </summary>
    void ClearCards()
    {
        foreach (var card in _tableCards.Values.Concat(_handCards.Values))
            _navigation.Remove(card.Button);

        _tableCards.Clear();
        _handCards.Clear();
        _cards.Clear();
        _hand.Clear();
        _places.Clear();
        Array.Clear(_handSlots);

        foreach (var entry in _cardActions.Values)
        {
            entry.Actions.Dispose();
        }
        _cardActions.Clear();
    }

    void Announce(string text)
    {
        // Text is passed through TableSpeech first, then spoken only while the page is visible and
        // its window is running.
        text = TableSpeech.SpeechText(_model, text, false, null);

        if (_visible && !_windowStopped)
        {
            _audio.Sounds.GiveSpeechPriority(text);
            GameInteractionSession.Speak(text);
            SemanticScreenReader.Default.Announce(text);
        }
    }

    /// <summary>
    /// After an account change, sounds stop when this page no longer belongs to the current
    /// session.
    /// </summary>
    void AccountChanged()
    {
        _model.AccountChanged();
        _communication?.AccountChanged();

        if (!_model.IsCurrentSession)
            _audio.Stop();
    }

    /// <summary>
    /// Shows each seated player's voice state, or clears it when the session is no longer current.
    /// </summary>
    void SyncVoicePeers()
    {
        if (_communication is null)
            return;

        foreach (var player in _communication.Binding.Players)
            if (_seats.Seats.TryGetValue(player.SeatIndex, out var seat))
                seat.UpdateVoice(_model.IsCurrentSession
                    ? _communication.Voice.Peers.FirstOrDefault(p => p.PlayerId == player.PlayerId)?.StateText
                    : null);
    }

    /// <summary>
    /// Subscribes to events, starts the countdown and prepares sounds. Visibility is checked again
    /// after that await, because the page may have gone in the meantime. It then enters the model,
    /// renders, and activates communication only after earlier deactivations finish.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += AccountChanged;
        Shell.Current?.Navigating += LeaveOnce;
        if (Window is { } window)
        {
            _voiceWindow = window;
            window.Stopped += WindowStopped;
            window.Resumed += WindowResumed;
            window.Destroying += WindowDestroying;
        }

        _countdown ??= Dispatcher.CreateTimer();
        _countdown.Interval = TimeSpan.FromMilliseconds(500);
        // Removing before adding keeps one subscription across repeated appearances of the same
        // timer.
        _countdown.Tick -= HandleCountdownTick;
        _countdown.Tick += HandleCountdownTick;
        _countdown.Start();
        await _audio.Sounds.PrepareAsync();

        if (!_visible || _windowStopped)
            return;

        _model.Enter();
        // Render is called directly because QueueRender ignored changes while the page was hidden.
        Render();
        await _communicationStop;

        if (_visible && !_windowStopped && _model.IsCurrentSession)
            _communication?.Activate();
    }

    void HandleCountdownTick(object? sender, EventArgs e)
    {
        if (_visible && _model.SettledRound is not null)
            _roundCard.Tick(L.ScopaTable_NextIn(_model.NextRoundSeconds));
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        _navigationReady = true;
    }

    /// <summary>
    /// Reverses OnAppearing: stops the timer, sounds and animations, drops subscriptions and
    /// reactions, starts the communication stop, leaves the model and disposes capture actions.
    /// </summary>
    protected override void OnDisappearing()
    {
        _navigationReady = false;
        _visible = false;
        _audio.Stop();
        _countdown?.Stop();
        _ghostVisit?.Cancel();
        OnlineServices.Current.Changed -= AccountChanged;
        Shell.Current?.Navigating -= LeaveOnce;
        if (_voiceWindow is { } window)
        {
            window.Stopped -= WindowStopped;
            window.Resumed -= WindowResumed;
            window.Destroying -= WindowDestroying;
            _voiceWindow = null;
        }

        foreach (var seat in _seats.Seats.Values)
            seat.ClearReaction();

        BeginCommunicationStop();
        _model.Leave();
        foreach (var entry in _cardActions.Values)
        {
            entry.Actions.Dispose();
        }
        _cardActions.Clear();
        base.OnDisappearing();
    }

    /// <summary>
    /// Adds a deactivation to the chain instead of replacing it, so waiters see every pending stop.
    /// </summary>
    void BeginCommunicationStop()
    {
        if (_communication is not null)
            _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }

    /// <summary>
    /// A stopped window is treated like leaving: silence, leave the model, and begin the
    /// communication stop.
    /// </summary>
    void WindowStopped(object? sender, EventArgs e)
    {
        _windowStopped = true;
        _audio.Stop();
        _model.Leave();
        BeginCommunicationStop();
    }

    /// <summary>
    /// Re-enters the model when the page is visible, then reactivates communication after pending
    /// stops, checking again that the window was not stopped meanwhile.
    /// </summary>
    async void WindowResumed(object? sender, EventArgs e)
    {
        _windowStopped = false;

        if (_visible)
            _model.Enter();

        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession)
            _communication?.Activate();
    }

    /// <summary>
    /// Window teardown marks the page hidden and stopped, then disposes voice through the shared
    /// once-only task.
    /// </summary>
    async void WindowDestroying(object? sender, EventArgs e)
    {
        _visible = false;
        _windowStopped = true;
        _model.Leave();
        await DisposeVoiceOnceAsync();
    }

    Task DisposeVoiceOnceAsync()
    {
        // The first caller creates the task and later callers await the same one.
        return _voiceDisposal ??= DisposeVoiceAsync();
    }

    /// <summary>
    /// Audio is disposed first; the voice service is disposed only after all communication stops
    /// complete.
    /// </summary>
    async Task DisposeVoiceAsync()
    {
        _audio.Dispose();
        BeginCommunicationStop();
        await _communicationStop;

        if (_voice is not null)
            await _voice.DisposeAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);

        // Voice is disposed only once the page is no longer on the navigation stack, not when it
        // is merely covered.
        if (!Navigation.NavigationStack.Contains(this))
            await DisposeVoiceOnceAsync();
    }

    /// <summary>
    /// Intercepts Shell navigation away from the table. Pushes, navigation before arrival, an
    /// allowed leave, a hidden page and uncancellable events pass through.
    /// </summary>
    void LeaveOnce(object? sender, ShellNavigatingEventArgs e)
    {
        if (e.Source == ShellNavigationSource.Push || !_navigationReady || _allowLeave || !_visible || !e.CanCancel)
            return;

        // A pop first collapses an open communication panel and stays on the page.
        if (e.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot
            && TableCommunicationPanel.TryCollapse(this))
        {
            e.Cancel();
            return;
        }

        e.Cancel();
        // Otherwise the navigation is cancelled and the model is asked to leave; the pop that
        // follows from LeaveRequested sets _allowLeave, so this handler lets it through.
        _model.LeaveAsync();
    }

    /// <summary>
    /// Hardware back collapses the communication panel first; otherwise it defers to the model
    /// unless a leave is already allowed.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (TableCommunicationPanel.TryCollapse(this))
            return true;

        if (_allowLeave)
            return base.OnBackButtonPressed();

        _model.LeaveAsync();
        return true;
    }

    /// <summary>
    /// Pops the page with _allowLeave set so LeaveOnce and OnBackButtonPressed let it through;
    /// _leaving blocks overlapping pops, and both flags reset even if the pop fails.
    /// </summary>
    async void LeaveAsync()
    {
        if (!_visible || _leaving)
            return;

        _allowLeave = true;
        _leaving = true;
        try { await Navigation.PopAsync(); }
        finally { _allowLeave = false; _leaving = false; }
    }

    /// <summary>
    /// Closes the sheet and pushes the store page; a failed push is recorded in the fault log
    /// instead of being thrown.
    /// </summary>
    async void ShowProfile()
    {
        _sheet.Close(false);
        try { await Navigation.PushAsync(new StorePage()); }
        catch (Exception e) { AppFaultLog.Record("Open from table", e); }
    }
}
