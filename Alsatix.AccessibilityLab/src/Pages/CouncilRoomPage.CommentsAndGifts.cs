/*
 * Handles the room page's user actions and transient visuals: assigning a registered player to a
 * tic-tac-toe slot, posting comments, sending gifts, logging refresh failures, cycling presence
 * lines and shaking an element. The flows read the current _model.Snapshot, and some check
 * _visible around their awaits. Those checks stop stale user choices from being applied after the
 * page or viewer changes.
 */
namespace Alsatix.AccessibilityLab.Pages;

using System.Collections.Concurrent;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

/// <summary>Ступ вітальні: синхронізований склад, активності, коментарі й дари.</summary>
public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Acts only during registration, when the viewer organizes the game and the model allows
    /// actions. The "1 - name" numbering keeps labels distinct, so IndexOf maps the picked label
    /// back to the right player even when names repeat.
    /// </summary>
    private async Task CreateTicTacToeForSlotAsync(int slot)
    {
        CouncilSnapshot? snapshot = _model.Snapshot;
        CouncilTicTacToe? game = snapshot?.Activities?.TicTacToe;
        if (game is null || game.Phase != CouncilTicTacToePhases.Registration || !Organizes(game) || !_model.CanAct) return;
        CouncilActivityPerson[] choices = [.. game.Registered.Where(new OpponentFilter { game = game, slot = slot }.IsNotOpponent)];
        if (choices.Length == 0) return;
        string[] labels = choices.Select((person, index) => (index + 1).ToString(System.Globalization.CultureInfo.CurrentCulture) + " - " + person.Name).ToArray();
        int visualGeneration = _sheetGeneration;
        Guid expectedViewer = _model.Snapshot.ViewerId;
        string? picked = await DisplayActionSheetAsync(L.LoungeTicTacToePanel_SelectPlayer(slot + 1), L.Common_Back, null, labels);
        int index = Array.IndexOf(labels, picked);
        // Cancel or Back gives index -1. The generation and viewer checks drop a pick made on a
        // sheet that is no longer current.
        if (index < 0 || !_visible || _sheetGeneration != visualGeneration || _model.Snapshot?.ViewerId != expectedViewer) return;
        // The edit uses the revision read before the sheet opened. Step is zero-based, while the
        // prompt shows slot + 1.
        await ApplyActivityEditAsync(new CouncilActivityEdit(ada.ctq.@do(), ada.ctq.HZ(), game.Id, game.Revision, Targets: [choices[index].PlayerId], Step: slot));
    }

    /// <summary>
    /// Text and reply target are captured before awaiting.
    /// </summary>
    private async Task SubmitCommentAsync()
    {
        string text = _compose.Text;
        if (string.IsNullOrWhiteSpace(text) || !await WaitUntilReadyAsync()) return;
        CouncilMessage? reply = _replyingTo;
        CouncilResult? result = await PerformAsync(CouncilAction.Message, text: text, replyTo: reply?.Sequence);
        if (result is null || !result.Success) return;
        // The box is cleared only if the user has not typed more meanwhile. The reply is cleared
        // only if it is still the same message.
        if (_compose.Text == text) _compose.Text = string.Empty;
        if (ReferenceEquals(_replyingTo, reply)) SetReply(null);
        await RefreshAsync();
    }

    /// <summary>Сповіщений дар показується лише після підтвердженої дії.</summary>
    private async Task<bool> SendGiftAsync(GiftComboKey key, int count)
    {
        // Returns false when the model is not ready, there is no snapshot, the gift is unknown or
        // the action fails.
        if (!await WaitUntilReadyAsync()) return false;
        CouncilSnapshot? snapshot = _model.Snapshot;
        if (snapshot is null) return false;
        CouncilGift? gift = snapshot.Gifts.FirstOrDefault(item => item.Id == key.GiftId);
        if (gift is null) return false;
        // The name comes from current members first, then _giftNames, then the localized fallback.
        string recipient = snapshot.Members.FirstOrDefault(member => member.PlayerId == key.Recipient)?.Name ?? _giftNames.GetValueOrDefault(key.Recipient) ?? L.LoungeRoom_MemberFallback;
        // Expected price, currency and progress policy version come from the snapshot this send
        // was built on.
        CouncilResult? result = await _model.PerformAsync(new CouncilCommand(Guid.NewGuid(), key.FromBag ? CouncilAction.SendBagGift : CouncilAction.Gift, _id, key.Recipient, Item: gift.Id, Quantity: count, ExpectedGiftPrice: gift.Price, ExpectedGiftCurrency: gift.Currency, GiftFromBag: key.FromBag, ExpectedProgressPolicy: snapshot.Progress?.PolicyVersion), false, true, true);
        if (result is null || !result.Success)
        {
            // The lane key joins viewer id, gift id and recipient. The ids use the N format, with
            // no hyphens.
            _giftLane?.Close($"{snapshot.ViewerId:N}:{key.GiftId}:{key.Recipient:N}");
            return false;
        }
        string line = L.LoungeRoom_GiftSent(GrowthCatalogText.Gift(gift), count, recipient);
        _giftSentLine?.Invoke(line);
        // Announcements are queued only while the page is visible and rewards are in the
        // foreground.
        if (_visible && _rewardForeground) _announcements.Enqueue(line);
        _ = Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(1.2), () => CloseSheet(true));
        return true;
    }

    /// <summary>
    /// An exception escaping an async void method is rethrown on the synchronization context, so
    /// failures are logged here instead.
    /// </summary>
    private async void RefreshSafely()
    {
        try { await RefreshAsync(); }
        catch (Exception ex) { AppFaultLog.Record("CouncilRefresh", ex); }
    }

    /// <summary>
    /// Lines are drained while the page is visible. Each one fades in over 180 ms and holds 1300 ms
    /// if more are waiting, or 2400 ms if not, then fades out over 220 ms.
    /// </summary>
    private async Task ShowPresenceLinesAsync()
    {
        Border? pill = _presencePill;
        Label? label = _presenceText;
        if (pill is null || label is null) return;
        _presenceRunning = true;
        try
        {
            while (_visible && _presenceLines.TryDequeue(out string? line))
            {
                label.Text = line;
                pill.Opacity = 0;
                pill.IsVisible = true;
                _ = await pill.FadeToAsync(1, 180);
                await Task.Delay(_presenceLines.Count > 0 ? 1300 : 2400);
                _ = await pill.FadeToAsync(0, 220);
            }
        }
        catch (Exception ex) { AppFaultLog.Record("CouncilPresence", ex); }
        finally
        {
            pill.IsVisible = false;
            _presenceRunning = false;
            // Lines left over after the page is hidden are discarded.
            if (!_visible) _presenceLines.Clear();
        }
    }

    /// <summary>
    /// Squashes the element to 86% height and back, then jiggles it sideways through -9, 8, -6, 4
    /// and 0. The finally block restores scale and offset even if an animation throws.
    /// </summary>
    private static async Task ShakeAsync(VisualElement visual)
    {
        try
        {
            _ = await visual.ScaleYToAsync(.86, 70, Easing.CubicIn);
            _ = await visual.ScaleYToAsync(1, 110, Easing.CubicOut);
            foreach (double offset in new double[] { -9, 8, -6, 4, 0 }) _ = await visual.TranslateToAsync(offset, 0, 45);
        }
        finally { visual.ScaleY = 1; visual.TranslationX = 0; }
    }
}
