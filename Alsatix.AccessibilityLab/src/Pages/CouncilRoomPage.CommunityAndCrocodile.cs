/*
 * Nested helpers of the council room page that handle community actions, the cooperation panel and
 * the crocodile activity. The removal, recall and clear-archive actions each ask for confirmation
 * first; only when the user agrees do they call the page's PerformAsync and then close the sheet.
 * The cooperation panel hides itself when a progress snapshot has no cooperation data, and
 * otherwise fills its summary, goal list and trophy text. The crocodile panel sends join and
 * create edits straight through ApplyActivityEditAsync, and passes leave, begin and cancel through
 * the page's crocodile confirmation helper. All of these helpers reach the page through a stored
 * page field, which must be set before their methods run.
 */
using System.Net.Http.Json;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Localization;
using Alsatix.RaceGames;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Pairs one member with the community actions object whose page carries out the removal;
    /// RemoveAsync dereferences both fields without checks, so they must be set first.
    /// </summary>
    private sealed class MemberRemovalScope
    {
        internal async Task RemoveAsync()
        {
            bool confirmed = await owner.page.DisplayAlertAsync(
                L.LoungeCommunity_RemoveMember,
                L.LoungeCommunity_RemoveConfirmation,
                L.LoungePeople_Remove, L.Common_Back);
            // Dismissing the alert returns before any request is made, so the sheet stays open.
            if (!confirmed)
            {
                return;
            }
            await owner.page.PerformAsync(CouncilAction.RemoveMember, member.PlayerId, null, null, null, null, 1, null);
            // The sheet is closed only after the awaited removal task has completed.
            owner.page.CloseSheet(true);
        }

        public CouncilMember member;

        public CouncilRoomPage.CommunityActions owner;
    }

    private sealed class CooperationPanel
    {
        internal void Update(CouncilProgressSnapshot snapshot)
        {
            // Visibility is set before the null check, so a snapshot that no longer carries
            // cooperation hides the panel instead of leaving stale text on screen.
            panel.IsVisible = snapshot.Cooperation != null;
            CouncilCooperation cooperation = snapshot.Cooperation;
            if (cooperation == null)
            {
                return;
            }
            // The member cap comes from the shared rules constant, not from the snapshot, so every
            // update shows the same limit.
            summary.Text = L.LoungeCooperation_Summary(
                cooperation.Points, cooperation.Contributors,
                cooperation.Contribution, CouncilCooperationRules.MemberCap);
            goals.Sync(cooperation.Goals);
            // With zero trophies only the first-trophy text is shown. Otherwise the count heading
            // is followed directly, with no separator, by one entry per trophy joined with
            // newlines; for example, two trophies give the heading, then entry one, a newline and
            // entry two.
            trophies.Text = cooperation.TrophyCount == 0L
                ? L.LoungeCooperation_First
                : L.LoungeCooperation_Trophies(
                      cooperation.TrophyCount) + string.Join(Environment.NewLine,
                  cooperation.Trophies.Select((CouncilTrophy trophy) =>
                      L.LoungeCooperation_TrophyEntry(trophy.Week, trophy.Name)));
        }

        public VerticalStackLayout panel;

        public Label summary;

        public GrowthList<CouncilCooperativeGoal> goals;

        public Label trophies;
    }

    private sealed partial class CommunityActions
    {
        public CouncilRoomPage page;

        internal async Task RecallInvitationAsync()
        {
            // Uses the same confirm-then-perform pattern as member removal, but sends no player
            // id, so the request is not tied to one member.
            bool confirmed = await page.DisplayAlertAsync(
                L.LoungeCommunity_RecallTitle,
                L.LoungeCommunity_RecallConfirmation,
                L.LoungeCommunity_Recall, L.Common_Back);
            if (!confirmed)
            {
                return;
            }
            await page.PerformAsync(CouncilAction.RecallMembers, null, null, null, null, null, 1, null);
            page.CloseSheet(true);
        }

        internal async Task ClearArchiveAsync()
        {
            // Declining leaves the archive untouched and the sheet open; confirming sends
            // ClearChat and then closes the sheet.
            bool confirmed = await page.DisplayAlertAsync(
                L.LoungeCommunity_ClearTitle,
                L.LoungeCommunity_ClearConfirmation,
                L.LoungeCommunity_Clear, L.Common_Back);
            if (!confirmed)
            {
                return;
            }
            await page.PerformAsync(CouncilAction.ClearChat, null, null, null, null, null, 1, null);
            page.CloseSheet(true);
        }
    }

    private sealed partial class CrocodilePanel
    {
        internal Task JoinAsync()
        {
            // The null-conditional chain means that a missing snapshot, missing activities or no
            // crocodile all end in an already-completed task, with no edit sent.
            CouncilCrocodile crocodile = this.page._model.Snapshot?.Activities?.Crocodile;
            if (crocodile == null)
            {
                return Task.CompletedTask;
            }
            // Join targets the current crocodile's id, while CreateAsync passes null here because
            // no game exists yet.
            return this.page.ApplyActivityEditAsync(new CouncilActivityEdit(
                CouncilActivityCatalog.Crocodile,
                CouncilActivityActions.Join,
                crocodile.Id,
                null, null, null, null, 180, false, 0, null, null,
                null, null, null, null));
        }

        internal Task LeaveAsync()
        {
            // Leave, begin and cancel go through the page's confirmation helper; join and create
            // skip confirmation.
            return this.page.ConfirmCrocodileActionAsync(CouncilActivityActions.Leave,
                L.LoungeCrocodilePanel_LeaveTitle,
                L.LoungeCrocodilePanel_LeaveConfirm,
                L.LoungeCrocodilePanel_Leave);
        }

        internal Task BeginAsync()
        {
            return this.page.ConfirmCrocodileActionAsync(CouncilActivityActions.Begin,
                L.LoungeCrocodilePanel_BeginTitle,
                L.LoungeCrocodilePanel_BeginConfirm,
                L.LoungeCrocodilePanel_Begin);
        }

        internal Task CreateAsync()
        {
            // The flag is set before the create edit is issued, so it is already true while that
            // edit is applied.
            this.autoJoin = true;
            return this.page.ApplyActivityEditAsync(new CouncilActivityEdit(
                CouncilActivityCatalog.Crocodile,
                CouncilActivityActions.Create,
                null, null, null, null, null, 180, false, 0, null, null,
                null, null, null, null));
        }

        internal Task CancelAsync()
        {
            return this.page.ConfirmCrocodileActionAsync(CouncilActivityActions.Cancel,
                L.LoungeCrocodilePanel_CancelTitle,
                L.LoungeCrocodilePanel_CancelConfirm,
                L.LoungeCrocodilePanel_Cancel);
        }

        internal Task ShowRulesAsync()
        {
            // The five rule texts are concatenated in this order with nothing added between them,
            // and the alert offers a single acknowledge button.
            return this.page.DisplayAlertAsync(
                L.LoungeCrocodilePanel_RyvoRules,
                L.LoungeCrocodilePanel_RulesJoin + L.LoungeCrocodilePanel_RulesTeeth +
                L.LoungeCrocodilePanel_RulesTime + L.LoungeCrocodilePanel_RulesLeave +
                L.LoungeCrocodilePanel_RulesInput,
                L.LoungeCrocodilePanel_Understood);
        }

        public CouncilRoomPage page;

        public bool autoJoin;

        public Label status;

        public Label timer;

        public Border jaw;

        public Border result;

        public Label resultText;

        public Label last;

        public Label total;

        public Label remaining;

        public string[] toothArt;

        public Image[] teeth;

        public Label[] marks;

        public Button[] cells;

        /// <summary>
        /// Null until a move is stored here; it then holds that move's id together with its
        /// sequence number.
        /// </summary>
        public (Guid MoveId, int Sequence)? shownMove;

        public Label[] rows;

        public Button join;

        public Button leave;

        public Button begin;

        public Button start;

        public Button stop;

        public string layoutKey;

        public long generation;

        public Action update;
    }
}
