/*
 * Holds the small scope objects that CouncilRoomPage's menus, sheets and dice panel bind their
 * handlers to. Each scope captures the page plus the values one handler needs, such as a seat, a
 * member, a snapshot or a sheet generation. It then forwards the user's tap to page methods like
 * PerformAsync, ApplySeatActionAsync, ShowMember or CloseSheet. Some scopes create a fresh nested
 * scope per item, such as UnbanScope per banned member and FreeSeatScope per seat check, so each
 * button or predicate keeps its own value. The sheet scopes compare their captured generation with
 * page._sheetGeneration, so a late focus callback does nothing once another sheet has been built.
 */
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Matches gifts and recipients against the captured key.
    /// </summary>
    private sealed class GiftComboScope
    {
        public GiftComboKey key;

        public CouncilRoomPage page;

        internal bool MatchesGift(CouncilGift gift)
        {
            return gift.Id == key.GiftId;
        }

        internal bool MatchesRecipient(CouncilMember member)
        {
            return member.PlayerId == key.Recipient;
        }

        internal void RefreshWallet()
        {
            // When no wallet refresh callback is registered on the page, the null-conditional call
            // makes this a no-op.
            page._giftWalletRefresh?.Invoke();
        }
    }
    private sealed class ViewerScope
    {
        public CouncilSnapshot room;

        internal bool IsViewer(CouncilMember member)
        {
            return member.PlayerId == room.ViewerId;
        }
    }
    private sealed class SeatScope
    {
        public int seat;

        internal bool IsInSeat(CouncilMember member)
        {
            return member.Seat == seat;
        }
    }
    /// <summary>
    /// RunAction and RunMenuAction both forward to ApplySeatActionAsync with the captured seat, so
    /// either binding gives the same result.
    /// </summary>
    private sealed class SeatMenuScope
    {
        public int seat;

        public CouncilRoomPage page;

        internal bool IsInSeat(CouncilMember member)
        {
            return member.Seat == seat;
        }

        internal Task RunAction(PersonActionItem item)
        {
            return page.ApplySeatActionAsync(seat, item);
        }

        internal Task RunMenuAction(PersonActionItem item)
        {
            return page.ApplySeatActionAsync(seat, item);
        }
    }
    private sealed class ClearSeatsScope
    {
        public CouncilSnapshot s;

        public CouncilRoomPage page;

        public int clearable;

        /// <summary>
        /// A member is clearable only if seated, neither the viewer nor the room owner, and
        /// CanManage allows it; an unseated member is never counted.
        /// </summary>
        internal bool CanClear(CouncilMember member)
        {
            if (member.Seat.HasValue && member.PlayerId != s.ViewerId && member.PlayerId != s.Room.OwnerId)
            {
                return CouncilRoomPage.CanManage(s, member);
            }
            return false;
        }
        /// <summary>
        /// The confirmation names how many seats will be cleared and who stays: KeepOwner when the
        /// viewer owns the room, KeepDeputies for a deputy, KeepModerators otherwise.
        /// </summary>
        internal async Task ConfirmClearAsync()
        {
            // The request is sent only after the user confirms, and the sheet closes with an
            // announcement only for a non-null result whose Success is true; a cancel or failed
            // result leaves the sheet open.
            if (await page.DisplayAlertAsync(L.LoungeRoom_ClearSeats, L.LoungeRoom_ClearConfirmation(clearable, s.IsOwner ? L.LoungeRoom_KeepOwner : (CouncilRoomPage.IsDeputy(s) ? L.LoungeRoom_KeepDeputies : L.LoungeRoom_KeepModerators)), L.LoungeRoom_ClearAll, L.Common_Cancel) && (await page.PerformAsync(CouncilAction.ClearSeats)) is { Success: true })
            {
                page.CloseSheet(true);
                SemanticScreenReader.Default.Announce(L.LoungeRoom_SeatsCleared);
            }
        }
        internal Task ShowHelp()
        {
            return LabShell.NavigateToSectionAsync(ada.ctq.IE());
        }
    }
    private sealed class ClearSeatMemberScope
    {
        public CouncilMember m;

        public ClearSeatsScope clearScope;

        /// <summary>
        /// Reaches the page through the parent clear scope rather than holding its own page
        /// reference.
        /// </summary>
        internal Task Open()
        {
            return clearScope.page.ShowMember(m);
        }
    }
    private sealed class MemberMenuScope
    {
        public CouncilRoomPage page;

        public CouncilMember member;

        internal Task RunAction(PersonActionItem item)
        {
            return page.RunMemberActionAsync(member, item, null);
        }
    }
    private sealed class LockRoomScope
    {
        public string code;

        public CouncilRoomPage page;

        internal async Task LockAsync()
        {
            // The result is not checked, so the sheet closes even if the lock request fails.
            await page.PerformAsync(CouncilAction.Configure, null, null, null, null, code);
            page.CloseSheet(true);
        }
    }
    private sealed class RoomMenuScope
    {
        public CouncilSnapshot s;

        public CouncilRoomPage page;

        internal async Task CopyIdAsync()
        {
            // Copies the room number as its plain ToString text.
            await Clipboard.Default.SetTextAsync(s.Room.Number.ToString());
            SemanticScreenReader.Default.Announce(L.LoungeRoom_IdCopied);
        }

        internal Task ChooseSeat()
        {
            // Passes false, unlike the other handlers here, which close with true.
            page.CloseSheet(false);
            // Picks the lowest free index or -1; e.g. with four seats, seat 0 locked and seat 1
            // taken, num is 2 and seat 2 gets focus. page._seats is indexed by the same seat
            // numbers as LockedSeats.
            int num = Enumerable.Range(0, s.LockedSeats.Length).FirstOrDefault(IsFreeSeat, -1);
            if (num >= 0)
            {
                ModalAccessibilityScope.Focus(page._seats[num].FocusTarget);
            }
            SemanticScreenReader.Default.Announce((num >= 0) ? L.LoungeRoom_ChooseSeat : L.LoungeRoom_NoSeat);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A seat is free when it is not locked and no member sits in it.
        /// </summary>
        internal bool IsFreeSeat(int seat)
        {
            FreeSeatScope freeSeat = new FreeSeatScope();
            freeSeat.i = seat;
            if (!s.LockedSeats[freeSeat.i])
            {
                // A member with no seat passes IsNotInSeat, because a null Seat never equals i.
                return Enumerable.All(s.Members, freeSeat.IsNotInSeat);
            }
            return false;
        }
        internal async Task OpenStoreAsync()
        {
            page.CloseSheet(true);
            await page.Navigation.PushAsync(new StorePage());
        }
        internal async Task EditRoomAsync()
        {
            page.CloseSheet(true);
            await page.Navigation.PushAsync(new CouncilEditorPage(page._model, s));
        }

        internal Task OpenPrimaryRoute()
        {
            return LabShell.NavigateToSectionAsync(ada.ctq.Ry());
        }

        internal Task OpenSecondaryRoute()
        {
            return LabShell.NavigateToSectionAsync(ada.ctq.tg());
        }
        internal Task ShowBanned()
        {
            VerticalStackLayout content = new VerticalStackLayout();
            content.Spacing = 8;
            // With no bans only this label is shown; the loop below then adds nothing.
            if (s.Banned.Length == 0)
            {
                content.Add(GameStyle.Label(L.LoungeRoom_NoBans, 17.0));
            }
            CouncilMember[] banned = s.Banned;
            for (int k = 0; k < banned.Length; k++)
            {
                // A new scope per iteration gives each button its own member; the button's second
                // argument joins ada.ctq.tH() with the player id, so each one differs.
                UnbanScope unban = new UnbanScope();
                unban.scope = this;
                unban.m = banned[k];
                content.Add(CouncilVisual.Button(L.LoungeRoom_Unban(unban.m.Name), ada.ctq.tH() + unban.m.PlayerId, unban.UnbanAsync));
            }
            page.Sheet(L.LoungeRoom_Banned, content);
            return Task.CompletedTask;
        }
    }
    private sealed class FreeSeatScope
    {
        public int i;

        internal bool IsNotInSeat(CouncilMember member)
        {
            return member.Seat != i;
        }
    }
    private sealed class UnbanScope
    {
        public CouncilMember m;
        public CouncilRoomPage.RoomMenuScope scope;

        internal async Task UnbanAsync()
        {
            // The sheet closes whatever the unban result.
            await scope.page.PerformAsync(CouncilAction.Unban, m.PlayerId);
            scope.page.CloseSheet(true);
        }
    }
    private sealed class SheetScope
    {
        public CouncilRoomPage page;

        /// <summary>
        /// The value of page._sheetGeneration captured when this sheet was built.
        /// </summary>
        public int generation;

        public Button close;

        internal Task Close()
        {
            page.CloseSheet(true);
            return Task.CompletedTask;
        }

        internal void OnTapped(object sender, EventArgs e)
        {
            page.CloseSheet(true);
        }

        internal void OnSwiped(object sender, EventArgs e)
        {
            page.CloseSheet(true);
        }

        internal void FocusClose()
        {
            // Acts only while a sheet is open and no newer sheet has replaced this one; the sheet
            // is sized before focus moves to its close button.
            if (page._sheet != null && generation == page._sheetGeneration)
            {
                page.SizeActivitySheet();
                ModalAccessibilityScope.Focus(close);
            }
        }
    }
    private sealed class SheetFocusScope
    {
        public CouncilRoomPage page;

        public int generation;

        public View target;

        internal void FocusTarget()
        {
            // The opposite guard to FocusClose: focus returns to the target only when the page is
            // visible, no sheet is open, and no sheet was opened after this scope was made.
            if (page._visible && page._sheet == null && generation == page._sheetGeneration)
            {
                ModalAccessibilityScope.Focus(target);
            }
        }
    }
    private sealed partial class DicePanelScope
    {
        public GraphicsView faces;

        public CouncilRoomPage page;

        public Label status;

        public Label last;

        public Label player;

        public Image bombIcon;

        public SalonDice table;

        public (Guid, int)? shownRoll;

        public Label help;

        public Button[] buttons;

        public string[] labels;

        public Button start;

        public Button stop;

        public string layoutKey;

        public int generation;

        internal void OnTableArtLoaded()
        {
            // Unsubscribes before redrawing, so each subscription triggers one redraw only.
            TableArt.Loaded -= OnTableArtLoaded;
            faces.Invalidate();
        }

        internal Task StartRoundAsync()
        {
            // Sends a fixed activity edit: the two ada.ctq values, then 180, false and 0, with
            // every other field null and no second argument.
            return page.ApplyActivityEditAsync(new CouncilActivityEdit(ada.ctq.dN(), ada.ctq.BQ(), null, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }

        internal Task CloseActivity()
        {
            page.CloseSheet(true);
            return Task.CompletedTask;
        }

        internal Task ShowRules()
        {
            // The three rule texts are joined directly, with no separator added here.
            return page.DisplayAlertAsync(L.LoungeDicePanel_RyvoRules, L.LoungeDicePanel_RulesVariants + L.LoungeDicePanel_RulesCost + L.LoungeDicePanel_RulesResult, L.LoungeDicePanel_Understood);
        }
    }
}
