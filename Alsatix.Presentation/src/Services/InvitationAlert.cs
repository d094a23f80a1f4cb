/*
 * Remembers which invitation ids have already alerted, capped at the 1000 most recent, and turns
 * server invitations into display text and an alert check. Export returns the ids oldest first, in
 * a form the constructor accepts back.
 */
namespace Alsatix.Presentation.Services;

using Alsatix.Contracts;

public sealed class InvitationAlertHistory(IEnumerable<Guid> restored)
{
    /// <summary>
    /// Distinct keeps each id's first position, then only the last 1000 of those remain.
    /// </summary>
    private readonly List<Guid> _ids = restored.Distinct().TakeLast(1000).ToList();

    public bool Claim(Guid id)
    {
        if(id == Guid.Empty || _ids.Contains(id)) return false;
        _ids.Add(id);
        // Dropping index 0 evicts the oldest id, holding the count at 1000.
        if(_ids.Count > 1000) _ids.RemoveAt(0);
        return true;
    }

    public Guid[] Export() => [.. _ids];
}

/// <summary>
/// Display-only invitations. Every value comes from the typed server contract.
/// </summary>
public static class InvitationText
{
	public static string Describe(PlayerInvitation invitation)
		=> invitation.Kind switch
		{
			PlayerInvitationDelivery.Table => Localization.L.Invitation_Table(
				invitation.SenderName,
				ViewModels.PrivateTableViewModel.NameForRules(invitation.Subject)),
			PlayerInvitationDelivery.SpectatorTicket => Localization.L.Invitation_Watch(
				invitation.SenderName,
				ViewModels.PrivateTableViewModel.NameForRules(invitation.Subject)),
			PlayerInvitationDelivery.Lounge => Localization.L.Invitation_Lounge(
				invitation.SenderName,
				invitation.Subject),
			_ => Localization.L.Invitation_New
		};

	/// <summary>
	/// An invitation expiring exactly at now no longer alerts.
	/// </summary>
	public static bool CanAlert(PlayerInvitation invitation, DateTimeOffset now) =>
		!invitation.Read && !invitation.Muted && invitation.ExpiresAt > now;
}
