using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    async Task MemberOptions(Alsatix.Contracts.CouncilMember a, Alsatix.AccessibilityLab.Controls.LoungeOptionsKind kind, Func<bool, Task> close)
    {
        if (kind == Alsatix.AccessibilityLab.Controls.LoungeOptionsKind.Requests)
        {
            await MemberRequest(a);
            return;
        }
        if (kind == Alsatix.AccessibilityLab.Controls.LoungeOptionsKind.People)
        {
            var b = await DisplayAlertAsync(Alsatix.Localization.L.LoungePeople_Unban, Alsatix.Localization.L.LoungePeople_UnbanConfirmation(a.Name), Alsatix.Localization.L.LoungePeople_Unban, Alsatix.Localization.L.Common_Back);
            if (!b) return;
            var c = await PerformAsync(Alsatix.Contracts.CouncilAction.UnbanLoungeMember, a.PlayerId, null, null, null, null, 1, null);
            if (c is not null && c.Success) await close(true);
            return;
        }
        var d = new Microsoft.Maui.Controls.VerticalStackLayout { Spacing = 12 };
        d.Add(Alsatix.AccessibilityLab.Controls.CouncilVisual.Action(Alsatix.Localization.L.LoungeAction_Profile, Alsatix.Localization.L.CouncilUi_ProfileHint, async () => { CloseOptions(true); await Navigation.PushAsync(new PublicPlayerPage(a.PlayerId, a.Name)); }, false, false));
        var e = _model.Snapshot;
        if (e is not null && Has(e, Alsatix.Contracts.CouncilPermission.ManageLounge) && a.PlayerId != e.ViewerId && a.PlayerId != e.Room.OwnerId && BelowGovernors(e, a)) d.Add(Alsatix.AccessibilityLab.Controls.CouncilVisual.Action(Alsatix.Localization.L.LoungePeople_RemoveMembership, Alsatix.Localization.L.CouncilUi_RemoveMembershipHint, async () => { var f = await DisplayAlertAsync(Alsatix.Localization.L.LoungePeople_RemoveMembership, Alsatix.Localization.L.LoungePeople_RemoveConfirmation(a.Name), Alsatix.Localization.L.LoungePeople_Remove, Alsatix.Localization.L.Common_Back); if (!f) return; var g = await PerformAsync(Alsatix.Contracts.CouncilAction.RemoveLoungeMember, a.PlayerId, null, null, null, null, 1, null); if (g is not null && g.Success) CloseOptions(true); }, false, false));
        OptionsTitle(a.Name, d, null, null, null);
    }

    bool NewMember(Alsatix.Contracts.CouncilSnapshot a, Dictionary<Guid, string> before, Alsatix.Contracts.CouncilMember c) => c.PlayerId != a.ViewerId && !before.ContainsKey(c.PlayerId) && !_blockedPeers.Contains(c.PlayerId);

    bool NewPresence(Alsatix.Contracts.CouncilSnapshot a, KeyValuePair<Guid, string> d) => d.Key != a.ViewerId && !_presenceBefore.ContainsKey(d.Key) && !_blockedPeers.Contains(d.Key);
}
