/*
 * Joins a council room from a page. A session already present for the same room is reused;
 * otherwise a fresh council view model is activated, a Connect command is sent, and on success the
 * council opens through LabShell. A password-protected outcome prompts once and retries. After the
 * waits for user and server, the flow checks that the signed-in player and server are unchanged,
 * and a switch partway through ends it silently.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Services;

public static class CommunityNavigation
{
    public static async System.Threading.Tasks.Task EnterCouncilAsync(Microsoft.Maui.Controls.Page page, System.Guid room)
    {
        // An existing present session for this room is handed to its B method instead of
        // connecting again.
        if (CouncilCarrySession.Current is { Present: true } call && call.RoomId == room)
        {
            await call.B();
            return;
        }

        var model = CouncilServices.CreateViewModel();
        var actor = OnlineServices.Current.Player?.PlayerId;
        var server = OnlineServices.Current.Server;
        try
        {
            await model.ActivateAsync();
            if (!model.CanAct)
            {
                await page.DisplayAlertAsync(L.CommunityNavigation_Lounge, model.Status,
                    L.CommunityNavigation_Okay);
                return;
            }

            var result = await model.PerformAsync(new CouncilCommand(System.Guid.NewGuid(),
                CouncilAction.Connect, room));
            // Only an outcome equal to Text.dQ brings up the password prompt, and cancelling the
            // prompt returns without a retry.
            if (result?.Outcome == Text.dQ)
            {
                var password = await page.DisplayPromptAsync(L.CommunityNavigation_Private,
                    L.CommunityNavigation_Password, L.CommunityNavigation_Enter, L.CommunityNavigation_Back,
                    null, 32, null, Text.an);
                if (password == null || actor != OnlineServices.Current.Player?.PlayerId ||
                    server != OnlineServices.Current.Server) return;
                result = await model.PerformAsync(new CouncilCommand(System.Guid.NewGuid(),
                    CouncilAction.Connect, room, password: password));
            }

            if (actor != OnlineServices.Current.Player?.PlayerId ||
                server != OnlineServices.Current.Server) return;
            if (result is { Success: true })
            {
                await LabShell.OpenCouncilAsync(room,
                    result.Voice);
            }
            else
                await page.DisplayAlertAsync(L.CommunityNavigation_Lounge, model.Status,
                    L.CommunityNavigation_Okay);
        }
        finally { model.Deactivate(); }
    }
}
