/*
 * Lists every voice-room (council) action, the two mute modes, the moderator permission bits and
 * the size limits for private media.
 */
namespace Alsatix.Contracts;

public enum CouncilAction
{
    Create, Update, Enter, Leave, Follow, Join, TakeSeat, LeaveSeat,
    RequestSeat, GrantSeat, DenySeat, LockSeat, Mute, Moderator, Ban,
    Unban, Close, Message, Reaction, Gift, Configure, RemoveMember,
    ClearChat, RecallMembers, Media, SetMembershipFee, BuyGiftStock,
    ClaimProgressReward, SendBagGift, Activity, RemoveFromSeat, ClearSeats,
    DeleteMessage, Upgrade, LaunchRocket, ClaimRocket, Deputy, PauseRoom,
    ReopenRoom, DeleteRoom, RequestRoomRestore, RestoreRoom, InviteSeat,
    CancelSeatInvite, AnswerSeatInvite
}

public static class CouncilMute
{
    /// <summary>
    /// Voice and Text are the two string values that name a mute kind.
    /// </summary>
    public const string Voice = "voice";
    public const string Text = "text";
}

/// <summary>
/// Each permission is a single bit, so values can be combined with |. All is 127, which is
/// 1+2+4+8+16+32+64, so adding a permission at 128 also requires updating All.
/// </summary>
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
    All = 127
}

public static class PrivateMediaLimits
{
    /// <summary>
    /// 2_000_000 bytes is a decimal two million, slightly under 2 MiB.
    /// </summary>
    public const int MaxBytes = 2_000_000;
    public const int MaxDimension = 1_600;
    public const int MaxVoiceSeconds = 30;
    public const int MaxCaption = 300;
}
