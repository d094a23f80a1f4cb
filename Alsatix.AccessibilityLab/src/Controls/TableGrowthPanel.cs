/*
 * Adds growth information to a game table page: the match's entry and reward terms, golden-die and
 * rocket consumable buttons, an optional match clock, and an end-of-match XP summary that is
 * reported to the reading session at most once per recorded match id. Page Appearing starts a
 * visit that subscribes to session and window events, enters the growth view model, loads the
 * terms and, for a completed or cancelled match, the summary; Disappearing removes those
 * subscriptions and hides the panel. Session and view-model changes go through Refresh, which
 * queues one RenderState on the main thread. RenderState derives button visibility, enablement,
 * stock counts and the board skin from the session snapshots and the inventory. Each async path
 * records the visit number and checks Owns after awaiting, so results arriving after the page left
 * or the session or player changed are dropped.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;
using Alsatix.AccessibilityLab.Services;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.RaceGames;
using GameSoundStep = Alsatix.Presentation.Services.GameSoundStep;
using RaceAction = Alsatix.Contracts.RaceAction;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class TableGrowthPanel : VerticalStackLayout
{
    /// <summary>
    /// Its inventory, profile, capabilities and busy flag drive RenderState; Leave is called when a
    /// visit ends and when identity is lost.
    /// </summary>
    private readonly GrowthViewModel _growth = GrowthServices.CreateViewModel();
    private readonly Label _terms = GameStyle.Label(L.Table_Growth_Loading, 14, GameStyle.OnFelt, false);
    private readonly Label _summary = GameStyle.Label(string.Empty, 15, GameStyle.OnFelt, false);
    private readonly Button _summaryRetry;
    private readonly TableSoundPlayer _rewardAudio =
        new TableSoundPlayer([GameSound.RewardLevel]);
    /// <summary>
    /// A new source is created on each Appearing, then cancelled, disposed and set to null on
    /// Disappearing; a null value blocks LoadTerminalSummaryAsync until the next visit.
    /// </summary>
    private CancellationTokenSource _summaryLifetime;
    private Window _window;
    private bool _summaryLoading;
    /// <summary>
    /// Once set, it is reused by later summary calls (retry, window resume) instead of requesting
    /// the XP again, and it is kept across visits.
    /// </summary>
    private MatchXpSummary _matchSummary;
    private readonly HorizontalStackLayout _tools = new() { Spacing = 8, HorizontalOptions = LayoutOptions.Center };
    private readonly Button _golden;
    private readonly Button _rocket;
    private readonly Page _page;
    private readonly PlatformSession _online;
    private readonly VisualElement _tableSurface;
    /// <summary>
    /// Captured once from the table binding; if the binding is null, both stay null and
    /// SameIdentity is false for the life of the control.
    /// </summary>
    private readonly Guid? _matchId;
    private readonly Guid? _viewerId;
    private readonly Uri _server;
    /// <summary>
    /// True when the terms label lives in the caller's host; RenderState then shows it once loaded
    /// rather than by match status.
    /// </summary>
    private readonly bool _termsElsewhere;

    public TableGrowthPanel(
        Page page, PlatformSession online, VisualElement tableSurface = null,
        bool showClock = true, Layout termsHost = null, bool quietClock = false)
    {
        _page = page;
        _online = online;
        _tableSurface = tableSurface;
        Spacing = 4;
        if (showClock) Add(new MatchClockPanel(page, online, quietClock));
        // These flags are set before EnterAsync is first awaited, on the first visit.
        _growth.IncludeCatalog = _growth.IncludeEvents = _growth.IncludeHistory = _growth.IncludeLedger = false;
        _matchId = online.TableBinding?.MatchId;
        _viewerId = online.TableBinding?.ViewerId;
        _server = OnlineServices.Current.Server;
        _terms.HorizontalTextAlignment = _summary.HorizontalTextAlignment = TextAlignment.Center;
        _summaryRetry = GameStyle.Button(L.Table_Growth_Retry, "tableGrowthRetry", () => _ = LoadTerminalSummaryAsync(), secondary: true);
        _summary.IsVisible = _summaryRetry.IsVisible = false;
        _golden = GameStyle.Button(L.Table_Growth_GoldenDie, "tableGrowthGoldenDie", () => _ = UseGoldenDieAsync());
        _rocket = GameStyle.Button(L.Table_Growth_Rocket, "tableGrowthRocket", () => _ = UseRocketAsync(), secondary: true);
        _tools.Add(_golden); _tools.Add(_rocket);
        Add(_tools);
        _tools.IsVisible = false;
        // With the clock at index 0, the terms go at index 1 so they sit above the tools row.
        if (termsHost is null)
            Insert(showClock ? 1 : 0, _terms);
        else
        {
            _termsElsewhere = true;
            GameStyle.BindColor(_terms, Label.TextColorProperty, GameStyle.Muted);
            _terms.HorizontalTextAlignment = TextAlignment.Start;
            termsHost.Add(_terms);
        }
        Add(_summary);
        Add(_summaryRetry);
        // A view-model change only requests a render; Refresh ignores it while the page is hidden.
        _growth.PropertyChanged += (_, _) => Refresh();
        page.Appearing += (_, _) => _ = ActivateTableLifecycleAsync();
        page.Disappearing += (_, _) => DeactivateTableLifecycle();
        page.NavigatedFrom += (_, _) =>
        {
            // The player is disposed only once the page has left the navigation stack, not when
            // another page is pushed over it.
            if (!page.Navigation.NavigationStack.Contains(page)) _rewardAudio.Dispose();
        };
    }
    private void OnTableDeactivated(object sender, EventArgs e) => _rewardAudio.Stop();
    private void OnTableWindowResumedOrActivated(object sender, EventArgs e)
    {
        // A resumed or reactivated window retries the summary for a finished match; the cached
        // summary avoids a second request.
        if (Owns && _online.TableBinding?.Status is AlsatixMatchStatus.Completed or AlsatixMatchStatus.Cancelled)
            _ = LoadTerminalSummaryAsync();
    }

    // A reconnect/sign-in may swap the Platform session without replacing
    // this control; match identity is part of ownership.
    private bool SameIdentity => !_identityInvalidated &&
        _matchId.HasValue && _viewerId.HasValue && ReferenceEquals(OnlineServices.Current.Platform, _online)
        && OnlineServices.Current.Server == _server &&
        OnlineServices.Current.Player?.PlayerId == _viewerId && !OnlineServices.Current.LoginExpired &&
        _online.TableBinding?.ViewerId == _viewerId && _online.TableBinding?.MatchId == _matchId;
    /// <summary>
    /// Adds page visibility to identity; UI changes and late async results are applied only while
    /// both hold.
    /// </summary>
    private bool Owns => _visible && SameIdentity;
    private bool _identityInvalidated, _toolsAllowed;
    private bool _finishRefreshPending, _termsLoaded, _termsLoading, _wasConnected;
    private string _lastStatus;

    /// <summary>
    /// _identityInvalidated is never reset, so after this runs SameIdentity stays false and later
    /// visits call Dispose straight away. Event subscriptions remain until Disappearing removes
    /// them.
    /// </summary>
    private void Dispose()
    {
        _identityInvalidated = true;
        _growth.Leave();
        _terms.IsVisible = _tools.IsVisible = false;
        _summaryLifetime?.Cancel();
        _rewardAudio.Stop();
        _summary.IsVisible = _summaryRetry.IsVisible = false;
        _golden.IsEnabled = _rocket.IsEnabled = false;
        ClearCosmetics();
    }

    private bool _visible, _working, _renderQueued;
    private long _visit;
    private string _appliedSkin;
    /// <summary>
    /// Coalesces bursts of changes: while a render is queued, further calls return.
    /// RenderQueuedState clears the flag before rendering, so a change made during the render
    /// queues another.
    /// </summary>
    private void Refresh()
    {
        if (!_visible || _renderQueued) return;
        _renderQueued = true;
        MainThread.BeginInvokeOnMainThread(RenderQueuedState);
    }

    private void RenderQueuedState()
    {
        _renderQueued = false;
        if (_visible) RenderState();
    }

    // Session change notifications can arrive from a non-UI thread.
    private void RefreshFromAnyThread() =>
        MainThread.BeginInvokeOnMainThread(RefreshLifecycle);

    /// <summary>
    /// The incremented _visit is captured so each await can detect a Disappearing (which also
    /// increments it) or a newer Appearing in the meantime.
    /// </summary>
    private async Task ActivateTableLifecycleAsync()
    {
        _visible = true;
        var visit = ++_visit;
        // Added on each Appearing and removed on each Disappearing; the two must stay paired, or
        // handlers would pile up.
        _online.Changed += RefreshFromAnyThread;
        OnlineServices.Current.Changed += RefreshFromAnyThread;
        _summaryLifetime = new();
        _summaryLoading = false;
        _window = _page.Window;
        // The window is stored so that Disappearing unsubscribes from the same window even if the
        // page's window has changed.
        if (_window is not null) { _window.Deactivated += OnTableDeactivated; _window.Stopped += OnTableDeactivated; _window.Activated += OnTableWindowResumedOrActivated; _window.Resumed += OnTableWindowResumedOrActivated; }
        _lastStatus = _online.TableBinding?.Status;
        _finishRefreshPending = false;
        _toolsAllowed = false;
        _termsLoaded = _termsLoading = false;
        // Baseline for RefreshLifecycle, which acts only on the step from disconnected to
        // connected.
        _wasConnected = _online.ConnectionState == SessionConnectionState.Connected;
        // The check runs after subscribing and resetting state, so the matching Disappearing still
        // unsubscribes cleanly.
        if (!SameIdentity) { Dispose(); return; }
        await _growth.EnterAsync();
        if (!Owns || visit != _visit) return;
        await LoadMatchTermsAsync();
        // Awaited so that the final Refresh reflects the loaded summary.
        if (Owns && visit == _visit &&
            _online.TableBinding?.Status is AlsatixMatchStatus.Completed or AlsatixMatchStatus.Cancelled)
            await LoadTerminalSummaryAsync();
        Refresh();
    }

    private void DeactivateTableLifecycle()
    {
        _visible = false;
        // Invalidates every in-flight async path of the ended visit; their finally blocks then
        // leave the loading flags for the next Appearing to reset.
        _visit++;
        _online.Changed -= RefreshFromAnyThread;
        OnlineServices.Current.Changed -= RefreshFromAnyThread;
        _summaryLifetime?.Cancel();
        // A null lifetime makes LoadTerminalSummaryAsync return at once until the next Appearing.
        _summaryLifetime?.Dispose();
        _summaryLifetime = null;
        _rewardAudio.Stop();
        if (_window is not null) { _window.Deactivated -= OnTableDeactivated; _window.Stopped -= OnTableDeactivated; _window.Activated -= OnTableWindowResumedOrActivated; _window.Resumed -= OnTableWindowResumedOrActivated; }
        _window = null;
        _growth.Leave();
        _terms.IsVisible = _tools.IsVisible = false;
        ClearCosmetics();
    }

    private void RefreshLifecycle()
    {
        if (!_visible) return;
        if (!SameIdentity) { Dispose(); return; }

        var status = _online.TableBinding?.Status;
        // Fires only on a transition. For example, Playing to Completed loads the summary and
        // flags a growth refresh, while a repeated Completed does nothing here.
        if (status != _lastStatus &&
            status is AlsatixMatchStatus.Completed or AlsatixMatchStatus.Cancelled)
        {
            _finishRefreshPending = true;
            _ = LoadTerminalSummaryAsync();
        }
        _lastStatus = status;
        var connected = _online.ConnectionState == SessionConnectionState.Connected;
        // Retry loading the terms once the connection returns.
        if (connected && !_wasConnected && !_termsLoaded && !_termsLoading)
            _ = LoadMatchTermsAsync();
        // On reconnect, a finished match with no cached summary retries it; _wasConnected is then
        // updated so the same reconnection is not counted twice.
        if (connected && !_wasConnected &&
            status is AlsatixMatchStatus.Completed or AlsatixMatchStatus.Cancelled &&
            _matchSummary is null)
            _ = LoadTerminalSummaryAsync();
        _wasConnected = connected;
        Refresh();
    }

    private void RenderState()
    {
        if (!_visible) return;
        if (!SameIdentity) { Dispose(); return; }

        // If the view model is busy, the refresh stays pending and a later render runs it.
        if (_finishRefreshPending && !_growth.IsBusy)
        {
            _finishRefreshPending = false;
            _ = _growth.RefreshAsync();
        }

        // Terms hosted outside the table appear only once they have loaded.
        _terms.IsVisible = _termsElsewhere
            ? _termsLoaded
            : _online.TableBinding?.Status is AlsatixMatchStatus.Playing or AlsatixMatchStatus.Scoring;
        // Only one of these snapshots is expected to be set; which one it is selects the game
        // rules used below.
        var race = _online.RaceSnapshot?.View;
        var backgammon = _online.BackgammonSnapshot?.View;
        var farkle = _online.FarkleSnapshot?.View;
        var watchedTable = race is not null || backgammon is not null || farkle is not null;
        // Tools appear only for a participant at a playing table, with the terms and the growth
        // capabilities both allowing consumables.
        _tools.IsVisible = Owns && !_online.IsSpectating && _toolsAllowed && watchedTable &&
            _online.TableBinding?.Status == AlsatixMatchStatus.Playing && _growth.Snapshot?.Capabilities.GameplayConsumablesEnabled == true;
        // True only on the viewer's turn: in race games when no move is awaited, in backgammon
        // outside the opening with no dice left, and in farkle when a roll is a legal play.
        var myLiveTurn = race is not null ? race.TurnPlayerId == _viewerId && !race.AwaitingMove :
            backgammon is not null ? backgammon.TurnPlayerId == _viewerId && !backgammon.Opening && backgammon.RemainingDice.Length == 0 :
            farkle is not null && farkle.TurnPlayerId == _viewerId && farkle.LegalPlays.Contains(new FarkleMove(FarkleMoveKind.Roll));
        // Also requires no pending or sending command, a live connection, and a last error that is
        // none of the three session errors named.
        var canUseTools = Owns && _tools.IsVisible && !_working && !_growth.IsBusy && _growth.HasData && myLiveTurn && _online.PendingCommand is null &&
            !_online.IsSending && _online.ConnectionState == SessionConnectionState.Connected && _online.LastError != PlatformSession.ConnectionLost && _online.LastError != PlatformSession.DestinationChanged && _online.LastError != PlatformSession.CheckpointSyncRequired;
        // A missing inventory entry counts as a stock of zero, which disables the button.
        var golden = _growth.Inventory.FirstOrDefault(i => i.ItemId == om.apj.Fv())?.Quantity ?? 0;
        var rocket = _growth.Inventory.FirstOrDefault(i => i.ItemId == om.apj.FW())?.Quantity ?? 0;
        _golden.Text = L.Table_Growth_GoldenStock(golden);
        _rocket.Text = L.Table_Growth_RocketStock(rocket);
        _golden.IsEnabled = canUseTools && golden > 0;
        // Null race compares as not Ludo, so the rocket is hidden outside Ludo.
        _rocket.IsVisible = race?.GameKind == nameof(RaceGameKind.Ludo);
        // race is non-null here because _rocket.IsVisible requires it. The token filter must match
        // the one in UseRocketAsync, or the button could be enabled with no token to choose.
        _rocket.IsEnabled = canUseTools && _rocket.IsVisible && rocket > 0 && race.Tokens.Any(t => t.Player == (race.MovingPlayer ?? race.CurrentPlayer) && t.Progress is >= 0 and < 56);

        // A skin counts only when the growth profile belongs to the viewer; otherwise equipped is
        // null.
        GameCosmetics.Apply(_page, _growth.Inventory);
        var equipped = _growth.Profile?.PlayerId == _viewerId
            ? _growth.Inventory.FirstOrDefault(i =>
                i.Equipped && i.Usable && i.Quantity > 0 &&
                i.EquipSlot == PresentationCatalogV1.BoardSkinSlot)?.ItemId
            : null;
        // Any other skin, or none, restores the default table background.
        if (equipped is not (PresentationCatalogV1.ElegantWalnutSkinId or PresentationCatalogV1.MidnightEmeraldSkinId))
        {
            ClearCosmetics();
            return;
        }
        // Skipping the same skin avoids resetting the background on every render.
        if (_appliedSkin == equipped) return;
        _appliedSkin = equipped;
        ApplySkin(_page, equipped); if (_tableSurface is not null) ApplySkin(_tableSurface, equipped);
    }

    /// <summary>
    /// SetAppTheme takes the light-theme value first and the dark-theme value second; any item
    /// other than the walnut skin gets the second colour set.
    /// </summary>
    private static void ApplySkin(VisualElement element, string item) =>
        element.SetAppTheme(VisualElement.BackgroundProperty,
            GameStyle.Gradient(item == PresentationCatalogV1.ElegantWalnutSkinId ? "#3B2416" : "#123A34", item == PresentationCatalogV1.ElegantWalnutSkinId ? "#0F0C0A" : "#051F1B"),
            GameStyle.Gradient(item == PresentationCatalogV1.ElegantWalnutSkinId ? "#E4C18E" : "#B8D9C4", item == PresentationCatalogV1.ElegantWalnutSkinId ? "#918170" : "#789E8B"));

    private void ClearCosmetics()
    {
        // Page cosmetics are cleared only when the panel no longer owns the table; the background
        // is rebound only if a skin was applied.
        if (!Owns) GameCosmetics.Clear(_page);
        if (_appliedSkin is null) return;
        _appliedSkin = null;
        // The flag is true only for the listed game page types.
        GameStyle.BindTableBackground(_page, _page is RaceGamePage or JackarooGamePage or FarkleGamePage or SplendorGamePage or NinetyNineGamePage or MilleBornesGamePage);
        if (_tableSurface is not null) GameStyle.BindTableBackground(_tableSurface);
    }

    private async Task LoadMatchTermsAsync()
    {
        // Spectators get no terms, and the loading flag stops a second concurrent request.
        if (_online.IsSpectating || !Owns || _termsLoading)
            return;
        var server = OnlineServices.Current.Server;
        if (server is null || _online.TableBinding is not { } binding)
            return;
        var visit = _visit;
        _termsLoading = true;
        try
        {
            using var growth = new GrowthClient(server, AccessTokenAsync);
            var terms = await growth.MatchTermsAsync(binding.MatchId);
            // Ignore a response that arrives after the page left or the
            // match changed.
            if (Owns && visit == _visit && terms.MatchId == _matchId)
            {
                // Terms, not only growth capabilities, decide whether the tools row can show.
                _toolsAllowed = terms.GameplayConsumablesEnabled;
                _termsLoaded = true;
                // Example: entry 10 with win and loss both 0 gives the entry text plus the
                // no-end-gold note; entry 0 starts with the free text. The daily-limit note is
                // added when no XP remains today for a reward-eligible match.
                _terms.Text = (terms.TableEntryGold == 0 ? L.Table_Growth_Free : L.Table_Growth_Entry(terms.TableEntryGold)) +
                    (terms.TableEntryGold > 0 && terms.MatchWinGold == 0 && terms.MatchLossGold == 0 ? L.Common_ListSeparator + L.Table_Growth_NoEndGold : terms.EveryPlayerPays ? L.Common_ListSeparator + L.Table_Growth_EveryonePays(terms.MatchLossGold) : L.Common_ListSeparator + (terms.RewardEligible ? L.Table_Growth_Win(terms.MatchWinGold) : L.Table_Growth_NoReward) + (terms.MatchLossGold > 0 ? L.Common_ListSeparator + L.Table_Growth_Loss(terms.MatchLossGold) : string.Empty)) + (terms.XpRemainingToday == 0 && terms.RewardEligible ? L.Common_ListSeparator + L.Table_Growth_Limit : string.Empty);
            }
        }
        catch
        {
            // A late failure from a previous visit must not overwrite the
            // current terms.
            if (Owns && visit == _visit) _terms.Text = L.Table_Growth_TermsFailed;
        }
        finally { if (visit == _visit) { _termsLoading = false; Refresh(); } }
    }

    private async Task<string> AccessTokenAsync()
    {
        if (!Owns) return null;
        var token = await OnlineServices.Current.AccessTokenAsync();
        // Ownership is checked again after the await, so a token obtained after the identity
        // changed is never returned.
        return Owns ? token : null;
    }
    /// <summary>
    /// Snapshots are captured before the dialogs; StillCurrent compares them by reference, so any
    /// new snapshot arriving while a dialog is open abandons the roll.
    /// </summary>
    private async Task UseGoldenDieAsync()
    {
        // Ignore a second tap while a previous request is still open.
        if (!Owns || _working || !_golden.IsEnabled) return;
        var race = _online.RaceSnapshot;
        var backgammon = _online.BackgammonSnapshot;
        var farkle = _online.FarkleSnapshot;
        var visit = _visit;
        _working = true;
        // Rendering right after setting _working disables both buttons while the dialogs are open.
        RenderState();
        try
        {
            var labels = Enumerable.Range(1, 6).Select(DieLabel).ToArray();
            var choice = await _page.DisplayActionSheetAsync(L.Table_Growth_ChooseDie, L.Common_Cancel, null, labels);
            // A cancelled or dismissed sheet matches no label, so the index is -1 and nothing is
            // sent.
            var index = Array.IndexOf(labels, choice);
            if (index < 0 || !StillCurrent()) return;
            var value = index + 1;
            var rule = backgammon is not null ? L.Table_Growth_BackgammonRule :
                farkle is not null ? L.Table_Growth_FarkleRule :
                race?.View.GameKind == nameof(RaceGameKind.Ludo) ? L.Table_Growth_LudoRule : L.Table_Growth_SnakesRule;
            if (!await _page.DisplayAlertAsync(L.Table_Growth_ConfirmTitle,
                    L.Table_Growth_Confirm(value, rule), L.Table_Growth_UseRoll, L.Common_Cancel) ||
                !StillCurrent()) return;
            // The action is chosen by the first non-null snapshot, race first; when neither race
            // nor backgammon is set, a farkle roll is sent.
            var result = race is not null
                ? await _online.SubmitRaceActionAsync(new RaceAction(RaceActionKind.GoldenRoll, GoldenDie: value))
                : backgammon is not null
                    ? await _online.BackgammonActionAsync(new BackgammonAction(BackgammonActionKind.Roll, GoldenDie: value))
                    : await _online.SendFarkleActionAsync(new FarkleAction(FarkleActionKind.Play, new FarkleMove(FarkleMoveKind.Roll), GoldenDie: value));
            if (!result.IsSuccess && Owns && visit == _visit) await _page.DisplayAlertAsync(L.Table_Growth_DieTitle, L.Table_Growth_RollUnconfirmed, L.Common_Ok);
            // Reloads growth data so that the stock shown reflects the used die.
            if (Owns && visit == _visit) await _growth.RefreshAsync();
        }
        catch (Exception error)
        {
            if (Owns) await _page.DisplayAlertAsync(L.Table_Growth_UnconfirmedTitle, OnlineText.Error(error), L.Common_Ok);
        }
        finally { _working = false; RenderState(); }

        bool StillCurrent() =>
            Owns && visit == _visit &&
            race == _online.RaceSnapshot &&
            backgammon == _online.BackgammonSnapshot &&
            farkle == _online.FarkleSnapshot;

        // Builds a preview label for each die face from the captured snapshots.
        string DieLabel(int value)
        {
            var snakes = race?.View;
            if (snakes is not null && snakes.GameKind == nameof(RaceGameKind.Snakes))
            {
                // Example: progress 95 plus 6 gives 101, which is over 100 and so shown as an
                // overshoot; 94 plus 6 with no jump lands on 100 and is shown as a finish.
                var target = snakes.Tokens.First(t => t.Player == snakes.CurrentPlayer).Progress + value;
                if (target > 100) return L.Table_Growth_Overshoot(value);
                // A jump entry at the target square moves the landing; a higher landing is shown
                // as a ladder and a lower one as a snake.
                var landing = SnakesGame.JumpsFor(OnlineRaceRules.SnakesBoard(snakes.RulesVersion)).TryGetValue(target, out var jump) ? jump : target;
                if (landing == 100) return L.Table_Growth_Finish(value, landing);
                if (landing > target) return L.Table_Growth_Ladder(value, landing);
                if (landing < target) return L.Table_Growth_Snake(value, landing);
                return L.Table_Growth_Move(value, landing);
            }
            // Farkle singles out faces 1 and 5.
            if (farkle is not null && value is 1 or 5)
                return L.Table_Growth_SingleDie(value);
            if (race?.View.GameKind == nameof(RaceGameKind.Ludo) && value == 6)
                return L.Table_Growth_LudoSix;
            var board = backgammon?.View;
            // Applies only when the current player has checkers on the bar.
            if (board is not null && board.Bar[board.CurrentPlayer] > 0)
            {
                // Example: player 0 rolling 3 enters at point 22, and the count of Points[21] is
                // used as is; for player 1 it enters at point 3, and Points[2] is negated. A value
                // below -1 gives the blocked label.
                var point = board.CurrentPlayer == 0 ? 25 - value : value;
                return board.Points[point - 1] * (board.CurrentPlayer == 0 ? 1 : -1) < -1
                    ? L.Table_Growth_BarBlocked(value)
                    : L.Table_Growth_BarOpen(value);
            }
            return value.ToString();
        }
    }

    /// <summary>
    /// The view is captured before the sheet opens, and the token is sent only if that same view is
    /// still current afterwards.
    /// </summary>
    private async Task UseRocketAsync()
    {
        if (!Owns || _working || !_rocket.IsEnabled) return;
        var view = _online.RaceSnapshot?.View;
        if (view is null) return;
        _working = true;
        RenderState();
        var visit = _visit;
        try
        {
            // The same filter as the enablement check in RenderState: the moving player, or else
            // the current player, with progress from 0 to 55.
            var tokens = view.Tokens.Where(t => t.Player == (view.MovingPlayer ?? view.CurrentPlayer) && t.Progress is >= 0 and < 56).ToArray();
            var labels = tokens.Select(t => L.Table_Growth_Piece(t.Number + 1, t.Progress)).ToArray();
            var choice = await _page.DisplayActionSheetAsync(L.Table_Growth_RocketChoose, L.Common_Cancel, null, labels);
            var index = Array.IndexOf(labels, choice); if (index < 0) return;
            var number = tokens[index].Number;
            // Any newer race view, a new visit or lost ownership drops the choice.
            if (!Owns || visit != _visit || view != _online.RaceSnapshot?.View) return;
            var result = await _online.SubmitRaceActionAsync(new(RaceActionKind.Rocket, number));
            if (!result.IsSuccess && Owns && visit == _visit)
                await _page.DisplayAlertAsync(L.Table_Growth_Tool, L.Table_Growth_ToolUnconfirmed, L.Common_Ok);
            if (Owns) await _growth.RefreshAsync();
        }
        catch (Exception error)
        {
            if (Owns) await _page.DisplayAlertAsync(L.Table_Growth_UnconfirmedTitle, OnlineText.Error(error), L.Common_Ok);
        }
        finally { _working = false; RenderState(); }
    }

    /// <summary>
    /// Loads, shows and reports the end-of-match XP summary. The display is updated on every
    /// successful call, but the spoken report happens only once per match id.
    /// </summary>
    private async Task LoadTerminalSummaryAsync()
    {
        // Requires ownership, a participant, no load in progress and a live visit lifetime.
        if (!Owns || _online.IsSpectating || _summaryLoading ||
            _matchId is not { } matchId ||
            _server is null || _summaryLifetime is null) return;
        var visit = _visit;
        var cancellation = _summaryLifetime.Token;
        _summaryLoading = true; _summaryRetry.IsVisible = false;
        try
        {
            using var growth = new GrowthClient(_server, AccessTokenAsync);
            var result = _matchSummary ?? await growth.MatchXpAsync(matchId, cancellation);
            if (!Owns || visit != _visit || result.MatchId != matchId) return;
            _matchSummary = result;
            _summary.Text = GrowthProgressText.Summary(result);
            _summary.IsVisible = true;
            // The result card shows an earned line only when XP was granted; otherwise its reward
            // is cleared to null.
            TableResultCard.Current?.SetReward(
                result.GrantedXp > 0 ? L.Table_Growth_Earned(result.GrantedXp) : null);
            // The key is the prefix plus the first 24 hex characters of the SHA-256 hash of server
            // and viewer, so each server and player pair keeps its own list.
            var key = AppText.GrowthSummaryKeyPrefix + Convert.ToHexString(
                System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes($"{_server}{AppText.KeySeparator}{_viewerId}")))[..24];
            var announced = Microsoft.Maui.Storage.Preferences.Default.Get(key, string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            var id = matchId.ToString(AppText.MatchIdFormat);
            // If the match was already reported, the summary stays visible but is not spoken
            // again.
            if (announced.Contains(id)) return;
            // Cancelling the lifetime on Disappearing ends these waits with
            // OperationCanceledException, which is caught silently below.
            await Task.Delay(500, cancellation);
            // Wait for pending speech before announcing the result.
            while (Owns && GameInteractionSession.SpeechPending)
                await Task.Delay(250, cancellation);
            if (!Owns || visit != _visit) return;
            var session = GameInteractionSession.Current;
            if (session is null || !session.CanRead) return;
            // Unlocked titles play the reward sound for 1200 ms before the text is read.
            if (result.UnlockedTitles.Count > 0)
            {
                _rewardAudio.Play([new GameSoundStep(GameSound.RewardLevel, 1200)]);
                await Task.Delay(1200, cancellation);
                _rewardAudio.Stop();
            }
            if (!Owns || visit != _visit || !session.CanRead) return;
            session.Report(_summary.Text);
            announced.Add(id);
            // Only the 50 most recent ids are kept; a 51st announcement drops the oldest.
            Microsoft.Maui.Storage.Preferences.Default.Set(key, string.Join(AppText.CommaSeparator, announced.TakeLast(50)));
        }
        catch (OperationCanceledException) { }
        catch
        {
            // Other failures show the failure text and the retry button for the current visit
            // only.
            if (Owns && visit == _visit) { _summary.Text = L.Table_Growth_SummaryFailed; _summary.IsVisible = _summaryRetry.IsVisible = true; }
        }
        finally { if (visit == _visit) _summaryLoading = false; }
    }
}
