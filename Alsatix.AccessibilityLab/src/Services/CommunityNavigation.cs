/*
 * EnterCouncilAsync shows a session already carried for the same room; otherwise it creates a view
 * model, activates it and performs an Enter action. An outcome equal to the value from
 * afa.dav.Qj() leads to a password prompt and a second Enter carrying that password. The player id
 * and server are captured before the first await and compared again after the waits; if either has
 * changed, the method returns without navigating or alerting. The view model is always deactivated
 * in the finally block.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Entry from any destination to a community room. A player already carrying a session for that room
/// returns to it instead of joining again; a private room asks for its password, and a join that fails
/// is told on the page the player is standing on.
/// </summary>
public static class CommunityNavigation
{
    public static async Task EnterCouncilAsync(Page page, Guid room)
    {
        // A session already carried for this room is shown instead of joining again.
        var carried = CouncilCarrySession.Current;
        // Returns before a view model exists, so there is nothing to deactivate.
        if (carried is { Present: true } && carried.RoomId == room) { await carried.ReturnToRoomAsync(); return; }
        var model = CouncilServices.CreateViewModel();
        // Captured before any await, as the baseline for the later checks.
        var owner = OnlineServices.Current.Player?.PlayerId;
        var server = OnlineServices.Current.Server;
        try
        {
            await model.ActivateAsync();
            // The model cannot act, so its Status is shown and nothing is sent.
            if (!model.CanAct) { await page.DisplayAlertAsync(L.CommunityNavigation_Lounge, model.Status, L.CommunityNavigation_Okay); return; }
            // Each attempt carries a fresh Guid.
            var result = await model.PerformAsync(new(Guid.NewGuid(), CouncilAction.Enter, room));
            if (result?.Outcome == afa.dav.Qj())
            {
                var password = await page.DisplayPromptAsync(L.CommunityNavigation_Private, L.CommunityNavigation_Password, L.CommunityNavigation_Enter, L.CommunityNavigation_Back, maxLength: 32, initialValue: afa.dav.aO());
                // Cancelling the prompt gives null and returns silently; a sign-in, sign-out,
                // different player or different server during the prompt also abandons the retry.
                if (password is null || (owner is null) != (OnlineServices.Current.Player?.PlayerId is null) || owner is not null && owner != OnlineServices.Current.Player?.PlayerId || server != OnlineServices.Current.Server) return;
                result = await model.PerformAsync(new(Guid.NewGuid(), CouncilAction.Enter, room, Text: password));
            }
            // If the player or server changed while this was open, the result is dropped.
            if ((owner is null) != (OnlineServices.Current.Player?.PlayerId is null) || owner is not null && owner != OnlineServices.Current.Player?.PlayerId || server != OnlineServices.Current.Server) return;
            // Success opens the room with the returned voice; a failure or a null result shows
            // model.Status on the page the player is on.
            if (result?.Success == true) await LabShell.OpenCouncilAsync(room, result.Voice);
            else await page.DisplayAlertAsync(L.CommunityNavigation_Lounge, model.Status, L.CommunityNavigation_Okay);
        }
        finally { model.Deactivate(); }
    }
}
