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
    private sealed partial class bba
    {
        internal async void A(object? sender, ToggledEventArgs e)
        {
            Preferences.Default.Set(ada.ctq.Gg(), e.Value);
            if (gai._voice != null)
                await gai._voice.SetNoiseSuppressionAsync(e.Value);
        }

        internal async Task A()
        {
            diagnostics.Text = L.LoungeMedia_ReadingConnection;
            diagnostics.Text = gai._voice == null ? L.LoungeMedia_ListenFirst : await gai._voice.DiagnoseAsync();
            SemanticScreenReader.Default.Announce(diagnostics.Text);
            gai.SizeActivitySheet();
        }

        internal async Task a()
        {
            await gai.LeaveRoomCoreAsync();
            if (gai._model.Present)
                await gai.RetryListenAsync();
        }
    }

    private sealed class bbe
    {
        public string kind;
        public CouncilRoomPage gax;

        internal Task A() => gax.BrowsePeopleAsync(kind);
    }

    private sealed class bbf
    {
        public List<(CouncilSpeech Speech, Button Button)> choices;
        public CouncilRoomPage gay;

        internal void A()
        {
            foreach (var (choice, button) in choices)
            {
                var selected = choice == gay._model.Speech;
                CouncilVisual.Accent(button, selected);
                SemanticProperties.SetDescription(button, selected ? L.Growth_Controls_Selected(CouncilRoomPage.SpeechLabel(choice)) : CouncilRoomPage.SpeechLabel(choice));
            }
        }
    }

    private sealed class bbg
    {
        public CouncilSpeech choice;
        public CouncilRoomPage.bbf gaz;

        internal Task A()
        {
            gaz.gay._model.Speech = choice;
            try { Preferences.Default.Set(ada.ctq.Gi(), (int)choice); } catch { }
            gaz.A();
            SemanticScreenReader.Default.Announce(L.LoungeSpeech_Chosen(CouncilRoomPage.SpeechLabel(choice)));
            return Task.CompletedTask;
        }
    }

    private sealed class bbh
    {
        public Entry fee;
        public Label status;
        public CouncilRoomPage gba;
        public CouncilSnapshot s;

        internal async Task A()
        {
            int amount;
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
                || amount > 2000
            )
            {
                status.Text = L.LoungeMembership_InvalidFee;
                SemanticScreenReader.Default.Announce(status.Text);
                return;
            }
            if (gba._model.Snapshot?.ViewerId != s.ViewerId || !gba._model.CanAct)
                return;
            var result = await gba._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.SetMembershipFee, gba._id, MembershipFee: amount, ExpectedMembershipFee: s.MembershipFee), false, false, true);
            if (result is { Success: true })
                gba.CloseSheet(true);
            else
            {
                status.Text = gba._model.Status;
                if (result?.Outcome == ada.ctq.UG())
                    await gba._model.RefreshAsync();
            }
        }
    }

    private sealed class bbj
    {
        public CouncilRoomPage gbg;
        public CouncilMessage message;

        internal void A(object? sender, EventArgs e)
        {
            if (gbg._messageFolds.ContainsKey(message.Sequence))
                gbg.ToggleFold(message.Sequence);
            else if (gbg.VisibleReply(message) is { } quote)
                _ = gbg.JumpToMessageAsync(quote.Sequence);
        }

        internal void A(object? sender, TappedEventArgs e) => _ = gbg.ShowMessageActionsAsync(message);
    }

    private sealed class bbk
    {
        public Func<Task> loadMore;
        public bool loading;
        public Button more;
        public SearchBar search;
        public Label status;
        public CouncilRoomPage gbh;
        public string kind;
        public Guid? next;
        public int generation;
        public VerticalStackLayout rows;
        public HashSet<Guid> loaded;

        internal Task A() => loadMore();

        internal async Task A(bool reset)
        {
            if (loading)
                return;
            loading = true;
            more.IsEnabled = search.IsEnabled = false;
            status.Text = L.LoungePeople_Loading;
            try
            {
                var page = await gbh._model.ReadPeopleAsync(kind, search.Text, reset ? null : next);
                if (generation != gbh._sheetGeneration || !gbh._visible)
                    return;
                if (page is null)
                {
                    status.Text = gbh._model.Status;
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
                    var person = new bbn { gbq = this, member = candidate };
                    if (loaded.Add(person.member.PlayerId))
                    {
                        var name = person.member.Name;
                        var suffix = person.member.RequestedSeatIndex is not int seatIndex ? ada.ctq.an() : L.LoungePeople_SeatRequested(seatIndex + 1);
                        var seat = CouncilVisual.Button(name + suffix, ada.ctq.aax() + person.member.PlayerId, new Func<Task>(person.A), false, false);
                        if (kind == ada.ctq.IE())
                            gbh.AddCouncilMemberAction(seat, person.member);
                        rows.Add(seat);
                    }
                }
                next = page.Next;
                more.IsVisible = next != null;
                more.Text = L.LoungePeople_More;
                status.Text = loaded.Count == 0 ? L.LoungePeople_Empty : L.LoungePeople_Loaded(loaded.Count);
                gbh.SizeActivitySheet();
            }
            finally
            {
                loading = false;
                more.IsEnabled = search.IsEnabled = true;
            }
        }

        internal Task a() => A(false);

        internal async void A(object? sender, EventArgs e) => await A(true);
    }

    private sealed partial class bbn
    {
        public CouncilMember member;
        public CouncilRoomPage.bbk gbq;
        public Func<Task> gbr;
        public Func<Task> gbs;

        internal async Task A()
        {
            var confirmed = await gbq.gbh.DisplayAlertAsync(string.Empty, L.LoungePeople_RemoveConfirmation(member.Name), ada.ctq.IO(), ada.ctq.Ty());
            if (!confirmed)
                return;
            var result = await gbq.gbh._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.RemoveMember, gbq.gbh._id, Target: member.PlayerId));
            if (result is { Success: true })
            {
                gbq.next = null;
                await gbq.A(true);
            }
            else
            {
                gbq.status.Text = gbq.gbh._model.Status;
            }
        }

        internal async Task a()
        {
            var confirmed = await gbq.gbh.DisplayAlertAsync(string.Empty, L.LoungePeople_KickConfirm, ada.ctq.HD() + ada.ctq.Nh(), ada.ctq.Ty());
            if (!confirmed)
                return;
            var result = await gbq.gbh._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.RemoveFromSeat, gbq.gbh._id, Target: member.PlayerId));
            if (result is { Success: true })
            {
                gbq.next = null;
                await gbq.A(true);
            }
            else
            {
                gbq.status.Text = gbq.gbh._model.Status;
            }
        }

        internal async Task B()
        {
            var confirmed = await gbq.gbh.DisplayAlertAsync(string.Empty, L.LoungePeople_RejectConfirm, ada.ctq.ILp(), ada.ctq.Ty());
            if (!confirmed)
                return;
            var result = await gbq.gbh._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.DenySeat, gbq.gbh._id, Target: member.PlayerId));
            if (result is { Success: true })
            {
                gbq.next = null;
                await gbq.A(true);
            }
            else
            {
                gbq.status.Text = gbq.gbh._model.Status;
            }
        }
    }
}
}
