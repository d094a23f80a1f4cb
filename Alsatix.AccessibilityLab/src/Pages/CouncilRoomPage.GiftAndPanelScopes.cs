/*
 * Drives several council-room interactions through small state-holding helper classes: gift
 * purchases, celebration bursts, gift message and entry lookups, animated entry art, quote taps,
 * the audio-share panel and the spy activity panel. Each helper keeps a back-reference to the
 * page, reads its model snapshot and flags such as _visible and _rewardForeground, and hands
 * actions to page methods like PerformAsync or ApplyActivityEditAsync. Many helpers expose
 * predicates that capture a snapshot or id, so LINQ queries can match members, gifts or messages.
 * After an awaited dialog, purchase code checks the page state again before it sends anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MauiApplication = Microsoft.Maui.Controls.Application;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    sealed partial class GiftPurchase
    {
        internal async Task BuyAsync()
        {
            // A SelectedIndex of -1 (nothing picked) is clamped to 0, so the count is 1. Index 3
            // gives 20.
            var count = new[] {
                1,
                5,
                10,
                20,
                99
            } [Math.Max(
                0,
                quantity.SelectedIndex)];
            // Without a progress policy version the purchase stops quietly, because the command
            // has to carry that version.
            var policy = page._model.Snapshot?.Progress?.PolicyVersion;
            if (policy == null)
                return;
            // The shown total is unit price times count as a decimal, so a price of 2.5 with count
            // 10 displays as 25.
            var confirmed = await page
                .DisplayAlertAsync(
                L.LoungeProgress_AddBag,
                L.LoungeProgress_BuyStock(
                    GrowthCatalogText.Gift(gift),
                    count,
                    GrowthAmountText.Amount(
                        gift.Currency,
                        (decimal)gift.Price * count)),
                L.Store_Buy,
                L.Common_Back);
            if (!confirmed)
                return;
            // The dialog awaits the user, so the page may be off screen by the time it closes. The
            // state is checked again here rather than before the prompt.
            if (!page._visible)
                return;
            // If the snapshot's viewer differs from the viewer held by this purchase, the command
            // is dropped, so a purchase cannot go out under a different viewer.
            var otherViewer = (page._model.Snapshot?.ViewerId != viewer);
            if (otherViewer || !page._model.CanAct)
                return;
            // Each command gets a fresh Guid. It carries the gift id, count, unit price, currency
            // and the policy version read before the prompt.
            await page._model.PerformAsync(
                new CouncilCommand(
                    Guid.NewGuid(),
                    CouncilAction.BuyGiftStock,
                    page._id,
                    null,
                    null,
                    null,
                    null,
                    gift.Id,
                    count,
                    null,
                    null,
                    gift.Price,
                    gift.Currency,
                    null,
                    null,
                    null,
                    null,
                    null,
                    policy,
                    null,
                    null,
                    null,
                    null,
                    null),
                false,
                false,
                true);
        }
    }
    /// <summary>
    /// Holds the page and colour palette for one celebration so Play can be called later with only
    /// the source element and tier.
    /// </summary>
    sealed class CelebrationBurst
    {
        public CouncilRoomPage page;
        public Color[] palette;
        public CelebrationBurst() { }
        internal void Play(VisualElement source, int tier)
        {
            // The centre is measured against page._root. Tier 2 passes 34 and 280, and every other
            // tier passes 18 and 200. Environment.TickCount is passed in each call.
            page.Sparkles().Burst(
                CelebrationMotion.Centre(source, page._root),
                palette,
                tier == 2 ? 34 : 18,
                Environment.TickCount,
                tier == 2 ? 280 : 200,
                200,
                0.9);
        }
    }
    /// <summary>
    /// Captures a gift message's item, sender and recipient ids so LINQ lookups can find the
    /// matching gift and members.
    /// </summary>
    sealed class GiftMessageMatch
    {
        public string item;
        public Guid sender, to;
        public GiftMessageMatch() { }
        internal bool IsGift(CouncilGift gift) { return gift.Id == item; }
        internal bool IsSender(CouncilMember member) { return member.PlayerId == sender; }
        internal bool IsRecipient(CouncilMember member) { return member.PlayerId == to; }
    }
    sealed class GiftReceipt
    {
        public string item;
        public CouncilRoomPage page;
        public CouncilSnapshot s;
        public GiftReceipt() { }
        internal bool IsGift(CouncilGift gift) { return gift.Id == item; }
        /// <summary>
        /// Celebration is allowed only while the page is both visible and in the reward foreground.
        /// Either flag being false suppresses it.
        /// </summary>
        internal bool CanCelebrate() { return page._visible && page._rewardForeground; }
        internal bool IsViewer(CouncilMember member) { return member.PlayerId == s.ViewerId; }
    }
    /// <summary>
    /// Filters messages newer than the previous sequence. If previous is null, the lifted
    /// comparison Sequence &gt; null is false, so no message counts as incoming.
    /// </summary>
    sealed class MessageWindow
    {
        public long? previous;
        public CouncilSnapshot snapshot;
        public Func<CouncilMessage, bool> targetFilter;
        public MessageWindow() { }
        /// <summary>
        /// A gift message qualifies only when it is newer than previous and was sent by someone
        /// other than the viewer.
        /// </summary>
        internal bool IsIncomingReward(CouncilMessage message) { return message.Kind == CouncilMessageKinds.Gift && message.Sequence > previous && message.PlayerId != snapshot.ViewerId; }
        internal bool TargetsViewer(CouncilMessage message) { return message.Target == snapshot.ViewerId; }
        internal bool IsIncomingRewardForBanner(CouncilMessage message) { return message.Kind == CouncilMessageKinds.Gift && message.Sequence > previous && message.PlayerId != snapshot.ViewerId; }
    }
    sealed class GiftLookup
    {
        public string item;
        public GiftLookup() { }
        internal bool IsGift(CouncilGift gift) { return gift.Id == item; }
    }
    sealed class EntryCandidates
    {
        public bool own;
        public CouncilSnapshot snapshot;
        public HashSet<Guid> previous;
        public EntryCandidates() { }
        /// <summary>
        /// In own mode only the viewer matches. Otherwise a member matches only if they are not the
        /// viewer and are not in the previous set. Either way, the member also needs a lit club at
        /// level 10 or more, or at least one cosmetic known to CosmeticCatalog. A lit level-12 club
        /// qualifies. A level-9 club with null Cosmetics does not, since null == true is false.
        /// </summary>
        internal bool Matches(CouncilMember member) { return (own ? member.PlayerId == snapshot.ViewerId : member.PlayerId != snapshot.ViewerId && !previous.Contains(member.PlayerId)) && (member.Club is { Level: >= 10, Lit: true } || member.Cosmetics?.Any(cosmetic => CosmeticCatalog.Find(cosmetic) is not null) == true); }
    }
    sealed class EntryAnimation
    {
        public int epoch;
        public CouncilRoomPage page;
        public CosmeticStyle style;
        public EntryAnimation() { }
        /// <summary>
        /// An animation keeps running only while its epoch still equals page._entryEpoch. Bumping
        /// the epoch makes every older animation see itself as stale.
        /// </summary>
        internal bool IsCurrent() { return epoch == page._entryEpoch && page._visible && page._rewardForeground; }
        internal void SetOffset(double value) { page._entryArt.TranslationX = value; }
        internal void SetScale(double value) { page._entryArt.Scale = value; }
        /// <summary>
        /// Value is progress from 0 to 1. Carriage and airship rise and fall once with amplitude 3
        /// (value 0.25 gives -3). The sportscar jitters through 60 cycles at 0.7. Every other style
        /// makes three upward hops of 1.6.
        /// </summary>
        internal void SetBounce(double value) { page._entryArt.TranslationY = style.Id == "vehicle_carriage" || style.Id == "vehicle_airship" ? -3 * Math.Sin(value * Math.PI * 2) : style.Id == "vehicle_sportscar" ? .7 * Math.Sin(value * Math.PI * 120) : -1.6 * Math.Abs(Math.Sin(value * Math.PI * 6)); }
        internal void SetSlide(double value) { page._entryArt.TranslationX = value; }
    }
    sealed class QuoteTap
    {
        public CouncilRoomPage page;
        public CouncilMessageQuote quote;
        public QuoteTap() { }
        /// <summary>
        /// The jump task is discarded, so the tap handler returns at once.
        /// </summary>
        internal void OnTapped(object sender, TappedEventArgs e) { _ = page.JumpToMessageAsync(quote.Sequence); }
    }

    sealed partial class ViewerMatch
    {
        public CouncilSnapshot s;
        public ViewerMatch() { }
        internal bool IsViewer(CouncilMember member) { return member.PlayerId == s.ViewerId; }
    }
    /// <summary>
    /// Holds the share panel's controls so Refresh can update visibility and text from each
    /// activities snapshot.
    /// </summary>
    sealed class SharePanel
    {
        public CouncilRoomPage page;
        public Label state;
        public Button start;
        public Button stop;
        public Button stopOther;
        public Button mute;
        public Label note;
        public SharePanel() { }
        internal Task StartAsync() { return page.StartShareAsync(); }
        internal async Task ToggleMuteAsync()
        {
            // The mute flag flips only when a voice session exists, but the panel refreshes either
            // way.
            if (page._voice != null)
                await page._voice.SetShareMutedAsync(!page._voice.ShareMuted);
            page.RefreshActivities();
        }
        internal void Refresh(CouncilActivitiesSnapshot activities) {
            var snapshot = page._model.Snapshot;
            var share = activities.Share;
            var own = share != null && share.Sharer.PlayerId == snapshot?.ViewerId;
            state.Text = snapshot == null ? string.Empty : CouncilShareText.Status(snapshot);
            // Start is offered only when no share is active, the platform supports audio sources,
            // a snapshot exists and the viewer's member entry has a seat.
            start.IsVisible = share == null && AudioShareSources.Supported && snapshot != null && snapshot.Members.FirstOrDefault(page.Mine)?.Seat is not null;
            start.IsEnabled = page._model.CanAct && !page._shareStarting;
            stop.IsVisible = own;
            // Stopping someone else's share needs the Activities permission on the current
            // snapshot.
            stopOther.IsVisible = share != null && !own && snapshot != null && CouncilRoomPage.May(snapshot, CouncilPermission.Activities);
            if (share != null) stopOther.Text = L.LoungeShare_StopOther(share.Sharer.Name);
            mute.IsVisible = share != null && !own && page._voice?.Joined == true;
            mute.Text = page._voice?.ShareMuted == true ? L.LoungeShare_Unmute : L.LoungeShare_Mute;
            // The note picks the first reason that applies: unsupported platform, then voice
            // unavailable, then no seat. It stays empty during a share or with no snapshot, and
            // the next line hides it.
            note.Text = share != null || snapshot == null ? string.Empty : !AudioShareSources.Supported ? L.LoungeShare_Unsupported : !snapshot.VoiceAvailable ? L.LoungeVoice_Unavailable : snapshot.Members.FirstOrDefault(page.Mine)?.Seat is null ? L.LoungeShare_NeedSeat : string.Empty;
            note.IsVisible = note.Text.Length > 0;
        }
    }
    sealed class VoiceSpeech
    {
        public CouncilRoomPage page;
        public string text;
        public VoiceSpeech() { }
        internal void Speak() { page.Announce(text); }
    }
    sealed partial class SpyPanel
    {
        /// <summary>
        /// Whether the private word is currently shown. ToggleWordAsync flips it.
        /// </summary>
        public bool reveal;
        public CouncilRoomPage page;
        /// <summary>
        /// The game id and step the panel last rendered. Describe actions send only while the live
        /// game still matches both.
        /// </summary>
        public Guid? shownGame;
        public int shownStep;
        public Editor clue;
        public bool autoJoin;
        public Label status;
        public Border ending;
        public Label endingText;
        public Label timer;
        public Button showWord;
        public Label privateHint;
        public Label word;
        public Button describe, done, microphone;
        public Button[] rows;
        public Label history;
        public Button join;
        public Label seatHint;
        public Button leave, begin, start, stop;
        public string layoutKey;
        public int sheetGeneration;
        public Action update;
        public SpyPanel() { }
        /// <summary>
        /// The word is announced to screen readers only when revealing, not when hiding.
        /// </summary>
        internal Task ToggleWordAsync() { reveal = !reveal; page.RefreshActivities(); if (reveal && page._model.Snapshot?.Activities?.Spy?.Word is { } secret) SemanticScreenReader.Default.Announce(L.LoungeSpyPanel_PrivateWord(CouncilWordText.Display(secret))); return Task.CompletedTask; }
        /// <summary>
        /// If the game or step moved on since render, no edit is sent, so a clue cannot land on a
        /// later turn. The clue text comes from the editor.
        /// </summary>
        internal Task DescribeAsync() { var spy = page._model.Snapshot?.Activities?.Spy; return spy == null || spy.Id != shownGame || spy.Step != shownStep ? Task.CompletedTask : page.ApplyActivityEditAsync(new(CouncilActivityCatalog.Spy, CouncilActivityActions.Describe, spy.Id, null, clue.Text, null, null, 180, false, 0, null, null, null, null, shownStep, null), null); }
        /// <summary>
        /// Same guard as DescribeAsync, but with no clue text, which ends the player's describing.
        /// </summary>
        internal Task FinishDescribingAsync() { var spy = page._model.Snapshot?.Activities?.Spy; return spy == null || spy.Id != shownGame || spy.Step != shownStep ? Task.CompletedTask : page.ApplyActivityEditAsync(new(CouncilActivityCatalog.Spy, CouncilActivityActions.Describe, spy.Id, null, null, null, null, 180, false, 0, null, null, null, null, shownStep, null), null); }
        /// <summary>
        /// Guess has no game or step check beyond an active spy game.
        /// </summary>
        internal Task GuessAsync() { var spy = page._model.Snapshot?.Activities?.Spy; return spy == null ? Task.CompletedTask : page.ApplyActivityEditAsync(new(CouncilActivityCatalog.Spy, CouncilActivityActions.Guess, spy.Id, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null); }
        /// <summary>
        /// Leave, begin and cancel go through a confirmation dialog first. Join and guess send
        /// immediately.
        /// </summary>
        internal Task LeaveAsync() { return page.ConfirmSpyActionAsync(CouncilActivityActions.Leave, L.LoungeSpyPanel_LeaveTitle, L.LoungeSpyPanel_LeaveConfirm, L.LoungeSpyPanel_Leave); }
        internal Task BeginAsync() { return page.ConfirmSpyActionAsync(CouncilActivityActions.Begin, L.LoungeSpyPanel_BeginTitle, L.LoungeSpyPanel_BeginConfirm, L.LoungeSpyPanel_Begin); }
        /// <summary>
        /// autoJoin is set before the join request is sent.
        /// </summary>
        internal Task JoinAsync() { autoJoin = true; return page.ApplyActivityEditAsync(new(CouncilActivityCatalog.Spy, CouncilActivityActions.Join, null, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null); }
        internal Task CancelAsync() { return page.ConfirmSpyActionAsync(CouncilActivityActions.Cancel, L.LoungeSpyPanel_Cancel, L.LoungeSpyPanel_CancelConfirm, L.LoungeSpyPanel_Cancel); }
        /// <summary>
        /// The rules text joins five localized sections in a fixed order into one alert.
        /// </summary>
        internal Task ShowRulesAsync() { return page.DisplayAlertAsync(L.LoungeSpyPanel_RulesTitle, L.LoungeSpyPanel_RulesJoin + L.LoungeSpyPanel_RulesTurns + L.LoungeSpyPanel_RulesTie + L.LoungeSpyPanel_RulesWin + L.LoungeSpyPanel_RulesLeave, L.LoungeSpyPanel_Understood); }
    }
}
