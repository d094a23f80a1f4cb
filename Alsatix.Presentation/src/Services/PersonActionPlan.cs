/*
 * Builds the ordered action lists for person menus and sheets: private messages, friends, friend
 * requests, search results, recent players, salon invitations, council members, seats and council
 * chat messages. Each entry has an action, a localized label and a group, and the order of the
 * list is the display order. Council lists use CouncilRights for permissions. CouncilMessage
 * reuses CouncilMember, keeps only its quick entries, and passes them through Quick, which trims
 * them to QuickLimit.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

public static class PersonActionPlan
{
    /// <summary>
    /// This is the cap on quick actions. Quick truncates to it, and CouncilMessage checks it before
    /// dropping MuteVoice.
    /// </summary>
    public const int QuickLimit = 7;
    public static PersonActionItem[] PrivateMessage(bool canInteract)
    {
        // When interaction is not allowed, copying is the only action offered.
        if (!canInteract) return [new(PersonAction.CopyMessage, L.PersonAction_Copy, PersonActionGroup.Main)];
        return
        [
            new(PersonAction.ReplyMessage, L.PersonAction_Reply, PersonActionGroup.Main),
            new(PersonAction.CopyMessage, L.PersonAction_Copy, PersonActionGroup.Main),
            new(PersonAction.ReactMessage, L.PersonAction_React, PersonActionGroup.Main)
        ];
    }

    /// <summary>
    /// The optional salon and match entries go between InvitePlay and Preferences. The two Danger
    /// entries, Unfriend and Block, always come last.
    /// </summary>
    public static PersonActionItem[] Friend(bool hasSalon, bool hasMatch)
    {
        var items = new List<PersonActionItem>
        {
            new(PersonAction.Profile, L.PersonAction_Profile, PersonActionGroup.Main),
            new(PersonAction.InvitePlay, L.PersonAction_InvitePlay, PersonActionGroup.Main)
        };
        if (hasSalon)
            items.Add(new(PersonAction.FriendSalon, L.PersonAction_FriendLounge, PersonActionGroup.Main));
        if (hasMatch)
            items.Add(new(PersonAction.FriendMatch, L.PersonAction_FriendMatch, PersonActionGroup.Main));
        items.Add(new(PersonAction.Preferences, L.PersonAction_Preferences, PersonActionGroup.Main));
        items.Add(new(PersonAction.Report, L.PersonAction_Report, PersonActionGroup.Main));
        items.Add(new(PersonAction.Unfriend, L.PersonAction_Unfriend, PersonActionGroup.Danger));
        items.Add(new(PersonAction.Block, L.PersonAction_Block, PersonActionGroup.Danger, false));
        return [.. items];
    }

    public static PersonActionItem[] IncomingRequest() =>
    [
        new(PersonAction.AcceptFriend, L.PersonAction_Accept, PersonActionGroup.Main),
        new(PersonAction.RejectFriend, L.PersonAction_Reject, PersonActionGroup.Main),
        new(PersonAction.RequestOptions, L.PersonAction_RequestOptions, PersonActionGroup.Main)
    ];

    /// <summary>
    /// A null relation means no link, so AddFriend is offered, with the caller's label when one is
    /// given. An incoming request gives accept and reject. Any other relation gives an empty list.
    /// </summary>
    public static PersonActionItem[] Relation(string? relation, string? add = null) => relation switch
    {
        null => [new(PersonAction.AddFriend, add ?? L.PersonAction_AddFriend, PersonActionGroup.Main)],
        var value when value == FriendRelations.Incoming =>
        [
            new(PersonAction.AcceptFriend, L.PersonAction_AcceptFriend, PersonActionGroup.Main),
            new(PersonAction.RejectFriend, L.PersonAction_RejectRequest, PersonActionGroup.Main)
        ],
        _ => []
    };

    /// <summary>
    /// Covers the same cases as Relation. Any other relation gets no shortcut label and returns
    /// null.
    /// </summary>
    public static string? RelationShortcut(string? relation) => relation switch
    {
        null => L.PersonAction_Add,
        var value when value == FriendRelations.Incoming => L.PersonAction_Accept,
        _ => null
    };

    /// <summary>
    /// Null or unrecognised relations fall back to the catalog's unknown-state text.
    /// </summary>
    public static string RelationState(string? relation) => relation switch
    {
        FriendRelations.Friend => L.PersonAction_Relation_Friend,
        FriendRelations.Outgoing => L.PersonAction_Relation_Outgoing,
        FriendRelations.Incoming => L.PersonAction_Relation_Incoming,
        _ => Catalog.PlayerStateUnknown
    };

    /// <summary>
    /// Report is at index 0 and Block at index 1. CouncilMember and CouncilMessage pick entries by
    /// these indexes.
    /// </summary>
    public static PersonActionItem[] Safety() =>
    [
        new(PersonAction.Report, L.PersonAction_Report, PersonActionGroup.Main, false),
        new(PersonAction.Block, L.PersonAction_Block, PersonActionGroup.Danger, false)
    ];

    /// <summary>
    /// The relation actions come first, followed by Report. With an existing friend relation,
    /// Report is the only entry.
    /// </summary>
    public static PersonActionItem[] RecentPlayer(string? relation = null) =>
    [
        .. Relation(relation),
        new(PersonAction.Report, L.PersonAction_Report, PersonActionGroup.Main, true)
    ];

    /// <summary>
    /// Same as Relation, but with the send-request label in place of the default add label.
    /// </summary>
    public static PersonActionItem[] SearchResult(string? relation) =>
        Relation(relation, L.PersonAction_SendFriendRequest);

    public static PersonActionItem[] SalonInvitation() =>
    [
        new(PersonAction.DismissInvitation, L.PersonAction_DismissInvitation, PersonActionGroup.Main)
    ];
    /// <summary>
    /// Order: seat-request handling, leaving one's own seat, profile, gift, local mute, report.
    /// Viewers who cannot manage this member get Block and stop there. Managers continue with seat,
    /// mute and role entries, then Block and finally Ban.
    /// </summary>
    public static PersonActionItem[] CouncilMember(
        CouncilSnapshot s,
        CouncilMember member,
        bool voiceJoined,
        bool mutedLocally)
    {
        var items = new List<PersonActionItem>();
        bool self = member.PlayerId == s.ViewerId;
        // The viewer's general CanManage flag is required, and the room owner and oneself are
        // always excluded from management.
        bool manageable = s.CanManage
            && member.PlayerId != s.Room.OwnerId
            && !self;

        if (manageable && member.RequestedSeat)
        {
            // Same permission as MayInvite, but without the invited-list check.
            if (s.IsOwner || s.Governance is not null
                && CouncilRights.May(s, CouncilPermission.Seats))
            {
                // RequestedSeatIndex is zero-based and shown one-based, so index 2 shows as seat
                // 3. With no index the generic mic label is used.
                items.Add(new(
                    PersonAction.AcceptSeat,
                    member.RequestedSeatIndex is int seat
                        ? L.PersonAction_AcceptSeat(seat + 1)
                        : L.PersonAction_AcceptMic,
                    PersonActionGroup.Management));
                items.Add(new(
                    PersonAction.DenySeat,
                    L.PersonAction_RejectRequest,
                    PersonActionGroup.Management));
            }
        }
        if (self && member.Seat.HasValue)
        {
            items.Add(new(
                PersonAction.LeaveSeat,
                L.PersonAction_LeaveMic,
                PersonActionGroup.Main));
        }

        items.Add(new(PersonAction.Profile, L.PersonAction_Profile, PersonActionGroup.Main));
        if (!self)
            items.Add(new(PersonAction.Gift, L.PersonAction_Gift, PersonActionGroup.Main));
        if (!self && voiceJoined)
        {
            items.Add(new(
                PersonAction.MuteLocal,
                mutedLocally
                    ? L.PersonAction_UnmuteLocal
                    : L.PersonAction_MuteLocal,
                PersonActionGroup.Main));
        }
        // The viewer's own entry gets neither Report nor Block.
        if (!self)
            items.Add(Safety()[0]);
        if (!manageable)
        {
            if (!self)
                items.Add(Safety()[1]);
            return [.. items];
        }

        // This adds the rank check to manageable, so a non-deputy moderator still cannot manage
        // another moderator.
        bool manager = CouncilRights.CanManage(s, member);
        if (manager && member.Seat.HasValue
            && CouncilRights.May(s, CouncilPermission.Seats))
        {
            items.Add(new(
                PersonAction.RemoveFromSeat,
                L.PersonAction_RemoveFromMic,
                PersonActionGroup.Management));
        }
        // Same member filter as Invitable. MayInvite ensures InvitedPlayers is non-null before
        // Contains is called.
        if (manager && CouncilRights.MayInvite(s)
            && member is not null && !member.Seat.HasValue
            && !member.Muted && !member.VoiceMuted && !member.RequestedSeat)
        {
            items.Add(s.InvitedPlayers.Contains(member.PlayerId)
                ? new(PersonAction.CancelMicInvite, L.PersonAction_CancelMicInvite, PersonActionGroup.Management)
                : new(PersonAction.InviteMic, L.PersonAction_InviteMic, PersonActionGroup.Management));
        }
        // A fully muted member only gets Unmute. Otherwise separate voice and text toggles are
        // offered, each labelled by its current state.
        if (manager && CouncilRights.May(s, CouncilPermission.Mute))
        {
            if (member.Muted)
            {
                items.Add(new(
                    PersonAction.Unmute,
                    L.PersonAction_Unmute,
                    PersonActionGroup.Management));
            }
            else
            {
                items.Add(new(
                    PersonAction.MuteVoice,
                    member.VoiceMuted
                        ? L.PersonAction_UnmuteVoice
                        : L.PersonAction_MuteVoice,
                    PersonActionGroup.Management));
                items.Add(new(
                    PersonAction.MuteText,
                    member.TextMuted
                        ? L.PersonAction_UnmuteText
                        : L.PersonAction_MuteText,
                    PersonActionGroup.Management));
            }
        }
        // Moderator and Deputy toggles are owner-only. The label shows whether the action adds or
        // removes the role.
        if (s.IsOwner)
        {
            items.Add(new(
                PersonAction.Moderator,
                member.Role == CouncilRole.Moderator
                    ? L.PersonAction_RemoveModerator
                    : L.PersonAction_MakeModerator,
                PersonActionGroup.Management, false));
        }
        // Deputy appears only when the room tier allows at least one deputy.
        if (s.IsOwner && CouncilEconomy.Deputies(s.Room.Tier) > 0)
        {
            items.Add(new(
                PersonAction.Deputy,
                member.IsDeputy
                    ? L.PersonAction_RemoveDeputy
                    : L.PersonAction_MakeDeputy,
                PersonActionGroup.Management, false));
        }
        // Block is added here, before Ban, so Ban always ends the list.
        items.Add(Safety()[1]);
        if (manager && CouncilRights.May(s, CouncilPermission.Ban))
        {
            items.Add(new(
                PersonAction.Ban,
                L.PersonAction_Ban,
                PersonActionGroup.Danger));
        }
        return [.. items];
    }

    public static PersonActionItem[] CouncilSeat(CouncilSnapshot s, int seat)
    {
        // A seat index outside LockedSeats returns an empty list rather than throwing.
        if (seat < 0 || seat >= s.LockedSeats.Length)
            return [];
        var items = new List<PersonActionItem>();
        if (!s.LockedSeats[seat])
        {
            // The same action either takes the mic directly or sends a request, depending on
            // CanSitDirectly.
            items.Add(new(
                PersonAction.TakeSeat,
                CouncilRights.CanSitDirectly(s)
                    ? L.PersonAction_TakeMic
                    : L.PersonAction_RequestSeat(seat + 1),
                PersonActionGroup.Main));
        }

        if (!s.LockedSeats[seat] && CouncilRights.MayInvite(s))
        {
            items.Add(new(
                PersonAction.InviteToSeat,
                L.PersonAction_InviteToSeat(seat + 1),
                PersonActionGroup.Management));
        }
        // Lock and unlock need only the Seats permission, and the label follows the current lock
        // state.
        if (CouncilRights.May(s, CouncilPermission.Seats))
        {
            items.Add(new(
                PersonAction.LockSeat,
                s.LockedSeats[seat]
                    ? L.PersonAction_UnlockSeat
                    : L.PersonAction_LockSeat,
                PersonActionGroup.Management));
        }
        return [.. items];
    }

    public static PersonActionItem[] CouncilMessage(
        CouncilSnapshot s,
        CouncilMessage message,
        bool voiceJoined,
        bool mutedLocally)
    {
        // Only chat messages from other players get actions. System messages and the viewer's own
        // messages return an empty list.
        if (message.Kind != CouncilMessageKinds.Chat
            || message.PlayerId == s.ViewerId)
        {
            return [];
        }
        CouncilMember? member = s.Members
            .FirstOrDefault(m => m.PlayerId == message.PlayerId);

        // The owner can act on any message. Other managers cannot act on the room owner's
        // messages, and for a present author they must also pass the rank check. Authors who are
        // no longer members need only that first check.
        bool manageable = (s.CanManage || s.IsOwner)
            && (s.IsOwner
                || message.PlayerId != s.Room.OwnerId
                    && (member is null || CouncilRights.CanManage(s, member)));
        var items = new List<PersonActionItem>();
        CouncilMember? current = s.Members
            .FirstOrDefault(m => m.PlayerId == s.ViewerId);
        // A viewer who is muted or text-muted in the council gets no Reply.
        bool mutedSelf = current is not null
            && (current.Muted || current.TextMuted);
        if (!mutedSelf)
            items.Add(new(
                PersonAction.ReplyMessage,
                L.PersonAction_Reply,
                PersonActionGroup.Main));
        if (manageable
            && CouncilRights.May(s, CouncilPermission.ClearChat))
        {
            items.Add(new(
                PersonAction.DeleteMessage,
                L.PersonAction_DeleteComment,
                PersonActionGroup.Management));
        }
        // The author has left the council, so the list falls back to profile, Report, Block and an
        // optional Ban.
        if (member is null)
        {
            items.Add(new(
                PersonAction.Profile,
                L.PersonAction_Profile,
                PersonActionGroup.Main));
            items.AddRange(Safety());
            if (manageable && CouncilRights.May(s, CouncilPermission.Ban))
            {
                items.Add(new(
                    PersonAction.Ban,
                    L.PersonAction_Ban,
                    PersonActionGroup.Danger));
            }
            return [.. items];
        }

        // Only quick member actions are kept, minus seat-request and seat-removal handling, which
        // stay in the full member sheet.
        items.AddRange(CouncilMember(s, member, voiceJoined, mutedLocally)
            .Where(d => d.Quick
                && d.Action is not PersonAction.AcceptSeat and not PersonAction.DenySeat
                and not PersonAction.RemoveFromSeat));
        // Report is inserted before the first Danger entry. Block is then placed before that same
        // entry, so with a Ban the tail reads Report, Block, Ban. Without any Danger entry, both
        // are appended.
        int insertAt = items.FindIndex(
            d => d.Group == PersonActionGroup.Danger);
        items.Insert(insertAt < 0 ? items.Count : insertAt,
            Safety()[0] with { Quick = true });
        insertAt = items.FindIndex(
            d => d.Group == PersonActionGroup.Danger);
        items.Insert(insertAt < 0 ? items.Count : insertAt,
            Safety()[1] with { Quick = true });
        // MuteVoice is the first thing dropped when the quick list is too long, before Quick
        // applies its own order.
        if (items.Count(d => d.Quick) > QuickLimit)
            items.RemoveAll(d => d.Action == PersonAction.MuteVoice);
        return Quick(items);
    }

    /// <summary>
    /// Ne garde que les actions rapides, en retirant d’abord les moins
    /// prioritaires tant que la limite est dépassée.
    /// </summary>
    public static PersonActionItem[] Quick(
        IEnumerable<PersonActionItem> items)
    {
        // Example: nine quick items that include MuteLocal and Gift. Removing MuteLocal leaves 8,
        // removing Gift leaves 7, and MuteText is kept. Take still caps the result if every
        // removal falls short.
        var ordered = items.Where(d => d.Quick).ToList();
        PersonAction[] limited =
        [
            PersonAction.MuteLocal, PersonAction.Gift, PersonAction.MuteText
        ];
        foreach (var action in limited)
        {
            if (ordered.Count > QuickLimit)
                ordered.RemoveAll(a => a.Action == action);
        }
        return ordered.Take(QuickLimit).ToArray();
    }
}
