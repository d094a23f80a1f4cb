/*
 * Builds the council room's bottom sheets: the people list, one member's details, the supporters
 * ranking, reactions and the room options menu. Most of them read the current _model.Snapshot,
 * build a stack of buttons or labels, and pass it to Sheet along with the control that should
 * regain focus on close. Sheet closes any open sheet and lays out the title, close button and
 * body. It overlays the result on _root above a scrim and defers a screen reader announcement that
 * a generation counter can cancel. SizeActivitySheet then fits the sheet's height to its measured
 * content whenever the sheet resizes.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
using static Alsatix.Presentation.ViewModels.CouncilDisplayText;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage {
    /// <summary>
    /// Rebuilds the people sheet from the current snapshot and does nothing when no snapshot is
    /// loaded. Focus returns to _members when the sheet closes.
    /// </summary>
    private Task RenderSnapshot() {
        if (_model.Snapshot is not { } snapshot) return Task.CompletedTask;
        var content = new VerticalStackLayout { Spacing = 8 };
        // Counts the members that ClearSeatsScope.CanClear accepts. The count both gates the clear
        // button and goes into its label, and a second scope carries it into the confirmation.
        var clearable = snapshot.Members.Count(new ClearSeatsScope { s = snapshot, page = this }.CanClear);
        if (May(snapshot, CouncilPermission.Seats) && clearable > 0)
            content.Add(CouncilVisual.Button(L.LoungeRoom_ClearCount(clearable), ClearCountAutomation(),
                new ClearSeatsScope { s = snapshot, page = this, clearable = clearable }.ConfirmClearAsync));
        content.Add(CouncilVisual.Button(L.LoungeRoom_BrowsePeople, BrowsePeopleAutomation(), () => BrowsePeopleAsync(CouncilPeopleKinds.Present)));
        var peopleButtons = new List<(Button Button, CouncilMember Member)>();
        // Only the first 100 members in snapshot order are shown. Those are then sorted with the
        // room owner first (descending puts true above false) and the rest by Role.
        foreach (var member in snapshot.Members.Take(100)
                     .OrderByDescending(member => member.PlayerId == snapshot.Room.OwnerId)
                     .ThenBy(member => member.Role)) {
            var who = member;
            // Picks one suffix in priority order, so a pending seat request beats the owner,
            // deputy and moderator labels. Seat indexes are zero-based, so RequestedSeatIndex 2
            // shows as seat 3, and a request with no index reads as a mic request.
            var role = member.RequestedSeat
                ? member.RequestedSeatIndex.HasValue
                    ? L.LoungeRoom_RequestedSeat(member.RequestedSeatIndex.Value + 1)
                    : L.Common_ListSeparator + L.LoungeRoom_RequestedMic
                : member.Role == CouncilRole.Owner ? L.Common_ListSeparator + L.LoungeRoom_OwnerLabel
                : member.IsDeputy ? L.Common_ListSeparator + L.LoungeDisplay_Deputy
                : member.Role == CouncilRole.Moderator ? L.Common_ListSeparator + L.LoungeDisplay_Moderator
                : "";
            // A null invite list counts as not invited.
            var invitedBadge = (snapshot.InvitedPlayers?.Contains(who.PlayerId) ?? false)
                ? L.Common_ListSeparator + L.LoungeInvite_Invited
                : "";
            // The automation id joins a fixed prefix with the player id, so each row's id is
            // distinct as long as the player ids are.
            var button = CouncilVisual.Button(
                member.Name + role + invitedBadge + CouncilMuteText.MuteSuffix(member), MemberAutomationPrefix() + who.PlayerId,
                () => ShowMember(who));
            button.ImageSource = GrowthVisual.AvatarArt(member.Avatar);
            peopleButtons.Add((button, member));
            content.Add(button);
        }
        Sheet(
            L.LoungeRoom_PeopleTitle(snapshot.Room.Online),
            content,
            _members);
        // Member actions are attached only after Sheet has placed the content in the sheet.
        foreach (var (button, member) in peopleButtons) AddCouncilMemberAction(button, member);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows a detail sheet for one member, resolved through Fresh against the current snapshot
    /// rather than using the row's value as passed. With no return target given, Sheet falls back
    /// to the stored target or _options.
    /// </summary>
    private Task ShowMember(CouncilMember visibleMember) {
        if (_model.Snapshot is not { } snapshot) return Task.CompletedTask;
        var member = Fresh(snapshot, visibleMember);
        var stack = new VerticalStackLayout { Spacing = 10 };
        stack.Add(CouncilVisual.Picture(GrowthVisual.AvatarArt(member.Avatar), 76));
        // Club details appear only for members that have a club.
        if (member.Club is { } club)
            stack.Add(GameStyle.Label(L.LoungeRoom_ClubDetails(club.Level,
                    Badge(club.Level, club.Badge),
                    club.Lit ? L.LoungeDisplay_Lit : L.LoungeDisplay_Dim, club.Points), 17,
                bold: true));
        // Choosing a menu item runs it for this member with null as the extra argument.
        MenuSection(stack, CouncilMemberActions(snapshot, member), item => RunMemberActionAsync(member, item, null));
        Sheet(member.Name, stack);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Lists supporters in snapshot order, numbered from 1. A missing snapshot or an empty ranking
    /// shows the no-gifts message instead.
    /// </summary>
    private Task ShowRanking() {
        var stack = new VerticalStackLayout { Spacing = 12 };
        var rankings = _model.Snapshot?.Ranking ?? System.Array.Empty<CouncilRanking>();
        if (rankings.Length == 0)
            stack.Add(GameStyle.Label(L.LoungeRoom_NoGiftsYet, 16, GameStyle.Muted));
        var index = 1;
        foreach (var ranking in rankings)
            stack.Add(GameStyle.Label(string.Create(UiText.Culture, $"{index++}. {ranking.Name} {ranking.Points:N0}"), 18,
                bold: true));
        Sheet(L.LoungeRoom_Supporters, stack, _ranking);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The return target is set before refreshing because Sheet uses _sheetReturnTarget when no
    /// returnFocus is passed, so the gifts sheet gives focus back to _gifts.
    /// </summary>
    private Task ShowGifts() {
        _sheetReturnTarget = _gifts;
        return RefreshGifts(null, false);
    }

    /// <summary>
    /// Maps known reaction codes to localized names. An unknown code is shown as its raw text, and
    /// only null falls back to the unknown label.
    /// </summary>
    private static string ReactionName(string? code) => code switch {
        TableReactions.Smile => L.LoungeReaction_Smile,
        TableReactions.Laugh => L.LoungeReaction_Laugh,
        TableReactions.Heart => L.LoungeReaction_Heart,
        TableReactions.Clap => L.LoungeReaction_Clap,
        TableReactions.Wow => L.LoungeReaction_Wow,
        TableReactions.Hello => L.LoungeReaction_Hello,
        TableReactions.Thanks => L.LoungeReaction_Thanks,
        TableReactions.GoodLuck => L.LoungeReaction_GoodLuck,
        TableReactions.Cheer => L.LoungeReaction_Cheer,
        TableReactions.Trophy => L.LoungeReaction_Trophy,
        TableReactions.Coffee => L.LoungeReaction_Coffee,
        TableReactions.Flower => L.LoungeReaction_Flower,
        _ => code ?? L.LoungeReaction_Unknown,
    };

    private Task ShowReactions() {
        var stack = new VerticalStackLayout { Spacing = 8 };
        // Joy sticker codes are appended after the standard codes only when the snapshot flag is
        // true. A missing snapshot hides them.
        var codes = TableReactions.Codes
            .Concat(_model.Snapshot?.JoyStickers == true
                ? TableReactions.JoyCodes
                : Array.Empty<string>());
        foreach (var code in codes) {
            var current = code;
            var button = CouncilVisual.Button(ReactionName(current), ReactionAutomationPrefix() + current,
                () => PerformAsync(CouncilAction.Reaction, text: current));
            // The icon source puts the code between a fixed prefix and suffix, so each code maps
            // to its own image name.
            button.ImageSource = ReactionImagePrefix() + current + ReactionImageSuffix();
            stack.Add(button);
        }
        Sheet(L.LoungeRoom_Reactions, stack, _reactions);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the room menu with its buttons in the order added. Many of them depend on the
    /// snapshot carrying a section (activities, progress, economy, rocket), on the viewer being
    /// owner or manager, or on the ban permission.
    /// </summary>
    private Task ShowOptions() {
        if (_model.Snapshot is not { } snapshot) return Task.CompletedTask;
        var stack = new VerticalStackLayout { Spacing = 10 };
        stack.Add(CouncilVisual.Button(L.LoungeRoom_CopyId, CopyIdAutomation(), new RoomMenuScope { s = snapshot, page = this }.CopyIdAsync));
        stack.Add(CouncilVisual.Button(L.LoungeRoom_RequestMic, RequestMicAutomation(), new RoomMenuScope { s = snapshot, page = this }.ChooseSeat));
        stack.Add(CouncilVisual.Button(L.LoungeRoom_Games, GamesAutomation(), ReturnToLoungeAsync));
        if (snapshot.Activities is not null)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_Activities, ActivitiesAutomation(), ShowActivities));
        stack.Add(CouncilVisual.Button(L.LoungeRoom_Music, MusicAutomation(), ManageMusicAsync));
        if (snapshot.Progress is not null)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_ClubTasks, ClubTasksAutomation(), LoungeProgressAsync));
        if (snapshot.Economy is not null)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_Upgrades, UpgradesAutomation(), ShowEconomy));
        if (snapshot.Rocket is not null)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_RocketChest, RocketChestAutomation(), ShowRocketAsync));
        if (snapshot.Progress is not null)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_GiftBag, GiftBagAutomation(), LoungeGrowthAsync));
        stack.Add(CouncilVisual.Button(L.LoungeRoom_AudioSettings, AudioSettingsAutomation(), ShowAudioSettings));
        stack.Add(CouncilVisual.Button(L.LoungeRoom_Store, StoreAutomation(), new RoomMenuScope { s = snapshot, page = this }.OpenStoreAsync));
        if (snapshot.IsOwner)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_Settings, SettingsAutomation(), new RoomMenuScope { s = snapshot, page = this }.EditRoomAsync));
        if (snapshot.IsOwner)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_Picture, PictureAutomation(), ManagePictureAsync));
        // AddCouncilActions inserts its entries here, between the owner-only entries and the
        // membership and ban entries.
        AddCouncilActions(stack, snapshot);
        if (snapshot.CanManage)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_BrowseMemberships, MembershipsAutomation(), () => ShowMembersSheet(snapshot)));
        if (May(snapshot, CouncilPermission.Ban))
            stack.Add(CouncilVisual.Button(L.LoungeRoom_BrowseBanned, BrowseBannedAutomation(), () => BrowsePeopleAsync(CouncilPeopleKinds.Banned)));
        if (May(snapshot, CouncilPermission.Ban))
            stack.Add(CouncilVisual.Button(L.LoungeRoom_Banned, BannedAutomation(), new RoomMenuScope { s = snapshot, page = this }.ShowBanned));
        if (snapshot.IsOwner)
            stack.Add(CouncilVisual.Button(L.LoungeRoom_Pause, PauseAutomation(), PauseRoomAsync));
        Sheet(L.LoungeRoom_Options, stack, _options);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces any open sheet with a new one anchored to the bottom of _root. returnFocus names
    /// the control to focus after closing. A header or footer switches the layout from a scrolling
    /// stack to a grid whose body row scrolls.
    /// </summary>
    private void Sheet(string title, View body, View? returnFocus = null,
        View? header = null, View? footer = null) {
        // The target is resolved before CloseSheet and stored after it, so the value chosen here
        // is the one the new sheet keeps. The fallback order is the argument, then the stored
        // target, then _options.
        var requestedReturnFocus = returnFocus ?? _sheetReturnTarget ?? _options;
        CloseSheet(false);
        _sheetReturnTarget = requestedReturnFocus;
        var content = new VerticalStackLayout { Spacing = 14 };
        var titleRow = new Grid {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(48) },
        };
        titleRow.Add(GameStyle.SectionTitle(title, 22));
        // The close button is an icon with empty text, so its screen reader description names the
        // sheet being closed.
        var close = CouncilVisual.Button("", CloseSheetAutomation(), new SheetScope { page = this }.Close);
        close.ImageSource = CloseIcon();
        close.Padding = 14;
        close.WidthRequest = close.HeightRequest = 48;
        SemanticProperties.SetDescription(close, L.LoungeRoom_CloseSheet(title));
        titleRow.Add(close, 1);
        View sheetContent;
        // If both footer and header are given, this branch wins and the header is not shown.
        if (footer is not null) {
            var grid = new Grid { RowSpacing = 12 };
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            grid.Add(titleRow);
            grid.Add(new ScrollView { Content = body }, 0, 1);
            grid.Add(footer, 0, 2);
            sheetContent = grid;
        } else if (header is null) {
            content.Add(titleRow);
            content.Add(body);
            sheetContent = content;
        } else {
            var grid = new Grid { RowSpacing = 14 };
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            grid.Add(titleRow);
            grid.Add(header, 0, 1);
            grid.Add(new ScrollView { Content = body }, 0, 2);
            sheetContent = grid;
        }
        // Only the plain stack is wrapped in a ScrollView here. The grid layouts already scroll
        // their body row, so their title, header and footer stay fixed.
        _sheet = GameStyle.Surface(footer is null && header is null
            ? new ScrollView { Content = sheetContent }
            : sheetContent);
        _sheet.VerticalOptions = LayoutOptions.End;
        _sheet.Margin = new Thickness(8, 0, 8, 8);
        _sheet.MaximumWidthRequest = 650;
        // Caps the height at 76% of the page but never below 260, so a 1000-high page gives 760
        // and a 300-high page gives 260. SizeActivitySheet later replaces this cap.
        _sheet.MaximumHeightRequest = Math.Max(260, Height * .76);
        _sheet.Shadow = GameStyle.Lift(Colors.Black, .45f, 25,
            new Point(0, -5));
        _sheet.SizeChanged += delegate {
            SizeActivitySheet();
        };
        _sheetAccessibility = new(_roomLayout, false);
        // The scrim is added before the sheet, and the sheet also gets ZIndex 45, so the sheet
        // draws above the scrim.
        _root.Add(CouncilSheetScrim());
        _sheet.ZIndex = 45;
        _sheet.SizeChanged += delegate {
            SizeActivitySheet();
        };
        _sheetContent = sheetContent;
        _root.Add(_sheet);
        // Each sheet gets a new generation number. The deferred announcement is skipped if another
        // sheet opened in the meantime or this one has left the visual tree.
        var generation = ++_sheetGeneration;
        Dispatcher.Dispatch(() => {
            if (generation != _sheetGeneration || _sheet?.Parent is null) return;
            _ = _sheetAccessibility!.AnnounceOpenedAsync(title);
        });
    }

    /// <summary>
    /// Fits the sheet's height to its content. Does nothing when no sheet is open or before layout
    /// has given the page a size.
    /// </summary>
    private void SizeActivitySheet() {
        if (_sheet is null || _sheetContent is null || Width <= 0 || Height <= 0) return;
        _arrangeActivityGame?.Invoke();
        // Mirrors the sheet's width: page width minus the 8-unit side margins, capped at 650,
        // minus 36, and at least 200. A 400-wide page gives 348, and a 1000-wide page gives 614.
        var contentWidth = Math.Max(200, Math.Min(650, Width - 16) - 36);
        var natural = ((IView)_sheetContent).Measure(contentWidth, double.PositiveInfinity).Height + 36;
        // Activity game sheets may use the page height less 16, others 76% of it. The 200 floor
        // keeps the maximum above 140, so Math.Clamp never gets a minimum larger than its maximum.
        _sheet.MaximumHeightRequest = Math.Max(200, _activityGameSheet
            ? Height - 16 : Height * .76);
        // For example, an 800-high page with a natural height of 500 gives a maximum of 608 and a
        // height of 500. A natural height of 100 is raised to 140.
        _sheet.HeightRequest = Math.Clamp(natural, 140, _sheet.MaximumHeightRequest);
    }
}
