/*
 * Works out what the viewer of a council snapshot may do, using the owner flag, the viewer's own
 * member entry and the moderator permissions in governance. May is the base check that the other
 * methods and PersonActionPlan build on. CanManage ranks the owner, moderators and deputies
 * against a target member.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

public static partial class CouncilRights
{
    /// <summary>
    /// This reads as IsOwner || (moderator &amp;&amp; flag). Owners pass every check, and
    /// moderators need the flag in ModeratorPermissions. With no governance the mask is None, so a
    /// moderator fails any non-empty permission.
    /// </summary>
    public static bool May(CouncilSnapshot s, CouncilPermission permission) =>
        s.IsOwner || s.Members.FirstOrDefault(a => a.PlayerId == s.ViewerId)?.Role == CouncilRole.Moderator
            && (s.Governance?.ModeratorPermissions ?? CouncilPermission.None).HasFlag(permission);

    public static bool IsDeputy(CouncilSnapshot s) =>
        s.Members.FirstOrDefault(a => a.PlayerId == s.ViewerId)?.IsDeputy == true;

    /// <summary>
    /// A non-owner can never manage the owner. A moderator target can be managed only by a deputy
    /// viewer, and only if the target is not a deputy too.
    /// </summary>
    public static bool CanManage(CouncilSnapshot s, CouncilMember m) =>
        s.IsOwner || m.Role != CouncilRole.Owner
            && (m.Role != CouncilRole.Moderator || IsDeputy(s) && !m.IsDeputy);

    public static bool MayInvite(CouncilSnapshot s) =>
        s.InvitedPlayers is not null
        && (s.IsOwner || s.Governance is not null
            && May(s, CouncilPermission.Seats));

    /// <summary>
    /// Seat candidates: members other than the viewer and the room owner who are unseated, unmuted,
    /// not already requesting, inside the viewer's rank and not yet invited.
    /// </summary>
    public static CouncilMember[] Invitable(CouncilSnapshot s) =>
        MayInvite(s)
            ? s.Members.Where(a => a.PlayerId != s.ViewerId
                && a.PlayerId != s.Room.OwnerId && !a.Seat.HasValue
                && !a.Muted && !a.VoiceMuted && !a.RequestedSeat
                && CanManage(s, a) && !s.InvitedPlayers.Contains(a.PlayerId)).ToArray()
            : [];

    public static bool CanSitDirectly(CouncilSnapshot s) =>
        s.IsOwner || s.Governance?.MicAccess == CouncilAccess.Free
        || s.Governance?.MicAccess == CouncilAccess.Staff
            && (s.Room.Joined || s.CanManage)
        || s.Governance is not null
            && May(s, CouncilPermission.Seats);
}
