/*
 * Defines council room actions, the two mute kinds as text, and a permission bit set whose All
 * value covers every single flag.
 */
using System;

namespace Alsatix.Contracts;

/// <summary>
/// Members take implicit values from 0 in declaration order, so only appending a member keeps the
/// existing numbers.
/// </summary>
public enum CouncilAction
{
    Create,
    Update,
    Enter,
    Leave,
    Follow,
    Join,
    TakeSeat,
    LeaveSeat,
    RequestSeat,
    GrantSeat,
    DenySeat,
    LockSeat,
    Mute,
    Moderator,
    Ban,
    Unban,
    Close,
    Message,
    Reaction,
    Gift,
    Configure,
    RemoveMember,
    ClearChat,
    RecallMembers,
    Media,
    SetMembershipFee,
    BuyGiftStock,
    ClaimProgressReward,
    SendBagGift,
    Activity,
    RemoveFromSeat,
    ClearSeats,
    DeleteMessage,
    Upgrade,
    LaunchRocket,
    ClaimRocket,
    Deputy,
    PauseRoom,
    ReopenRoom,
    DeleteRoom,
    RequestRoomRestore,
    RestoreRoom,
    InviteSeat,
    CancelSeatInvite,
    AnswerSeatInvite,
    MediaPlay,
    MediaPause,
    MediaReplace,
    ActivityStart,
    ActivityCommit,
    ImposterStart,
    ImposterSelect,
    ImposterDescribe
}

public static class CouncilMute
{
    public const string Voice = "voice";
    public const string Text = "text";
}

[Flags]
public enum CouncilPermission
{
    None = 0,
    Seats = 1,
    Mute = 2,
    Ban = 4,
    Members = 8,
    ClearChat = 16,
    Activities = 32,
    Music = 64,
    /// <summary>
    /// 127 is 1+2+4+8+16+32+64. A new flag such as 128 stays outside All unless All is raised, and
    /// Seats | Ban is 5.
    /// </summary>
    All = 127,
    Transfer = 128
}
