using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    Task OpenActivityGame()
    {
        var snapshot = _model.Snapshot;
        if (snapshot?.Activities?.SupportedKinds?.Contains(LoungeInfinityActivity.Kind) != true)
            return Task.CompletedTask;

        var sheet = new VerticalStackLayout { Spacing = 12 };
        var through = new List<Action<CouncilActivitiesSnapshot>>();
        var info = new Grid
        {
            ColumnSpacing = 12,
            RowSpacing = 4,
            FlowDirection = UiText.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
        };
        info.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        info.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        info.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        info.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        var status = GameStyle.Label(string.Empty, 20, null, true);
        info.Add(status);
        Grid.SetColumnSpan(status, 2);
        var timer = GameStyle.Label(string.Empty, 16, GameStyle.Teal, true);
        info.Add(timer, 0, 1);
        var artwork = new Image
        {
            Source = LoungeInfinityLayer.GlobeSource(),
            HeightRequest = 104,
            Aspect = Aspect.AspectFit,
            // Dibujo puro.
            InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(artwork, false);
        sheet.Add(artwork);
        LoungeInfinityLayer? scene = null;
        IView? art = null;
        var hint = GameStyle.Label(string.Empty, 16, null, false);
        sheet.Add(hint);

        // El aviso de la respuesta permanece plegado sin respuesta.
        var result = ResultBanner(L.LoungeInfinity_TimeIsUp, out var resultText);
        sheet.Insert(0, result);

        const int Columns = 2;
        var targets = new Grid
        {
            ColumnSpacing = 10,
            RowSpacing = 10,
            FlowDirection = FlowDirection.RightToLeft
        };
        targets.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        targets.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        var buttons = new Button[15];
        for (var i = 0; i < buttons.Length; i++)
        {
            var index = i;
            buttons[i] = CouncilVisual.ActionButton(
                string.Empty,
                L.LoungeInfinity_Target + i,
                () => SubmitAnswer(index));
            buttons[i].FontSize = 15;
            buttons[i].Padding = new Thickness(10);
            buttons[i].MinimumHeightRequest = 72;
        }
        sheet.Add(targets);
        var registration = GameStyle.Label(string.Empty);
        sheet.Add(registration);
        var autoJoin = false;
        var join = CouncilVisual.ActionButton(
            L.LoungeGame_Join,
            L.LoungeGame_JoinHint,
            () => JoinActivity(),
            true);
        sheet.Add(join);
        var seatHint = GameStyle.Label(
            L.LoungeBombPanel_SeatHint,
            14,
            GameStyle.Muted);
        sheet.Add(seatHint);
        var leave = CouncilVisual.ActionButton(
            L.LoungeBombPanel_CancelRegistration,
            L.LoungeBombPanel_CancelRegistrationHint,
            () => LeaveActivity());
        sheet.Add(leave);
        var begin = CouncilVisual.ActionButton(
            L.LoungeGame_Begin,
            L.LoungeGame_BeginHint,
            () => BeginActivity(),
            true);
        sheet.Add(begin);
        var start = CouncilVisual.ActionButton(
            L.LoungeGame_Open,
            L.LoungeGame_OpenHint,
            () => OpenActivity(),
            true);
        sheet.Add(start);
        var stop = CouncilVisual.ActionButton(
            L.LoungeBombPanel_StopAll,
            L.LoungeBombPanel_StopAllHint,
            () => StopActivities());
        sheet.Add(stop);
        sheet.Add(Framed(CouncilVisual.ActionButton(
            L.LoungeGame_Rules,
            L.LoungeGame_Rules,
            () => ShowActivityRules())));
        var layoutKey = (float[]?)null;
        var generation = 0;
        void Apply(CouncilActivitiesSnapshot data)
        {
            if (!ReferenceEquals(data, _model.Snapshot?.Activities))
                return;
            status.Text = data.Running?.Status
                          ?? L.LoungeInfinity_WaitingForTable;
            UpdateRegistration(data.Registration, data.Running is not null, status, timer,
                registration, seatHint, leave, join, begin, hint);
        }
        through.Add(Apply);
        ShowSheet(L.LoungeBombPanel_Title, sheet, through, info);

        _activityGameSheet = true;
        generation = _sheetGeneration;
        _arrangeActivityGame = ArrangeActivityGame;
        _activityCells = buttons;
        _activityNavigation = new GameNavigationGroup(AnswerFocusedCell);
        for (var i = 0; i < buttons.Length; i++)
            _activityNavigation.Add(buttons[i], i / Columns, 1 - i % Columns);
        UpdateActivityGame();
        return Task.CompletedTask;
    }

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
        if (Width <= 0) return;
        var width = Math.Clamp((Math.Min(Width, 800) - 20 - 32) / 5, 56, 72);
        foreach (var column in _seatGrid.ColumnDefinitions)
        {
            if (Math.Abs(column.Width.Value - width) > 0.5)
                column.Width = new GridLength(width);
        }
    }

    void UpdateSpeakingSeats()
    {
        var snapshot = _model.Snapshot;
        if (snapshot is null) return;
        for (var i = 0; i < _seats.Length && i < snapshot.LockedSeats.Length; i++)
        {
            var member = snapshot.Members.FirstOrDefault(item => item.Seat == i);
            _seats[i].Speaking(member is not null && _voice?.Speaking.Contains(member.PlayerId) == true);
        }
    }

    void ArrangeSeats(CouncilSnapshot snapshot)
    {
        var governance = snapshot.Governance?.Mode is CouncilModes.Heir or CouncilModes.Presence;
        for (var i = 0; i < _seats.Length; i++)
        {
            var seat = _seats[i];
            seat.IsVisible = i < snapshot.LockedSeats.Length;
            if (!seat.IsVisible) continue;
            var column = governance ? i - 1 : i;
            _seatGrid.SetColumn(seat, governance && i == 0 ? 2 : column % 5);
            _seatGrid.SetRow(seat, governance && i == 0 ? 0 : column / 5 + (governance ? 1 : 0));
            var human = snapshot.Members.FirstOrDefault(member => member.Seat == i);
            seat.Refresh(i, human, snapshot.LockedSeats[i],
                human is not null && _voice?.Speaking.Contains(human.PlayerId) == true);
            seat.Automate(human?.Name ?? L.LoungeRoom_Seat(i + 1),
                human is null ? Actions(snapshot, i) : Actions(snapshot, human, seat.FocusTarget),
                human?.PlayerId);
        }
    }

    void AddCouncilActions(VerticalStackLayout target, CouncilSnapshot s)
    {
        if (s.IsOwner)
            target.Add(CouncilVisual.ActionButton(L.LoungeCommunity_MembershipFee, L.LoungeCommunity_MembershipFeeHint, SetMembershipFee));
        if (s.IsOwner)
            target.Add(CouncilVisual.ActionButton(L.LoungeLifecycle_Delete, L.LoungeLifecycle_DeleteHint, DeleteCouncil));
        target.Add(CouncilVisual.ActionButton(L.LoungeInvitation_Title, L.LoungeInvitation_Create, () => CreateInvitation(s)));
        if (May(s, CouncilPermission.ManageMembers))
        {
            target.Add(CouncilVisual.ActionButton(L.LoungeCommunity_Members, string.Empty, () => ShowMembers(s)));
            target.Add(CouncilVisual.ActionButton(L.LoungeCommunity_Recall, string.Empty, () => RecallMember(s)));
        }
        if (May(s, CouncilPermission.ModerateChat))
            target.Add(CouncilVisual.ActionButton(L.LoungeCommunity_ClearChat, string.Empty, () => ClearChat(s)));
        if (s.CanManage)
            target.Add(CouncilVisual.ActionButton(L.LoungeCommunity_Audit, string.Empty, () => ShowAudit(s)));
    }

    static void AddCooperation(VerticalStackLayout target, List<Action<CouncilProgressSnapshot>> onProgress)
    {
        var panel = new VerticalStackLayout { Spacing = 10 };
        panel.Add(GameStyle.SectionTitle(L.LoungeCooperation_Title, 22));
        var summary = GameStyle.Label(string.Empty);
        panel.Add(summary);
        panel.Add(GameStyle.Label(L.LoungeCooperation_Rules, 14, GameStyle.Muted));
        var goals = new GrowthList<CouncilCooperativeGoal>(static goal => goal.Id,
            static goal =>
            {
                var label = GameStyle.Label(string.Empty);
                Goal(label, goal);
                return label;
            },
            static (view, goal) => Goal((Label)view, goal));
        panel.Add(goals);
        var trophies = GameStyle.Label(string.Empty, 15);
        panel.Add(GameStyle.SectionTitle(L.LoungeCooperation_History, 22));
        panel.Add(trophies);
        target.Add(GameStyle.Surface(panel, null, 14));
        onProgress.Add(progress => Apply(progress, summary, goals, trophies));
    }
}
