/*
 * Runs member, message, membership, navigation, bomb-passing and pause actions for a council room
 * page as async handlers. Most of them read the model's current snapshot and return early when it
 * is missing or the viewer cannot act. Member and message actions are checked by Ready against a
 * freshly built action plan, then either handled here (copy, reply, report, block) or routed to
 * CouncilMemberAction. The membership and pause handlers confirm with an alert, send a command
 * through _model.PerformAsync and refresh afterwards. The fields _sheetReturnTarget,
 * _keepVoiceOnNavigation and _lifecycleWorking carry state between these handlers and the page's
 * sheet and navigation code.
 */
using Microsoft.Maui.Accessibility;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private async Task RunMemberActionAsync(CouncilMember shown, PersonActionItem item, View? origin)
    {
        var snapshot = _model.Snapshot;
        if (snapshot is null)
            return;
        // The shown member is resolved against the current snapshot before Ready checks that the
        // chosen item is still offered. If it is not, Ready gets the player-changed text and the
        // action stops.
        var member = Fresh(snapshot, shown);
        if (!Ready(CouncilMemberActions(snapshot, member), item, L.LoungeAction_PlayerChanged))
            return;
        // The origin becomes the return target only when no sheet is open, so an action started
        // from inside a sheet keeps the earlier target.
        if (origin is not null && _sheet is null)
            _sheetReturnTarget = origin;
        await CouncilMemberAction(snapshot, member, item.Action);
    }

    private async Task ToggleMembershipAsync()
    {
        var snapshot = _model.Snapshot;
        if (snapshot is null || !_model.CanAct)
            return;
        if (snapshot.IsOwner)
        {
            await DisplayAlertAsync(L.LoungeMembership_Title, L.LoungeMembership_Owner, L.Common_Ok);
            return;
        }
        // The button label is Leave when already joined, Join when the fee is 0, and PayJoin
        // otherwise. After the awaited alert, the page may be hidden, the viewer may have changed
        // or acting may be disabled, and these rechecks stop a stale confirmation from sending a
        // command.
        if (!await DisplayAlertAsync(snapshot.Room.Joined ? L.LoungeMembership_LeaveTitle : L.LoungeMembership_Title, CouncilPanelText.MembershipConfirmation(snapshot), snapshot.Room.Joined ? L.LoungeMembership_Leave : snapshot.MembershipFee == 0 ? L.LoungeMembership_Join : L.LoungeMembership_PayJoin, L.Common_Back) || !_visible || _model.Snapshot?.ViewerId != snapshot.ViewerId || !_model.CanAct)
            return;
        // The flag passed here is the inverse of Joined, so the one Join action both joins and
        // leaves. The snapshot's membership fee is sent with it.
        CouncilResult? result = await _model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.Join, _id, default(Guid?), default(int?), !snapshot.Room.Joined, null, null, 1, null, default(long?), default(long?), null, null, null, default(int?), snapshot.MembershipFee, default(bool?), null, null, null, default(long?), null, default(long?)), false, false, true);
        if (result?.Outcome == ada.ctq.UG())
            await _model.RefreshAsync();
    }

    private async Task RunMessageActionAsync(Alsatix.Contracts.CouncilMessage message, PersonActionItem item, View? origin)
    {
        var snapshot = _model.Snapshot;
        if (snapshot is null || !Ready(PersonActionPlan.CouncilMessage(snapshot, message, _voice?.Joined ?? false, SafetyMuted(message.PlayerId)), item, L.LoungeAction_MessageChanged))
            return;
        // Unlike member actions, origin is stored even when it is null, as long as no sheet is
        // open.
        if (_sheet is null)
            _sheetReturnTarget = origin;
        if (item.Action == PersonAction.CopyMessage)
        {
            CopyMessageText(message);
            return;
        }
        if (item.Action == PersonAction.ReplyMessage)
        {
            SetReply(message);
            return;
        }
        if (item.Action == PersonAction.Report)
        {
            await SafetyActions.ReportAsync(message.PlayerId, message.Name, ada.ctq.Ug(), snapshot.Room.Id, message.Sequence, default(long?));
            return;
        }
        if (item.Action == PersonAction.Block)
        {
            // The peer is muted in voice and recorded in both _pendingBlocks and _blockedPeers
            // only when the block is confirmed.
            if (await SafetyActions.BlockAsync(message.PlayerId, message.Name))
            {
                if (_voice is not null)
                    await _voice.MutePeerAsync(message.PlayerId, true);
                _pendingBlocks.Add(message.PlayerId);
                _blockedPeers.Add(message.PlayerId);
                RefreshBlockedPeers();
            }
            return;
        }
        // When the author is not listed in Members, a placeholder member is built from the message
        // so the remaining actions still have a target.
        var member = snapshot.Members.FirstOrDefault(member => member.PlayerId == message.PlayerId) ?? new CouncilMember(message.PlayerId, message.Name, ada.ctq.an(), ada.ctq.UH(), default(int?), false, false, false, default(int?), null, false, false, null, false);
        await CouncilMemberAction(snapshot, member, item.Action);
    }

    private async Task ReturnToLoungeAsync()
    {
        if (!_model.Present)
            return;
        CloseSheet(false);
        // The flag is set before navigating so the voice session survives leaving the page. If the
        // page is still visible afterwards, the flag is cleared again.
        _keepVoiceOnNavigation = true;
        await LabShell.NavigateToSectionAsync(ada.ctq.ad());
        if (_visible)
            _keepVoiceOnNavigation = false;
    }

    private async Task PassBombAsync(int index)
    {
        var bomb = _model.Snapshot?.Activities?.Bomb;
        var player = bomb?.Players.ElementAtOrDefault(index);
        if (bomb is null || player is null)
            return;
        // If any precondition fails (cannot act, wrong phase, viewer not the holder, target
        // inactive or already the holder), the code only announces the target's name and the bomb
        // status.
        if (!_model.CanAct || bomb.Phase != ada.ctq.DS() || bomb.Holder != _model.Snapshot!.ViewerId || !player.Active || player.PlayerId == bomb.Holder)
            SemanticScreenReader.Default.Announce(player.Name + ada.ctq.IJ() + CouncilBombText.Status(bomb, _model.Snapshot!.ViewerId, false));
        else if (bomb.PassAvailableAt is { } pass && pass > EstimatedServerNow(_model.Snapshot.Activities))
            SemanticScreenReader.Default.Announce(L.LoungeBombPanel_WaitBeforePass);
        else
            await ApplyActivityEditAsync(new CouncilActivityEdit(ada.ctq.dn(), ada.ctq.Ui(), bomb.Id, default(long?), default(string), default(string[]), new[] { player.PlayerId }, 180, false, 0, default(int?), default(int?), null, null, bomb.Step, null), null!);
    }

    private async Task PauseRoomAsync()
    {
        if (!_lifecycleWorking && _model.CanAct && _model.Snapshot is { IsOwner: true } snapshot)
        {
            // This flag blocks a second pause while the dialog or command is pending. The finally
            // block clears it on cancel, failure or success.
            _lifecycleWorking = true;
            try
            {
                if (!await DisplayAlertAsync(L.LoungeRoom_Pause, L.LoungeLifecycle_PauseConfirm, L.LoungeLifecycle_Pause, L.Common_Cancel))
                    return;
                CouncilResult? result = await _model.PerformAsync(CouncilLifecycleDialogs.Command(CouncilAction.PauseRoom, _id, snapshot.Room.Number, snapshot.Room.Version, default(long?)), false, false, true);
                if (result?.Success == true)
                    await RefreshAfterCommandAsync();
            }
            finally
            {
                _lifecycleWorking = false;
            }
        }
    }
}
