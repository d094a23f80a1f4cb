/*
 * Shows, refreshes and withdraws the council seat invitation card on the page. Pushed updates
 * arrive through Invite, which announces new invites, while EnsureInvite quietly reconciles the
 * card against each snapshot. Both paths lead into ShowCouncilSeatInvitation. Invites are compared
 * by a key made of inviter id and expiry ticks, and an invite whose key matches _answeredInvite is
 * skipped. The card and its controls are built on first use and reused, and a one-second
 * dispatcher timer drives the countdown while the card is up.
 */
namespace Alsatix.AccessibilityLab.Pages;

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;
using Alsatix.AccessibilityLab.Services;
using Grid = Microsoft.Maui.Controls.Grid;
using GridLength = Microsoft.Maui.GridLength;

using GridUnitType = Microsoft.Maui.GridUnitType;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Two invites with the same inviter and the same expiry instant count as one, so a repeated
    /// push of the same invite neither resets the countdown nor re-announces it.
    /// </summary>
    static string InviteKey(CouncilSeatInvite invite)
        => invite.InviterId + ":" + invite.ExpiresAt.UtcTicks;

    /// <summary>
    /// A non-null invite is shown with an announcement. A null one hides the card only when the
    /// caller marks it cleared and a card is actually up, so a null push with nothing showing stays
    /// silent.
    /// </summary>
    void Invite(CouncilSeatInvite? invite, bool cleared)
    {
        if (invite is not null)
        {
            ShowCouncilSeatInvitation(invite, true);
            return;
        }

        if (!cleared || _invite is null) return;
        HideInviteCard();
        // The spoken "ended" notice is queued only while the page is visible and in the
        // foreground.
        if (_visible && _rewardForeground)
            _announcements.Enqueue(L.LoungeInvite_Ended);
    }

    /// <summary>
    /// Snapshot reconciliation never announces. It hides the card when the snapshot carries no
    /// invite, and it shows a pending invite only when its key differs from the one on screen, so
    /// repeated snapshots of the same invite do nothing.
    /// </summary>
    void EnsureInvite(CouncilSnapshot snapshot)
    {
        var pending = snapshot.MyInvite;
        if (pending is null)
        {
            if (_invite is not null) HideInviteCard();
            return;
        }

        // An already answered invite stays suppressed even while later snapshots still report it.
        if (InviteKey(pending) == _answeredInvite) return;

        bool changed = _invite is null || InviteKey(_invite) != InviteKey(pending);
        if (changed)
            ShowCouncilSeatInvitation(pending, false);
    }

    void ShowCouncilSeatInvitation(
        CouncilSeatInvite invite,
        bool announceArrival)
    {
        if (InviteKey(invite) == _answeredInvite)
            return;

        // changed must be computed before _invite is overwritten, since it compares against the
        // invite shown until now.
        bool changed = _invite is null || InviteKey(_invite) != InviteKey(invite);
        _invite = invite;

        if (changed)
        {
            // The countdown restarts only for a new invite. Time left under five seconds or over
            // CouncilCatalog.InviteSeconds falls back to the full InviteSeconds window; otherwise
            // the real remainder is used. For example, an invite expiring in 3 seconds still gets
            // the full window, while one expiring in 12 seconds gets 12 if InviteSeconds is at
            // least 12.
            _inviteShownAt = DateTimeOffset.UtcNow;
            var remaining = invite.ExpiresAt - _inviteShownAt;
            _inviteDeadline = _inviteShownAt + (
                remaining < TimeSpan.FromSeconds(5) ||
                remaining > TimeSpan.FromSeconds(CouncilCatalog.InviteSeconds)
                    ? TimeSpan.FromSeconds(CouncilCatalog.InviteSeconds)
                    : remaining);
        }

        // Invitation assigns the title, face and clock fields on first use, so it has to run
        // before the next lines touch them.
        var card = Invitation();
        _inviteTitle.Text = CouncilInvites.Heading(invite);
        _inviteFace.Source = GrowthVisual.AvatarArt(invite.InviterAvatar);
        UpdateInviteClock();
        card.IsVisible = true;
        FitInvite();

        // The timer is created once and reused. Removing the handler before adding it keeps
        // repeated calls from subscribing OnInviteTick twice.
        _inviteClock ??= Dispatcher.CreateTimer();
        _inviteClock.Interval = TimeSpan.FromSeconds(1);
        _inviteClock.Tick -= OnInviteTick;
        _inviteClock.Tick += OnInviteTick;
        _inviteClock.Start();

        // A refresh of the same invite, or any snapshot-driven show, stops here without animation,
        // sound or speech.
        if (!changed || !announceArrival)
            return;

        // Unless reduced motion is on, the card starts faded, lowered and slightly shrunk, and the
        // three animations run unawaited in parallel.
        if (!CelebrationMotion.Reduced)
        {
            card.Opacity = 0;
            card.TranslationY = 26;
            card.Scale = 0.96;
            _ = card.FadeToAsync(1, 220, Easing.CubicOut);
            _ = card.TranslateToAsync(0, 0, 320, Easing.SpringOut);
            _ = card.ScaleToAsync(1, 320, Easing.SpringOut);
        }

        var heading = CouncilInvites.Heading(invite);
        // In the foreground, the sound and the queued announcement play, followed 450 ms later by
        // AnnounceFirstOffer. Otherwise the heading is spoken directly, but only when the current
        // carry session is this page's.
        if (_visible && _rewardForeground)
        {
            SocialSoundSession.Play(GameSound.SocialCouncilInvite);
            _announcements.Enqueue(L.LoungeInvite_Announcement(heading), true);
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(450), AnnounceFirstOffer);
        }
        else if (CouncilCarrySession.Current == _carry)
            GameInteractionSession.Speak(
                L.LoungeInvite_Announcement(heading));
    }

    /// <summary>
    /// Built once and cached in _inviteCard. Later calls return the same Border, which is added to
    /// _root only on the first build.
    /// </summary>
    Border Invitation()
    {
        if (_inviteCard is not null) return _inviteCard;
        var avatar = _inviteFace = new Image { WidthRequest = 50, HeightRequest = 50, Aspect = Aspect.AspectFill, InputTransparent = true,
            Clip = new EllipseGeometry { Center = new Microsoft.Maui.Graphics.Point(25, 25), RadiusX = 25, RadiusY = 25 } };
        var ring = new Border { WidthRequest = 56, HeightRequest = 56, StrokeThickness = 2.5,
            Stroke = new LinearGradientBrush(new GradientStopCollection { new(Microsoft.Maui.Graphics.Color.FromArgb("#2CC9A2"), 0), new(Microsoft.Maui.Graphics.Color.FromArgb("#E89AC4"), 1) }, new(0,0), new(1,1)), StrokeShape = new Ellipse(), BackgroundColor = Colors.Transparent, InputTransparent=true };
        var frame = new Grid { WidthRequest = 56, HeightRequest = 56, VerticalOptions = LayoutOptions.Center, Children = { ring, avatar } };
        avatar.HorizontalOptions = avatar.VerticalOptions = LayoutOptions.Center;
        // The avatar frame is decorative and is kept out of the accessibility tree; the title, a
        // level-2 heading, carries the invite for screen readers.
        foreach (var item in new View[] { frame, ring, avatar }) AutomationProperties.SetIsInAccessibleTree(item, false);
        _inviteTitle = GameStyle.Label(L.Common_Loading, 17, Microsoft.Maui.Graphics.Colors.White, true); _inviteTitle.MaxLines = 2; _inviteTitle.LineBreakMode = LineBreakMode.WordWrap; SemanticProperties.SetHeadingLevel(_inviteTitle, SemanticHeadingLevel.Level2);
        _inviteTime = GameStyle.Label(L.Common_Loading, 13, Microsoft.Maui.Graphics.Color.FromArgb("#D8F8F0"));
        // The countdown text and progress bar are hidden from assistive technology.
        AutomationProperties.SetIsInAccessibleTree(_inviteTime, false);
        _inviteTrack = new BoxView { HeightRequest=4, CornerRadius=2, Color=Microsoft.Maui.Graphics.Color.FromArgb("#FFF3D27A"), HorizontalOptions=LayoutOptions.Start, InputTransparent=true };
        AutomationProperties.SetIsInAccessibleTree(_inviteTrack, false);
        Grid bar = new() { HeightRequest = 4, Children = { new BoxView { HeightRequest=4, CornerRadius=2, Color=Microsoft.Maui.Graphics.Color.FromArgb("#40FFFFFF"), InputTransparent=true }, _inviteTrack } };
        AutomationProperties.SetIsInAccessibleTree(bar, false); AutomationProperties.SetExcludedWithChildren(bar, true);
        var text = new VerticalStackLayout { Spacing=4, VerticalOptions=LayoutOptions.Center, Children={_inviteTitle,_inviteTime,bar} };
        Grid row = new() { ColumnSpacing=12 }; row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto)); row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star)); row.Add(frame); row.Add(text, 1);
        // Accept calls AnswerInvite(true, false), Decline calls AnswerInvite(false, false) and Not
        // today calls AnswerInvite(false, true).
        _inviteAccept = CouncilVisual.Button(L.LoungeInvite_Accept, AutomationIds.LoungeInviteAccept, () => AnswerInvite(true, false), true);
        var decline = CouncilVisual.DarkButton(CouncilVisual.Button(L.LoungeInvite_Decline, AutomationIds.LoungeInviteDecline, () => AnswerInvite(false, false)));
        var later = CouncilVisual.DarkButton(CouncilVisual.Button(L.LoungeInvite_NotToday, AutomationIds.LoungeInviteLater, () => AnswerInvite(false, true)));
        foreach (var item in new[] { _inviteAccept, decline, later })
        {
            item.MinimumHeightRequest = 46;
            item.Padding = new Thickness(10, 6);
            item.CornerRadius = 23;
        }
        later.FontSize = 13;
        // Accept and Not today each get 1.25 star columns against Decline's 1 star.
        var actions = new Grid { ColumnSpacing=8 }; actions.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.25, GridUnitType.Star))); actions.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star)); actions.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.25, GridUnitType.Star))); actions.Add(_inviteAccept); actions.Add(decline, 1); actions.Add(later, 2);
        var content = new Grid { RowSpacing=12 }; content.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); content.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); content.Add(row); content.Add(actions,0,1);
        // The card starts hidden, is bottom-aligned, is capped at 440 wide and drawn at ZIndex 60;
        // ShowCouncilSeatInvitation makes it visible.
        _inviteCard = new Border { Content=content, Padding=new Thickness(14,14,14,12), StrokeThickness=1.2,
            Stroke=new LinearGradientBrush(new GradientStopCollection { new(Microsoft.Maui.Graphics.Color.FromArgb("#4FE8FF"),0), new(Microsoft.Maui.Graphics.Color.FromArgb("#C9A0FF"),1) },new(0,0),new(1,1)),
            Background=new LinearGradientBrush(new GradientStopCollection { new(Microsoft.Maui.Graphics.Color.FromArgb("#27F7FA"),0), new(Microsoft.Maui.Graphics.Color.FromArgb("#8E61D9"),0.55f), new(Microsoft.Maui.Graphics.Color.FromArgb("#C9926E"),1) },new(0,0),new(1,1)),StrokeShape=new RoundRectangle{CornerRadius=24},Shadow=GameStyle.Lift(Microsoft.Maui.Graphics.Color.FromArgb("#A8D6F7"),0.55f,18,new(0,6)), HorizontalOptions=LayoutOptions.Fill, VerticalOptions=LayoutOptions.End, MaximumWidthRequest=440, ZIndex=60, IsVisible=false };
        _root.Add(_inviteCard);
        return _inviteCard;
    }
}
