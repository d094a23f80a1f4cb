/*
 * Forwards council permission checks to CouncilRights, sizes and places the seat grid, refreshes
 * seat speaking flags from voice state, and builds the council action buttons and cooperation
 * panel. ArrangeSeats places every visible seat and attaches its actions, while
 * UpdateSpeakingSeats only refreshes speaking flags from the current snapshot. AddCooperation
 * builds its views once and registers an update callback that later progress snapshots drive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    static bool May(CouncilSnapshot snapshot, CouncilPermission permission)
        => CouncilRights.May(snapshot, permission);

    static bool IsDeputy(CouncilSnapshot snapshot)
        => CouncilRights.IsDeputy(snapshot);

    static bool CanManage(CouncilSnapshot snapshot, CouncilMember member)
        => CouncilRights.CanManage(snapshot, member);

    static bool CanSitDirectly(CouncilSnapshot snapshot)
        => CouncilRights.CanSitDirectly(snapshot);

    void SizeSeatColumns()
    {
        // Width is not positive until the page has been measured, so sizing waits for a real
        // width.
        if (Width <= 0) return;
        // The width is capped at 800 and 52 is removed before splitting into five columns, then
        // clamped: 800 gives 149.6, clamped to 72, and 300 gives 49.6, raised to 56.
        var width = Math.Clamp((Math.Min(Width, 800) - 20 - 32) / 5, 56, 72);
        foreach (var column in _seatGrid.ColumnDefinitions)
        {
            // Columns already within half a unit of the target keep their width, so no new
            // GridLength is assigned and no relayout is triggered for a negligible change.
            if (Math.Abs(column.Width.Value - width) > 0.5)
                column.Width = new GridLength(width);
        }
    }

    void UpdateSpeakingSeats()
    {
        var snapshot = _model.Snapshot;
        if (snapshot is null) return;
        // Bounded by both the seat views and the snapshot's seat count, so neither array is read
        // past its end.
        for (var i = 0; i < _seats.Length && i < snapshot.LockedSeats.Length; i++)
        {
            var member = snapshot.Members.FirstOrDefault(item => item.Seat == i);
            // With no voice object the comparison is null, which `== true` treats as not speaking.
            _seats[i].SetSpeaking(member is not null && _voice?.Speaking.Contains(member.PlayerId) == true);
        }
    }

    void ArrangeSeats(CouncilSnapshot snapshot)
    {
        // In the two broadcast modes seat 0 sits alone in the top row's middle column, and the
        // remaining seats shift back one place and start from row 1.
        var governance = snapshot.Governance?.Mode is CouncilModes.Broadcast5 or CouncilModes.Broadcast11;
        for (var i = 0; i < _seats.Length; i++)
        {
            var seat = _seats[i];
            seat.IsVisible = i < snapshot.LockedSeats.Length;
            if (!seat.IsVisible) continue;
            // For example, seat 6 in a broadcast mode goes to column 0, row 2, and otherwise to
            // column 1, row 1.
            var column = governance ? i - 1 : i;
            _seatGrid.SetColumn(seat, governance && i == 0 ? 2 : column % 5);
            _seatGrid.SetRow(seat, governance && i == 0 ? 0 : column / 5 + (governance ? 1 : 0));
            var human = snapshot.Members.FirstOrDefault(member => member.Seat == i);
            seat.SetSeat(i, human, snapshot.LockedSeats[i],
                human is not null && _voice?.Speaking.Contains(human.PlayerId) == true);
            // Empty seats get a 1-based seat label and seat actions, while occupied seats get the
            // member's name and a member menu anchored on the seat's focus target.
            seat.Actions(human?.Name ?? L.LoungeRoom_Seat(i + 1),
                human is null ? SeatActions(snapshot, i) : MenuActions(snapshot, human, seat.FocusTarget),
                human?.PlayerId);
        }
    }

    void AddCouncilActions(VerticalStackLayout target, CouncilSnapshot s)
    {
        // Only the owner gets the fee and delete buttons; the invitation button is added for
        // everyone.
        if (s.IsOwner)
            target.Add(CouncilVisual.Button(L.LoungeCommunity_MembershipFee, L.LoungeCommunity_MembershipFeeHint, ShowMembershipFee));
        if (s.IsOwner)
            target.Add(CouncilVisual.Button(L.LoungeLifecycle_Delete, L.LoungeLifecycle_DeleteHint, DeleteRoomAsync));
        target.Add(CouncilVisual.Button(L.LoungeInvitation_Title, L.LoungeInvitation_Create, () => ShowInvitation(s)));
        if (May(s, CouncilPermission.Members))
        {
            target.Add(CouncilVisual.Button(L.LoungeCommunity_Members, string.Empty, () => ShowMembersSheet(s)));
            target.Add(CouncilVisual.Button(L.LoungeCommunity_Recall, string.Empty, new CommunityActions { page = this }.RecallInvitationAsync));
        }
        if (May(s, CouncilPermission.ClearChat))
            target.Add(CouncilVisual.Button(L.LoungeCommunity_ClearChat, string.Empty, new CommunityActions { page = this }.ClearArchiveAsync));
        // Audit depends on the snapshot's own CanManage flag rather than a May permission check.
        if (s.CanManage)
            target.Add(CouncilVisual.Button(L.LoungeCommunity_Audit, string.Empty, () => ShowAuditSheet(s)));
    }

    static void AddCooperation(VerticalStackLayout target, List<Action<CouncilProgressSnapshot>> onProgress)
    {
        var panel = new VerticalStackLayout { Spacing = 10 };
        panel.Add(GameStyle.SectionTitle(L.LoungeCooperation_Title, 22));
        var summary = GameStyle.Label(string.Empty);
        panel.Add(summary);
        panel.Add(GameStyle.Label(L.LoungeCooperation_Rules, 14, GameStyle.Muted));
        // Goals are keyed by tier text; the second delegate builds a card for a new goal, and the
        // third re-renders an existing card.
        var goals = new GrowthList<CouncilCooperativeGoal>(static goal => goal.Tier.ToString(),
            static goal =>
            {
                var card = new CooperativeGoalCard();
                card.Render(goal);
                return card;
            },
            static (view, goal) => ((CooperativeGoalCard)view).Render(goal));
        panel.Add(goals);
        var trophies = GameStyle.Label(string.Empty, 15);
        panel.Add(GameStyle.SectionTitle(L.LoungeCooperation_History, 22));
        panel.Add(trophies);
        target.Add(GameStyle.Surface(panel, null, 14));
        // The summary and trophy labels stay empty until the caller invokes this callback with a
        // progress snapshot.
        onProgress.Add(new CooperationPanel { panel = panel, summary = summary, goals = goals, trophies = trophies }.Update);
    }
}
