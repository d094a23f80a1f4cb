/*
 * Builds and runs the Splendor table page as a grid of native buttons, one per card, noble, deck
 * and gem counter, so screen readers and the keyboard reach every piece. The view model raises
 * events for saving, announcements, alerts, sounds and leaving, and any property change queues one
 * coalesced Refresh that rebuilds the board from the model's current view. Refresh places each
 * piece both in the visual layout and at a row and column of the shared keyboard navigation group.
 * The visibility and window-stopped flags gate every sound, announcement, refresh and voice
 * activation. Leaving is routed through the model unless a pop is explicitly allowed.
 */
using System.Text.Json;

using Microsoft.Maui.Controls;

using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Splendor;
using SplendorStatus = Alsatix.Presentation.SplendorStatus;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>The Splendor game table, shared by the local practice game and an online table. Nothing here is drawn
/// by a renderer: the whole table is the native accessibility tree of this grid of buttons.</summary>
public sealed class SplendorGamePage : ContentPage
{
    private readonly SplendorGameViewModel _model;
    /// <summary>
    /// One player for the table's sounds; it is stopped when the page hides or the window stops,
    /// and disposed once when the window is destroyed or the page leaves the navigation stack.
    /// </summary>
    private readonly TableSoundPlayer _audio = new(Alsatix.Presentation.Services.AdditionalGameSoundPlan.Bank);
    /// <summary>
    /// Keyboard grid over all pieces. Nobles are in row 0, market levels 3 to 1 in rows 1 to 3,
    /// reserved cards in row 4 and the bank in row 5.
    /// </summary>
    private readonly GameNavigationGroup _handNavigation;
    /// <summary>
    /// Card views keyed by card id, reused across refreshes so a card keeps its button, and
    /// therefore its focus, while it moves between market and reserve.
    /// </summary>
    private readonly Dictionary<int, SplendorCardView> _cards = [];
    private readonly Dictionary<int, SplendorNobleView> _nobleViews = [];
    /// <summary>
    /// Indexed by level minus one.
    /// </summary>
    private readonly SplendorDeckView[] _decks = new SplendorDeckView[3];
    /// <summary>
    /// Indexed by colour 0 to 5; only colours 0 to 4 ever show a bonus or can be taken during the
    /// Play phase.
    /// </summary>
    private readonly SplendorGemView[] _gems = new SplendorGemView[6];
    private readonly TableSeatStrip _seats;
    private readonly TableTopBar _top;
    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit _finish;
    private readonly Label _info = GameStyle.Label(L.SplendorTable_Connected, 15, GameStyle.Muted, false);
    private readonly Button? _withdraw;
    private const double Gap = 6;

    /// <summary>The card market: one row per level, its deck in column 0.</summary>
    private readonly Grid _market = new()
    {
        ColumnSpacing = Gap,
        RowSpacing = Gap,
        HorizontalOptions = LayoutOptions.Center,
        FlowDirection = FlowDirection.RightToLeft,
    };

    /// <summary>The nobles across the top.</summary>
    private readonly HorizontalStackLayout _nobles = new()
    {
        Spacing = Gap,
        HorizontalOptions = LayoutOptions.Center,
        FlowDirection = FlowDirection.RightToLeft,
    };

    /// <summary>Below the market, the nobles over that, then reserved cards and the shared bank in their own order.</summary>
    private readonly HorizontalStackLayout _reserved = new()
    {
        Spacing = Gap,
        HorizontalOptions = LayoutOptions.Center,
        FlowDirection = FlowDirection.RightToLeft,
    };

    /// <summary>The reserved-cards line heading, hidden while they are empty and kept out of the native
    /// accessibility tree.</summary>
    private readonly Label _reservedTitle = GameStyle.Label(L.SplendorTable_Reserved, 15, GameStyle.OnFelt, true);
    private readonly Grid _bank = new()
    {
        ColumnSpacing = Gap,
        HorizontalOptions = LayoutOptions.Center,
        FlowDirection = FlowDirection.RightToLeft,
    };

