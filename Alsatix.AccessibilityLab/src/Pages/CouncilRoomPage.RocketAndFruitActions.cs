/*
 * Handles the council room page's rocket and fruit-activity actions. Rocket and chest actions
 * check `_model.CanAct`, then build a request tagged with a fresh `Guid` and send it through
 * `_model.PerformAsync`. The result is then either announced or used to decide on navigation.
 * Leave, start and cancel for the fruit activity go through `ConfirmFruitActionAsync`, while join
 * and create call `ApplyActivityEditAsync` directly without a prompt.
 */
using Microsoft.Maui.Controls;
using Alsatix.Contracts;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;
public sealed partial class CouncilRoomPage:ContentPage
{
    internal async Task ShowRocketMomentsAsync()
    {
        // `_leaving` is set before the push, so it is already true while navigation is running.
        _leaving = true;
        await Navigation.PushAsync(new RocketMomentsPageView());
    }
    internal async Task LaunchRocketAsync(Guid viewerId,CouncilRocketSnapshot rocket)
    {
        if(!_model.CanAct)return;
        if(!await DisplayAlertAsync(global::Alsatix.Localization.L.LoungeRocket_Launch,global::Alsatix.Localization.L.LoungeRocket_LaunchConfirm,global::Alsatix.Localization.L.LoungeRocket_LaunchAction,global::Alsatix.Localization.L.Common_Back))return;
        // The conditions are checked again because the confirmation dialog is awaited, and the
        // page, the viewer or `CanAct` may have changed while it was open. The rocket's policy is
        // sent as the expected economy policy.
        if(_visible&&_model.Snapshot?.ViewerId==viewerId&&_model.CanAct)await _model.PerformAsync(new(Guid.NewGuid(),CouncilAction.LaunchRocket,_id,ExpectedEconomyPolicy:rocket.Policy));
    }
    internal async Task OpenRocketChestAsync(CouncilRocketSnapshot current,CouncilRocketChest chest)
    {
        if(!_model.CanAct)return;
        var result=await _model.PerformAsync(new(Guid.NewGuid(),CouncilAction.ClaimRocket,_id,Item:chest.Id.ToString(ada.ctq.pY()),ExpectedEconomyPolicy:current.Policy));
        // A null result counts as a failure, so its null outcome is passed to `ResultText`.
        Announce(result?.Success == true ? ada.ctq.aau()+chest.Id.ToString() : CouncilViewModel.ResultText(result?.Outcome));
    }
    internal async Task EnterChestCouncilAsync(CouncilRocketChest chest)
    {
        if(_model.CanAct)
        {
            var result=await _model.PerformAsync(new(Guid.NewGuid(),CouncilAction.Enter,chest.CouncilId));
            // Navigation happens only after a successful enter, and it passes along the `Voice`
            // that was returned. When `CanAct` is false or the enter fails, the method does
            // nothing.
            if(result?.Success==true)
            {
                _leaving = true;
                await LabShell.OpenCouncilAsync(chest.CouncilId,result.Voice);
            }
        }
    }
    internal async Task JoinFruitAsync()
    {
        var current=_model.Snapshot?.Activities?.Fruit;
        // Nothing is sent when there is no current fruit activity. Otherwise its `Id` identifies
        // the activity to join.
        if(current!=null)await ApplyActivityEditAsync(new(ada.ctq.dM(),ada.ctq.rl(),current.Id),null);
    }
    internal Task LeaveFruitAsync()=>ConfirmFruitActionAsync(ada.ctq.dR(),global::Alsatix.Localization.L.LoungeFruitPanel_LeaveTitle,global::Alsatix.Localization.L.LoungeFruitPanel_LeaveConfirm,global::Alsatix.Localization.L.LoungeFruitPanel_Leave);
    internal Task StartFruitAsync()=>ConfirmFruitActionAsync(ada.ctq.dq(),global::Alsatix.Localization.L.LoungeFruitPanel_StartTitle,global::Alsatix.Localization.L.LoungeFruitPanel_StartConfirm,global::Alsatix.Localization.L.LoungeFruitPanel_Begin);
    internal Task CreateFruitAsync()=>ApplyActivityEditAsync(new(ada.ctq.dM(),ada.ctq.BQ()),null);
    internal Task CancelFruitAsync()=>ConfirmFruitActionAsync(ada.ctq.gR(),global::Alsatix.Localization.L.LoungeFruitPanel_CancelTitle,global::Alsatix.Localization.L.LoungeFruitPanel_CancelConfirm,global::Alsatix.Localization.L.LoungeFruitPanel_Cancel);
    /// <summary>
    /// The rule sections are joined in a fixed order, and no separator is added between them here.
    /// </summary>
    internal Task ShowFruitRulesAsync()=>DisplayAlertAsync(global::Alsatix.Localization.L.LoungeFruitPanel_RyvoRules,
        global::Alsatix.Localization.L.LoungeFruitPanel_RulesJoin+
        global::Alsatix.Localization.L.LoungeFruitPanel_RulesTurns+
        global::Alsatix.Localization.L.LoungeFruitPanel_RulesElimination+
        global::Alsatix.Localization.L.LoungeFruitPanel_RulesTime+
        global::Alsatix.Localization.L.LoungeFruitPanel_RulesHost+
        global::Alsatix.Localization.L.LoungeFruitPanel_RulesInput,
        global::Alsatix.Localization.L.LoungeFruitPanel_Understood);
}
