namespace Alsatix.Presentation.Services;

/// <summary>An action on a person.</summary>
public enum PersonAction
{
    AcceptSeat, DenySeat, DeleteMessage, LeaveSeat, TakeSeat, LockSeat, AcceptFriend,
    RejectFriend, RequestOptions, AddFriend, Profile, Gift, InvitePlay, FriendSalon,
    FriendMatch, Preferences, MuteLocal, DismissInvitation, RemoveFromSeat, Unmute,
    MuteVoice, MuteText, Moderator, Deputy, Report, Unfriend, Block, Ban,
    ReplyMessage, CopyMessage, ReactMessage, InviteMic, CancelMicInvite, InviteToSeat
}

/// <summary>The most frequent actions are presented separately from management and dangerous actions.</summary>
public enum PersonActionGroup { Main, Management, Danger }
