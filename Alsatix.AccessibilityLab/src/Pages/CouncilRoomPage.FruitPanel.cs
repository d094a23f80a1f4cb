/*
 * Renders the fruit activity panel on the council room page from an activities snapshot. Render
 * reads the fruit game and viewer id and works out the phase flags and remaining seconds. It then
 * sets text, visibility, accessibility descriptions and enabled state on the labels, on a
 * two-column grid of fruit buttons, and on the join, leave, begin, start and stop buttons. When
 * the game's id or revision changes, it queues RefreshSheet, which resizes the activity sheet only
 * if the page's sheet generation still matches this scope's. FruitViewerScope carries the game and
 * viewer into the predicates and the player-line projection, and FruitCutChoice forwards one
 * stored index to the page's cut call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using UiButton = Microsoft.Maui.Controls.Button;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    sealed partial class FruitPanelScope
    {
        /// <summary>
        /// These references start as null! and must all be assigned before Render, ApplyLayout,
        /// RefreshSheet or Close runs.
        /// </summary>
        public CouncilRoomPage page = null!;
        public Label status = null!, timer = null!, host = null!, hint = null!, proposal = null!, result = null!, players = null!, endingText = null!;
        public Image artwork = null!;
        public View ending = null!;
        public Grid grid = null!;
        public UiButton[] buttons = null!;
        public UiButton join = null!, leave = null!, begin = null!, start = null!, stop = null!;
        /// <summary>
        /// Holds the last "id:revision" key that triggered a sheet resize. It starts null, so the
        /// first Render dispatches one even with no game, whose key is ":".
        /// </summary>
        public string? layoutKey;
        /// <summary>
        /// Compared with the page's sheet generation so that a queued resize for a sheet that has
        /// since changed does nothing.
        /// </summary>
        public int generation;
        internal void Render(CouncilActivitiesSnapshot activities)
        {
            // A fresh scope on each render, so the method groups passed to LINQ below see this
            // snapshot's game and viewer.
            FruitViewerScope scope = new();
            scope.game = activities.Fruit;
            scope.viewer = page._model.Snapshot.ViewerId;
            DateTimeOffset currentTime = page.EstimatedServerNow(activities);
            bool registering = scope.game?.Phase == OpenCouncil.PhaseRegistration;
            bool publishing = scope.game?.Phase == OpenCouncil.PhaseWriting;
            bool hosting = scope.game?.Host.PlayerId == scope.viewer;
            bool choosing = scope.game?.Chooser == scope.viewer;
            // The visible status is shortened when the page is under 500 high, while screen
            // readers still get the full wording.
            status.Text = CouncilFruitText.Status(scope.game, scope.viewer, page.Height < 500);
            SemanticProperties.SetDescription(status, CouncilFruitText.Status(scope.game, scope.viewer, false));
            // Remaining time is rounded up and clamped. For example, 90.2 s left gives 91, a past
            // deadline gives 0, and no EndsAt gives 0.
            int seconds = scope.game?.EndsAt is DateTimeOffset endsAt
                ? Math.Max(0, (int)Math.Ceiling((endsAt - currentTime).TotalSeconds))
                : 0;
            timer.IsVisible = registering || publishing;
            // During registration 91 seconds shows as 1 minute 31. In the writing phase it shows
            // seconds, or the resolving text once they reach 0.
            timer.Text = registering
            ? L.LoungeFruitPanel_RegistrationTime(seconds / 60, seconds % 60)
            : seconds > 0 ? L.LoungeFruitPanel_Seconds(seconds) : L.LoungeFruitPanel_Resolving;
            artwork.IsVisible = !publishing;
            host.IsVisible = scope.game is not null;
            host.Text = hosting ? L.LoungeFruitPanel_Hosting : L.LoungeFruitPanel_Host(scope.game?.Host.Name ?? "");
            hint.IsVisible = publishing;
            hint.Text = publishing ? hosting ? L.LoungeFruitPanel_HostHint : choosing ? L.LoungeFruitPanel_ChooserHint : L.LoungeFruitPanel_WaitingHint : "";
            ending.IsVisible = scope.game?.Phase == OpenCouncil.PhaseFinished;
            // In the finished phase the ending view takes over from the status label and hides the
            // artwork.
            if (ending.IsVisible)
            {
                endingText.Text = CouncilFruitText.Status(scope.game, scope.viewer, false);
                artwork.IsVisible = false;
            }
            status.IsVisible = !ending.IsVisible;
            proposal.IsVisible = publishing;
            // Proposed is used directly as an index into Fruits.
            proposal.Text = scope.game?.Proposed is int proposalIndex
            ? L.LoungeFruitPanel_Proposal(CouncilFruitText.FruitName(scope.game.Fruits[proposalIndex].Name))
            : L.LoungeFruitPanel_NoProposal;
            grid.IsVisible = scope.game is not null && !registering;
            int count = scope.game?.Fruits.Length ?? 0;
            // The grid is rebuilt only when the fruit count differs from its child count. Buttons
            // go two per row, and a row is added at each even index. For example, index 3 lands in
            // column 1, row 1. This needs at least as many buttons as fruits.
            if (grid.Children.Count != count)
            {
                grid.Clear();
                grid.RowDefinitions.Clear();
                for (int index = 0; index < count; index++)
                {
                    if (index % 2 == 0)
                    {
                        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    }
                    grid.Add(buttons[index], index % 2, index / 2);
                }
            }
            // Loops over every button rather than over the fruits, so buttons past the fruit count
            // get hidden.
            for (int index = 0; index < buttons.Length; index++)
            {
                CouncilFruitItem? item = scope.game?.Fruits.ElementAtOrDefault(index);
                buttons[index].IsVisible = item is not null;
                if (item is not null)
                {
                    buttons[index].Text = CouncilFruitText.Mark(item.Name) + CouncilFruitText.FruitName(item.Name) + " · "
                    + (item.Removed ? L.LoungeFruitPanel_Removed
                    : scope.game!.Proposed == index ? L.LoungeFruitPanel_Proposed : L.LoungeFruitPanel_Hidden);
                    buttons[index].Opacity = item.Removed ? 0.5 : 1;
                    // A proposed fruit that is not removed gets a width-3 gold border. Others get
                    // width 1 in teal, or the dark action colour in the dark theme.
                    buttons[index].BorderWidth = !item.Removed && scope.game!.Proposed == index ? 3 : 1;
                    buttons[index].SetAppThemeColor(UiButton.BorderColorProperty,
                        !item.Removed && scope.game!.Proposed == index ? GameStyle.Gold : GameStyle.Teal,
                        !item.Removed && scope.game!.Proposed == index ? GameStyle.Gold : GameStyle.DarkAction);
                    SemanticProperties.SetDescription(buttons[index], CouncilFruitText.Item(scope.game, item));
                    // Only in the writing phase, and only for fruits not removed, does the hint
                    // depend on role: host cuts, chooser proposes, everyone else inspects.
                    SemanticProperties.SetHint(buttons[index], publishing && !item.Removed ? hosting ? L.LoungeFruitPanel_CutHint : choosing ? L.LoungeFruitPanel_ProposeHint : L.LoungeFruitPanel_Inspect : L.LoungeFruitPanel_Inspect);
                }
            }
            result.IsVisible = scope.game?.LastCut is not null;
            result.Text = scope.game?.LastCut is { } cut
            ? L.LoungeFruit_Cut(CouncilFruitText.FruitName(scope.game.Fruits[cut.Fruit].Name), CouncilFruitText.Name(scope.game, cut.Eliminated))
            : "";
            players.Text = scope.game is null
            ? ""
            : registering
            ? string.Join(" · ", scope.game.Registered.Select(person => person.Name))
            : string.Join(" · ", scope.game.Players.Select(scope.PlayerLine));
            // The comparison with true turns the null from a missing game into false.
            bool registered = scope.game?.Registered.Any(scope.IsViewer) == true;
            join.IsVisible = registering && !registered;
            // Join needs a free slot, time left, and the viewer listed as an unmuted member. A
            // viewer missing from Members makes FirstOrDefault return null, and the pattern fails.
            join.IsEnabled = page._model.CanAct
            && scope.game?.Registered.Length < CouncilActivityCatalog.FruitMaximumPlayers && seconds > 0
            && page._model.Snapshot.Members.FirstOrDefault(scope.IsViewer) is { Muted: false };
            // Shown to a registrant during registration, or to a player still active (neither left
            // nor eliminated) during writing.
            leave.IsVisible = registering && registered || publishing && scope.game?.Players.Any(scope.IsActiveViewer) == true;
            leave.IsEnabled = page._model.CanAct;
            leave.Text = publishing
            ? L.LoungeFruitPanel_Withdraw : L.LoungeFruitPanel_CancelRegistration;
            // Begin needs activity-manager rights plus host or owner status. It is enabled only
            // with at least 2 registrants and time remaining.
            begin.IsVisible = registering && page.ActivityManager && (hosting || page._model.Snapshot.IsOwner);
            begin.IsEnabled = page._model.CanAct
            && scope.game?.Registered.Length >= 2 && seconds > 0;
            // Also shown when there is no game, because both phase flags are then false.
            start.IsVisible = !registering && !publishing && page.ActivityManager;
            start.IsEnabled = page._model.CanAct;
            start.Text = scope.game?.Phase == OpenCouncil.PhaseFinished ? L.LoungeGame_NewRound : L.LoungeGame_Open;
            stop.IsVisible = (registering || publishing) && page.ActivityManager;
            stop.IsEnabled = page._model.CanAct;
            page._activityNavigation?.Refresh();
            // The resize is deferred through the dispatcher instead of running inside Render.
            string key = $"{scope.game?.Id}:{scope.game?.Revision}";
            if (key != layoutKey)
            {
                layoutKey = key;
                page.Dispatcher.Dispatch(new Action(RefreshSheet));
            }
        }
        internal void RefreshSheet()
        {
            if (page._sheetGeneration == generation)
            {
                page.SizeActivitySheet();
            }
        }
        internal void ApplyLayout()
        {
            bool compact = page.Height < 500;
            Grid.SetColumnSpan(status, compact ? 1 : 2);
            Grid.SetColumn(timer, compact ? 1 : 0);
            Grid.SetRow(timer, compact ? 0 : 1);
            status.Text = CouncilFruitText.Status(page._model.Snapshot?.Activities?.Fruit, page._model.Snapshot.ViewerId, compact);
        }
        internal void Close()
        {
            // Passes true to the page's CloseSheet.
            page.CloseSheet(true);
        }
    }
    sealed class FruitCutChoice
    {
        public int index;
        public FruitPanelScope panel = null!;
        internal Task CutAsync()
        {
            // Sends the index captured for this choice to the page's cut handler.
            return panel.page.CutFruitAsync(index);
        }
    }
    sealed class FruitViewerScope
    {
        public CouncilFruit? game;
        public Guid viewer;
        internal string PlayerLine(CouncilFruitPlayer player, int index)
        {
            // Numbering is 1-based. The winner check comes before the status checks, so a winner
            // is never labelled eliminated or left. Render only uses this projection when game is
            // not null.
            return $"{index + 1}. {player.Name} · " + (game!.Winner == player.PlayerId
                ? L.LoungeFruitPanel_Winner
                : player.Status == OpenCouncil.StatusLeft ? L.LoungeFruitPanel_Left : player.Status == OpenCouncil.StatusEliminated ? L.LoungeFruitPanel_Eliminated : L.LoungeFruitPanel_Active);
        }
        internal bool IsViewer(CouncilActivityPerson person)
        {
            return person.PlayerId == viewer;
        }
        internal bool IsViewer(CouncilMember member)
        {
            return member.PlayerId == viewer;
        }
        internal bool IsActiveViewer(CouncilFruitPlayer player)
        {
            // A player counts as active unless their status is left or eliminated.
            return player.PlayerId == viewer && player.Status != OpenCouncil.StatusLeft && player.Status != OpenCouncil.StatusEliminated;
        }
    }
}
