/*
 * Drives the spy game panel of the council room's activity sheet from activity snapshots, and
 * sends the surprise activity's join, leave and rules actions. SpyPanel.Update recomputes the
 * text, visibility and enabled state of each control from the snapshot, the viewer id and
 * page._model.CanAct. It keeps state across calls (shownGame, shownStep, reveal, autoJoin,
 * layoutKey), so the clue box and the word reveal reset only when the game or its step changes.
 * When anything affecting layout changes, it queues RelayoutIfCurrent, which resizes the sheet
 * only if the sheet generation is still the same. Small holder classes capture a row index, a
 * viewer or a ranking position for row votes and matching.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage {
    private sealed partial class SpyPanel {
        /// <summary>
        /// Called on each activities refresh, including the refresh that OnClueTextChanged
        /// triggers, so it must recompute every control from the current snapshot.
        /// </summary>
        internal void Update(CouncilActivitiesSnapshot activities) {
            var game = activities.Spy;
            var viewer = page._model.Snapshot.ViewerId;
            // A different game id, including a change to or from null, hides the word again and
            // sets shownStep to -1, so the step check below clears the clue unless the new Step is
            // itself -1.
            if (game?.Id != shownGame) {
                shownGame = game?.Id;
                reveal = false;
                shownStep = -1;
            }
            // The clue box is reset only when the step changes or there is no game, so text being
            // typed survives the refreshes caused by each keystroke.
            if (game is null || game.Step != shownStep) {
                shownStep = game?.Step ?? -1;
                clue.Text = ada.ctq.an();
            }
            var registering = game?.Phase == ada.ctq.dr();
            var phase = game?.Phase;
            var playing = phase == ada.ctq.tq() || phase == ada.ctq.tR();
            var self = game?.Players.FirstOrDefault(player => player.PlayerId == viewer);
            var member = page._model.Snapshot.Members.FirstOrDefault(m => m.PlayerId == viewer);
            // Rounds up and clamps at zero: 12.2 seconds left gives 13, a passed deadline gives 0.
            // A game without EndsAt also gives 0.
            var remaining = game?.EndsAt is DateTimeOffset endsAt
                ? Math.Max(0, (int)Math.Ceiling((endsAt - page.EstimatedServerNow(activities)).TotalSeconds))
                : 0;
            // Only the alive viewer who is the current Speaker in phase ada.ctq.tq() counts as
            // speaking.
            var speaking = game?.Phase == ada.ctq.tq() && game.Speaker == viewer && (self?.Alive ?? false);

            // Uses the same 500 height threshold as ApplyCompactLayout. The accessibility
            // description below always uses the full status.
            status.Text = game is null
                ? L.LoungeSpyPanel_Title
                : page.Height < 500d ? CouncilSpyText.CompactStatus(game, viewer) : CouncilSpyText.Status(game, viewer);
            ending.IsVisible = game?.Phase == ada.ctq.QV();
            if (ending.IsVisible)
                endingText.Text = CouncilSpyText.Status(game!, viewer);
            status.IsVisible = !ending.IsVisible;
            if (game is not null)
                SemanticProperties.SetDescription(status, CouncilSpyText.Status(game, viewer));
            status.IsVisible = game is not null && !ending.IsVisible;

            timer.IsVisible = registering || playing;
            // During registration the time is split into minutes and seconds, so 125 gives (2, 5).
            // While playing, zero remaining shows the resolving text.
            timer.Text = registering
                ? L.LoungeSpyPanel_RegistrationTime(remaining / 60, remaining % 60)
                : playing
                    ? remaining > 0 ? L.LoungeSpyPanel_Seconds(remaining) : L.LoungeSpyPanel_Resolving
                    : ada.ctq.an();

            showWord.IsVisible = privateHint.IsVisible = game?.Word is not null;
            showWord.Text = reveal ? L.LoungeSpyPanel_HideWord : L.LoungeSpyPanel_ShowWord;
            word.IsVisible = reveal && game?.Word is not null;
            // The game! dereference runs only when word.IsVisible is true, which requires a
            // non-null game.Word.
            word.Text = word.IsVisible ? L.LoungeSpyPanel_PrivateWord(CouncilWordText.Display(game!.Word)) : ada.ctq.an();

            clue.IsVisible = describe.IsVisible = done.IsVisible = speaking;
            clue.IsEnabled = done.IsEnabled = page._model.CanAct && remaining > 0;
            // Describe also needs non-blank clue text, so its state follows typing through
            // OnClueTextChanged.
            describe.IsEnabled = page._model.CanAct && remaining > 0 && !string.IsNullOrWhiteSpace(clue.Text);
            microphone.IsVisible = playing && (self?.Alive ?? false);
            microphone.Text = page._voice?.MicrophoneEnabled ?? false ? L.LoungeSpyPanel_CloseMic : L.LoungeSpyPanel_OpenMic;

            // The row count is fixed. Registration lists Registered entries and other phases list
            // Players. Rows past the list are hidden, and eliminated players are dimmed to 0.55.
            for (var i = 0; i < rows.Length; i++) {
                var player = game?.Players.ElementAtOrDefault(i);
                var registered = game?.Registered.ElementAtOrDefault(i);
                rows[i].IsVisible = registering ? registered is not null : player is not null;
                rows[i].Opacity = !registering && player is not null && !player.Alive ? 0.55 : 1d;
                if (registering) {
                    rows[i].Text = registered?.Name ?? ada.ctq.an();
                } else if (player is not null) {
                    // A row is votable only in phase ada.ctq.tR(), by an alive viewer, for another
                    // player found in VoteTargets.
                    var votable = game!.Phase == ada.ctq.tR()
                        && self?.Alive == true
                        && player.PlayerId != viewer
                        && MemoryExtensions.Contains((ReadOnlySpan<Guid>)game.VoteTargets, player.PlayerId);
                    // The chosen player is marked as selected. Once any selection exists, no other
                    // row gets the vote suffix.
                    var suffix = game.Selected == player.PlayerId
                        ? L.LoungeSpyPanel_Selected
                        : votable && game.Selected is null ? L.LoungeSpyPanel_VoteSuffix : ada.ctq.an();
                    rows[i].Text = string.Concat(
                        player.Name,
                        L.LoungeSpyPanel_Seat(player.Seat + 1),
                        player.Alive ? ada.ctq.an() : L.LoungeSpyPanel_Eliminated,
                        player.Role is null ? ada.ctq.an() : ada.ctq.CH() + CouncilSpyText.Role(player.Role),
                        suffix);
                }
                // Rows are re-enabled on every refresh, whatever the phase.
                rows[i].IsEnabled = true;
            }

            // Joins the result and the last ten clues, and drops empty parts first so no stray
            // separator appears.
            history.Text = game is null
                ? L.LoungeSpyPanel_Prepare
                : string.Join(ada.ctq.bF(), new[] {
                    CouncilSpyText.Result(game),
                    string.Join(ada.ctq.aV(), game.Clues.TakeLast(10).Select(c => CouncilSpyText.Name(game, c.PlayerId) + ada.ctq.Gk() + c.Text)),
                }.Where(static text => !string.IsNullOrEmpty(text)));

            var joined = game?.Registered.Any(person => person.PlayerId == viewer) ?? false;
            join.IsVisible = registering && !joined;
            // Join needs a seated, unmuted member, fewer registrants than SpyMaximumPlayers and
            // time left. The game! is reached only while registering, which implies a game.
            join.IsEnabled = registering
                && page._model.CanAct
                && member is { Seat: not null, Muted: false }
                && game!.Registered.Length < CouncilActivityCatalog.SpyMaximumPlayers
                && remaining > 0;
            // autoJoin is consumed on the first registering refresh, even when joining is not
            // possible then.
            if (autoJoin && registering) {
                autoJoin = false;
                if (join.IsVisible && join.IsEnabled)
                    join.SendClicked();
            }
            seatHint.IsVisible = registering && member?.Seat is null;
            leave.IsVisible = registering && joined || playing && (self?.Alive ?? false);
            leave.IsEnabled = page._model.CanAct;
            leave.Text = registering ? L.LoungeSpyPanel_CancelRegistration : L.LoungeSpyPanel_Withdraw;
            // Begin is shown only to activity managers who organized the game or own the room. It
            // is enabled from SpyMinimumPlayers registrants.
            begin.IsVisible = registering && page.ActivityManager
                && (game?.Organizer.PlayerId == viewer || page._model.Snapshot.IsOwner);
            begin.IsEnabled = registering && page._model.CanAct && game!.Registered.Length >= CouncilActivityCatalog.SpyMinimumPlayers && remaining > 0;
            start.IsVisible = !registering && !playing && page.ActivityManager;
            start.IsEnabled = page._model.CanAct;
            start.Text = game?.Phase == ada.ctq.QV() ? L.LoungeGame_NewRound : L.LoungeGame_Open;
            stop.IsVisible = (registering || playing) && page.ActivityManager;
            stop.IsEnabled = page._model.CanAct;

            // The key combines only the values that change the panel's height. Timer ticks leave
            // it unchanged, so they queue no resize, and the cached update delegate is reused.
            var key = $"{game?.Id}{ada.ctq.Ii()}{game?.Phase}{ada.ctq.Ii()}{game?.Registered.Length}{ada.ctq.Ii()}{game?.Clues.Length}{ada.ctq.Ii()}{game?.LastResult?.Round}{ada.ctq.Ii()}{game?.LastResult?.Runoff}{ada.ctq.Ii()}{speaking}{ada.ctq.Ii()}{reveal}";
            if (key != layoutKey) {
                layoutKey = key;
                page.Dispatcher.Dispatch(update ??= new Action(RelayoutIfCurrent));
            }
        }

        /// <summary>
        /// A queued relayout is dropped if the sheet generation has changed since this panel
        /// captured sheetGeneration.
        /// </summary>
        internal void RelayoutIfCurrent() {
            if (page._sheetGeneration == sheetGeneration)
                page.SizeActivitySheet();
        }

        internal void OnClueTextChanged(object sender, TextChangedEventArgs e) {
            page.RefreshActivities();
        }

        /// <summary>
        /// At heights under 500, the timer moves beside the status in row 0 instead of below it.
        /// The status text is re-rendered in the matching compact or full form.
        /// </summary>
        internal void ApplyCompactLayout() {
            var compact = page.Height < 500d;
            Grid.SetColumnSpan(status, compact ? 1 : 2);
            Grid.SetColumn(timer, compact ? 1 : 0);
            Grid.SetRow(timer, compact ? 0 : 1);
            var game = page._model.Snapshot?.Activities?.Spy;
            if (game is not null)
                status.Text = compact
                    ? CouncilSpyText.CompactStatus(game, page._model.Snapshot!.ViewerId)
                    : CouncilSpyText.Status(game, page._model.Snapshot!.ViewerId);
        }
    }

    /// <summary>
    /// Binds a row index to the panel, so each row's action votes for the player at that index.
    /// </summary>
    private sealed class SpyRowAction {
        public int index;
        public SpyPanel panel;

        internal Task SelectAsync() {
            return panel.page.VoteSpyPlayerAsync(index);
        }
    }

    private sealed class AliveViewerFilter {
        public Guid viewer;

        /// <summary>
        /// Matches only the viewer's own entry, and only while that player is alive.
        /// </summary>
        internal bool Matches(CouncilSpyPlayer player) {
            return player.PlayerId == viewer && player.Alive;
        }
    }

    private sealed class RankedMemberFilter {
        public CouncilSnapshot s;
        public int i;
        public Func<CouncilMember, bool> matches;

        /// <summary>
        /// Matches the member whose PlayerId equals the player at position i of s.Ranking.
        /// </summary>
        internal bool Matches(CouncilMember member) {
            return member.PlayerId == s.Ranking[i].PlayerId;
        }
    }

    private sealed partial class SurprisePanel {
        public CouncilRoomPage page;
        public Label status;
        public Label timer;
        public Label hint;
        public Border ending;
        public Label endingText;
        public Label proposal;
        public Grid grid;
        public Button[] buttons;
        public Label queue;
        public Button join;
        public Button leave;
        public Button setup;
        public Button stop;
        public string lastLayout;
        public int sheetGeneration;
        public Action relayout;

        /// <summary>
        /// Does nothing when there is no surprise activity. Otherwise it sends an edit built from
        /// ada.ctq.dQ() and ada.ctq.rl() for the current surprise id.
        /// </summary>
        internal Task JoinAsync() {
            var surprise = page._model.Snapshot?.Activities?.Surprise;
            if (surprise is null)
                return Task.CompletedTask;
            return page.ApplyActivityEditAsync(new CouncilActivityEdit(ada.ctq.dQ(), ada.ctq.rl(), surprise.Id, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }

        internal Task LeaveAsync() {
            var surprise = page._model.Snapshot?.Activities?.Surprise;
            if (surprise is null)
                return Task.CompletedTask;
            // Same as JoinAsync but with ada.ctq.dR(), and also a no-op without a surprise.
            return page.ApplyActivityEditAsync(new CouncilActivityEdit(ada.ctq.dQ(), ada.ctq.dR(), surprise.Id, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }

        internal Task ShowRulesAsync() {
            return page.DisplayAlertAsync(
                L.LoungeSurprisePanel_RyvoRules,
                string.Concat(new[] {
                    L.LoungeSurprisePanel_RulesPrepare,
                    L.LoungeSurprisePanel_RulesJoin,
                    L.LoungeSurprisePanel_RulesGift,
                    L.LoungeSurprisePanel_RulesEnd,
                    L.LoungeSurprisePanel_RulesInput,
                }),
                L.LoungeSurprisePanel_Understood);
        }
    }
}
