/*
 * Keeps an invitation's detail text in step with the shared invitation session while the page is
 * on screen. It also turns off entry once the signed-in account no longer matches the one the page
 * was opened for. OnAppearing takes the current session, subscribes Render to its Changed event
 * and renders once. OnDisappearing unsubscribes and clears the session, so a hidden page is not
 * updated.
 */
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
    /// Any difference in player id or server, or an expired login, counts as a different account.
    /// </summary>
    private bool SameAccount =>
        _actor == OnlineServices.Current.Player?.PlayerId
        && _server == OnlineServices.Current.Server
        && !OnlineServices.Current.LoginExpired;

    private void Render()
    {
        _enter.IsEnabled = SameAccount;
        if (!SameAccount)
        {
            _description.Text = L.PendingLoungeInvitation_Changed;
            return;
        }
        var invitation = _session?.Inbox.Items.FirstOrDefault(item => item.Id == _invitationId);
        // If the session has no item with this id, the previous description text stays as it was.
        if (invitation is not null)
        {
            _description.Text = InvitationText.Describe(invitation);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _session = InvitationSession.Current;
        if (_session is not null)
        {
            _session.Changed += Render;
        }
        Render();
    }

    protected override void OnDisappearing()
    {
        if (_session is not null)
        {
            _session.Changed -= Render;
        }
        _session = null;
        base.OnDisappearing();
    }
}
