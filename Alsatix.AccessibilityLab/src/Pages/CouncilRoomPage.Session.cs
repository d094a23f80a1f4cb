/*
 * Small helper objects that the council room page builds for its sheets and rows; each keeps a
 * back-reference to the page, or to a list the page owns, and exposes handlers that read and
 * change the page's model. The audio scope stores the noise toggle and forwards it to any voice
 * connection. Speech choices store the selected mode and redraw their buttons. The fee form
 * validates its text before sending a command. The people list pages members in from the model and
 * drops responses meant for a stale sheet, and each entry confirms an action, sends a command and,
 * on success, reloads the list from its start.
 */
using System.Globalization;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages
{
public sealed partial class CouncilRoomPage : ContentPage
{
    private sealed partial class AudioSettingsScope
    {
        internal async void OnNoiseToggled(object? sender, ToggledEventArgs e)
        {
            // The preference is written before the voice connection is checked, so the choice is
            // kept even when nothing is listening yet.
            Preferences.Default.Set(ada.ctq.Gg(), e.Value);
            if (page._voice != null)
                await page._voice.SetNoiseSuppressionAsync(e.Value);
        }

        internal async Task DiagnoseAsync()
        {
            // This placeholder shows while the diagnosis is awaited; it is then replaced by the
            // result, or by the listen-first message when there is no voice connection.
            diagnostics.Text = L.LoungeMedia_ReadingConnection;
            diagnostics.Text = page._voice == null ? L.LoungeMedia_ListenFirst : await page._voice.DiagnoseAsync();
            SemanticScreenReader.Default.Announce(diagnostics.Text);
            page.SizeActivitySheet();
        }

        internal async Task ReconnectAsync()
        {
            // The room is always left first; listening starts again only if the model still
            // reports the viewer as present.
            await page.LeaveRoomCoreAsync();
            if (page._model.Present)
                await page.RetryListenAsync();
        }
    }

    private sealed class BrowsePeopleChoice
    {
        public string kind;
        public CouncilRoomPage page;

        internal Task BrowseAsync() => page.BrowsePeopleAsync(kind);
    }

    private sealed class SpeechChoices
    {
        public List<(CouncilSpeech Speech, Button Button)> choices;
        public CouncilRoomPage page;

        internal void Refresh()
        {
            foreach (var (choice, button) in choices)
            {
                // Each button is compared with the model's current value, so after a change only
                // matching buttons stay accented and described as selected.
                var selected = choice == page._model.Speech;
                CouncilVisual.Accent(button, selected);
                SemanticProperties.SetDescription(button, selected ? L.Growth_Controls_Selected(CouncilRoomPage.SpeechLabel(choice)) : CouncilRoomPage.SpeechLabel(choice));
            }
        }
    }

    private sealed class SpeechChoice
    {
        public CouncilSpeech choice;
        public CouncilRoomPage.SpeechChoices owner;

        internal Task ChooseAsync()
        {
            // The model is updated before Refresh so the redraw sees the new choice; a failed
            // preference write is swallowed and the in-memory choice still applies.
            owner.page._model.Speech = choice;
            try { Preferences.Default.Set(ada.ctq.Gi(), (int)choice); } catch { }
            owner.Refresh();
            SemanticScreenReader.Default.Announce(L.LoungeSpeech_Chosen(CouncilRoomPage.SpeechLabel(choice)));
            return Task.CompletedTask;
        }
    }

    private sealed class MembershipFeeForm
    {
        public Entry fee;
        public Label status;
        public CouncilRoomPage page;
        public CouncilSnapshot s;

        internal async Task SaveAsync()
        {
            int amount;
            // Arabic-Indic digits U+0660 to U+0669 are mapped to ASCII first, so "١٢" parses as
            // 12; NumberStyles.None rejects signs, separators and inner spaces, so "-5" and
            // "1,000" fail, as does a value that overflows int. Accepted amounts run from 0 to
            // MaximumMembershipFee inclusive.
            if (
                !int.TryParse(
                    string.Concat(
                        (fee.Text ?? ada.ctq.an()).Trim().Select(c => c is >= '\u0660' and <= '\u0669' ? (char)('0' + c - '\u0660') : c)
                    ),
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out amount
                )
                || amount < 0
                || amount > CouncilCatalog.MaximumMembershipFee
            )
            {
                status.Text = L.LoungeMembership_InvalidFee;
                SemanticScreenReader.Default.Announce(status.Text);
                return;
            }
            // Nothing happens if the viewer differs from the snapshot the form was built with, or
            // if the model cannot act now.
            if (page._model.Snapshot?.ViewerId != s.ViewerId || !page._model.CanAct)
                return;
            // The command carries the fee from the form's snapshot next to the new amount; the
            // three flags are passed as given.
            var result = await page._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.SetMembershipFee, page._id, MembershipFee: amount, ExpectedMembershipFee: s.MembershipFee), false, false, true);
            if (result is { Success: true })
                page.CloseSheet(true);
            else
            {
                // On failure the model's status is shown, and for one specific outcome the model
                // is also refreshed.
                status.Text = page._model.Status;
                if (result?.Outcome == ada.ctq.UG())
                    await page._model.RefreshAsync();
            }
        }
    }

    private sealed class MessageTaps
    {
        public CouncilRoomPage page;
        public CouncilMessage message;

        internal void OnTapped(object? sender, EventArgs e)
        {
            // A message with fold state toggles its fold; otherwise a visible reply jumps to the
            // quoted message without awaiting.
            if (page._messageFolds.ContainsKey(message.Sequence))
                page.ToggleFold(message.Sequence);
            else if (page.VisibleReply(message) is { } quote)
                _ = page.JumpToMessageAsync(quote.Sequence);
        }

        internal void OnActionsTapped(object? sender, TappedEventArgs e) => _ = page.ShowMessageActionsAsync(message);
    }

    private sealed class PeopleList
    {
        public Func<Task> loadMore;
        public bool loading;
        public Button more;
        public SearchBar search;
        public Label status;
        public CouncilRoomPage room;
        public string kind;
        public Guid? next;
        public int generation;
        public VerticalStackLayout rows;
        public HashSet<Guid> loaded;

        internal Task LoadMoreAsync() => loadMore();

        internal async Task LoadAsync(bool reset)
        {
            // A load already in progress turns this call, a search included, into a no-op.
            if (loading)
                return;
            loading = true;
            more.IsEnabled = search.IsEnabled = false;
            status.Text = L.LoungePeople_Loading;
            try
            {
                // A reset passes a null cursor to read from the first page; otherwise the stored
                // cursor continues the list.
                var page = await room._model.ReadPeopleAsync(kind, search.Text, reset ? null : next);
                // The generation was captured when the list was built, so results that arrive
                // after the sheet is rebuilt or the page is hidden are discarded; the finally
                // block still re-enables the controls.
                if (generation != room._sheetGeneration || !room._visible)
                    return;
                // A null page means the read failed, so the more button is turned into a retry
                // button.
                if (page is null)
                {
                    status.Text = room._model.Status;
                    more.IsVisible = true;
                    more.Text = L.LoungePeople_Retry;
                    return;
                }
                if (reset)
                {
                    rows.Clear();
                    loaded.Clear();
                }
                foreach (var candidate in page.Members)
                {
                    var person = new PeopleListEntry { list = this, member = candidate };
                    // The loaded set removes duplicates by player id across pages, so a member
                    // returned twice gets one row and the count covers unique members only.
                    if (loaded.Add(person.member.PlayerId))
                    {
                        var name = person.member.Name;
                        // Seat indexes are shown one-based: index 0 reads as seat 1.
                        var suffix = person.member.RequestedSeatIndex is not int seatIndex ? ada.ctq.an() : L.LoungePeople_SeatRequested(seatIndex + 1);
                        var seat = CouncilVisual.Button(name + suffix, ada.ctq.aax() + person.member.PlayerId, new Func<Task>(person.RemoveAsync), false, false);
                        if (kind == ada.ctq.IE())
                            room.AddCouncilMemberAction(seat, person.member);
                        rows.Add(seat);
                    }
                }
                // A null cursor hides the more button because there is nothing left to load.
                next = page.Next;
                more.IsVisible = next != null;
                more.Text = L.LoungePeople_More;
                // For example, three unique members give the loaded-three text, and zero gives the
                // empty text.
                status.Text = loaded.Count == 0 ? L.LoungePeople_Empty : L.LoungePeople_Loaded(loaded.Count);
                room.SizeActivitySheet();
            }
            finally
            {
                loading = false;
                more.IsEnabled = search.IsEnabled = true;
            }
        }

        internal Task LoadNextAsync() => LoadAsync(false);

        internal async void OnSearch(object? sender, EventArgs e) => await LoadAsync(true);
    }

    private sealed partial class PeopleListEntry
    {
        public CouncilMember member;
        public CouncilRoomPage.PeopleList list;
        public Func<Task> gbr;
        public Func<Task> gbs;

        internal async Task RemoveAsync()
        {
            // Cancelling the confirmation leaves everything unchanged.
            var confirmed = await list.room.DisplayAlertAsync(string.Empty, L.LoungePeople_RemoveConfirmation(member.Name), ada.ctq.IO(), ada.ctq.Ty());
            if (!confirmed)
                return;
            var result = await list.room._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.RemoveMember, list.room._id, Target: member.PlayerId));
            if (result is { Success: true })
            {
                // The cursor is cleared and the list reloaded from the start because the member
                // set has changed.
                list.next = null;
                await list.LoadAsync(true);
            }
            else
            {
                list.status.Text = list.room._model.Status;
            }
        }

        internal async Task RemoveFromSeatAsync()
        {
            var confirmed = await list.room.DisplayAlertAsync(string.Empty, L.LoungePeople_KickConfirm, ada.ctq.HD() + ada.ctq.Nh(), ada.ctq.Ty());
            if (!confirmed)
                return;
            // Same confirm, command and reload pattern as removal, but only the seat is targeted.
            var result = await list.room._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.RemoveFromSeat, list.room._id, Target: member.PlayerId));
            if (result is { Success: true })
            {
                list.next = null;
                await list.LoadAsync(true);
            }
            else
            {
                list.status.Text = list.room._model.Status;
            }
        }

        internal async Task DenySeatAsync()
        {
            var confirmed = await list.room.DisplayAlertAsync(string.Empty, L.LoungePeople_RejectConfirm, ada.ctq.ILp(), ada.ctq.Ty());
            if (!confirmed)
                return;
            // Denying a seat request follows the same pattern; on failure the model's status is
            // shown in the list.
            var result = await list.room._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.DenySeat, list.room._id, Target: member.PlayerId));
            if (result is { Success: true })
            {
                list.next = null;
                await list.LoadAsync(true);
            }
            else
            {
                list.status.Text = list.room._model.Status;
            }
        }
    }
}
}