    private readonly VerticalStackLayout _play = new() { Spacing = 10, Padding = new Thickness(10, 8, 10, 10) };
    private readonly TableStatusLine _status = new(24);
    private readonly TableResultCard _result;
    private readonly Button _retry;
    private readonly Button _pass;
    private readonly Button _clear;
    private readonly Button _closest;
    private readonly Button _takeForTarget;
    /// <summary>
    /// The accessibility actions attached to each button, with their labels joined into one string
    /// so an unchanged set can be recognised and left alone.
    /// </summary>
    private readonly Dictionary<Button, (string Label, PieceAccessibilityActions Actions)> _actions = [];
    private readonly ScrollView _playScroll;
    private readonly TableVoiceService? _voice;
    private readonly TableCommunicationViewModel? _communication;
    /// <summary>
    /// Chains every pending voice deactivation, so activation always waits until all earlier stops
    /// have finished.
    /// </summary>
    private Task _communicationStop = Task.CompletedTask;
    /// <summary>
    /// Set on the first disposal request, so later callers await the same task instead of disposing
    /// twice.
    /// </summary>
    private Task? _voiceDisposal;
    private Window? _voiceWindow;
    /// <summary>
    /// Current card tile size; until the first LayOut it stays at 64, which sizes views created
    /// before then.
    /// </summary>
    private double _tile = 64;
    private bool _visible;
    private bool _renderQueued;
    /// <summary>
    /// True only while Leave is popping the page, so the shell and back-button handlers let that
    /// one navigation through.
    /// </summary>
    private bool _allowLeave;
    private bool _leaving;
    private bool _windowStopped;
    /// <summary>
    /// Set once the page has been navigated to, so ShellNavigating ignores navigation events that
    /// arrive earlier.
    /// </summary>
    private bool _navigationReady;

    public SplendorGamePage(PlatformSession online) : this(online, null)
    {
    }

    public SplendorGamePage(SplendorSavedState saved) : this(null, saved)
    {
    }

