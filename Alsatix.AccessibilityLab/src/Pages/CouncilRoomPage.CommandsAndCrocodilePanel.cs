/*
 * Sends council commands from the room page, answers a pending seat invite and redraws the
 * crocodile teeth game panel from each activities snapshot. PerformAsync and AnswerInvite both
 * wrap their values in a CouncilCommand with a fresh Guid and pass it to _model.PerformAsync.
 * CrocodilePanel.Render recomputes text, visibility, enabled state and accessibility text for
 * every control. It tracks the last shown move so an animation plays once per new move, and it
 * queues a sheet resize only when a layout key changes. Small helper classes hold the state that
 * callbacks need: viewer-matching predicates, and menu entries that turn a PersonActionItem into a
 * queued async page action.
 */
using System.Linq;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Fills only the action, the room id, target, seat, enabled, text, item, quantity and replyTo;
    /// every other CouncilCommand slot is null. Each call gets a new Guid, so two identical calls
    /// are two separate commands. The trailing flags are passed as false, false, true.
    /// </summary>
    public async Task<Alsatix.Contracts.CouncilResult> PerformAsync(
        Alsatix.Contracts.CouncilAction action,
        Guid? target = null,
        int? seat = null,
        bool? enabled = null,
        string? text = null,
        string? item = null,
        int quantity = 1,
        long? replyTo = null)
    {
        return await _model.PerformAsync(new CouncilCommand(Guid.NewGuid(), action, _id, target,
            seat, enabled, text, item, quantity, null, null, null,
            null, null, null, null,
            null, null, null, null,
            null, null, null, replyTo),
            false, false, true);
    }

    private async Task AnswerInvite(bool accept, bool today)
    {
        var invite = _invite;
        if (invite is null)
        {
            return;
        }
        // The invite is marked as answered and its card hidden before any await, so the UI reacts
        // at once even if the readiness wait later fails and nothing is sent.
        _answeredInvite = InviteKey(invite);
        HideInviteCard();
        // Focus moves to the microphone control on accept and to the listen control on decline.
        ModalAccessibilityScope.Focus(accept ? _microphone : _listen);
        // If the page never becomes ready, the method returns quietly: no command is sent and
        // nothing is announced, although the card is already gone.
        if (!await WaitUntilReadyAsync())
        {
            return;
        }
        // The note slot is filled only for the "not today" answer; a plain accept or decline sends
        // null.
        var note = today ? ada.ctq.Ua() : null;
        // The accept choice travels in the enabled position. Unlike PerformAsync, the second flag
        // here is true.
        var result = await _model.PerformAsync(new CouncilCommand(Guid.NewGuid(), Alsatix.Contracts.CouncilAction.AnswerSeatInvite, _id,
            null, null, accept, null, note, 1, null,
            null, null, null, null,
            null, null, null, null,
            null, null, null, null,
            null, null), false, true, true);
        // Only a successful decline is announced; an accept, a null result or a failed result
        // gives no spoken message here.
        if (result is not null && result.Success && !accept)
        {
            _announcements.Enqueue(today ? L.LoungeInvite_NotTodaySent : L.LoungeInvite_DeclineSent);
        }
    }

    private sealed partial class CrocodilePanel
    {
        internal void Render(CouncilActivitiesSnapshot activities)
        {
            // Holds the viewer id so the IsViewer overloads can act as predicates for
            // FirstOrDefault and Any over players, registrations and members.
            var match = new CrocodileViewerMatch();
            var crocodile = activities.Crocodile;
            match.viewer = page._model.Snapshot.ViewerId;
            // Countdowns use an estimate of server time, so timers follow the server clock rather
            // than the device clock.
            var now = page.EstimatedServerNow(activities);
            var registering = crocodile?.Phase == ada.ctq.dr();
            var playing = crocodile?.Phase == ada.ctq.DS();
            // Rounds up and clamps at zero: 12.2 seconds left gives 13, an end time already past
            // gives 0, and no EndsAt gives 0.
            var secondsLeft = crocodile?.EndsAt is { } endsAt
                ? Math.Max(0, (int)Math.Ceiling((endsAt - now).TotalSeconds))
                : 0;
            var self = crocodile?.Players.FirstOrDefault(match.IsViewer);
            // A short status is shown when the page is under 500 units tall, but screen readers
            // always get the full status.
            status.Text = CouncilCrocodileText.Status(crocodile, match.viewer, page.Height < 500);
            SemanticProperties.SetDescription(status, CouncilCrocodileText.Status(crocodile, match.viewer, false));
            timer.IsVisible = registering | playing;
            // During registration the time is split into minutes and seconds, so 125 seconds gives
            // 2 and 5. Otherwise it counts seconds while any remain, then shows the resolving
            // text.
            timer.Text = registering ? L.LoungeCrocodilePanel_RegistrationTime(secondsLeft / 60, secondsLeft % 60)
                : secondsLeft > 0 ? L.LoungeCrocodilePanel_Seconds(secondsLeft) : L.LoungeCrocodilePanel_Resolving;
            jaw.IsVisible = crocodile is not null && !registering;
            // The result panel and the status label are mutually exclusive; see the next
            // assignments.
            result.IsVisible = crocodile?.Phase == ada.ctq.QV();
            if (result.IsVisible)
            {
                resultText.Text = CouncilCrocodileText.Status(crocodile, match.viewer, false);
            }
            status.IsVisible = !result.IsVisible;
            last.IsVisible = crocodile?.LastMove is not null;
            last.Text = crocodile?.LastMove is { } lastMove ? CouncilCrocodileText.Move(crocodile, lastMove) : ada.ctq.an();
            var gameSecondsLeft = crocodile?.GameEndsAt is { } gameEndsAt
                ? Math.Max(0, (int)Math.Ceiling((gameEndsAt - now).TotalSeconds))
                : 0;
            total.IsVisible = playing;
            total.Text = L.LoungeCrocodilePanel_TimeLimit(gameSecondsLeft / 60, gameSecondsLeft % 60);
            // With no game the pressed count is 0, so the full CrocodileTeeth number is shown.
            remaining.Text = crocodile?.Outcome == ada.ctq.tz()
                ? L.LoungeCrocodilePanel_MouthClosed
                : L.LoungeCrocodilePanel_TeethLeft(CouncilActivityCatalog.CrocodileTeeth - (crocodile?.Pressed.Length ?? 0));
            if (crocodile is not null)
            {
                // The loop is bounded by cells.Length, and toothArt, teeth and marks are indexed
                // the same way, so they must be at least as long as cells.
                for (var tooth = 0; tooth < cells.Length; tooth++)
                {
                    var pressed = crocodile.Pressed.Contains(tooth);
                    var move = crocodile.LastMove;
                    // The tooth of the last move gets its own image when that move's Result
                    // matches the same value that selects the mouth-closed text. Other pressed
                    // teeth and unpressed teeth get two further images.
                    var art = move is not null && move.Result == ada.ctq.tz() && move.Tooth == tooth
                        ? ada.ctq.ER()
                        : pressed ? ada.ctq.UA() : ada.ctq.EO();
                    // Source is reassigned only when the chosen image changes, which avoids
                    // reloading the image on every snapshot.
                    if (toothArt[tooth] != art)
                    {
                        toothArt[tooth] = art;
                        teeth[tooth].Source = art;
                    }
                    marks[tooth].IsVisible = !pressed;
                    SemanticProperties.SetDescription(cells[tooth], CouncilCrocodileText.Tooth(crocodile, tooth));
                    // The press hint appears only while playing, on an unpressed tooth, on the
                    // viewer's turn and with time left; every other case gets the inspect hint.
                    SemanticProperties.SetHint(cells[tooth], playing && !pressed && crocodile.Current == match.viewer && secondsLeft > 0
                        ? L.LoungeCrocodilePanel_PressHint
                        : L.LoungeCrocodilePanel_Inspect);
                }
            }
            // A gold jaw outline marks the viewer's turn.
            jaw.Stroke = playing && crocodile is not null && crocodile.Current == match.viewer ? GameStyle.Gold : Color.FromArgb(ada.ctq.Ep());
            if (crocodile?.LastMove is { } mv)
            {
                // shownMove stores (game Id, Step). An animation runs only when a previous pair
                // exists and differs, so the first render of a move already on screen does not
                // animate.
                var shown = shownMove;
                shownMove = (crocodile.Id, mv.Step);
                if (shown is { } prior && prior != (crocodile.Id, mv.Step)
                    && !CelebrationMotion.Reduced)
                {
                    if (mv.Result == ada.ctq.tz())
                    {
                        // The animation is fire-and-forget, so Render does not wait for it.
                        _ = CouncilRoomPage.ShakeAsync(jaw);
                    }
                    else if (mv.Tooth is int tooth && tooth < teeth.Length)
                    {
                        // The bounds check keeps an out-of-range tooth index from a move from
                        // indexing past the teeth array.
                        _ = CouncilRoomPage.PulseToothAsync(teeth[tooth]);
                    }
                }
            }
            else
            {
                // Clearing this means the first move after a state with no last move is recorded
                // without animating, because there is no prior pair.
                shownMove = null;
            }
            // During registration the rows list Registered people; otherwise they list Players.
            // Rows without an entry are hidden.
            for (var row = 0; row < rows.Length; row++)
            {
                var player = crocodile?.Players.ElementAtOrDefault(row);
                var person = crocodile?.Registered.ElementAtOrDefault(row);
                rows[row].IsVisible = registering ? person is not null : player is not null;
                // For active players, Lost takes precedence over CurrentPlayer, which takes
                // precedence over Participant; inactive players show Left.
                rows[row].Text = registering
                    ? $"{row + 1}{ada.ctq.IJ()}{person?.Name}"
                    : player is null ? ada.ctq.an()
                    : $"{row + 1}{ada.ctq.IJ()}{player.Name}{ada.ctq.aV()}" + (player.Active
                        ? crocodile?.Loser == player.PlayerId
                            ? L.LoungeCrocodilePanel_Lost
                            : crocodile?.Current == player.PlayerId
                                ? L.LoungeCrocodilePanel_CurrentPlayer
                                : L.LoungeCrocodilePanel_Participant
                        : L.LoungeCrocodilePanel_Left);
            }
            var registered = crocodile?.Registered.Any(match.IsViewer) == true;
            join.IsVisible = registering && !registered;
            // When there is no game, the lifted comparison on a null length is false, so join
            // stays disabled. The viewer must also be a member who is not muted.
            join.IsEnabled = page._model.CanAct && crocodile?.Registered.Length < CouncilActivityCatalog.CrocodileMaximumPlayers && secondsLeft > 0
                && page._model.Snapshot.Members.FirstOrDefault(match.IsViewer) is { Muted: false };
            // autoJoin fires at most once: it is cleared on the first registering render even when
            // the button cannot be clicked.
            if (autoJoin && registering)
            {
                autoJoin = false;
                if (join.IsVisible && join.IsEnabled)
                {
                    join.SendClicked();
                }
            }
            leave.IsVisible = (registering & registered) || (playing && (self?.Active ?? false));
            leave.IsEnabled = page._model.CanAct;
            leave.Text = playing ? L.LoungeCrocodilePanel_Withdraw : L.LoungeCrocodilePanel_CancelRegistration;
            // Begin is offered during registration to an activity manager who is either the
            // organizer or the room owner.
            begin.IsVisible = registering && page.ActivityManager && (crocodile?.Organizer.PlayerId == match.viewer
                || page._model.Snapshot.IsOwner);
            begin.IsEnabled = page._model.CanAct && crocodile?.Registered.Length > 0 && secondsLeft > 0;
            start.IsVisible = !registering && !playing && page.ActivityManager;
            start.IsEnabled = page._model.CanAct;
            start.Text = crocodile?.Phase == ada.ctq.QV()
                ? L.LoungeGame_NewRound
                : L.LoungeGame_Open;
            stop.IsVisible = (registering | playing) && page.ActivityManager;
            stop.IsEnabled = page._model.CanAct;
            page._activityNavigation?.Refresh();
            // The key combines id, phase, registration count, last result and step. Only a change
            // in one of these schedules a sheet resize, and the update delegate is created once
            // and reused.
            var key = $"{crocodile?.Id}{ada.ctq.Ii()}{crocodile?.Phase}{ada.ctq.Ii()}{crocodile?.Registered.Length}{ada.ctq.Ii()}{crocodile?.LastMove?.Result}{ada.ctq.Ii()}{crocodile?.Step}";
            if (key != layoutKey)
            {
                layoutKey = key;
                page.Dispatcher.Dispatch(update ??= RefreshSheet);
            }
        }

        internal void RefreshSheet()
        {
            // A resize queued for an earlier sheet generation does nothing when it runs.
            if (page._sheetGeneration == generation)
            {
                page.SizeActivitySheet();
            }
        }

        internal void ApplyLayout()
        {
            // This uses the same 500 threshold as Render's short status. In compact layout, status
            // takes one column with the timer beside it in row 0; otherwise status spans two
            // columns and the timer drops to row 1.
            var compact = page.Height < 500;
            Grid.SetColumnSpan(status, compact ? 1 : 2);
            Grid.SetColumn(timer, compact ? 1 : 0);
            Grid.SetRow(timer, compact ? 0 : 1);
            status.Text = CouncilCrocodileText.Status(page._model.Snapshot?.Activities?.Crocodile,
                page._model.Snapshot.ViewerId, compact);
        }

        internal void Close() => page.CloseSheet(true);
    }

    private sealed class CrocodileToothChoice
    {
        public int index;
        public Button cell;
        public CouncilRoomPage.CrocodilePanel panel;

        /// <summary>
        /// Forwards this cell's tooth index to the page's press handler.
        /// </summary>
        internal Task PressAsync() => panel.page.PressCrocodileToothAsync(index);

        internal void OnHandlerChanged(object sender, EventArgs e)
        {
            // This applies only when the platform view is a WinUI button: it is stretched to fill
            // the cell and given a transparent background.
            var native = cell.Handler?.PlatformView as Microsoft.UI.Xaml.Controls.Button;
            if (native is not null)
            {
                native.HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch;
                native.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Stretch;
                native.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            }
        }
    }

    private sealed class CrocodileViewerMatch
    {
        public System.Guid viewer;

        internal bool IsViewer(Alsatix.Contracts.CouncilCrocodilePlayer player) => player.PlayerId == viewer;

        internal bool IsViewer(Alsatix.Contracts.CouncilActivityPerson person) => person.PlayerId == viewer;

        internal bool IsViewer(Alsatix.Contracts.CouncilMember member) => member.PlayerId == viewer;
    }

    private sealed class ShownMemberMatch
    {
        public CouncilMember shown;

        /// <summary>
        /// Members are matched by PlayerId, not by reference, so a refreshed member object still
        /// matches.
        /// </summary>
        internal bool Matches(CouncilMember member) => member.PlayerId == shown.PlayerId;
    }

    private sealed class MemberMenuEntries
    {
        public CouncilRoomPage page;
        public CouncilMember member;
        public View origin;

        /// <summary>
        /// Returns the item label with a Choose callback bound to this menu's member and origin
        /// view.
        /// </summary>
        internal (string Label, Func<bool> Run) ToEntry(PersonActionItem action)
        {
            var entry = new MemberMenuEntry();
            entry.menu = this;
            entry.item = action;
            return (entry.item.Label, new Func<bool>(entry.Choose));
        }
    }

    private sealed class MemberMenuEntry
    {
        public PersonActionItem item;
        public CouncilRoomPage.MemberMenuEntries menu;
        public Func<Task> run;

        /// <summary>
        /// The RunAsync delegate is created once and cached in run. The return value is whatever
        /// Queue reports.
        /// </summary>
        internal bool Choose() => CouncilRoomPage.Queue(run ??= new Func<Task>(RunAsync));

        internal Task RunAsync() => menu.page.RunMemberActionAsync(menu.member, item, menu.origin);
    }

    private sealed class SeatMenuEntries
    {
        public CouncilRoomPage page;
        public int seat;

        /// <summary>
        /// Builds the same label-and-callback pair as the member menu, but bound to a seat number.
        /// </summary>
        internal (string Label, Func<bool> Run) ToEntry(PersonActionItem action)
        {
            var entry = new SeatMenuEntry();
            entry.menu = this;
            entry.item = action;
            return (entry.item.Label, new Func<bool>(entry.Choose));
        }
    }

    private sealed class SeatMenuEntry
    {
        public PersonActionItem item;
        public CouncilRoomPage.SeatMenuEntries menu;
        public Func<Task> run;

        internal bool Choose() => CouncilRoomPage.Queue(run ??= new Func<Task>(RunAsync));

        /// <summary>
        /// Applies the chosen action to the captured seat.
        /// </summary>
        internal Task RunAsync() => menu.page.ApplySeatActionAsync(menu.seat, item);
    }

    private sealed class MessageMenuEntries
    {
        public CouncilRoomPage page;
        public CouncilMessage message;
        public View origin;

        /// <summary>
        /// Binds the chosen action to the captured message and the view that opened the menu.
        /// </summary>
        internal (string Label, Func<bool> Run) ToEntry(PersonActionItem action)
        {
            var entry = new MessageMenuEntry();
            entry.menu = this;
            entry.item = action;
            return (entry.item.Label, new Func<bool>(entry.Choose));
        }
    }

    private sealed class MessageMenuEntry
    {
        public PersonActionItem item;
        public CouncilRoomPage.MessageMenuEntries menu;
        public Func<Task> run;

        /// <summary>
        /// Works like the member entry: the delegate is cached, and the action is queued rather
        /// than awaited.
        /// </summary>
        internal bool Choose() => CouncilRoomPage.Queue(run ??= new Func<Task>(RunAsync));

        internal Task RunAsync() => menu.page.RunMessageActionAsync(menu.message, item, menu.origin);
    }
}
