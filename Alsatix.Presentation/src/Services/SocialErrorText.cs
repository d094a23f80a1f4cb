using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Maps social service failures to localized user guidance.</summary>
public static class SocialErrorText
{
    public static string? Message(Exception error) => error is SocialRequestException social
        ? Known(social.Code, error.Message) ?? error.Message : error.Message;

    public static string? Known(string code, string message) => (code, message) switch {
        (Osn.Login, Osn.ContentRejected) => L.Safety_ContentRejected,
        (Osn.Request, Osn.SignedOut) => L.SocialError_SignIn,
        (Osn.Cloud, Osn.AccountUnavailable) => L.SocialError_Account,
        (Osn.Call, Osn.LineBusy) => L.SocialError_Busy,
        (Osn.Access, Osn.GroupDenied) => L.SocialError_GroupAccess,
        (Osn.Restriction, Osn.Restricted) => L.SocialError_Restricted,
        (Osn.Validation, Osn.TooFewPlayers) => L.SocialError_Incomplete,
        (Osn.Validation, Osn.FieldLength) => L.SocialError_Fields,
        (Osn.Conflict, Osn.InvitesUnsent) => L.SocialError_Conflict,
        (Osn.Text, Osn.Length) => L.SocialError_Characters,
        (Osn.Friends, Osn.Exists) => L.SocialError_Exists,
        (Osn.Access, Osn.Unavailable) => L.SocialError_Unavailable,
        (Osn.Join, Osn.Closed) => L.SocialError_Join,
        (Osn.Group, Osn.NotOwner) => L.SocialError_Owner,
        (Osn.Request, Osn.NoFriend) => L.SocialError_ChooseFriend,
        (Osn.Capacity, Osn.Full) => L.SocialError_Full,
        (Osn.Invitation, Osn.Missing) => L.SocialError_Invitation,
        (Osn.Ownership, Osn.Unanswered) => L.SocialError_OwnerClose,
        (Osn.Request, Osn.NoOtherMember) => L.SocialError_OtherMember,
        (Osn.Text, Osn.WriteFirst) => L.SocialError_WriteFirst,
        (Osn.GroupName, Osn.NameTaken) => L.SocialError_GroupName,
        (Osn.GroupLimit, Osn.LimitReached) => L.SocialError_GroupLimit,
        (Osn.GroupCall, Osn.TooManyPlayers) => L.SocialError_Players,
        (Osn.Follow, Osn.VersionChanged) => L.SocialError_UpdateMessages,
        (Osn.Message, Osn.MessageMissing) => L.SocialError_MessageUnavailable,
        (Osn.Restriction, Osn.SourceLimits) => L.SocialError_MediaRestricted,
        (Osn.Media, Osn.AudioFormat) => L.SocialError_MediaInvalid,
        (Osn.Upload, Osn.Busy) => L.SocialError_MediaBusy,
        (Osn.Media, Osn.ImageFormat) => L.SocialError_MediaFormat,
        (Osn.Conflict, Osn.Unsent) => L.SocialError_MediaConflict,
        (Osn.MediaDaily, Osn.DailyLimit) => L.SocialError_MediaDaily,
        (Osn.MediaClaim, Osn.StorageFull) => L.SocialError_MediaStorage,
        (Osn.MediaSend, Osn.MediaMissing) => L.SocialError_MediaMissing,
        (Osn.FriendLimit, Osn.TooManyFriends) => L.SocialError_FriendsLimit,
        (Osn.Dm, Osn.NotFriends) => L.SocialError_FriendRequired,
        (Osn.Restriction, Osn.MessagesLimited) => L.SocialError_MessageRestricted,
        (Osn.Restriction, Osn.InvitesLimited) => L.SocialError_InvitesRestricted,
        (Osn.Conflict, Osn.RequestUnsent) => L.SocialError_RequestConflict,
        (Osn.Text, Osn.InvalidText) => L.SocialError_TextCharacters,
        (Osn.GiftSelect, Osn.NoGift) => L.SocialError_GiftSelection,
        (Osn.GiftPrice, Osn.Invalid) => L.SocialError_GiftPrice,
        (Osn.GiftBuy, Osn.Funds) => L.SocialError_GiftFunds,
        (Osn.GiftLock, Osn.LockedCode) => L.Growth_Error_GiftLocked,
        (Osn.GiftFreeze, Osn.Frozen) => L.Growth_Error_GiftsFrozen,
        (Osn.Text, Osn.BlankOrLength) => L.SocialError_MessageLength,
        (Osn.Reaction, Osn.ReactionInvalid) => L.SocialError_Reaction,
        (Osn.Validation, Osn.DeliveryPosition) => L.SocialError_DeliveryPosition,
        (Osn.Validation, Osn.ReadPosition) => L.SocialError_ReadPosition,
        (Osn.Profile, Osn.InvalidCharacters) => L.SocialError_Nickname,
        (Osn.Report, Osn.ReportReason) => L.SocialError_Report,
        (Osn.Privacy, Osn.InvitesOff) => L.SocialError_InvitesDisabled,
        (Osn.Council, Osn.CouncilClosed) => L.SocialError_Council,
        (Osn.Validation, Osn.InviteSelection) => L.SocialError_InviteSelection,
        (Osn.Dm, Osn.InviteChanged) => L.SocialError_InviteChanged,
        (Osn.Council, Osn.NotInCouncil) => L.SocialError_EnterCouncil,
        _ => null
    };
}
