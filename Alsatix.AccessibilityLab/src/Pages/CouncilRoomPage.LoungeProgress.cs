/*
 * Builds the council room's lounge progress sheets and manages gift, rocket and entry effects as
 * the window gains and loses focus. LoungeProgressAsync and LoungeGrowthAsync build a sheet from
 * the model's progress snapshot. Each collects one update callback per row, stores the list in
 * _progressBindings with a status label, and calls RefreshProgress to fill the rows.
 * OwnerRewardsAsync builds a one-off sheet with no bindings. StartRewardForeground and
 * StopRewardSurface attach and detach window lifecycle handlers that stop or resume effects. The
 * sparkle and gift-lane overlays are created lazily, with sparkles kept as the root's last child.
 */
#nullable enable
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    Task LoungeProgressAsync()
    {
        // The null-conditional covers both a missing snapshot and a missing progress section;
        // either way no sheet opens.
        var snapshot = _model.Snapshot?.Progress;
        if (snapshot is null)
        {
            return Task.CompletedTask;
        }

        VerticalStackLayout content = new() { Spacing = 16 };
        // Each callback here fills one part of this sheet from a progress snapshot, so labels are
        // created empty and only get text once the callbacks run.
        List<Action<CouncilProgressSnapshot>> update = [];
        Label room = GameStyle.Label(string.Empty, 19, bold: true);
        content.Add(room);
        Label membership = GameStyle.Label(string.Empty, 17, bold: true);
        content.Add(membership);
        ProgressBar bar = new();
        bar.SetAppThemeColor(ProgressBar.ProgressColorProperty, GameStyle.Teal, GameStyle.Gold);
        content.Add(bar);
        Label summary = GameStyle.Label(string.Empty, 14, GameStyle.Muted);
        content.Add(summary);
        Label tier = GameStyle.Label(string.Empty, 15, bold: true);
        content.Add(tier);
        content.Add(CouncilVisual.Button(L.LoungeProgress_Bag, "LoungeBag", LoungeGrowthAsync, true, false));
        // The owner button appears only when the snapshot has owner rewards at build time;
        // OwnerRewardsAsync checks the current snapshot again, because it may have changed since.
        if (snapshot.OwnerRewards is not null)
        {
            content.Add(CouncilVisual.Button(
                L.LoungeProgress_OwnerRewards,
                "LoungeOwnerRewards",
                OwnerRewardsAsync,
                false,
                false));
        }

        // AddCooperation gets the same list, so its rows are refreshed together with the rows
        // below.
        AddCooperation(content, update);
        content.Add(GameStyle.SectionTitle(L.LoungeProgress_DailyTasks));
        foreach (var task in snapshot.Tasks)
        {
            VerticalStackLayout entry = new() { Spacing = 5 };
            entry.Add(GameStyle.Label(CouncilProgressText.TaskName(task), 17, bold: true));
            entry.Add(GameStyle.Label(CouncilProgressText.TaskDescription(task), 14, GameStyle.Muted));
            Label count = GameStyle.Label(string.Empty);
            entry.Add(count);
            // Each foreach iteration has its own task and count variables, so every closure
            // updates its own row.
            update.Add(s => TaskCount(s, task, count));
            content.Add(GameStyle.Surface(entry));
        }

        content.Add(GameStyle.SectionTitle(L.LoungeProgress_MemberRewards));
        foreach (var reward in snapshot.Rewards)
        {
            VerticalStackLayout entry = new() { Spacing = 5 };
            entry.Add(GameStyle.Label(CouncilProgressText.RewardName(reward), 17, bold: true));
            entry.Add(GameStyle.Label(
                L.LoungeProgress_RewardDescription(
                    GrowthCatalogText.Gift(reward.Gift),
                    reward.Quantity,
                    CouncilProgressText.RewardDescription(reward)),
                14,
                GameStyle.Muted));
            // Colons in reward ids become hyphens in the automation id, e.g. "daily:3" gives
            // "LoungeClaim-daily-3".
            Button claim = CouncilVisual.Button(
                L.LoungeProgress_Claim,
                "LoungeClaim-" + reward.Id.Replace(':', '-'),
                () => Claim(reward),
                true,
                false);
            entry.Add(claim);
            update.Add(s => Reward(s, reward, claim));
            content.Add(GameStyle.Surface(entry));
        }

        content.Add(GameStyle.SectionTitle(L.LoungeProgress_ClubMembers));
        Label ranking = GameStyle.Label(string.Empty);
        content.Add(ranking);
        // One callback fills the header labels, the bar and the ranking label together, since they
        // are all built from the same snapshot.
        update.Add(s => Progress(s, room, membership, bar, summary, tier, ranking));
        content.Add(GameStyle.Label(L.LoungeProgress_MembershipRules, 14, GameStyle.Muted));
        content.Add(GameStyle.Label(L.LoungeProgress_ClubRules, 14, GameStyle.Muted));
        content.Add(GameStyle.Label(L.LoungeProgress_EntryRules, 14, GameStyle.Muted));
        content.Add(new GameSoundToggle(_rewardAudio.Sounds, "LoungeSounds", L.LoungeProgress_Sounds, null));
        Label? progressStatus = GameStyle.Label(string.Empty, 14, GameStyle.Muted);
        content.Add(progressStatus);
        Sheet(L.LoungeProgress_Title, content);
        // Assigned after Sheet, replacing whatever an earlier sheet registered; LoungeGrowthAsync
        // does the same, so only the last opened sheet's rows stay bound.
        _progressBindings = update;
        _progressStatus = progressStatus;
        // Fills the newly built rows straight away instead of waiting for the next snapshot
        // change.
        RefreshProgress();
        return Task.CompletedTask;
    }

    Task OwnerRewardsAsync()
    {
        var rewards = _model.Snapshot?.Progress?.OwnerRewards;
        if (rewards is null)
        {
            return Task.CompletedTask;
        }

        VerticalStackLayout content = new() { Spacing = 14 };
        // The owner share percentage is passed as the literal 15, not read from the rewards data.
        content.Add(GameStyle.Label(L.LoungeProgress_OwnerShare(15), 15, GameStyle.Muted));
        content.Add(GameStyle.Label(L.LoungeProgress_OwnerPoints(rewards.TotalPoints), 26, bold: true));
        content.Add(GameStyle.Label(L.LoungeProgress_OwnerRules, 15, GameStyle.Muted));
        // Dividing basis points by 100m gives a decimal percent, e.g. 250 becomes 2.50.
        content.Add(GameStyle.Label(L.LoungeProgress_OwnerConsumption(
            rewards.TodayDiamonds,
            rewards.SevenDayDiamonds,
            rewards.RateBasisPoints / 100m), 17));
        content.Add(GameStyle.Label(L.LoungeProgress_OwnerFormula, 14, GameStyle.Muted));
        content.Add(GameStyle.Label(L.LoungeProgress_OwnerRates, 14, GameStyle.Muted));
        content.Add(GameStyle.SectionTitle(L.LoungeProgress_Settlements));
        // An empty history shows a placeholder; the loop below then adds nothing.
        if (rewards.History.Length == 0)
        {
            content.Add(GameStyle.Label(L.LoungeProgress_NoSettlements, 15, GameStyle.Muted));
        }

        foreach (var item in rewards.History)
        {
            content.Add(GameStyle.Label(L.LoungeProgress_OwnerSettlement(
                item.Day.ToString("yyyy-MM-dd", UiText.Culture),
                item.Points,
                item.RoomNumber,
                item.Diamonds,
                item.RateBasisPoints / 100m,
                item.RoomLevel), 16, bold: false));
        }

        Sheet(L.LoungeProgress_OwnerRewards, content);
        return Task.CompletedTask;
    }

    Task LoungeGrowthAsync()
    {
        var snapshot = _model.Snapshot?.Progress;
        if (snapshot is null)
        {
            return Task.CompletedTask;
        }

        // Guid.Empty stands in when the snapshot has gone, and each purchase captures this value.
        var viewer = _model.Snapshot?.ViewerId ?? Guid.Empty;
        VerticalStackLayout content = new() { Spacing = 14 };
        List<Action<CouncilProgressSnapshot>> update = [];
        content.Add(GameStyle.Label(L.LoungeProgress_BagRules, 14, GameStyle.Muted));
        content.Add(CouncilVisual.Button(L.LoungeProgress_SendBag, "LoungeSendBag", SendGift, true, false));

        // One picker serves every buy button, and it defaults to index 0, which is "1". Each
        // GiftPurchase holds the picker itself rather than a copied number.
        var quantity = new Picker { Title = L.LoungeProgress_BuyQuantity, ItemsSource = new[] { "1", "5", "10", "20", "99" }, SelectedIndex = 0 };
        SemanticProperties.SetDescription(quantity, L.LoungeProgress_QuantitySpeech);
        content.Add(quantity);

        foreach (var entry in snapshot.Bag)
        {
            var gift = entry.Gift;
            VerticalStackLayout row = new() { Spacing = 8 };
            row.Add(CouncilVisual.Picture(gift.Asset + ".webp", 64));
            Label count = GameStyle.Label(string.Empty, 17, bold: true);
            row.Add(count);
            // The buy button has no text; its currency image is set below.
            Button buy = CouncilVisual.Button(
                string.Empty,
                "LoungeBuy-" + gift.Id,
                new GiftPurchase { page = this, gift = gift, quantity = quantity, viewer = viewer }.BuyAsync,
                true,
                false);
            // Any currency other than "diamonds" gets the coin image.
            buy.ImageSource = gift.Currency == "diamonds" ? "diamond.png" : "coin.png";
            // Non-purchasable gifts hide the button but still register a binding, which receives
            // the button.
            buy.IsVisible = gift.Purchasable;
            row.Add(buy);
            update.Add(s => Gift(s, gift, count, buy));
            content.Add(GameStyle.Surface(row));
        }

        Label? growthStatus = GameStyle.Label(string.Empty, 14, GameStyle.Muted);
        content.Add(growthStatus);
        Sheet(L.LoungeProgress_Bag, content);
        // Replaces the main progress sheet's bindings, so those rows stop updating while this
        // sheet is the latest.
        _progressBindings = update;
        _progressStatus = growthStatus;
        RefreshProgress();
        return Task.CompletedTask;
    }

    void StartRewardForeground()
    {
        _rewardForeground = true;
        _chatSound.Activate();
        // The window is kept so that StopRewardSurface detaches from the same instance even if the
        // page's Window changes.
        _rewardWindow = Window;
        // When the page has no window, no lifecycle handlers are attached and the effects stay on
        // until stopped explicitly.
        if (_rewardWindow is not null)
        {
            _rewardWindow.Deactivated += StopRewardEffects;
            _rewardWindow.Stopped += StopRewardEffects;
            _rewardWindow.Activated += ResumeRewardEffects;
            _rewardWindow.Resumed += ResumeRewardEffects;
        }
    }

    void StopRewardSurface()
    {
        // Effects stop before the member and rocket trackers are cleared, and before the handlers
        // are removed.
        StopRewardEffects(this, EventArgs.Empty);
        _previousClubMembers = null;
        _seenRockets = null;
        if (_rewardWindow is { } window)
        {
            window.Deactivated -= StopRewardEffects;
            window.Stopped -= StopRewardEffects;
            window.Activated -= ResumeRewardEffects;
            window.Resumed -= ResumeRewardEffects;
        }

        _rewardWindow = null;
    }

    void StopRewardEffects(object? sender, EventArgs args)
    {
        StopGiftEffects();
        _rewardForeground = false;
        // Both epoch counters advance on every stop, as the gift epoch does in StopGiftEffects.
        _rocketEpoch++;
        _seenRockets = null;
        _announcements.Clear();
        _chatSound.Deactivate();
        _rewardAudio.Stop();
        _entryArt.CancelAnimations();
        _entryEpoch++;
        if (_entryBanner is not null)
        {
            _entryBanner.IsVisible = false;
        }

        if (_rocketFlight is not null)
        {
            _rocketFlight.CancelAnimations();
            _rocketFlight.IsVisible = false;
        }
    }

    void ResumeRewardEffects(object? sender, EventArgs args)
    {
        // Activation only restores the foreground flag and chat sound while the page is visible.
        // Stopped animations and cleared announcements are not restarted.
        if (_visible)
        {
            _rewardForeground = true;
            _chatSound.Activate();
        }
    }

    SparkleLayer Sparkles()
    {
        // Created once, with z-index 60 above the gift lane's 55. It is re-added at the end of the
        // root's children when something else has become the last child.
        _sparkles ??= new SparkleLayer();
        _sparkles.ZIndex = 60;
        if (!ReferenceEquals(_root.Children.LastOrDefault(), _sparkles))
        {
            _root.Remove(_sparkles);
            _root.Add(_sparkles);
        }

        return _sparkles;
    }

    GiftLaneView GiftLane()
    {
        if (_giftLane is null)
        {
            Color[] palette =
            [
                Color.FromArgb("#FFD166"),
                Color.FromArgb("#06D6A0"),
                Color.FromArgb("#EF476F"),
                Color.FromArgb("#118AB2")
            ];
            _giftLane = new GiftLaneView(new CelebrationBurst { page = this, palette = palette }.Play);
            _giftLane.ZIndex = 55;
            _giftLane.Margin = new Thickness(12, 0, 12, 0);
            _giftLane.MaximumWidthRequest = 380;
            _root.Add(_giftLane);
        }

        // Adding the lane makes it the last child, so existing sparkles are moved back to the end
        // to stay on top.
        if (!ReferenceEquals(_root.Children.LastOrDefault(), _sparkles) && _sparkles is not null)
        {
            _root.Remove(_sparkles);
            _root.Add(_sparkles);
        }

        UpdateGiftLanePosition();
        return _giftLane;
    }

    void UpdateGiftLanePosition()
    {
        if (_giftLane is null)
        {
            return;
        }

        // With a sheet open, the lane sits above the sheet's requested height, or half the page
        // height if none, plus 14. Without a sheet it sits above the dock, or 52 if the dock is
        // unmeasured, plus 22. Example: no sheet and a dock height of 0 gives 52 + 22 = 74.
        var bottom = _sheet is { } sheet
            ? (sheet.HeightRequest > 0 ? sheet.HeightRequest : Height * .50) + 14
            : (_dock.Height > 0 ? _dock.Height : 52) + 22;
        _giftLane.Margin = new Thickness(12, 0, 12, bottom);
    }

    GiftArrival? Arrival(
        CouncilSnapshot setup,
        Guid sender,
        string actor,
        string item,
        Guid? to,
        long quantity)
    {
        // An item id absent from the snapshot's gift list produces no arrival at all.
        var gift = setup.Gifts.FirstOrDefault(g => g.Id == item);
        if (gift is null)
        {
            return null;
        }

        // A sender who is not in the member list gets an empty string passed to AvatarArt.
        var avatar = GrowthVisual.AvatarArt(setup.Members.FirstOrDefault(m => m.PlayerId == sender)?.Avatar ?? string.Empty);
        // The recipient name comes from the member list, then the _giftNames cache, then a
        // fallback text; a null recipient means the gift went to everyone.
        var destination = to is { } target
            ? setup.Members.FirstOrDefault(m => m.PlayerId == target)?.Name
                ?? _giftNames.GetValueOrDefault(target)
                ?? L.LoungeRoom_MemberFallback
            : L.LoungeRoom_All;
        return new GiftArrival(
            $"{sender:N}:{item}:{to:N}",
            actor,
            avatar,
            GrowthCatalogText.Gift(gift),
            destination,
            gift.Asset + ".webp",
            quantity,
            Tier(gift, quantity));
    }

    void StopGiftEffects()
    {
        // Advancing the epoch and clearing the last gift run before any overlay is cleared.
        _giftEpoch++;
        _lastGift = null;
        _giftArt.CancelAnimations();
        _giftGlow.CancelAnimations();
        _sparkles?.Clear();
        _giftLane?.Wipe();
        if (_giftBanner is not null)
        {
            _giftBanner.CancelAnimations();
            _giftBanner.IsVisible = false;
        }
    }

    static int Tier(CouncilGift gift, long quantity)
    {
        // Math.Max treats a zero or negative quantity as one. Diamond gifts reach tier 2 at a cost
        // of 1000 (price 50 × 20) and tier 1 at 100 (50 × 3 = 150). Coin gifts top out at tier 1,
        // e.g. 500 × 2 = 1000.
        var cost = gift.Price * Math.Max(1, quantity);
        return gift.Currency == "diamonds"
            ? cost >= 1000 ? 2 : cost >= 100 ? 1 : 0
            : cost >= 1000 ? 1 : 0;
    }

    bool ShowEcho()
    {
        // Returns true at most once per window: resetting to default (DateTimeOffset.MinValue)
        // makes every later check false until HandleGiftEcho sets a new deadline.
        if (_echoSoundUntil < DateTimeOffset.UtcNow)
        {
            return false;
        }

        _echoSoundUntil = default;
        return true;
    }

    void HandleGiftEcho(CouncilCommand command)
    {
        // Skipped for non-gift actions, commands without an item, a missing snapshot, gift effects
        // explicitly turned off (a null setting passes), a hidden or backgrounded page, and
        // unknown gifts.
        if (command.Action is not (CouncilAction.Gift or CouncilAction.SendBagGift) ||
            command.Item is not { } item ||
            _model.Snapshot is not { } setup ||
            setup.Governance?.GiftEffects == false ||
            !_visible ||
            !_rewardForeground ||
            setup.Gifts.FirstOrDefault(gift => gift.Id == item) is not { } gift)
        {
            return;
        }

        // Opens the 15-second window that ShowEcho consumes.
        _echoSoundUntil = DateTimeOffset.UtcNow.AddSeconds(15);
        // The predicate reads visibility and foreground live, so the current state is checked
        // whenever it is called, not just at this moment.
        SocialSoundSession.Play(GameSound.SocialGiftSent, () => _visible && _rewardForeground);
        var name = setup.Members.FirstOrDefault(member => member.PlayerId == setup.ViewerId)?.Name ?? L.LoungeRoom_MemberFallback;
        // Only tier 2 gifts get the full gift display, which uses the request id's hash as its
        // numeric argument.
        if (Tier(gift, command.Quantity) == 2)
        {
            ShowGift(name, gift, command.Quantity, command.RequestId.GetHashCode());
        }
    }
}