    /// <summary>
    /// Exactly one of online and saved is expected: a null online session takes the local branch,
    /// which dereferences saved.
    /// </summary>
    private SplendorGamePage(PlatformSession? online, SplendorSavedState? saved)
    {
        Title = L.SplendorEntry_Name;
        LiveLanguage.BindFlowDirection(this);
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this, true);
        // The viewer is captured once; the online model and communication treat the session as
        // current only while the same platform and the same player id are still signed in.
        Guid? viewer = online?.SplendorSnapshot?.View.ViewerId;
        _model = online == null
            ? new SplendorGameViewModel(saved!.Seats.Length, new PageDialogs(this), MainThread.BeginInvokeOnMainThread, saved)
            : new SplendorGameViewModel(online, new PageDialogs(this), () => online == OnlineServices.Current.Platform
                && viewer == OnlineServices.Current.Player?.PlayerId, MainThread.BeginInvokeOnMainThread);
        _model.LocalSaved += s =>
        {
            // A local game is stored as JSON in preferences on every save; a serialisation or
            // storage failure is announced rather than thrown.
            try { Preferences.Default.Set(SplendorEntryPage.SaveKey, JsonSerializer.Serialize(s)); }
            catch { Announce(L.SplendorTable_SaveFailed); }
        };
        _model.AnnouncementRequested += Announce;
        _model.LeaveRequested += Leave;
        _model.AlertRequested += text =>
        {
            if (_visible) _status.Show(text, 4500);
        };
        // Only an online table gets a continue action that leaves; the local result card gets
        // none.
        _result = new TableResultCard(L.Common_Continue, online == null ? null : () => _ = _model.LeaveAsync());
        _model.SoundRequested += steps =>
        {
            // Sounds are dropped while the page is hidden, the window is stopped or the session is
            // no longer the current one.
            if (_visible && !_windowStopped && _model.IsCurrentSession)
                _audio.Play(steps);
        };
        // Every property change goes through QueueRefresh, so a burst of changes costs one
        // Refresh.
        _model.PropertyChanged += (_, _) => QueueRefresh();
        _handNavigation = new GameNavigationGroup(_model.ClearSelection) { HasSelection = () => _model.HasSelection };
        var root = new Grid();
        // Rows: top bar, seat strip, the scrolling board which takes the remaining height, the
        // action buttons, and the options sheet.
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        if (online != null)
        {
            _voice = new TableVoiceService(OnlineServices.Current);
            // The voice host sits in row 0 alongside the top bar.
            root.Add(_voice.Host);
            _communication = new TableCommunicationViewModel(online, _voice, () => online == OnlineServices.Current.Platform
                && viewer == OnlineServices.Current.Player?.PlayerId, MainThread.BeginInvokeOnMainThread);
            _communication.AnnouncementRequested += Announce;
            _communication.ReactionReceived += reaction =>
            {
                // A reaction shows on the sender's seat chip; it is ignored when hidden, out of
                // session, or when the sender or its seat is not found.
                if (!_visible || !_model.IsCurrentSession) return;
                var sender = _communication.Binding.Players.FirstOrDefault(p => p.PlayerId == reaction.SenderId);
                if (sender != null && _seats.Seats.TryGetValue(sender.SeatIndex, out var chip))
                    chip.ShowReaction(reaction.ImageName);
            };
            _communication.Voice.PropertyChanged += (_, _) => UpdateVoiceStates();
        }
        _sheet = new TableOptionsSheet(Alsatix.Presentation.GameIds.Splendor, _communication);
        _top = new TableTopBar(online == null ? L.SplendorTable_Practice : L.SplendorEntry_Name,
            Alsatix.Presentation.GameIds.Splendor, async () => await _model.LeaveAsync(), () => _sheet.Toggle(_top.OptionsButton));
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _handNavigation.Refresh();
        };
        // Spectators can only have the state read; players also get four quick commands. Each
        // returns true at once, and the two async ones are dispatched instead of awaited.
        if (_model.IsSpectator)
            _top.AddReadState(() => _model.StateDescription, Announce);
        else
            _top.AddReadState(() => _model.StateDescription, Announce,
                (L.Splendor_Closest, () => { Dispatcher.Dispatch(() => _ = _model.OpenClosestAsync()); return true; }),
                (L.Splendor_WhatIHave, () => { Announce(_model.MineDescription); return true; }),
                (L.Splendor_MyTarget, () => { Announce(_model.TargetDescription); return true; }),
                (L.Splendor_TakeForTarget, () => { Dispatcher.Dispatch(() => _ = _model.TakeForTargetAsync()); return true; }));
        root.Add(_top);
        // Each seat's colour is taken by its index from that palette.
        _seats = new TableSeatStrip(_model.View.PlayerCount, index => JackarooBoardDrawable.Colours[index]);
        root.Add(_seats, 0, 1);
        // Only an online table gets this stack; it is shared by the growth panel and the end of
        // the options sheet.
        VerticalStackLayout? controls = online == null ? null : new VerticalStackLayout { Spacing = 4 };
        TableGrowthPanel? growthPanel = null;
        foreach (var seat in _seats.Seats)
        {
            var (index, chip) = seat;
            chip.Tapped += () => _sheet.OpenProfile(index);
        }
        _retry = GameStyle.Button(L.SplendorTable_Retry, GameActionPalette.Retry, async () => await _model.RetryAsync());
        _play.Add(_nobles);

        // The market: three rows, one per level, each with its deck in column 0 - the rightmost under RightToLeft -
        // and that level's market cards in the columns beside it.
        for (var row = 0; row < 3; row++) _market.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        // Column 0 holds the deck and columns 1 to 4 hold up to four market cards of that level.
        for (var column = 0; column < 5; column++) _market.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        for (var level = 1; level <= 3; level++)
        {
            // Copies the loop variable so each deck's callback keeps its own level.
            var l = level;
            var deck = _decks[l - 1] = new SplendorDeckView(l, async () => await _model.PressDeckAsync(l));
            // Grid row is 3 minus level and navigation row 4 minus level: level 3 lands in grid
            // row 0 and navigation row 1, level 1 in grid row 2 and navigation row 3, below the
            // nobles' navigation row 0.
            _market.Add(deck, 0, 3 - l);
            _handNavigation.Add(deck.Button, row: 4 - l, column: 0);
        }
        _play.Add(_market);

        _reservedTitle.HorizontalTextAlignment = TextAlignment.Center;
        // The heading only labels the line visually; each reserved card button carries its own
        // speech.
        AutomationProperties.SetIsInAccessibleTree(_reservedTitle, false);
        _play.Add(_reservedTitle);
        _play.Add(_reserved);

        // The bank: six gem counters, each a button in its own column.
        for (var i = 0; i < 6; i++)
        {
            // Copies the loop index so each gem callback presses its own colour.
            var color = i;
            _bank.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            var gem = _gems[color] = new SplendorGemView(color, async () => await _model.PressGemAsync(color));
            _bank.Add(gem, color, 0);
            _handNavigation.Add(gem.Button, row: 5, column: color);
        }
        _play.Add(_bank);

        _play.Add(_status);
        _play.Add(_retry);
        if (online != null)
        {
            _play.Add(growthPanel = new(this, online, null, true, controls, false));
        }
        // Puts the status line, retry button and growth panel after the board in the layout order.
        BoardFirstLayout.MoveBelowBoard(_play, _status, _retry, growthPanel);
        _playScroll = new ScrollView
        {
            Content = _play
        };
        root.Add(_playScroll, 0, 2);
        // Both the play area and the page can change size independently, and either one changes
        // the width LayOut measures.
        _play.SizeChanged += PageSizeChanged;
        SizeChanged += PageSizeChanged;

        _pass = GameStyle.Button(L.SplendorTable_Pass, GameActionPalette.Pass,
            async () => await _model.PassAsync(), false, true);
        SemanticProperties.SetDescription(_pass, L.SplendorTable_PassSpeech);
        _clear = GameStyle.Button(L.SplendorTable_Clear, GameActionPalette.Clear, _model.ClearSelection);
        _closest = GameStyle.Button(L.Splendor_Closest, GameActionPalette.Assist,
            async () => await _model.OpenClosestAsync());
        _takeForTarget = GameStyle.Button(L.Splendor_TakeForTarget, GameActionPalette.Assist,
            async () => await _model.TakeForTargetAsync());
        // The Pass button is tied to the confirm-or-pass keyboard shortcut label.
        WindowsKeyboardRegions.RegisterCommands(_pass, AccessibilityRoles.RoundTimings);
        var actions = new FlexLayout
        {
            Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap,
            JustifyContent = Microsoft.Maui.Layouts.FlexJustify.Center,
            Margin = new Thickness(10, 4, 10, 8),
        };
        // The order here is the order the buttons wrap into the action row.
        foreach (var button in new[] { _takeForTarget, _closest, _pass, _clear })
        {
            button.Margin = new Thickness(4, 2);
            actions.Add(button);
        }

        root.Add(actions, 0, 3);
        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, "Splendor.Sounds"));
        // The store is offered only to a seated online player; the sheet is closed first, and a
        // failed push is logged rather than thrown.
        if (online != null && !_model.IsSpectator)
            _sheet.AddGameItem(GameStyle.Button(L.SplendorTable_Store, GameActionPalette.Actions,
                async () =>
                {
                    _sheet.Close(false);
                    try { await Navigation.PushAsync(new StorePage()); }
                    catch (Exception ex) { AppFaultLog.Record("splendor store", ex); }
                }));
        _sheet.AddGameItem(_info);
        var holdings = new VerticalStackLayout { Spacing = 8 };
        // One holdings button per seat. The seat is read from the view at press time, so the
        // details are current, and a missing view or seat does nothing.
        for (var index = 0; index < _model.View.PlayerCount; index++)
        {
            var player = index;
            var button = GameStyle.Button(L.SplendorTable_PlayerHoldings(_model.PlayerName(player)), GameActionPalette.HoldingsLine + player,
                async () =>
                {
                    var view = _model.View;
                    var seat = view == null ? null : view.Players.FirstOrDefault(p => p.SeatIndex == player);
                    if (seat == null) return;
                    // Missing lists count as empty. Noble ids are shown one-based, so nobles 0 and
                    // 2 read as 1 and 3, and every purchased card is described after the summary.
                    var purchased = seat.Purchased ?? Array.Empty<int>();
                    var nobles = seat.Nobles ?? Array.Empty<int>();
                    var details = L.SplendorTable_HoldingsDetails(seat.Points, purchased.Length,
                        seat.ReservedCount, SplendorGameViewModel.DescribeTokens(seat.Tokens),
                        SplendorGameViewModel.DescribeTokens(seat.Bonuses), string.Join(L.Common_ListSeparator, nobles.Select(n => n + 1)))
                        + string.Join(L.Common_ListSeparator, purchased.Select(id => SplendorGameViewModel.DescribeCard(SplendorCatalog.Card(id))));
                    await DisplayAlertAsync(_model.PlayerName(player), details, L.SplendorTable_Close);
                });
            // The spoken name uses the seat identity description, while the visible text uses the
            // player name.
            SemanticProperties.SetDescription(button, L.SplendorTable_PlayerHoldings(_model.SeatIdentity(player).Description));
            holdings.Add(button);
        }

        _sheet.AddGameItem(new GameOptionsSection(L.SplendorTable_Holdings, GameActionPalette.Information, holdings));
        if (controls != null) _sheet.AddEndItem(controls);
        _sheet.AddRules(L.SplendorTable_Rules, L.Splendor_Rules);
        if (online != null && !_model.IsSpectator)
        {
            _withdraw = GameStyle.Button(L.SplendorTable_Withdraw, GameActionPalette.Cancel,
                async () =>
                {
                    _sheet.Close(false);
                    await _model.LeaveAsync();
                });
            _sheet.AddEndItem(_withdraw);
        }

        // The result card spans the board and the action row.
        root.Add(_result, 0, 2);
        Grid.SetRowSpan(_result, 2);
        root.Add(_sheet, 0, 4);
        Content = root;
        // Finishing exit applies only to an online game that is completed or abandoned, and is
        // held back while the sheet is open or a leave is already in progress.
        _finish = new TableFinishExit(this,
            () => !_model.IsLocal && _model.View?.Status is SplendorStatus.Completed or SplendorStatus.Cancelled,
            () => _sheet.IsOpen || _leaving,
            () => _ = _model.LeaveAsync(), _top);
        // Builds the board once before the page is shown; later refreshes run only while visible.
        Refresh();
        GameInteractionSession.Attach(this, _model, () => _model.Status, () => _model.IsCurrentSession
            && _model.View?.Status == SplendorStatus.Playing, () => _model.SummaryDescription);
    }

    /// <summary>Scales the card tiles and gem counters to the live width of the play area. Re-run whenever the page
    /// or the play area is resized.</summary>
    private void LayOut()
    {
        // Before the play area has been measured, the page width minus 20 stands in for it; an
        // infinite or non-positive width skips the layout.
        var width = _play.Width > 0 ? _play.Width - _play.Padding.HorizontalThickness : Width - 20;
        if (!double.IsFinite(width) || width <= 0) return;
        // Five columns, one deck and four cards. For a width of 500, a tile is floor(clamp(476 /
        // 5, 52, 112)) = 95, and a gem counter is floor(clamp(470 / 6, 46, 96)) = 78.
        var tile = Math.Floor(Math.Clamp((width - 24) / 5, 52, 112));
        var gem = Math.Floor(Math.Clamp((width - 30) / 6, 46, 96));
        // Nothing is resized when the tile moved by less than half a unit and the first gem
        // counter already requests the new gem width.
        if (Math.Abs(tile - _tile) < 0.5 && _gems[0].WidthRequest == gem) return;
        _tile = tile;
        foreach (var deck in _decks) deck.Resize(tile);
        foreach (var card in _cards.Values) card.Resize(tile);
        // Nobles are drawn at 92 percent of a tile: for a tile of 95 that is floor(87.4) = 87.
        foreach (var noble in _nobleViews.Values) noble.Resize(Math.Floor(tile * 0.92));
        foreach (var g in _gems) g.Resize(gem);
    }

    private void PageSizeChanged(object? sender, EventArgs e) => LayOut();

    /// <summary>One refresh per queued dispatch no matter how many property changes arrived before it runs.</summary>
    private void QueueRefresh()
    {
        // Hidden pages queue nothing; OnAppearing refreshes directly when the page comes back.
        if (!_visible || _renderQueued) return;
        _renderQueued = true;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Cleared before the refresh runs, so changes raised during the refresh queue a new
            // one.
            _renderQueued = false;
            if (_visible) Refresh();
        });
    }

    private void Refresh()
    {
        // Focus handling on Windows is suppressed until this method returns and the using scope
        // disposes it.
        using var window = WindowsGameFocus.Capture(this);
        _finish?.Check();
        var v = _model.View;
        _top.SetProblem(_model.ConnectionProblem);
        _status.Prompt = _model.Prompt;
        _result.Show(_model.Result);
        _retry.IsVisible = _model.ShowRetry;
        _retry.IsEnabled = !_model.IsBusy;
        var social = _sheet.Social;
        if (social != null) social.IsVisible = _model.IsCurrentSession;
        // Withdrawing is offered only while the game is playing or finished.
        if (_withdraw != null)
            _withdraw.IsVisible = v?.Status is SplendorStatus.Playing or SplendorStatus.Completed;
        // With no view yet, the seats are hidden and every piece, navigation entry and action is
        // torn down.
        if (v == null)
        {
            _info.Text = L.SplendorTable_Connected;
            foreach (var seat in _seats.Seats.Values) seat.IsVisible = false;
            ClearBoard();
            return;
        }

        _market.IsVisible = _bank.IsVisible = _nobles.IsVisible = true;
        _info.Text = L.SplendorTable_Info(v.Round, _model.PlayerName(v.FirstPlayer));
        SemanticProperties.SetDescription(_info, TableSpeech.SpeechText(_model, _info.Text, false));
        foreach (var player in v.Players)
        {
            if (!_seats.Seats.TryGetValue(player.SeatIndex, out var chip))
                continue;

            chip.IsVisible = true;
            chip.Update(_model.SeatIdentity(player.SeatIndex),
                L.SplendorTable_Seat(player.Points, player.ReservedCount),
                player.SeatIndex == v.CurrentPlayer && v.Status == SplendorStatus.Playing,
                player.Withdrawn, L.SplendorTable_Withdrawn,
                L.SplendorTable_SeatSpeech(SplendorGameViewModel.DescribeTokens(player.Tokens), SplendorGameViewModel.DescribeTokens(player.Bonuses)));
        }

        // The viewer's own seat, or null for a spectator; its tokens and bonuses feed the gem
        // counters.
        var mine = v.Players.FirstOrDefault(p => p.ParticipantId == v.ViewerId);
        for (var color = 0; color < 6; color++)
        {
            // Active only when the viewer can play. In Refund, any colour the viewer holds is
            // active; in Play, only colours 0 to 4 with a bank count above 0. A colour with bank 0
            // but 2 tokens held is therefore active only during Refund.
            bool refund = _model.CanPlay && (v.Phase == SplendorStatus.Returning && mine is { Tokens: not null } && mine.Tokens[color] > 0
                || v.Phase == SplendorStatus.Action && color < 5 && v.Bank[color] > 0);
            _gems[color].Update(v.Bank[color], mine?.Tokens?[color] ?? 0, color < 5 ? mine?.Bonuses?[color] ?? 0 : 0,
                _model.DraftCount(color), refund);
            SemanticProperties.SetDescription(_gems[color].Button, _model.GemSpeech(color));
            SetButtonActions(_gems[color].Button, _model.GemActions(color));
        }

        ShowNobles(v);
        // Nobles are built before cards and decks, in the same pass that places them in the
        // navigation group.
        bool focusHand = ShowCards(v);
        for (int level = 1; level <= 3; level++)
        {
            _decks[level - 1].Update(v.DeckCounts[level - 1]);
            SemanticProperties.SetDescription(_decks[level - 1].Button, _model.DeckSpeech(level));
            SetButtonActions(_decks[level - 1].Button, _model.DeckActions(level));
        }

        // The navigation group is refreshed after all positions change, and before focus is moved.
        _handNavigation.Refresh();
        // Focus moves to the first card when the focused card has left the board.
        if (focusHand && _cards.Count > 0) _handNavigation.Focus(_cards.Values.First().Button);

        // The board reserve line appears only once it has something on it - the seat chip still carries the count
        // the whole time, so nothing is lost while it is hidden.
        _reservedTitle.IsVisible = _reserved.IsVisible = v.Reserved.Count > 0;
        _clear.IsVisible = _model.CanPlay && _model.HasSelection;
        _pass.IsVisible = _model.CanPass;
        _closest.IsVisible = _model.CanAssist;
        // Take for target is offered only in the Play phase, not during a refund.
        _takeForTarget.IsVisible = _model.CanPlay && v.Phase == SplendorStatus.Action;
        UpdateVoiceStates();
    }

    /// <summary>The nobles still on offer, in the view's order: each view is created once, keeps its navigation
    /// position in that order, and is removed once the noble is taken.</summary>
    private void ShowNobles(SplendorView v)
    {
        // Copied to an array before removing, since the dictionary is changed inside the loop.
        foreach (var id in _nobleViews.Keys.Where(id => v.Nobles.All(n => n.Id != id)).ToArray())
        {
            var view = _nobleViews[id];
            _handNavigation.Remove(view.Button);
            _nobles.Remove(view);
            _nobleViews.Remove(id);
        }

        foreach (var (noble, index) in v.Nobles.Select((n, i) => (n, i)))
        {
            if (!_nobleViews.TryGetValue(noble.Id, out var view))
            {
                var n = noble.Id;
                view = new SplendorNobleView(noble, async () => await _model.PressNobleAsync(n));
                view.Resize(Math.Floor(_tile * 0.92));
                _nobleViews[noble.Id] = view;
                _nobles.Add(view);
                // A new noble is added at its index; existing ones are moved below, so navigation
                // follows the view's order even after a noble is taken and the rest shift left.
                _handNavigation.Add(view.Button, 0, index);
            }
            _handNavigation.SetPosition(view.Button, 0, index);
            SemanticProperties.SetDescription(view.Button, _model.NobleText(noble));
        }
    }

    /// <summary>Level cards in the order the table shows them - ordered here before any view is created, so an
    /// existing view's parent and column are set rather than raced against by its own construction.</summary>
    /// <returns>Whether a card that held the keyboard focus has gone from the board.</returns>
    private bool ShowCards(SplendorView v)
    {
        // Presence is decided from the model's card list, not from the view's market and reserve.
        var present = _model.Cards.Select(c => c.Id).ToHashSet();
        bool lostFocus = false;
        foreach (var id in _cards.Keys.Where(id => !present.Contains(id)).ToArray())
        {
            var view = _cards[id];
            // Records whether a removed card held focus, so Refresh can move focus to a remaining
            // card.
            lostFocus |= _handNavigation.IsFocused(view.Button);
            _handNavigation.Remove(view.Button);
            // Passing an empty list disposes the removed card's accessibility actions.
            SetButtonActions(view.Button, []);
            (view.Parent as Layout)?.Remove(view);
            _cards.Remove(id);
        }

        foreach (var level in new[] { 1, 2, 3 })
        {
            foreach (var (card, column) in v.Market.Where(c => c.Level == level).Select((c, i) => (c, i)))
            {
                var view = CardView(card);
                // Only a card whose parent differs is detached and re-added, so a card already in
                // the market keeps its element and its focus.
                if (view.Parent != _market)
                {
                    (view.Parent as Layout)?.Remove(view);
                    _market.Add(view);
                }
                // Cards take columns 1 to 4, after their level's deck in column 0.
                Grid.SetColumn(view, column + 1);
                Grid.SetRow(view, 3 - level);
                _handNavigation.SetPosition(view.Button, row: 4 - level, column: column + 1);
            }
        }
        foreach (var (card, column) in v.Reserved.Select((c, i) => (c, i)))
        {
            var view = CardView(card);
            if (view.Parent != _reserved)
            {
                (view.Parent as Layout)?.Remove(view);
                _reserved.Add(view);
            }
            // Reserved cards all go in navigation row 4, in the view's reserve order.
            _handNavigation.SetPosition(view.Button, 4, column);
        }

        foreach (var card in _model.Cards)
        {
            // Every card in the model's list must have been given a view by the market or reserve
            // loops above, since this lookup throws otherwise.
            var view = _cards[card.Id];
            view.SetSelected(_model.SelectedCardId == card.Id);
            SemanticProperties.SetDescription(view.Button, _model.CardSpeech(card));
            SetButtonActions(view.Button, _model.CardActions(card.Id));
        }

        return lostFocus;
    }

    private void SetButtonActions(Button button, IReadOnlyList<(string Label, System.Action Act)> actions)
    {
        string label = string.Join('|', actions.Select(a => a.Label));
        // When the joined labels are unchanged, the existing actions and their delegates are kept.
        if (_actions.TryGetValue(button, out var existing) && existing.Label == label) return;
        if (_actions.Remove(button, out existing)) existing.Actions.Dispose();
        // An empty list leaves the button with no actions once any old ones have been disposed.
        if (actions.Count == 0) return;
        _actions[button] = (label, new PieceAccessibilityActions(button, text => TableSpeech.SpeechText(_model, text, false),
            actions.Select(a => ((string, Func<bool>))(a.Label, () =>
            {
                // An action reports failure while the page is hidden; otherwise it is dispatched,
                // so the model work runs after the accessibility callback returns.
                if (!_visible) return false;
                Dispatcher.Dispatch(a.Act);
                return true;
            })).ToArray()));
    }

    private void ClearActions()
    {
        foreach (var pair in _actions.Values)
            pair.Actions.Dispose();
        _actions.Clear();
    }

    private SplendorCardView CardView(SplendorCard card)
    {
        // Returns the existing view when there is one, so the same card id always maps to one
        // button.
        if (_cards.TryGetValue(card.Id, out var view)) return view;
        view = new SplendorCardView(card, async () => await _model.PressCardAsync(card.Id));
        view.Resize(_tile);
        _cards[card.Id] = view;
        // The column 0 position is temporary; ShowCards sets the real position right after.
        _handNavigation.Add(view.Button, row: 4 - card.Level, column: 0);
        return view;
    }

    private void ClearBoard()
    {
        ClearActions();
        foreach (var view in _cards.Values)
        {
            _handNavigation.Remove(view.Button);
            (view.Parent as Layout)?.Remove(view);
        }
        _cards.Clear();
        // Noble views are removed from navigation first; clearing the stack then detaches them
        // from the layout.
        foreach (var view in _nobleViews.Values) _handNavigation.Remove(view.Button);
        _nobleViews.Clear();
        _nobles.Clear();
        _market.IsVisible = _bank.IsVisible = _nobles.IsVisible = _reserved.IsVisible = _reservedTitle.IsVisible = _pass.IsVisible = _clear.IsVisible = false;
    }

    private async void Leave()
    {
        // Ignored when hidden or already leaving, so repeated requests cause one pop.
        if (!_visible || _leaving) return;
        // Lets ShellNavigating and OnBackButtonPressed pass this pop through instead of cancelling
        // it. Both flags are reset in finally, even if the pop throws.
        _allowLeave = true;
        _leaving = true;
        try
        {
            await Navigation.PopAsync();
        }
        finally
        {
            _allowLeave = false;
            _leaving = false;
        }
    }

    private void Announce(string text)
    {
        // The text is converted before the visibility check, and nothing is spoken while hidden or
        // while the window is stopped.
        text = TableSpeech.SpeechText(_model, text, false);
        if (!_visible || _windowStopped) return;
        // Gives the speech priority over table sounds before the screen reader receives it.
        _audio.Sounds.GiveSpeechPriority(text);
        GameInteractionSession.Speak(text);
        ScreenReaderAnnouncementDiagnostics.Announce(text, nameof(SplendorGamePage));
    }

    private void AccountChanged()
    {
        _model.AccountChanged();
        _communication?.AccountChanged();
        // Sounds stop at once when the account change ends this session.
        if (!_model.IsCurrentSession) _audio.Stop();
    }

    private void UpdateVoiceStates()
    {
        if (_communication == null) return;
        foreach (var participant in _communication.Binding.Players)
        {
            if (!_seats.Seats.TryGetValue(participant.SeatIndex, out var chip)) continue;
            // Out of session, every chip's voice state is cleared with null; a player with no
            // voice peer gets null too.
            chip.UpdateVoice(_model.IsCurrentSession
                ? _communication.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == participant.PlayerId)?.StateText : null);
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += AccountChanged;
        // The window is kept so the same window's events are unsubscribed later, even if Window
        // changes.
        if (Shell.Current is { } shell) shell.Navigating += ShellNavigating;
        if (Window is { } window)
        {
            _voiceWindow = window;
            window.Stopped += WindowStopped;
            window.Resumed += WindowResumed;
            window.Destroying += WindowDestroyed;
        }
        await _audio.Sounds.PrepareAsync();
        // The page may have hidden or the window stopped while sounds were being prepared; in that
        // case the model is not entered.
        if (!_visible || _windowStopped) return;
        _model.Enter();
        Refresh();
        LayOut();
        // Waits for any earlier voice deactivation before activating again.
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Marks that ShellNavigating may now intercept navigation.
        _navigationReady = true;
    }

    protected override void OnDisappearing()
    {
        // The flags are cleared first, so work already in flight sees the page as hidden.
        _navigationReady = false;
        _visible = false;
        _audio.Stop();
        OnlineServices.Current.Changed -= AccountChanged;
        if (Shell.Current is { } shell) shell.Navigating -= ShellNavigating;
        if (_voiceWindow is { } window)
        {
            window.Stopped -= WindowStopped;
            window.Resumed -= WindowResumed;
            window.Destroying -= WindowDestroyed;
            _voiceWindow = null;
        }
        foreach (var seat in _seats.Seats.Values) seat.ClearReaction();
        DeactivateVoice();
        _model.Leave();
        ClearActions();
        base.OnDisappearing();
    }

    private void DeactivateVoice()
    {
        // Adds this deactivation to the chain instead of replacing it, so the chain completes only
        // after every stop.
        if (_communication != null) _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }

    /// <summary>Windows can stop or even destroy the window without the page visibility flag changing. The game
    /// must not remain eligible for input in that state; resuming only makes it eligible again.</summary>
    private void WindowStopped(object? sender, EventArgs e)
    {
        // Leaves the model and stops audio and voice; the page's visible flag is left unchanged.
        _windowStopped = true;
        _audio.Stop();
        _model.Leave();
        DeactivateVoice();
    }

    private async void WindowResumed(object? sender, EventArgs e)
    {
        _windowStopped = false;
        // Re-enters the model only if the page is still visible; voice restarts only after pending
        // stops and if still eligible.
        if (_visible) _model.Enter();
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    private async void WindowDestroyed(object? sender, EventArgs e)
    {
        // A destroyed window makes the page permanently ineligible, so both flags are set before
        // voice is disposed.
        _visible = false;
        _windowStopped = true;
        _model.Leave();
        await DisposeVoiceAsync();
    }

    /// <summary>
    /// Both window destruction and navigation away can call this; only the first starts disposal.
    /// </summary>
    private Task DisposeVoiceAsync() => _voiceDisposal ??= DisposeVoiceCoreAsync();

    private async Task DisposeVoiceCoreAsync()
    {
        // Voice is deactivated and that stop awaited before the service itself is disposed.
        _audio.Dispose();
        DeactivateVoice();
        await _communicationStop;
        if (_voice != null) await _voice.DisposeAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);

        // Disposes only when the page has left the stack; a page pushed on top keeps this page's
        // voice.
        if (!Navigation.NavigationStack.Contains(this))
            await DisposeVoiceAsync();
    }

    private void ShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Pushes, navigation before the page is ready, an allowed leave, a hidden page and
        // uncancellable navigation all pass through unchanged.
        if (e.Source == ShellNavigationSource.Push || !_navigationReady || _allowLeave || !_visible || !e.CanCancel) return;
        // A back-style pop first collapses an open communication panel and stays on the page.
        if (e.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot
            && TableCommunicationPanel.TryCollapse(this))
        {
            e.Cancel();
            return;
        }

        // Any other navigation away is cancelled and sent to the model's leave flow instead.
        e.Cancel();
        _ = _model.LeaveAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        // Back collapses the communication panel first; it reaches the default handling only
        // during an allowed leave, and otherwise starts the model's leave flow and reports it
        // handled.
        if (TableCommunicationPanel.TryCollapse(this)) return true;
        if (_allowLeave) return base.OnBackButtonPressed();
        _ = _model.LeaveAsync();
        return true;
    }
}
