/*
 * Runs the council room page's lifecycle. Appearing activates or restores the room model, makes
 * the carry session current, renders the page and starts voice, while disappearing stops timers,
 * closes any open sheet and stops the session only when leaving. Refresh requests are merged
 * through a lock-guarded flag and one stored task that repeats RefreshPassAsync until no new
 * request is waiting. Each pass refreshes the model, syncs carry, media and voice, reapplies peer
 * mutes, renders on the main thread and may arm a one-shot music timer. CloseSheet clears all
 * state tied to the open sheet and bumps a generation counter so that a delayed focus restore
 * belonging to an older sheet does nothing.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    /// <summary>
    /// Returns at once when no sheet is open, so calling it again is harmless.
    /// </summary>
    private void CloseSheet(bool restoreFocus = true)
    {
        if (_sheet is null)
        {
            return;
        }
        // Bumped before the generation is captured below. If a focus callback was queued with
        // generation 5 and another sheet then opens and closes (making it 6), the old callback
        // sees 5 against 6 and skips.
        _sheetGeneration++;
        _root.Remove(_sheet);
        _sheet = null;
        _sheetContent = null;
        if (_sheetScrim is not null)
        {
            _root.Remove(_sheetScrim);
        }
        foreach (var actions in _sheetActions)
        {
            actions.Dispose();
        }
        _sheetActions.Clear();
        _musicBody = null;
        _musicRows.Clear();
        _progressBindings.Clear();
        _progressStatus = null;
        _economyUpdate = null;
        _giftSentLine = null;
        _giftWalletRefresh = null;
        _giftBadges.Clear();
        // The flush is not awaited, so closing the sheet never waits on it.
        _ = _giftCombo.FlushAsync();
        _activityBindings.Clear();
        _activityClock?.Stop();
        _activityClock = null;
        foreach (var cell in _activityCells)
        {
            _activityNavigation?.Remove(cell);
        }
        _activityNavigation = null;
        _activityCells = [];
        _arrangeActivityGame = null;
        _activityGameSheet = false;
        _musicClock?.Stop();
        _musicClock = null;
        _sheetAccessibility?.Dispose();
        _sheetAccessibility = null;
        // The target is read and cleared first, so a later close cannot restore focus to it again.
        var target = _sheetReturnTarget;
        _sheetReturnTarget = null;
        var generation = _sheetGeneration;
        if (restoreFocus && target is not null)
        {
            // Focus moves on a later dispatcher turn, and only if no sheet has reopened and no
            // other close has happened in between.
            Dispatcher.Dispatch(() =>
            {
                if (_sheet is null && generation == _sheetGeneration)
                {
                    ScreenReaderFocus.EnsureFocus(target);
                }
            });
        }
    }

    /// <summary>
    /// Sets the request flag and starts ReflectAsync only when no task is stored, so callers during
    /// a run share the same task. Any number of calls made during one pass lead to just one extra
    /// pass.
    /// </summary>
    private Task RefreshAsync()
    {
        lock (_refreshLock)
        {
            _refreshRequested = true;
            _refreshTask ??= ReflectAsync();
            return _refreshTask;
        }
    }

    /// <summary>
    /// Clears the flag under the lock and then runs the pass outside it. When no new request has
    /// arrived, the stored task is cleared so the next call starts a new loop. On an exception both
    /// fields are reset and the exception is swallowed, so awaiting callers still complete.
    /// </summary>
    private async Task ReflectAsync()
    {
        try
        {
            while (true)
            {
                lock (_refreshLock)
                {
                    if (!_refreshRequested)
                    {
                        _refreshTask = null;
                        return;
                    }
                    _refreshRequested = false;
                }
                await RefreshPassAsync();
            }
        }
        catch
        {
            lock (_refreshLock)
            {
                _refreshRequested = false;
                _refreshTask = null;
            }
        }
    }

    /// <summary>
    /// Pass carried = true when the caller has already made the carry current. The entry flag only
    /// chooses between the connecting text and the updating text.
    /// </summary>
    private async Task ActivateAsync(bool carried = false, bool entry = false)
    {
        _status.Text = entry ? L.LoungeRoom_Connecting : L.LoungeDisplay_Updating;
        _status.IsVisible = true;
        UpdateCarry();
        if (!carried)
        {
            await _carry.MakeCurrentAsync();
        }
        await StartVoiceAsync(entry, carried);
    }

    /// <summary>
    /// Merges the server's blocked list with blocks sent locally but not yet confirmed, and drops
    /// pending entries once the server reports them. The changed set is the symmetric difference.
    /// For example, previous {A,B} and new {B,C} give {A,C}, so A may be unmuted and C is muted.
    /// </summary>
    private void RefreshBlockedPeers(bool unmute = false)
    {
        var blocked = (_model.Snapshot?.BlockedPlayers ?? []).ToHashSet();
        _pendingBlocks.ExceptWith(blocked);
        blocked.UnionWith(_pendingBlocks);
        var changed = _blockedPeers.Except(blocked).Concat(blocked.Except(_blockedPeers)).ToArray();
        _blockedPeers.Clear();
        _blockedPeers.UnionWith(blocked);
        // The set is still updated without voice, so later calls compare against the current
        // state.
        if (_voice is null)
        {
            return;
        }
        // With unmute, every currently blocked peer is sent again, but peers whose block was just
        // lifted are not included.
        foreach (var peer in unmute ? blocked.ToArray() : changed)
        {
            // A peer stays muted if muted by hand, so lifting a block does not unmute them.
            _ = _voice.MutePeerAsync(peer, blocked.Contains(peer) || _mutedPeers.Contains(peer));
        }
    }

    private void Refresh()
    {
        MainThread.BeginInvokeOnMainThread(Render);
    }

    /// <summary>
    /// Checks _sessionStopped after each awaited step that could outlast the session. On failure
    /// the pass logs the error, shows the network detail or a generic message and announces it, and
    /// delay stays null so no timer is armed.
    /// </summary>
    private async Task RefreshPassAsync()
    {
        TimeSpan? delay = null;
        try
        {
            await _model.RefreshAsync();
            if (_sessionStopped)
            {
                return;
            }
            await _carry.MakeCurrentAsync();
            if (_sessionStopped)
            {
                return;
            }
            UpdateCarry();
            await SyncMediaPlayerAsync();
            await StartVoiceAsync(false, false);
            RefreshBlockedPeers();
            MainThread.BeginInvokeOnMainThread(Render);
            delay = NextProgressTime();
            var rocket = NextRocketTime();
            if (rocket is not null)
            {
                // Takes the earlier time. For example, progress 10s and rocket 4s give 4s, and a
                // null progress with a rocket of 4s also gives 4s.
                delay = delay is { } value && value <= rocket.Value ? value : rocket;
            }
        }
        catch (Exception exception)
        {
            AppFaultLog.Record(nameof(RefreshPassAsync), exception);
            var detail = NetworkFaultDetails.Describe(exception);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _status.Text = string.IsNullOrWhiteSpace(detail) ? L.LoungeDisplay_RefreshFailed : detail;
                _status.IsVisible = true;
                Announce(L.LoungeDisplay_RefreshFailed);
            });
        }
        if (_sessionStopped)
        {
            return;
        }
        try
        {
            _musicClock?.Stop();
            _musicClock = null;
            // A timer is armed only while the music sheet is open, and any previous timer has
            // already been stopped.
            if (_musicBody is not null)
            {
                if (delay is { } value)
                {
                    _musicClock = Dispatcher.CreateTimer();
                    // Adds a 250 ms margin with a floor of 1 ms. For example, 1.2 s becomes 1450
                    // ms, and an overdue -2 s becomes 1 ms.
                    _musicClock.Interval = TimeSpan.FromMilliseconds(Math.Max(1, value.TotalMilliseconds + 250));
                    _musicClock.Tick += (_, _) =>
                    {
                        // One-shot: the timer stops and clears itself, then refreshes the panel
                        // only if the music sheet is still open.
                        _musicClock.Stop();
                        _musicClock = null;
                        _ = SafeSafetyAction(async () =>
                        {
                            await _model.RefreshAsync();
                            if (_musicBody is not null)
                            {
                                RefreshMusicPanel();
                            }
                        });
                    };
                    _musicClock.Start();
                }
            }
        }
        catch (Exception exception)
        {
            AppFaultLog.Record(nameof(RefreshPassAsync), exception);
        }
    }

    /// <summary>
    /// The room name is reported only while present and not leaving. Speaking needs your own member
    /// to be seated, muted in neither way, not reconnecting, and voice available in the room. When
    /// not present, the carry is released after the update.
    /// </summary>
    private void UpdateCarry()
    {
        var present = !_leaving && _model.Present;
        var roomName = present ? _model.Snapshot?.Room.Name : null;
        var voiceActive = _voice is { } voice && (voice.Joined || voice.Reconnecting);
        _backgroundSession.Report(roomName, voiceActive || (_media?.Listening ?? false), _voice?.MicrophoneEnabled ?? false);
        var self = _model.Snapshot?.Members.FirstOrDefault(Mine);
        var canSpeak = present && !_model.IsReconnecting && self is not null && self.Seat.HasValue &&
            !self.Muted && !self.VoiceMuted && (_model.Snapshot?.VoiceAvailable ?? false);
        _carry.Update(_model.Snapshot?.Room.Name ?? L.LoungeDisplay_Title, present, canSpeak, _voice);
        if (!present)
        {
            _carry.Release();
        }
    }

    /// <summary>
    /// While leaving, returns false so default back handling proceeds. Otherwise it consumes the
    /// press and runs the leave confirmation without awaiting it.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (_leaving)
        {
            return false;
        }
        _ = ConfirmLeaveAsync();
        return true;
    }

    /// <summary>
    /// async void, so every awaited step sits inside the try. The keep-voice flag is reset on each
    /// appearance and must be set again before navigating away. The window Destroying handler is
    /// attached once, to the first window seen.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _keepVoiceOnNavigation = false;
        if (_sessionStopped)
        {
            return;
        }
        if (_sessionWindow is null && Window is { } window)
        {
            _sessionWindow = window;
            window.Destroying += OnSessionWindowDestroying;
        }
        StartRewardForeground();
        _visibleFrame ??= new VisibleWindowFrame(_root);
        try
        {
            // With entry voice and no room yet, voice starts connecting without being awaited, so
            // it overlaps model activation.
            if (!_model.RoomId.HasValue && _entryVoice.HasValue)
            {
                await _carry.MakeCurrentAsync();
                _ = ActivateAsync(entry: true);
            }
            // The first appearance activates the model by _id; later appearances only refresh it.
            if (!_model.RoomId.HasValue)
            {
                await _model.ActivateAsync(_id);
                DeviceDiagnostics.Record("", "", _id.ToString(""));
            }
            else
            {
                await _model.RefreshAsync();
            }
            if (_sessionStopped)
            {
                return;
            }
            if (_model.Present)
            {
                await _carry.MakeCurrentAsync();
            }
            UpdateCarry();
            Render();
            await ActivateAsync();
            // Retries voice once after 500 ms if it is neither joined nor connecting.
            if (_voice?.Joined != true && _voice?.Connecting != true)
            {
                Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(500), () => _ = StartVoiceAsync(false, false));
            }
        }
        catch (Exception exception)
        {
            AppFaultLog.Record("", exception);
            _status.Text = L.LoungeRoom_RestoreFailed;
            _status.IsVisible = true;
        }
    }

    /// <summary>
    /// Closes the sheet without restoring focus because the page is going away. The microphone is
    /// turned off unless voice was flagged to stay on through navigation.
    /// </summary>
    protected override void OnDisappearing()
    {
        _safetyActions?.Cancel();
        SocialSoundSession.StopCouncilGameCues();
        _visible = false;
        StopRewardSurface();
        _announcements.Clear();
        CloseSheet(false);
        if (!_keepVoiceOnNavigation && _voice is not null)
        {
            _ = _voice.SetMicrophoneAsync(false);
        }
        _activityStripClock?.Stop();
        _activityStripClock = null;
        _ = _giftCombo.FlushAsync();
        _visibleFrame?.Dispose();
        _visibleFrame = null;
        if (_leaving)
        {
            _ = StopSessionAsync();
        }
        base.OnDisappearing();
    }

    /// <summary>
    /// Records chest ids on every call. The first observation only seeds the set; later, a new id
    /// such as 3 in {2,3} after {1,2} plays the animation if the page is visible, in the
    /// foreground, not already animating, and gift effects are not set to false. A missing rocket
    /// resets the set, so the next rocket only seeds it.
    /// </summary>
    private void CheckRockets()
    {
        var snapshot = _model.Snapshot;
        var rocket = snapshot?.Rocket;
        if (rocket is null)
        {
            _seenRockets = null;
            return;
        }
        var previous = _seenRockets;
        _seenRockets = rocket.Chests.Select(chest => chest.Id).ToHashSet();
        if (previous is null || _rocketAnimating || !_visible || !_rewardForeground ||
            snapshot!.Governance?.GiftEffects == false ||
            !rocket.Chests.Any(chest => !previous.Contains(chest.Id)))
        {
            return;
        }
        _ = PlayRocketAsync();
    }

    /// <summary>
    /// Built synchronously and returns a completed task. The scope object keeps the page, snapshot,
    /// economy, buttons and status so handlers and Refresh can reach them later.
    /// </summary>
    private Task ShowEconomy()
    {
        var snapshot = _model.Snapshot;
        var economy = snapshot?.Economy;
        if (snapshot is null || economy is null)
        {
            return Task.CompletedTask;
        }
        var scope = new EconomySheet { page = this, snapshot = snapshot, economy = economy };
        var body = new VerticalStackLayout { Spacing = 14 };
        if (snapshot.IsOwner)
        {
            // The promotion line appears only while the promotion end time is still in the future.
            if (snapshot.Room.PromotedUntil is { } promotedUntil && promotedUntil > DateTimeOffset.UtcNow)
            {
                body.Add(GameStyle.Label(L.LoungeEconomy_PromotedUntil(promotedUntil.ToOffset(TimeSpan.FromHours(3))), 16, GameStyle.Gold, false));
            }
            body.Add(GameStyle.Button(L.LoungeEconomy_Promote, "", scope.OpenPromotion, true, false, false));
            body.Add(GameStyle.Button(L.LoungeEconomy_Skins, "", scope.OpenSkins, true, false, false));
        }
        body.Add(GameStyle.Label(L.LoungeEconomy_CurrentPlan(CouncilEconomyText.TierName(economy.Tier)), 22, null, true));
        body.Add(GameStyle.Label(CouncilEconomyText.Capacity(economy.Tier), 16, null, false));
        body.Add(GameStyle.Label(L.LoungeEconomy_Rules, 14, GameStyle.Muted, false));
        var buttons = scope.buttons = new List<Button>();
        foreach (var quote in economy.Upgrades)
        {
            var card = new VerticalStackLayout { Spacing = 8 };
            card.Add(GameStyle.Label(CouncilEconomyText.TierName(quote.Tier), 19, null, true));
            card.Add(GameStyle.Label(CouncilEconomyText.UpgradeDetails(quote.Tier), 15, null, false));
            // The deputies line is added only when the count is positive.
            if (CouncilEconomy.Deputies(quote.Tier.Id) > 0)
            {
                card.Add(GameStyle.Label(L.LoungeEconomy_Deputies(CouncilEconomy.Deputies(quote.Tier.Id)), 15, null, false));
            }
            if (CouncilEconomy.HasWelcome(quote.Tier.Id))
            {
                card.Add(GameStyle.Label(L.LoungeEconomy_Welcome, 15, null, false));
            }
            var upgrade = CouncilVisual.Button(
                L.LoungeEconomy_UpgradeCost(GrowthAmountText.Amount("", (decimal)quote.Diamonds)),
                "" + quote.Tier.Id, new UpgradeChoice { quote = quote, sheet = scope }.UpgradeAsync, true, false);
            card.Add(upgrade);
            buttons.Add(upgrade);
            body.Add(GameStyle.Surface(card, null, 14));
        }
        // With no upgrade quotes, a single label replaces the cards.
        if (economy.Upgrades.Length == 0)
        {
            body.Add(GameStyle.Label(L.LoungeEconomy_Highest, 17, null, false));
        }
        var status = scope.status = GameStyle.Label("", 14, GameStyle.Muted, false);
        body.Add(status);
        Sheet(L.LoungeEconomy_Title, body, null, null, null);
        // Stored after the sheet is shown and run once straight away. CloseSheet clears it.
        _economyUpdate = scope.Refresh;
        _economyUpdate();
        return Task.CompletedTask;
    }
}
