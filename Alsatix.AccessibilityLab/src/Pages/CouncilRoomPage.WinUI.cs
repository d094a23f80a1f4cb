/*
 * Runs the council room page's asynchronous actions: refreshing the wallet, retrying a pending
 * command or listening, rolling dice, sending activity edits and acting on seats. Most methods
 * save _sheetGeneration and the snapshot's ViewerId before an await and compare them afterwards.
 * If the sheet changed, the page was hidden or the viewer changed, the method returns, so a late
 * result never lands on a newer sheet. Commands go through _model, and its Snapshot is read again
 * after each await rather than reused.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages
{
    public sealed partial class CouncilRoomPage
    {
        /// <summary>
        /// The caller's epoch is compared with _sheetGeneration once the read finishes, so a
        /// balance fetched for a replaced sheet is dropped; errors other than cancellation are
        /// swallowed and the labels keep their old text.
        /// </summary>
        async Task RefreshWalletAsync(int epoch, Label gold, Label diamonds, View balance)
        {
            var services = OnlineServices.Current;
            if (services.Player is not { } player || services.Server is not { } server) return;
            try
            {
                // The client is disposed when the try block ends, whether the read succeeds or
                // throws.
                using var client = new GrowthClient(server, () => services.AccessTokenAsync());
                var wallet = (await client.ReadAsync()).Wallet;
                if (epoch != _sheetGeneration) return;
                gold.Text = GrowthVisual.FormatWhole(wallet.Gold);
                diamonds.Text = GrowthVisual.FormatWhole(wallet.Diamonds);
                // Both amounts go into one description so a screen reader announces the balance as
                // a single phrase.
                SemanticProperties.SetDescription(balance, L.LoungeGifts_Balance(GrowthVisual.FormatWhole(wallet.Gold), GrowthVisual.FormatWhole(wallet.Diamonds)));
            }
            catch (Exception ex) when (ex is not OperationCanceledException) { }
        }

        /// <summary>
        /// The open callback runs only if, after the refresh, the page is visible, a sheet exists
        /// and neither generation nor viewer has changed.
        /// </summary>
        async Task RefreshAndOpenAsync(Func<Task> open)
        {
            var generation = _sheetGeneration;
            var viewerId = _model.Snapshot?.ViewerId;
            await _model.RefreshAsync();
            if (!_visible || _sheet == null || _sheetGeneration != generation || _model.Snapshot?.ViewerId != viewerId) return;
            await open();
        }

        async Task RetryPendingAsync()
        {
            // Once the session has ended, leaving replaces the retry.
            if (_model.SessionEnded) { await LeaveNowAsync(); return; }
            // The action is read before retrying so the follow-up check uses the command that was
            // retried.
            var action = _model.Pending?.Action;
            var result = await _model.RetryAsync();
            if (result?.Success == true && (action is CouncilAction.TakeSeat or CouncilAction.AnswerSeatInvite)) await RefreshAfterCommandAsync();
        }

        async Task RetryListenAsync()
        {
            _listenIntent.Retry();
            await StartVoiceAsync(true, false);
        }

        /// <summary>
        /// Guard: dice must be Live, index within DiceVariants, and the model able to act;
        /// ElementAtOrDefault yields default values when FreeAvailable or Prices are shorter than
        /// index.
        /// </summary>
        async Task RollDiceAsync(int index)
        {
            if (_model.Snapshot?.Activities?.Dice is not { } dice || dice.Phase != DiceTable.Live
                || index < 0 || index >= CouncilActivityCatalog.DiceVariants.Length || !_model.CanAct) return;
            var free = dice.FreeAvailable.ElementAtOrDefault(index);
            var price = dice.Prices.ElementAtOrDefault(index);
            var variant = CouncilActivityCatalog.DiceVariants[index];
            var viewerId = _model.Snapshot.ViewerId;
            var generation = _sheetGeneration;
            // Only paid rolls ask for confirmation; declining returns without sending.
            if (!free && !await DisplayAlertAsync(L.LoungeDicePanel_ConfirmTitle, L.LoungeDicePanel_Confirm(GrowthAmountText.Amount(GrowthCatalog.Diamonds, price), CouncilDiceText.Variant(variant)), L.LoungeDicePanel_Roll, L.Common_Back)) return;
            // The dialog awaited, so visibility, generation, viewer, dice Id and CanAct are all
            // checked again.
            if (!_visible || generation != _sheetGeneration || _model.Snapshot?.ViewerId != viewerId) return;
            if (_model.Snapshot?.Activities?.Dice?.Id != dice.Id || !_model.CanAct) return;
            // ExpectedCost is 0 for a free roll, otherwise the price the viewer confirmed.
            await ApplyActivityEditAsync(new(CouncilActivityCatalog.Dice, CouncilActivityActions.Start, dice.Id, Mode: variant, ExpectedCost: free ? 0 : price));
        }

        async Task ApplyActivityEditAsync(CouncilActivityEdit edit, Func<Task> after = null)
        {
            if (_model.Snapshot?.Activities is not { } activities || !_visible) return;
            var viewerId = _model.Snapshot.ViewerId;
            var generation = _sheetGeneration;
            // Every edit is stamped with the current activity PolicyVersion; Surprise edits also
            // carry the progress policy version.
            var result = await _model.PerformAsync(new(Guid.NewGuid(), CouncilAction.Activity, _id, Activity: edit with { PolicyVersion = activities.PolicyVersion },
                ExpectedProgressPolicy: edit.Kind == CouncilActivityCatalog.Surprise ? _model.Snapshot.Progress?.PolicyVersion : null), false, false, true);
            if (!_visible || _sheetGeneration != generation || _model.Snapshot?.ViewerId != viewerId || result?.Success != true || after == null) return;
            await after();
        }

        async Task ApplySeatActionAsync(int seat, PersonActionItem item)
        {
            // A seat held by another member is refused; the viewer's own seat passes.
            if (_model.Snapshot is not { } snapshot || snapshot.Members.Any(m => m.Seat == seat && m.PlayerId != snapshot.ViewerId)) return;
            if (!Ready(PersonActionPlan.CouncilSeat(snapshot, seat), item, L.LoungeAction_SeatChanged)) return;
            if (item.Action == PersonAction.TakeSeat)
            {
                // Sits directly when CouncilRights allow it, otherwise sends a seat request.
                var result = await PerformAsync(CouncilRights.CanSitDirectly(snapshot) ? CouncilAction.TakeSeat : CouncilAction.RequestSeat, seat: seat);
                if (result?.Success == true) CloseSheet(true);
            }
            else if (item.Action == PersonAction.LockSeat)
            {
                // Toggles the lock state, and the sheet closes whatever the result.
                await PerformAsync(CouncilAction.LockSeat, seat: seat, enabled: !snapshot.LockedSeats[seat]);
                CloseSheet(true);
            }
            else if (item.Action == PersonAction.InviteToSeat) OfferInviteCandidates(snapshot, seat);
        }
    }
}
