/*
 * Confirms and sends edits for the room's four shared activities, deletes comments and the room,
 * and plays a short press animation. Each activity method reads its activity from the current
 * model snapshot and stops early when there is none or the model cannot act. It may then ask for
 * confirmation, and after the dialog it checks again that the page is visible, the sheet
 * generation is unchanged and the same viewer is signed in. Only then does it pass an edit built
 * from that activity's id and revision to ApplyActivityEditAsync. Room deletion uses
 * _lifecycleWorking as a flag so that only one run happens at a time.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using System.Globalization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Sends a fruit action. If RequiresConfirmation returns true for this action in the current
    /// phase, the user is asked first.
    /// </summary>
    private async Task ConfirmFruitActionAsync(string action, string title, string text, string accept)
    {
        CouncilFruit fruit = _model.Snapshot?.Activities?.Fruit;
        if(fruit == null || !_model.CanAct)
        {
            return;
        }
        // Generation and viewer are captured before the await so that changes made while the
        // dialog is open can be detected afterwards.
        int generation = _sheetGeneration;
        Guid viewerId = _model.Snapshot.ViewerId;
        // When no confirmation is required, the || chain is never evaluated, so no dialog appears
        // and no staleness check runs. When it is required, choosing Back, hiding the page,
        // reopening the sheet or switching viewer each cancel the edit.
        if(RequiresConfirmation(action, fruit.Phase) &&
           (!(await DisplayAlertAsync(title,
                                      text,
                                      accept,
                                      L.Common_Back)) ||
            !_visible || _sheetGeneration != generation || _model.Snapshot?.ViewerId != viewerId))
        {
            return;
        }
        // Id, revision and step come from the fruit object read before the dialog, so the edit
        // describes the state the user actually confirmed.
        await ApplyActivityEditAsync(new CouncilActivityEdit(Kind: CouncilActivityCatalog.Fruit,
                                        Action: action,
                                        Id: fruit.Id,
                                        Revision: fruit.Revision,
                                        Step: fruit.Step));
    }

    /// <summary>
    /// Same flow as the fruit action, applied to the guess activity, including its step.
    /// </summary>
    private async Task ConfirmGuessActionAsync(string action, string title, string text, string accept)
    {
        CouncilGuess guess = _model.Snapshot?.Activities?.Guess;
        if(guess == null || !_model.CanAct)
        {
            return;
        }
        int generation = _sheetGeneration;
        Guid viewerId = _model.Snapshot.ViewerId;
        if(RequiresConfirmation(action, guess.Phase) &&
           (!(await DisplayAlertAsync(title,
                                      text,
                                      accept,
                                      L.Common_Back)) ||
            !_visible || _sheetGeneration != generation || _model.Snapshot?.ViewerId != viewerId))
        {
            return;
        }
        await ApplyActivityEditAsync(new CouncilActivityEdit(Kind: CouncilActivityCatalog.Guess,
                                        Action: action,
                                        Id: guess.Id,
                                        Revision: guess.Revision,
                                        Step: guess.Step));
    }

    /// <summary>
    /// Same flow for the spy activity, but the edit carries only the id and revision, with no step.
    /// </summary>
    private async Task ConfirmSpyActionAsync(string action, string title, string text, string accept)
    {
        CouncilSpy spy = _model.Snapshot?.Activities?.Spy;
        if(spy == null || !_model.CanAct)
        {
            return;
        }
        int generation = _sheetGeneration;
        Guid viewerId = _model.Snapshot.ViewerId;
        if(RequiresConfirmation(action, spy.Phase) &&
           (!(await DisplayAlertAsync(title,
                                      text,
                                      accept,
                                      L.Common_Back)) ||
            !_visible || _sheetGeneration != generation || _model.Snapshot?.ViewerId != viewerId))
        {
            return;
        }
        await ApplyActivityEditAsync(new CouncilActivityEdit(Kind: CouncilActivityCatalog.Spy,
                                        Action: action,
                                        Id: spy.Id,
                                        Revision: spy.Revision));
    }

    /// <summary>
    /// Same flow for tic-tac-toe. Like the spy edit, it sends no step.
    /// </summary>
    private async Task ConfirmTicTacToeActionAsync(string action, string title, string text, string accept)
    {
        CouncilTicTacToe ticTacToe = _model.Snapshot?.Activities?.TicTacToe;
        if(ticTacToe == null || !_model.CanAct)
        {
            return;
        }
        int generation = _sheetGeneration;
        Guid viewerId = _model.Snapshot.ViewerId;
        if(RequiresConfirmation(action, ticTacToe.Phase) &&
           (!(await DisplayAlertAsync(title,
                                      text,
                                      accept,
                                      L.Common_Back)) ||
            !_visible || _sheetGeneration != generation || _model.Snapshot?.ViewerId != viewerId))
        {
            return;
        }
        await ApplyActivityEditAsync(new CouncilActivityEdit(Kind: CouncilActivityCatalog.TicTacToe,
                                        Action: action,
                                        Id: ticTacToe.Id,
                                        Revision: ticTacToe.Revision));
    }

    /// <summary>Deletes a comment and announces the removal.</summary>
    private async Task DeleteCommentAsync(CouncilMessage message)
    {
        // The sequence is formatted with the invariant culture so that the sent digits do not
        // depend on the user's locale.
        CouncilResult res = await PerformAsync(CouncilAction.DeleteMessage,
                                    null,
                                    null,
                                    null,
                                    null,
                                    message.Sequence.ToString(CultureInfo.InvariantCulture),
                                    1);
        // If the call fails or returns null, the message stays in the list and nothing is
        // announced.
        if(res == null || !res.Success)
        {
            return;
        }
        // The local list is updated only after the server reports success, and the screen reader
        // announcement follows it.
        RemoveMessage(message.Sequence);
        SemanticScreenReader.Default.Announce(L.LoungePeople_CommentDeleted);
    }

    /// <summary>Confirms and runs the owner's room deletion.</summary>
    private async Task DeleteRoomAsync()
    {
        CouncilSnapshot snapshot = _model.Snapshot;
        // Returns silently if a lifecycle operation is already running, the model cannot act,
        // there is no snapshot, or the viewer is not the owner.
        if(_lifecycleWorking || !_model.CanAct || snapshot == null ||
           !snapshot.IsOwner)
        {
            return;
        }
        // The flag is set before the confirmation dialog is awaited, so a second tap while the
        // dialog is open returns at the guard above.
        _lifecycleWorking = true;
        try
        {
            // The restore price is derived from the room tier, shown in the dialog and included in
            // the command.
            long restorePrice = CouncilLifecyclePolicy.RestorePrice(snapshot.Room.Tier);
            if(!(await CouncilLifecycleDialogs.Confirm(this,
                                                 snapshot.Room.Name,
                                                 snapshot.Room.Number,
                                                 restorePrice)))
            {
                return;
            }
            CouncilCommand command = CouncilLifecycleDialogs.Command(CouncilAction.DeleteRoom,
                                                               _id,
                                                               snapshot.Room.Number,
                                                               snapshot.Room.Version,
                                                               restorePrice);
            CouncilResult res = await _model.PerformAsync(command,
                                                          false,
                                                          false,
                                                          true);
            if(res == null || !res.Success)
            {
                return;
            }
            // The page is refreshed only when deletion succeeds.
            await RefreshAfterCommandAsync();
        }
        finally
        {
            // Runs on every exit path, including a cancelled dialog, a failed result or an
            // exception, so later deletions are not blocked.
            _lifecycleWorking = false;
        }
    }

    /// <summary>Briefly compresses the tooth, then restores its scale.</summary>
    private static async Task PulseToothAsync(VisualElement tooth)
    {
        try
        {
            // Shrinks to 80% over 80 ms, easing in, then grows back to full size over 140 ms,
            // easing out.
            _ = await tooth.ScaleToAsync(0.8d,
                                         80,
                                         Easing.CubicIn);
            _ = await tooth.ScaleToAsync(1d,
                                         140,
                                         Easing.CubicOut);
        }
        finally
        {
            // The scale is reset to 1 even if either animation throws, so the element never stays
            // shrunk.
            tooth.Scale = 1d;
        }
    }
}
