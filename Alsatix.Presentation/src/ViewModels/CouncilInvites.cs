using System;
using System.Linq;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;
/// Seat-invitation alerts — the policy shell shows, from snapshot transitions alone.
public static class CouncilInvites
{
    static bool Same(CouncilSnapshot previous, CouncilSnapshot a) =>
        previous is not null && previous.Room.Id == a.Room.Id && previous.ViewerId == a.ViewerId;

    /// The invite to announce — only an invitation that newly arrived, except on a change.
    public static CouncilSeatInvite Arrived(CouncilSnapshot previous, CouncilSnapshot current)
    {
        var a = current.MyInvite;
        return a is not null && (!Same(previous, current) || previous.MyInvite is not { } before
            || before.InviterId != a.InviterId || before.ExpiresAt != a.ExpiresAt) ? a : null;
    }

    /// Whether an open invitation closed without the viewer taking the seat.
    public static bool Ended(CouncilSnapshot previous, CouncilSnapshot current) =>
        Same(previous, current) && previous.MyInvite is not null && current.MyInvite is null
            && current.Members.FirstOrDefault(a => a.PlayerId == current.ViewerId)?.Seat is null;

    /// Named declines since the previous snapshot — keys are unique per invite, so a
    /// remembered one cannot repeat once the invitation changes.
    public static string[] Replies(CouncilSnapshot previous, CouncilSnapshot current)
    {
        if (!Same(previous, current) || current.InviteReplies is not { Length: > 0 } now)
            return [];
        var known = (previous.InviteReplies ?? [])
            .Select(a => (a.PlayerId, a.At)).ToHashSet();
        return now.Where(a => a.Outcome == CouncilInvitationOutcomes.Declined && !known.Contains((a.PlayerId, a.At)))
            .OrderBy(a => a.At)
            .Select(a => L.LoungeInvite_Declined(a.Name)).ToArray();
    }

    public static string Heading(CouncilSeatInvite invite) => invite.Seat is { } a
        ? L.LoungeInvite_TitleSeat(invite.InviterName, a + 1) : L.LoungeInvite_Title(invite.InviterName);

    public static int SecondsLeft(CouncilSeatInvite invite, DateTimeOffset now) =>
        (int)Math.Max(0, Math.Ceiling((invite.ExpiresAt - now).TotalSeconds));
}
