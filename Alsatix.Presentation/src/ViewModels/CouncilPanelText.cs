/*
 * Turns council snapshot and audit data into localized sentences for the lounge panels. It builds
 * the confirmation shown before joining or leaving, one line per audit entry, and a label for each
 * known audit action code. The confirmation uses leave wording for a joined viewer. Otherwise it
 * uses free or paid join wording, and adds an inactivity note when governance sets a positive
 * auto-removal period.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;
/// Membership and audit terms shown across lounge activity.
public static class CouncilPanelText
{
    public static string MembershipConfirmation(CouncilSnapshot snapshot)
    {
        // A joined viewer is confirming a leave, so no fee or inactivity text is added.
        if (snapshot.Room.Joined)
            return L.LoungeMembership_LeaveConfirmation;
        // A zero fee picks the free wording. Any other fee is formatted by the shared amount
        // formatter under the diamond task's catalog id.
        var text = snapshot.MembershipFee == 0
            ? L.LoungeMembership_FreeConfirmation(snapshot.Room.Name)
            : L.LoungeMembership_PaidConfirmation(snapshot.Room.Name, Services.GrowthAmountText.Amount(Alsatix.Contracts.CouncilProgressCatalog.DiamondTask, snapshot.MembershipFee));
        // Governance may be null. A null, zero or negative day count adds nothing. For example, 30
        // appends the inactivity note with 30.
        var days = snapshot.Governance?.AutoRemoveDays;
        return days is > 0 ? text + L.LoungeMembership_Inactivity(days.Value) : text;
    }

    /// <summary>
    /// The timestamp is converted to local time before formatting, and the action code goes through
    /// AuditName.
    /// </summary>
    public static string AuditEntry(CouncilAudit entry) =>
        L.LoungeAudit_Entry(entry.Actor, AuditName(entry.Action), entry.Target, entry.At.ToLocalTime());

    /// <summary>
    /// Codes are matched exactly and case-sensitively. An unrecognized code, or null, gets the
    /// generic unknown label, so the raw code is never shown.
    /// </summary>
    public static string AuditName(string action) => action switch
    {
        "settings" => L.LoungeAudit_Settings,
        "membership_fee" => L.LoungeAudit_MembershipFee,
        "deputy" => L.LoungeAudit_Deputy,
        "moderator" => L.LoungeAudit_Moderator,
        "mute" => L.LoungeAudit_Mute,
        "ban" => L.LoungeAudit_Ban,
        "unban" => L.LoungeAudit_Unban,
        "remove" => L.LoungeAudit_RemoveMember,
        "ct_clear" => L.LoungeAudit_ClearChat,
        "inv_recall" => L.LoungeAudit_RecallMembers,
        "ct_seat_lock" => L.LoungeAudit_LockSeat,
        "ct_seat_remove" => L.LoungeAudit_RemoveSeat,
        "ct_seats_clear" => L.LoungeAudit_ClearSeats,
        "presence_expired" => L.LoungeAudit_PresenceExpired,
        "presence_restored" => L.LoungeAudit_PresenceResumed,
        "presence_room_empty" => L.LoungeAudit_RoomEmpty,
        "seat_take" => L.LoungeAudit_TakeSeat,
        "seat_grant" => L.LoungeAudit_GrantSeat,
        "seat_leave" => L.LoungeAudit_LeaveSeat,
        "leave" => L.LoungeAudit_Leave,
        "close" => L.LoungeAudit_Close,
        "media_add" => L.LoungeAudit_MediaAdd,
        "media_remove" => L.LoungeAudit_MediaRemove,
        "media_picture" => L.LoungeAudit_MediaPicture,
        "media_picture_clear" => L.LoungeAudit_MediaClearPicture,
        "media_play" => L.LoungeAudit_MediaPlay,
        "media_pause" => L.LoungeAudit_MediaPause,
        "media_stop" => L.LoungeAudit_MediaStop,
        "media_order" => L.LoungeAudit_MediaOrder,
        "media_seek" => L.LoungeAudit_MediaSeek,
        "media_track" => L.LoungeAudit_MediaTrack,
        "media_repeat" => L.LoungeAudit_MediaRepeat,
        _ => L.LoungeAudit_Unknown,
    };
}
