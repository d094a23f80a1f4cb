/*
 * Handles scrolling the chat to its newest message and the viewer's moves in the room's
 * activities: fruit cutting, surprise boxes, dice stopping, and bomb and crocodile actions. Each
 * move reads the model snapshot, checks that the viewer may act, may ask for confirmation in an
 * alert, and then sends a CouncilActivityEdit through ApplyActivityEditAsync. Because an alert
 * awaits the user, _sheetGeneration is captured first and compared afterwards, together with
 * _visible and the viewer id, so a confirmation that outlives its sheet or viewer is dropped.
 * Fruit and surprise moves that are refused are announced to the screen reader rather than
 * ignored.
 */
using Microsoft.Maui.Accessibility;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    async Task ScrollToLatestAsync(bool animated)
    {
        // Both flags are set before the scroll, so they hold even when ScrollToAsync throws the
        // InvalidOperationException that is swallowed below.
        _nearBottom = true;
        _latest.IsVisible = false;
        try
        {
            // The offset is content height minus viewport height, clamped at zero: content 1200
            // with viewport 800 scrolls to 400, and content shorter than the viewport scrolls to
            // 0.
            await _chat.ScrollToAsync(0d, Math.Max(0d, _chat.ContentSize.Height - _chat.Height), animated);
        }
        catch (InvalidOperationException)
        {
        }
    }

    async Task CutFruitAsync(int index)
    {
        CouncilFruit? fruit = _model.Snapshot?.Activities?.Fruit;
        if (fruit is null)
        {
            return;
        }

        // ElementAtOrDefault gives null for an out-of-range index, so a stale index ends the move
        // without an announcement.
        CouncilFruitItem? item = fruit.Fruits.ElementAtOrDefault(index);
        if (item is null)
        {
            return;
        }

        // The cut is refused unless the viewer can act, the round is running, the item is not
        // removed, the deadline is still ahead by estimated server time, and the viewer is the
        // host or the chooser.
        var viewer = _model.Snapshot!.ViewerId;
        if (
            !_model.CanAct
            || fruit.Phase != CouncilActivityPhases.Running
            || item.Removed
            || fruit.EndsAt <= EstimatedServerNow(_model.Snapshot.Activities)
            || (fruit.Host.PlayerId != viewer && fruit.Chooser != viewer)
        )
        {
            SemanticScreenReader.Default.Announce(CouncilFruitText.Item(fruit, item) + L.Common_ClauseSeparator + CouncilFruitText.Status(fruit, viewer, false));
            return;
        }

        // A chooser who is not the host sends a request-open edit at once, with no confirmation.
        if (fruit.Host.PlayerId != viewer)
        {
            await ApplyActivityEditAsync(new CouncilActivityEdit("fruit-request-open", "fruit-request-open", fruit.Id, Choice: index, Step: fruit.Step), null);
            return;
        }

        // Once the host has a proposed fruit, only that index can be cut, and the announcement
        // names the proposed fruit.
        if (fruit.Proposed is int selectedIndex && selectedIndex != index)
        {
            SemanticScreenReader.Default.Announce(L.LoungeFruitPanel_Locked(CouncilFruitText.FruitName(fruit.Fruits[selectedIndex].Name)));
            return;
        }

        // Captured before the alert so the check after it can tell whether the sheet was replaced
        // while the dialog was open.
        int generation = _sheetGeneration;
        if (!await DisplayAlertAsync(
            L.LoungeFruitPanel_CutTitle(CouncilFruitText.FruitName(item.Name)),
            L.LoungeFruitPanel_CutConfirm,
            L.LoungeFruitPanel_ConfirmCut,
            L.Common_Back))
        {
            return;
        }

        if (!_visible || generation != _sheetGeneration || _model.Snapshot?.ViewerId != viewer)
        {
            return;
        }

        await ApplyActivityEditAsync(new CouncilActivityEdit("fruit-open", "fruit-open", fruit.Id, Choice: index, Step: fruit.Step), null);
    }

    async Task ChooseSurpriseAsync(int index)
    {
        CouncilActivitiesSnapshot? activities = _model.Snapshot?.Activities;
        CouncilSurprise? surprise = activities?.Surprise;
        if (activities is null || surprise is null)
        {
            return;
        }

        CouncilSurpriseBox? item = surprise.Boxes.ElementAtOrDefault(index);
        if (item is null)
        {
            return;
        }

        var viewer = _model.Snapshot!.ViewerId;
        // A host may open a box for the current player; anyone else may choose only when they are
        // the current player.
        bool host = surprise.Host.PlayerId == viewer;
        if (!_model.CanAct
            || surprise.Phase != CouncilActivityPhases.Running
            || item.Opened
            || surprise.EndsAt <= EstimatedServerNow(activities)
            || surprise.Current is null
            || (!host && surprise.Current.PlayerId != viewer))
        {
            SemanticScreenReader.Default.Announce(CouncilSurpriseText.Box(item) + L.Common_ClauseSeparator + CouncilSurpriseText.Status(surprise, viewer));
            return;
        }

        if (surprise.Proposed is int selected && selected != index)
        {
            // The spoken box number is one-based, so proposed index 2 is announced as 3.
            SemanticScreenReader.Default.Announce(L.LoungeSurprisePanel_LockedChoice(selected + 1));
            return;
        }

        int generation = _sheetGeneration;
        string text = host ? L.LoungeSurprisePanel_OpenConfirm(index + 1, surprise.Current.Name) : L.LoungeSurprisePanel_ChoiceConfirm(index + 1);
        if (!await DisplayAlertAsync(L.LoungeSurprisePanel_ChooseTitle, text, host ? L.LoungeSurprisePanel_OpenSend : L.LoungeSurprisePanel_LockChoice, L.Common_Back))
        {
            return;
        }

        if (!_visible || generation != _sheetGeneration || _model.Snapshot?.ViewerId != viewer)
        {
            return;
        }

        // Host and chooser share the edit kind and differ only in action, open versus choice.
        await ApplyActivityEditAsync(new CouncilActivityEdit("surprise-choice", host ? "surprise-open" : "surprise-choice", surprise.Id, Choice: index, Step: surprise.Step), null);
    }

    async Task StopDiceAsync()
    {
        CouncilDice? dice = _model.Snapshot?.Activities?.Dice;
        if (dice is null || dice.Phase != CouncilActivityPhases.Running || !_model.CanAct || !ActivityManager)
        {
            return;
        }

        var viewer = _model.Snapshot!.ViewerId;
        int generation = _sheetGeneration;
        // Besides the usual checks, this re-checks that the same dice round is still shown and
        // that the viewer can still act and manage activities.
        if (!await DisplayAlertAsync(L.LoungeDicePanel_StopTitle, L.LoungeDicePanel_StopConfirm, L.LoungeDicePanel_Stop, L.Common_Back)
            || !_visible
            || generation != _sheetGeneration
            || _model.Snapshot?.ViewerId != viewer
            || _model.Snapshot?.Activities?.Dice?.Id != dice.Id
            || !_model.CanAct
            || !ActivityManager)
        {
            return;
        }

        // Only this move passes RefreshAsync as the second argument; the others pass null.
        await ApplyActivityEditAsync(new CouncilActivityEdit("dice-stop", "dice-stop", dice.Id, dice.Revision), RefreshAsync);
    }

    async Task ConfirmBombActionAsync(string action, string title, string text, string accept)
    {
        CouncilBomb? bomb = _model.Snapshot?.Activities?.Bomb;
        if (bomb is null || !_model.CanAct)
        {
            return;
        }

        int generation = _sheetGeneration;
        var viewer = _model.Snapshot!.ViewerId;
        // When RequiresConfirmation is false for this action and phase, the edit is sent at once,
        // with no alert and no re-check.
        if (RequiresConfirmation(action, bomb.Phase)
            && (!await DisplayAlertAsync(title, text, accept, L.Common_Back)
                || !_visible
                || _sheetGeneration != generation
                || _model.Snapshot?.ViewerId != viewer))
        {
            return;
        }

        await ApplyActivityEditAsync(new CouncilActivityEdit("bomb-edit", action, bomb.Id, bomb.Revision, Step: bomb.Step), null);
    }

    async Task ConfirmCrocodileActionAsync(string action, string title, string text, string accept)
    {
        CouncilCrocodile? crocodile = _model.Snapshot?.Activities?.Crocodile;
        if (crocodile is null || !_model.CanAct)
        {
            return;
        }

        int generation = _sheetGeneration;
        var viewer = _model.Snapshot!.ViewerId;
        if (RequiresConfirmation(action, crocodile.Phase)
            && (!await DisplayAlertAsync(title, text, accept, L.Common_Back)
                || !_visible
                || _sheetGeneration != generation
                || _model.Snapshot?.ViewerId != viewer))
        {
            return;
        }

        // Same flow as the bomb action, sent with the crocodile id, revision and step read before
        // any alert.
        await ApplyActivityEditAsync(new CouncilActivityEdit("crocodile-cut", action, crocodile.Id, crocodile.Revision, Step: crocodile.Step), null);
    }
}
