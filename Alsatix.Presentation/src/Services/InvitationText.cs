/*
 * Builds the alert text for a player invitation and decides whether it may still alert. Table and
 * Watch name their rules through NameForRules, Lounge shows the subject as given, and any other
 * kind gets a generic line.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Pure invitation text policy that is independent of Avalonia windows.</summary>
public static class InvitationText
{
    public static string Describe(PlayerInvitation invitation) => invitation.Kind switch
    {
        InvitationKind.Table => L.Invitation_Table(invitation.SenderName,
            ViewModels.PrivateTableViewModel.NameForRules(invitation.Subject)),
        InvitationKind.Watch => L.Invitation_Watch(invitation.SenderName,
            ViewModels.PrivateTableViewModel.NameForRules(invitation.Subject)),
        InvitationKind.Lounge => L.Invitation_Lounge(invitation.SenderName, invitation.Subject),
        _ => L.Invitation_New,
    };

    /// <summary>
    /// An invitation alerts only while it is unread, unmuted and strictly before its expiry, so an
    /// ExpiresAt equal to now already blocks it.
    /// </summary>
    public static bool CanAlert(PlayerInvitation invitation, DateTimeOffset now) =>
        !invitation.Read && !invitation.Muted && invitation.ExpiresAt > now;
}
