/*
 * Builds versioned council lifecycle commands and runs a three-step delete confirmation. The user
 * must accept a warning that shows the diamond fee, type the council number exactly, and then
 * accept a final alert. Cancelling at any step, or entering a wrong number, returns false.
 */
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

internal static class CouncilLifecycleDialogs
{
    /// <summary>
    /// Each command gets a fresh id, the expected version and optional diamond balance, and a
    /// confirmation tied to the current policy version and the council number.
    /// </summary>
    internal static CouncilCommand Command(CouncilAction action,Guid council,long number,long version,long? diamonds=null)=>new(
        Guid.NewGuid(),action,council,ExpectedVersion:version,ExpectedDiamonds:diamonds,Lifecycle:new CouncilLifecycleConfirmation(CouncilLifecyclePolicy.Version,number));

    internal static async Task<bool> Confirm(Page page,string name,long number,long fee)
    {
        if(!await page.DisplayAlertAsync(L.LoungeLifecycle_Delete,L.LoungeLifecycle_DeleteConfirm(name,number,GrowthAmountText.Amount(GrowthCatalog.Diamonds,fee)),L.LoungeLifecycle_ContinueDelete,L.Common_Cancel))return false;
        var answer=await page.DisplayPromptAsync(L.LoungeLifecycle_ConfirmNumber,L.LoungeLifecycle_EnterNumber(number),L.LoungeLifecycle_Continue,L.Common_Cancel,maxLength:20,keyboard:Keyboard.Numeric);
        // Null means the prompt was cancelled.
        if(answer==null)return false;
        // Rewrites every Unicode decimal digit as its ASCII digit, so "٤٢" becomes "42". Other
        // characters are kept and then fail the parse below.
        var digits=string.Concat(answer.Trim().Select(c=>char.IsDigit(c)?((int)char.GetNumericValue(c)).ToString(CultureInfo.InvariantCulture):c.ToString()));
        // NumberStyles.None rejects signs, spaces and separators, so only the exact digits of the
        // council number pass.
        if(!long.TryParse(digits,NumberStyles.None,CultureInfo.InvariantCulture,out var entered)||entered!=number){await page.DisplayAlertAsync(L.LoungeLifecycle_NumberMismatch,L.LoungeLifecycle_NotDeleted,L.Common_Ok);return false;}
        return await page.DisplayAlertAsync(L.LoungeLifecycle_FinalConfirmation,L.LoungeLifecycle_DeleteFinal(name,number,GrowthAmountText.Amount(GrowthCatalog.Diamonds,fee)),L.LoungeLifecycle_ConfirmDelete,L.LoungeLifecycle_Keep);
    }
}
