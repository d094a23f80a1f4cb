/*
 * Builds and runs a Splendor table page, either for an online game or for a local practice table
 * restored from a save. The constructor connects a SplendorGameViewModel's events to speech,
 * sounds, local saving and leaving. It then lays out a header, a seat strip, a scrollable play
 * area (nobles, a three-level market with decks, reserved cards, gem bank, status) and the action
 * buttons and options sheet. Model property changes are merged by Schedule into one Render on the
 * main thread. Render brings the cached card, noble and gem views in line with the current view
 * and keeps their GameNavigationGroup grid positions in step. Lifecycle handlers switch _visible
 * and _windowStopped, enter or leave the model's session, and start or stop voice communication,
 * with every stop chained into _communicationStop so reactivation waits for earlier deactivation.
 */
using System.Text.Json;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Splendor;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class SplendorGamePage : ContentPage
{
    /// <summary>Starts a new online game.</summary>
    public SplendorGamePage(PlatformSession? online) : this(online, null) { }

    /// <summary>Restores a local practice table from this device's own save.</summary>
    public SplendorGamePage(SplendorSavedState saved) : this(null, saved) { }

    /// <summary>
    /// Exactly one of online and saved is expected to be non-null: when online is null the saved
    /// state is dereferenced for its seat count, so the saved-state constructor is the practice
    /// path.
    /// </summary>
    private SplendorGamePage(PlatformSession? online, SplendorSavedState? saved)
    {
        Title = L.SplendorEntry_Name;
        LiveLanguage.Apply(this);
        // The table supplies its own return controls, so the tab strip and
        // platform title bar do not appear above the page.
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this, true);

        // The viewer id is read once here, so localIs turns false as soon as the platform session
        // is replaced or a different player signs in.
        Guid? viewer = online?.SplendorSnapshot?.View.ViewerId;
        Func<bool> localIs = () => online is not null
            && ReferenceEquals(online, OnlineServices.Current.Platform)
            && viewer == OnlineServices.Current.Player?.PlayerId;
        _model = online is null
            ? new SplendorGameViewModel(saved!.Seats.Length,
                new PageDialogs(this), MainThread.BeginInvokeOnMainThread, saved)
            : new SplendorGameViewModel(online, new PageDialogs(this),
                localIs,
                MainThread.BeginInvokeOnMainThread);
        // Any failure while serializing or storing the practice state is swallowed and reported by
        // speech instead, so a save error never interrupts play.
        _model.LocalSaved += state =>
        {
            try
            {
                Preferences.Default.Set(AppSettings.SplendorSave, JsonSerializer.Serialize(state));
            }
            catch
            {
                Announce(L.SplendorTable_SaveFailed);
            }
        };
        _model.AnnouncementRequested += Announce;
        _model.LeaveRequested += LeaveAsync;
        _model.AlertRequested += message =>
        {
            // Alerts are dropped while the page is off screen rather than queued.
            if (_visible) _status.Announce(message, 4500);
        };
        // Only online tables give the result card a leave action; practice passes null.
        _result = new TableResultCard(L.SplendorTable_FinalScore,
            online is null ? null : () => _ = _model.LeaveAsync());
        _model.SoundRequested += steps =>
        {
            // Sounds need all three conditions: page visible, window running, and this model still
            // owning the current session.
            if (_visible && _windowStopped is false && _model.IsCurrentSession) _audio.Play(steps);
        };
        // Every property change goes through Schedule, which merges bursts into a single queued
        // Render.
        _model.PropertyChanged += (_, _) => Schedule();
        _audio = new TableSoundPlayer(AdditionalGameSoundPlan.Bank, false);
        // The navigation group clears the model's selection and asks the model whether a selection
        // exists.
        _handNavigation = new GameNavigationGroup(_model.ClearSelection)
        {
            HasSelection = () => _model.HasSelection
        };

        // Header, seat strip, play area and a final options section. The play area
        // has its own scroll viewport.
        Grid content = new()
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        // Voice and chat exist only online; _communication stays null for practice, and
        // PresentVoice and OnAccountChanged check for that.
        if (online is not null)
        {
            _voice = new TableVoiceService(OnlineServices.Current);
            content.Add(_voice.Host);
            _communication = new TableCommunicationViewModel(online, _voice, localIs,
                MainThread.BeginInvokeOnMainThread, null);
            _communication.AnnouncementRequested += Announce;
            _communication.ReactionReceived += ShowReaction;
            _communication.Voice.PropertyChanged += (_, _) => PresentVoice();
        }
        _sheet = new TableOptionsSheet(L.SplendorTable_Options, _communication);
        // The options lambda reads _top only when tapped, by which time the field has been
        // assigned.
        _top = new TableTopBar(online is null ? L.SplendorTable_Practice : L.SplendorEntry_Name,
            SplendorSite.SiteUrl, () => _ = _model.LeaveAsync(), () => _sheet.Toggle(_top.OptionsButton));
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _handNavigation.Refresh();
        };
        _top.AddReadState(() => _model.StateDescription, Announce);
        content.Add(_top);

        _seats = new TableSeatStrip(_model.View.PlayerCount,
            index => JackarooBoardDrawable.Colours[index]);
        content.Add(_seats, 0, 1);
        foreach (KeyValuePair<int, TableSeatChip> item in _seats.Seats)
        {
            // Copying the key gives each tap handler its own seat number.
            int seat = item.Key;
            item.Value.Tapped += () => _sheet.OpenProfile(seat);
        }

        _retry = GameStyle.Button(L.SplendorTable_Retry, SplendorSite.MenuRetryUrl, () => _ = _model.RetryAsync(), true);

        // For practice both stay null, so neither a growth panel nor end-of-game options are
        // added.
        TableGrowthPanel? panel = null;
        VerticalStackLayout? endOptions = online is null ? null : new VerticalStackLayout { Spacing = 4 };

        _play.Add(_nobles);
        // The market is 3 rows by 5 columns: column 0 holds a level's deck and columns 1 to 4 its
        // face-up cards.
        for (int row = 0; row < 3; row++) _market.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        for (int column = 0; column < 5; column++)
            _market.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        for (int level = 1; level <= 3; level++)
        {
            // A for-loop variable is shared by all closures, so each deck callback needs its own
            // copy.
            int captured = level;
            SplendorDeckView deck = _decks[captured - 1] = new SplendorDeckView(captured,
                () => _ = _model.PressDeckAsync(captured));
            // Row 3 - level puts level 3 at the top; navigation row 4 - level maps level 3 to row
            // 1 and level 1 to row 3, leaving row 0 for nobles, row 4 for reserved cards and row 5
            // for the gems.
            _market.Add(deck, 0, 3 - captured);
            _handNavigation.Add(deck.Button, 4 - captured, 0);
        }
        _play.Add(_market);

        _reservedTitle.HorizontalTextAlignment = TextAlignment.Center;
        AutomationProperties.SetIsInAccessibleTree(_reservedTitle, false);
        _play.Add(_reservedTitle);
        _play.Add(_reserved);

        // Six gem indices; Render gives only indices 0 to 4 bonuses and action-phase selection.
        for (int color = 0; color < 6; color++)
        {
            int captured = color;
            _bank.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            SplendorGemView gem = _gems[captured] = new SplendorGemView(captured,
                () => _ = _model.PressGemAsync(captured));
            _bank.Add(gem, captured, 0);
            _handNavigation.Add(gem.Button, 5, captured);
        }
        _play.Add(_bank);

        _play.Add(_status);
        _play.Add(_retry);
        if (online is not null) _play.Add(panel = new TableGrowthPanel(this, online, null, true, endOptions, false));
        // The status line, retry button and (online) growth panel are moved to follow the board
        // inside the scrolling play stack.
        BoardFirstLayout.MoveBelowBoard(_play, _status, _retry, panel);
        _playScroll = new ScrollView { Content = _play };
        content.Add(_playScroll, 0, 2);
        // Both the play stack and the page can change width, so either one triggers a size
        // recalculation.
        _play.SizeChanged += (_, _) => Resize();
        SizeChanged += (_, _) => Resize();

        _pass = GameStyle.Button(L.SplendorTable_Pass, SplendorSite.MenuPassUrl, () => _ = _model.PassAsync(), false, true, false);
        SemanticProperties.SetDescription(_pass, L.SplendorTable_PassSpeech);
        _clear = GameStyle.Button(L.SplendorTable_Clear, SplendorSite.MenuClearUrl, _model.ClearSelection, true);
        WindowsKeyboardRegions.Attach(_pass, CoreGamesSiteConfiguration.MainKeyboardRegion);
        content.Add(new HorizontalStackLayout
        {
            Spacing = 8,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(10, 4, 10, 8),
            Children = { _pass, _clear }
        }, 0, 3);

        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, SplendorSite.MenuResetSoundsUrl));
        // The store entry appears only for seated online players, not for spectators or practice.
        if (online is not null && _model.IsSpectator is false)
            _sheet.AddGameItem(GameStyle.Button(L.SplendorTable_Store, SplendorSite.MenuStoreUrl,
                () => _ = EnsureStoreOpenAsync(), true));
        _sheet.AddGameItem(_info);
        VerticalStackLayout holdings = new() { Spacing = 8 };
        // Each seat gets a holdings button whose visible text uses the player's name and whose
        // menu address appends the seat index.
        for (int seat = 0; seat < _model.View.PlayerCount; seat++)
        {
            int captured = seat;
            Button button = GameStyle.Button(
                L.SplendorTable_PlayerHoldings(_model.PlayerName(captured)),
                SplendorSite.MenuSeatUrlPrefix + captured,
                () => _ = ShowHoldingsAsync(captured), true);
            // The accessible label uses the neutral seat identity.
            SemanticProperties.SetDescription(button,
                L.SplendorTable_PlayerHoldings(_model.SeatIdentity(captured).Description));
            holdings.Add(button);
        }
        _sheet.AddGameItem(new GameOptionsSection(L.SplendorTable_Holdings,
            SplendorSite.MenuHoldingsUrl, holdings));
        if (endOptions is not null) _sheet.AddEndItem(endOptions);
        _sheet.AddRules(L.SplendorTable_Rules, L.Splendor_Rules);
        // For practice and spectators _withdraw stays null, which Render tolerates with a
        // null-conditional assignment.
        if (online is not null && _model.IsSpectator is false)
        {
            _withdraw = GameStyle.Button(L.SplendorTable_Withdraw, SplendorSite.MenuWithdrawUrl,
                async () =>
                {
                    _sheet.Close(false);
                    await _model.LeaveAsync();
                }, true);
            _sheet.AddEndItem(_withdraw);
        }
        // The result card sits over the play area and spans into the pass and clear row beneath
        // it.
        content.Add(_result, 0, 2);
        Grid.SetRowSpan(_result, 2);
        content.Add(_sheet, 0, 4);
        Content = content;
        // The finish exit applies only to finished online games, and is held back while the
        // options sheet is open or a leave is in progress.
        _finish = new TableFinishExit(this, () => !_model.IsLocal && _model.View?.Status is SplendorStatus.Won or SplendorStatus.Lost or SplendorStatus.Drawn,
            () => _sheet.IsOpen || _leaving, () => _ = _model.LeaveAsync(), _top);
        // The first render happens before the page appears, so the layout is populated from
        // whatever view the model already holds.
        Render();
        GameInteractionSession.Attach(this, _model, () => _model.Status,
            () => _model.IsCurrentSession && _model.View?.Status == SplendorStatus.Playing,
            () => _model.SummaryDescription);
    }

    /// <summary>
    /// Sizes market tiles and gems from the usable width of the play stack, falling back to page
    /// width minus 20 when the stack has not been measured.
    /// </summary>
    private void Resize()
    {
        double width = _play.Width > 0 ? _play.Width - _play.Padding.HorizontalThickness : Width - 20;
        if (!double.IsFinite(width) || width <= 0) return;
        // 24 is four 6-unit gaps between five market columns, 30 is five gaps between six gems; at
        // width 400 the tile is floor(376 / 5) = 75 and the gem floor(370 / 6) = 61, while at
        // width 200 the tile clamps up to 52.
        double tile = Math.Floor(Math.Clamp((width - 24) / 5, 52, 112));
        double gem = Math.Floor(Math.Clamp((width - 30) / 6, 46, 96));
        // Skips resizing every control when neither size has really changed.
        if (Math.Abs(tile - _tile) < .5 && _gems[0].WidthRequest == gem) return;
        _tile = tile;
        foreach (SplendorDeckView deck in _decks) deck.Resize(tile);
        foreach (SplendorCardView card in _cards.Values) card.Resize(tile);
        // Nobles are drawn at 92% of the tile size, so a 75 tile gives 69.
        foreach (SplendorNobleView noble in _nobleViews.Values) noble.Resize(Math.Floor(tile * .92));
        foreach (SplendorGemView chip in _gems) chip.Resize(gem);
    }

    /// <summary>
    /// Nothing is queued while hidden because OnAppearing renders directly, and a pending request
    /// absorbs further changes.
    /// </summary>
    private void Schedule()
    {
        if (_visible is false || _renderQueued) return;
        _renderQueued = true;
        MainThread.BeginInvokeOnMainThread(RenderQueued);
    }

    private void RenderQueued()
    {
        // The flag is cleared before rendering, so changes raised during Render queue another
        // pass.
        _renderQueued = false;
        if (_visible) Render();
    }

    private void Render()
    {
        // The focus capture is held for the whole render and released when the method returns.
        using var hide = WindowsGameFocus.Capture(this);
        _finish?.Update();
        (SplendorView? view, SplendorPlayerView? you) = (_model.View,
            _model.View?.Players.FirstOrDefault(candidate => candidate.ParticipantId == _model.View.ViewerId));
        _top.SetProblem(_model.ConnectionProblem);
        _status.Prompt = _model.Prompt;
        _result.Update(_model.Result);
        _retry.IsVisible = _model.ShowRetry;
        _retry.IsEnabled = _model.IsBusy is false;
        TableCommunicationPanel? social = _sheet.Social;
        if (social is not null) social.IsVisible = _model.IsCurrentSession;
        _withdraw?.IsVisible = view?.Status is SplendorStatus.Playing or SplendorStatus.Declined;
        // With no view, seats are hidden and the table is emptied, including the pass and clear
        // buttons.
        if (view is null)
        {
            _info.Text = L.SplendorTable_NoTable;
            foreach (TableSeatChip chip in _seats.Seats.Values) chip.IsVisible = false;
            ClearTable();
            return;
        }
        _market.IsVisible = _bank.IsVisible = _nobles.IsVisible = true;
        _info.Text = L.SplendorTable_Info(view.Round, _model.PlayerName(view.FirstPlayer));
        SemanticProperties.SetDescription(_info, TableSpeech.SpeechText(_model, _info.Text));
        foreach (SplendorPlayerView player in view.Players)
        {
            // Players whose seat has no chip in the strip are skipped.
            if (_seats.Seats.TryGetValue(player.SeatIndex, out TableSeatChip? chip) is false) continue;
            chip.IsVisible = true;
            chip.Update(_model.SeatIdentity(player.SeatIndex),
                L.SplendorTable_Seat(player.Points, player.ReservedCount),
                player.SeatIndex == view.CurrentPlayer && view.Status == SplendorStatus.Playing,
                player.Withdrawn, L.SplendorTable_Withdrawn,
                L.SplendorTable_SeatSpeech(SplendorGameViewModel.DescribeTokens(player.Tokens),
                    SplendorGameViewModel.DescribeTokens(player.Bonuses)));
        }
        bool select = _model.CanPlay && view.Phase == SplendorPhase.Action;
        bool discard = _model.CanPlay && view.Phase == SplendorPhase.Discard;
        for (int color = 0; color < 6; color++)
        {
            // A gem is pressable in the action phase when its index is below 5 and the bank has
            // some left, or in the discard phase when the viewer holds at least one; holding 0 of
            // a colour while discarding disables it.
            _gems[color].Update(view.Bank[color], you?.Tokens?[color] ?? 0,
                color < 5 ? you?.Bonuses?[color] ?? 0 : 0,
                _model.DraftCount(color), select && color < 5 && view.Bank[color] > 0 || discard && (you?.Tokens?[color] ?? 0) > 0);
            SemanticProperties.SetDescription(_gems[color].Button, _model.GemSpeech(color));
        }

        UpdateNobles(view);
        // UpdateCards reports whether a removed card held focus, so focus can be moved to a
        // remaining card.
        bool actionFocus = UpdateCards(view);
        for (int level = 1; level <= 3; level++)
        {
            _decks[level - 1].Update(view.DeckCounts[level - 1]);
            SemanticProperties.SetDescription(_decks[level - 1].Button, _model.DeckSpeech(level));
        }
        // The market and reserve can change shape while a button is focused (for
        // example after a purchase). Reassert the grid as one accessible card field.
        _handNavigation.Refresh();
        // Moves focus to the first remaining card so it is not lost with the removed control.
        if (actionFocus && _cards.Count > 0) _handNavigation.Focus(_cards.Values.First().Button);
        _reservedTitle.IsVisible = _reserved.IsVisible = view.Reserved.Count > 0;
        _clear.IsVisible = _model.CanPlay && _model.HasSelection;
        _pass.IsVisible = _model.CanPass;
        PresentVoice();
    }

    /// <summary>
    /// Brings the noble views in line with view.Nobles, keyed by noble id, in navigation row 0 with
    /// the noble's index as column.
    /// </summary>
    private void UpdateNobles(SplendorView view)
    {
        // Removed visitors disappear from the same visual slot before fresh buttons
        // are added, even when their id or position is unchanged. This prevents a
        // screen reader from remembering a stale noble target after a purchase.
        foreach (int id in _nobleViews.Keys.Where(id => view.Nobles.All(noble => noble.Id != id)).ToArray())
        {
            SplendorNobleView removed = _nobleViews[id];
            _handNavigation.Remove(removed.Button);
            _nobles.Remove(removed);
            _nobleViews.Remove(id);
        }
        foreach ((SplendorNoble noble, int index) in view.Nobles.Select((noble, index) => (noble, index)))
        {
            if (!_nobleViews.TryGetValue(noble.Id, out SplendorNobleView? visual))
            {
                visual = new SplendorNobleView(noble, () => _ = _model.PressNobleAsync(noble.Id));
                // A new noble takes the current tile size because Resize only runs when the width
                // changes.
                visual.Resize(Math.Floor(_tile * .92));
                _nobleViews[noble.Id] = visual;
                _nobles.Add(visual);
                _handNavigation.Add(visual.Button, 0, index);
            }
            // Positions are reapplied to existing nobles too, since a removal shifts later
            // indices.
            _handNavigation.SetPosition(visual.Button, 0, index);
            SemanticProperties.SetDescription(visual.Button,
                SplendorGameViewModel.NobleSpeech(noble));
        }
    }

    /// <summary>
    /// Removes card views whose ids are gone from the model's cards, places market and reserved
    /// cards, then updates selection and speech for all.
    /// </summary>
    private bool UpdateCards(SplendorView view)
    {
        HashSet<int> ids = _model.Cards.Select(card => card.Id).ToHashSet();
        bool actionFocus = false;
        foreach (int id in _cards.Keys.Where(id => ids.Contains(id) is false).ToArray())
        {
            SplendorCardView visual = _cards[id];
            // Checked before removal, because a removed button can no longer report focus.
            actionFocus |= _handNavigation.IsFocused(visual.Button);
            _handNavigation.Remove(visual.Button);
            ((Layout)visual.Parent).Remove(visual);
            _cards.Remove(id);
        }
        // Purchases move cards between the board and the reserve. Reposition every
        // retained control even when its position is the same.
        foreach (int level in new[] { 1, 2, 3 })
        {
            // index counts cards within one level; the third level-2 card lands in grid row 1,
            // column 3 and navigation position (2, 3).
            foreach ((SplendorCard card, int index) in view.Market.Where(card => card.Level == level)
                .Select((card, index) => (card, index)))
            {
                SplendorCardView visual = Card(card);
                // A card is moved only when its parent differs, for example when a reserved card
                // appears in the market.
                if (ReferenceEquals(visual.Parent, _market) is false)
                {
                    (visual.Parent as Layout)?.Remove(visual);
                    _market.Add(visual);
                }
                Grid.SetColumn(visual, index + 1);
                Grid.SetRow(visual, 3 - level);
                _handNavigation.SetPosition(visual.Button, 4 - level, index + 1);
            }
        }
        foreach ((SplendorCard card, int index) in view.Reserved.Select((card, index) => (card, index)))
        {
            SplendorCardView visual = Card(card);
            if (ReferenceEquals(visual.Parent, _reserved) is false)
            {
                (visual.Parent as Layout)?.Remove(visual);
                _reserved.Add(visual);
            }
            // Reserved cards share navigation row 4, ordered by their reserve index.
            _handNavigation.SetPosition(visual.Button, 4, index);
        }
        foreach (SplendorCard card in _model.Cards)
        {
            // Each card in the model's list must have been created by the two loops above; the
            // indexer throws for an id that was never placed.
            SplendorCardView visual = _cards[card.Id];
            visual.SetSelected(_model.SelectedCardId == card.Id);
            SemanticProperties.SetDescription(visual.Button, _model.CardSpeech(card));
        }
        return actionFocus;
    }

    /// <summary>
    /// Returns the cached view for a card id, or creates, sizes and registers one at column 0 of
    /// its level's row until the caller sets its real position.
    /// </summary>
    private SplendorCardView Card(SplendorCard card)
    {
        if (_cards.TryGetValue(card.Id, out SplendorCardView? visual)) return visual;
        visual = new SplendorCardView(card, () => _ = _model.PressCardAsync(card.Id));
        visual.Resize(_tile);
        _cards[card.Id] = visual;
        _handNavigation.Add(visual.Button, 4 - card.Level, 0);
        return visual;
    }

    private void ClearTable()
    {
        // Visual hiding alone leaves stale market and reserve cards focusable by
        // assistive technology.
        foreach (SplendorCardView card in _cards.Values)
        {
            _handNavigation.Remove(card.Button);
            (card.Parent as Layout)?.Remove(card);
        }
        // Removing each card from its parent as well as from navigation lets a later view rebuild
        // them from scratch.
        _cards.Clear();
        foreach (SplendorNobleView noble in _nobleViews.Values) _handNavigation.Remove(noble.Button);
        _nobleViews.Clear();
        // Clearing the noble stack removes all noble controls at once after their buttons leave
        // navigation.
        _nobles.Clear();
        _pass.IsVisible = _clear.IsVisible = false;
        _reserved.IsVisible = _reservedTitle.IsVisible = false;
        _nobles.IsVisible = false;
        _bank.IsVisible = false;
        _market.IsVisible = false;
    }

    /// <summary>
    /// Shows one seat's points, card and reserve counts, tokens, bonuses and nobles, followed by
    /// the purchased cards described from the catalog.
    /// </summary>
    private async Task ShowHoldingsAsync(int index)
    {
        SplendorPlayerView? view = _model.View?.Players.FirstOrDefault(
            player => player.SeatIndex == index);
        // A seat not present in the current view shows nothing.
        if (view is null) return;
        // Missing noble or purchase arrays count as empty, and noble indices are shown one-based.
        string details = L.SplendorTable_HoldingsDetails(view.Points,
            view.Purchased?.Length ?? 0, view.ReservedCount,
            SplendorGameViewModel.DescribeTokens(view.Tokens),
            SplendorGameViewModel.DescribeTokens(view.Bonuses),
            string.Join(L.Common_ListSeparator, (view.Nobles ?? []).Select(placed => placed + 1)))
            + string.Join(L.Splendor_RecentSeparator,
                (view.Purchased ?? []).Select(id => SplendorGameViewModel.DescribeCard(SplendorCatalog.Card(id))));
        await DisplayAlertAsync(_model.PlayerName(index), details, L.SplendorTable_Close);
    }

    private async Task EnsureStoreOpenAsync()
    {
        _sheet.Close(false);
        // Navigation errors are logged under a fixed tag instead of reaching the async caller.
        try { await Navigation.PushAsync(new StorePage()); }
        catch (Exception error) { AppFaultLog.Record("Splendor.Store", error); }
    }

    private void Announce(string text)
    {
        // Text is adapted before the visibility check, but nothing is spoken while hidden or while
        // the window is stopped.
        text = TableSpeech.SpeechText(_model, text);
        if (_visible is false || _windowStopped) return;
        // Speech takes priority over other table audio and then goes through the
        // platform's screen reader.
        _audio.Sounds.GiveSpeechPriority(text);
        GameInteractionSession.Announce(text);
        SemanticScreenReader.Default.Announce(text);
    }

    private void ShowReaction(TableReactionEntry reaction)
    {
        // Only subscribed online, so _communication is set whenever this runs.
        if (_visible is false || _model.IsCurrentSession is false) return;
        TableParticipantView? participant = _communication!.Binding.Players
            .FirstOrDefault(player => player.PlayerId == reaction.SenderId);
        // Reactions from a sender without a seat chip are ignored.
        if (participant is not null && _seats.Seats.TryGetValue(participant.SeatIndex, out TableSeatChip? chip))
            chip.ShowReaction(reaction.ImageName);
    }

    private void OnAccountChanged()
    {
        _model.AccountChanged();
        _communication?.AccountChanged();
        // Table audio stops once this model no longer owns the current session.
        if (_model.IsCurrentSession is false) _audio.Stop();
    }

    /// <summary>
    /// Shows each seated participant's voice state on their chip, or clears it when this page no
    /// longer owns the session.
    /// </summary>
    private void PresentVoice()
    {
        if (_communication is null) return;
        foreach (TableParticipantView player in _communication.Binding.Players)
        {
            if (_seats.Seats.TryGetValue(player.SeatIndex, out TableSeatChip? chip) is false) continue;
            chip.UpdateVoice(_model.IsCurrentSession
                ? _communication.Voice.Peers.FirstOrDefault(voice => voice.PlayerId == player.PlayerId)?.StateText
                : null);
        }
    }

    private bool _visible;
    private bool _renderQueued;
    private bool _allowLeave;
    private bool _leaving;
    private bool _windowStopped;
    private bool _navigationReady;
    /// <summary>
    /// Default tile size until the first Resize replaces it.
    /// </summary>
    private double _tile = 64;

    /// <summary>
    /// Turns back and pop navigation into the model's leave flow instead of letting Shell leave the
    /// page directly.
    /// </summary>
    private void OnNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Pushes such as the store page pass, as does navigation before OnNavigatedTo, during the
        // page's own LeaveAsync, while hidden, or when it cannot be cancelled.
        if (e.Source == ShellNavigationSource.Push || _navigationReady is false || _allowLeave
            || _visible is false || e.CanCancel is false) return;
        // A pop first collapses an expanded communication panel, and that alone consumes the
        // gesture.
        if (e.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot
            && TableCommunicationPanel.TryCollapse(this))
        {
            e.Cancel();
            return;
        }
        e.Cancel();
        // The later pop is done by the page's LeaveAsync (wired to LeaveRequested), which sets
        // _allowLeave so this handler lets it through.
        _model.LeaveAsync();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += OnAccountChanged;
        if (Shell.Current is { } shell) shell.Navigating += OnNavigating;
        if (Window is { } window)
        {
            _voiceWindow = window;
            window.Stopped += OnWindowStopped;
            window.Resumed += OnWindowResumed;
            window.Destroying += OnWindowDestroying;
        }
        // The page may have disappeared or its window stopped during sound preparation, so both
        // are checked again before entering the session.
        await _audio.Sounds.PrepareAsync();
        if (_visible is false || _windowStopped) return;
        _model.Enter();
        Render();
        Resize();
        // Waits for any earlier deactivation to finish before reactivating communication.
        await _communicationStop;
        if (_visible && _windowStopped is false && _model.IsCurrentSession) _communication?.Activate();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Navigation interception is enabled only once navigation to this page has completed.
        _navigationReady = true;
    }

    protected override void OnDisappearing()
    {
        _navigationReady = false;
        _visible = false;
        _audio.Stop();
        OnlineServices.Current.Changed -= OnAccountChanged;
        if (Shell.Current is { } shell) shell.Navigating -= OnNavigating;
        if (_voiceWindow is { } window)
        {
            window.Stopped -= OnWindowStopped;
            window.Resumed -= OnWindowResumed;
            window.Destroying -= OnWindowDestroying;
            _voiceWindow = null;
        }
        foreach (TableSeatChip chip in _seats.Seats.Values) chip.ClearReaction();
        // Deactivation starts here but is not awaited; the next activation waits for it through
        // _communicationStop.
        TeardownVoice();
        _model.Leave();
        base.OnDisappearing();
    }

    /// <summary>
    /// Chains a new deactivation onto the stored task so that a later await covers every stop
    /// requested so far.
    /// </summary>
    private void TeardownVoice()
    {
        if (_communication is null) return;
        _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }

    /// <summary>
    /// Like disappearing, but subscriptions and _visible are kept so a resume can take the session
    /// back.
    /// </summary>
    private void OnWindowStopped(object? sender, EventArgs eventArgs)
    {
        _windowStopped = true;
        _audio.Stop();
        _model.Leave();
        TeardownVoice();
    }

    private async void OnWindowResumed(object? sender, EventArgs eventArgs)
    {
        _windowStopped = false;
        // Reclaim the session left when the window stopped; a page that is no
        // longer on screen stays out.
        if (_visible) _model.Enter();
        await _communicationStop;
        if (_visible && _windowStopped is false && _model.IsCurrentSession) _communication?.Activate();
    }

    /// <summary>
    /// Marks the page hidden and stopped, then disposes audio and voice through the single shared
    /// teardown.
    /// </summary>
    private async void OnWindowDestroying(object? sender, EventArgs eventArgs)
    {
        _visible = false;
        _windowStopped = true;
        _model.Leave();
        await TeardownVoiceAsync();
    }

    // Runs once, whichever teardown path arrives first.
    private Task TeardownVoiceAsync() => _voiceDisposal ??= TeardownVoiceCoreAsync();

    /// <summary>
    /// Disposes audio, stops communication, waits for every pending stop, then disposes the voice
    /// service.
    /// </summary>
    private async Task TeardownVoiceCoreAsync()
    {
        _audio.Dispose();
        TeardownVoice();
        await _communicationStop;
        if (_voice is not null) await _voice.DisposeAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // A page still on the stack, for example under the store page, keeps its voice resources.
        if (Navigation.NavigationStack.Contains(this) is false) await TeardownVoiceAsync();
    }

    private Window? _voiceWindow;
    private Task _communicationStop = Task.CompletedTask;
    private Task? _voiceDisposal;

    /// <summary>
    /// Pops the page once: _leaving blocks reentry, and _allowLeave lets OnNavigating and the back
    /// button pass while the pop runs.
    /// </summary>
    private async void LeaveAsync()
    {
        if (_visible is false || _leaving) return;
        _allowLeave = true;
        _leaving = true;
        try
        {
            await Navigation.PopAsync();
        }
        finally
        {
            // Reset in finally so a failed pop does not leave later navigation unguarded.
            _allowLeave = false;
            _leaving = false;
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // An expanded communication panel collapses before the table is left.
        if (TableCommunicationPanel.TryCollapse(this)) return true;
        // A leave started by the page itself goes through the default back handling.
        if (_allowLeave) return base.OnBackButtonPressed();
        // Otherwise the press is consumed and leaving goes through the model.
        _ = _model.LeaveAsync();
        return true;
    }

    private readonly SplendorGameViewModel _model;
    private readonly TableSoundPlayer _audio;
    private readonly GameNavigationGroup _handNavigation;
    /// <summary>
    /// Card and noble views are cached by id so focus and navigation positions survive re-renders.
    /// </summary>
    private readonly Dictionary<int, SplendorCardView> _cards = [];
    private readonly Dictionary<int, SplendorNobleView> _nobleViews = [];
    private readonly SplendorDeckView[] _decks = new SplendorDeckView[3];
    private readonly SplendorGemView[] _gems = new SplendorGemView[6];
    private readonly TableSeatStrip _seats;
    private readonly TableTopBar _top;
    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit _finish;
    private readonly Label _info = GameStyle.Label(L.SplendorTable_NoTable, 15, GameStyle.Muted);
    private readonly Button _withdraw;
    /// <summary>
    /// Shared spacing; Resize subtracts four or five of these gaps from the available width.
    /// </summary>
    private const double Gap = 6;

    private readonly Grid _market = new()
    {
        ColumnSpacing = Gap, RowSpacing = Gap, HorizontalOptions = LayoutOptions.Center, FlowDirection = FlowDirection.LeftToRight
    };
    private readonly HorizontalStackLayout _nobles = new()
    {
        Spacing = Gap, HorizontalOptions = LayoutOptions.Center, FlowDirection = FlowDirection.LeftToRight
    };
    private readonly HorizontalStackLayout _reserved = new()
    {
        Spacing = Gap, HorizontalOptions = LayoutOptions.Center, FlowDirection = FlowDirection.LeftToRight
    };
    private readonly Label _reservedTitle = GameStyle.Label(L.SplendorTable_Reserved, 15, GameStyle.OnFelt, true);
    private readonly Grid _bank = new()
    {
        ColumnSpacing = Gap, HorizontalOptions = LayoutOptions.Center, FlowDirection = FlowDirection.LeftToRight
    };
    private readonly VerticalStackLayout _play = new() { Spacing = 10, Padding = new Thickness(10, 8, 10, 10) };
    private readonly TableStatusLine _status = new(24);
    private readonly TableResultCard _result;
    private readonly Button _retry;
    private readonly Button _pass;
    private readonly Button _clear;
    private readonly ScrollView _playScroll;
    private readonly TableVoiceService? _voice;
    private readonly TableCommunicationViewModel? _communication;
}
