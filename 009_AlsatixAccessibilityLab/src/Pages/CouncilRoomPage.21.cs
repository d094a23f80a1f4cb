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
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using UiButton = Microsoft.Maui.Controls.Button;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    sealed partial class azo
    {
        internal void A(CouncilActivitiesSnapshot activities)
        {
            FruitViewerScope scope = new();
            scope.game = activities.Fruit;
            scope.viewer = fxi._model.Snapshot.ViewerId;
            DateTimeOffset currentTime = fxi.A(activities);
            bool registering = scope.game?.Phase == CouncilFruitText.Registration;
            bool publishing = scope.game?.Phase == CouncilFruitText.Drawing;
            bool hosting = scope.game?.Host.PlayerId == scope.viewer;
            bool choosing = scope.game?.Chooser == scope.viewer;
            status.Text = CouncilFruitText.Status(scope.game, scope.viewer, fxi.Height < 500);
            SemanticProperties.SetDescription(status, CouncilFruitText.Status(scope.game, scope.viewer, false));
            int seconds = scope.game?.EndsAt is DateTimeOffset endsAt
                ? Math.Max(0, (int)Math.Ceiling((endsAt - currentTime).TotalSeconds))
                : 0;
            timer.IsVisible = registering || publishing;
            timer.Text = registering
            ? L.LoungeFruitPanel_RegistrationTime(seconds / MessageStep, seconds % MessageStep)
            : seconds > 0 ? L.LoungeFruitPanel_Seconds(seconds) : L.LoungeFruitPanel_Resolving;
            artwork.IsVisible = !publishing;
            host.IsVisible = scope.game is not null;
            host.Text = hosting ? L.LoungeFruitPanel_Hosting : L.LoungeFruitPanel_Host(scope.game?.Host.Name ?? "");
            hint.IsVisible = publishing;
            hint.Text = publishing ? hosting ? L.LoungeFruitPanel_HostHint : choosing ? L.LoungeFruitPanel_ChooserHint : L.LoungeFruitPanel_WaitingHint : "";
            ending.IsVisible = scope.game?.Phase == CouncilFruitText.Finished;
            if (ending.IsVisible)
            {
                endingText.Text = CouncilFruitText.Status(scope.game, scope.viewer, false);
                artwork.IsVisible = false;
            }
            status.IsVisible = !ending.IsVisible;
            proposal.IsVisible = publishing;
            proposal.Text = scope.game?.Proposed is int proposalIndex
            ? L.LoungeFruitPanel_Proposal(CouncilFruitText.FruitName(scope.game.Fruits[proposalIndex].Name))
            : L.LoungeFruitPanel_NoProposal;
            grid.IsVisible = scope.game is not null && !registering;
            int count = scope.game?.Fruits.Length ?? 0;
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
                    buttons[index].BorderWidth = !item.Removed && scope.game!.Proposed == index ? 3 : 1;
                    buttons[index].SetAppThemeColor(UiButton.BorderColorProperty,
                        !item.Removed && scope.game!.Proposed == index ? GameStyle.Gold : GameStyle.Teal,
                        !item.Removed && scope.game!.Proposed == index ? GameStyle.Gold : GameStyle.DarkAction);
                    SemanticProperties.SetDescription(buttons[index], CouncilFruitText.Item(scope.game, item));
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
            ? string.Join(" · ", scope.game.Registered.Select(axi.fqk.B))
            : string.Join(" · ", scope.game.Players.Select(scope.PlayerLine));
            bool registered = scope.game?.Registered.Any(scope.IsViewer) == true;
            join.IsVisible = registering && !registered;
            join.IsEnabled = fxi._model.CanAct
            && scope.game?.Registered.Length < 25 && seconds > 0
            && fxi._model.Snapshot.Members.FirstOrDefault(scope.IsViewer) is { Muted: false };
            leave.IsVisible = registering && registered || publishing && scope.game?.Players.Any(scope.IsActiveViewer) == true;
            leave.IsEnabled = fxi._model.CanAct;
            leave.Text = publishing
            ? L.LoungeFruitPanel_Withdraw : L.LoungeFruitPanel_CancelRegistration;
            begin.IsVisible = registering && fxi.ActivityManager && (hosting || fxi._model.Snapshot.IsOwner);
            begin.IsEnabled = fxi._model.CanAct
            && scope.game?.Registered.Length >= 2 && seconds > 0;
            start.IsVisible = !registering && !publishing && fxi.ActivityManager;
            start.IsEnabled = fxi._model.CanAct;
            start.Text = scope.game?.Phase == CouncilFruitText.Finished ? L.LoungeGame_NewRound : L.LoungeGame_Open;
            stop.IsVisible = (registering || publishing) && fxi.ActivityManager;
            stop.IsEnabled = fxi._model.CanAct;
            fxi._activityNavigation?.Refresh();
            string key = $"{scope.game?.Id}:{scope.game?.Revision}";
            if (key != layoutKey)
            {
                layoutKey = key;
                ((BindableObject)fxi).Dispatcher.Dispatch(fxj ?? (fxj = new Action(D)));
            }
        }
        internal void D()
        {
            if (fxi._sheetGeneration == generation)
            {
                fxi.N();
            }
        }
        internal void d()
        {
            bool compact = fxi.Height < 500;
            Grid.SetColumnSpan(status, compact ? 1 : 2);
            Grid.SetColumn(timer, compact ? 1 : 0);
            Grid.SetRow(timer, compact ? 0 : 1);
            status.Text = CouncilFruitText.Status(fxi._model.Snapshot?.Activities?.Fruit, fxi._model.Snapshot.ViewerId, compact);
        }
        internal void E()
        {
            fxi.a(true);
        }
    }
    sealed class azp
    {
        public int index;
        public azo fxk = null!;
        internal Task A()
        {
            return fxk.fxi.c(index);
        }
    }
    sealed class FruitViewerScope
    {
        public CouncilFruit? game;
        public Guid viewer;
        internal string PlayerLine(CouncilFruitPlayer player, int index)
        {
            return $"{index + 1}. {player.Name} · " + (game!.Winner == player.PlayerId
                ? L.LoungeFruitPanel_Winner
                : player.Status == CouncilFruitText.Left ? L.LoungeFruitPanel_Left : player.Status == CouncilFruitText.Eliminated ? L.LoungeFruitPanel_Eliminated : L.LoungeFruitPanel_Active);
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
            return player.PlayerId == viewer && player.Status == CouncilFruitText.Drawing;
        }
    }
    sealed class azr
    {
        public CouncilRoomPage fxl = null!;
        public GameSound sound;
        internal async void A()
        {
            if (fxl._model.Snapshot is not { Activities: { } activities } snapshot)
            {
                return;
            }
            if (fxl._visible && fxl._rewardForeground)
            {
                HapticPreferences.Shake(350);
            }
            bool lost = sound != GameSound.CrocodileSnap
                ? activities.Bomb?.Loser == snapshot.ViewerId
                : activities.Crocodile?.Loser == snapshot.ViewerId;
            if (!lost)
            {
                return;
            }
            try
            {
                if (!await fxl.j())
                {
                    return;
                }
                await fxl._model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.BeginGame, fxl._id, null, null, null,
                    null, CouncilProtocol.Version, 1, null, null, null, null, null, null, null, null, null, null, null, null, null,
                    null, null), false, true, true);
            }
            catch (Exception error)
            {
                AppFaultLog.a("restart_game_failed", error);
            }
        }
    }
    sealed partial class azt
    {
        public CouncilSnapshot s = null!;
        public Guid chosen;
        public int recipient;
        public Action refresh = null!;
        public bool bag;
        public int kind;
        public Queue<CouncilGift> waiting = null!;
        public CouncilRoomPage fxr = null!;
        public string? selected;
        public int count;
        public List<(CouncilGift Gift, View Tile, Action Refresh)> tiles = null!;
        public List<Action<CouncilProgressSnapshot>> bindings = null!;
        public Label sent = null!;
        public List<Action> chips = null!;
        public (bool SourceShown, int KindShown, int CountShown)? tabsShown;
        public List<(UiButton Button, bool Source)> sourceTabs = null!;
        public List<UiButton> kindTabs = null!;
        public List<UiButton> countTabs = null!;
        public int kindShown;
        public Grid grid = null!;
        public UiButton send = null!;
        public CouncilMember[] recipients = null!;
        public int epoch;
        public Label gold = null!;
        public Label diamonds = null!;
        public HorizontalStackLayout balance = null!;
        internal bool A(CouncilMember member)
        {
            return member.PlayerId != s.ViewerId;
        }
        internal bool a(CouncilMember member)
        {
            return member.PlayerId == chosen;
        }
        internal void A(int limit)
        {
            while (limit-- > 0 && waiting.TryDequeue(out CouncilGift? gift))
            {
                A(gift);
            }
        }
    }
}
