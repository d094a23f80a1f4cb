/*
 * Shows one invitation's description and an enter button, and keeps them current while the page is
 * visible by subscribing Refresh to the session's Changed event between appearing and
 * disappearing.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.AccessibilityLab.Controls;

namespace Alsatix.AccessibilityLab.Pages;

internal sealed class CouncilInvitationDetailsPage : ClubPage
{
    private readonly Guid _invitationId;
    private readonly Guid? _actor;
    private readonly Uri _server;
    private readonly Label _description;
    private readonly Button _enter;
    private InvitationSession? _session;
    /// <summary>
    /// True only while the same player is signed in to the same server with a login that has not
    /// expired.
    /// </summary>
    private bool SameAccount=>_actor==OnlineServices.Current.Player?.PlayerId && _server==OnlineServices.Current.Server && !OnlineServices.Current.LoginExpired;

    public CouncilInvitationDetailsPage(PlayerInvitation invitation) : base(L.PendingLoungeInvitation_Title)
    {
        _invitationId=invitation.Id;
        _actor=OnlineServices.Current.Player?.PlayerId;
        _server=OnlineServices.Current.Server;
        _description=GameStyle.Label(InvitationText.Describe(invitation));
        _enter=GameStyle.Button(L.PendingLoungeInvitation_Enter,"CouncilInvitationEnter",()=>EnterCouncil(invitation));
        Body.Add(_description);
        Body.Add(_enter);
    }

    private void Refresh()
    {
        _enter.IsEnabled=SameAccount;
        if(!SameAccount){_description.Text=L.PendingLoungeInvitation_Changed;return;}
        var invitation=_session?.Inbox.Items.FirstOrDefault(IsThisInvitation);
        // If the invitation is no longer in the inbox, the last description stays.
        if(invitation is not null)_description.Text=InvitationText.Describe(invitation);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _session=InvitationSession.Current;
        if(_session is not null)_session.Changed+=Refresh;
        Refresh();
    }

    protected override void OnDisappearing()
    {
        // Unsubscribing stops the session from refreshing a page that is off screen.
        if(_session is not null)_session.Changed-=Refresh;
        _session=null;
        base.OnDisappearing();
    }

    private bool IsThisInvitation(PlayerInvitation a)=>a.Id==_invitationId;

    private async void EnterCouncil(PlayerInvitation invitation)
    {
        // Checked again on entry, because the account can change after the button was last
        // enabled.
        if(!SameAccount)return;
        await CommunityNavigation.EnterCouncilAsync(this,invitation.TargetId);
    }
}
