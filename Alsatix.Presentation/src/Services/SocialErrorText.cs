/*
 * Turns failures from the social service into text for the player. Message is the entry point: it
 * recognizes a SocialRequestException and asks Known for a localized string keyed by the
 * exception's code together with its message. When that fails, it falls back to the raw exception
 * message. Known can also be called directly wherever a code and message pair is already at hand.
 */
using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Maps social service failures to localized user guidance.</summary>
public static class SocialErrorText
{
    /// <summary>
    /// Any exception that is not a SocialRequestException passes its own Message through unchanged.
    /// For a social failure, the Message property also serves as the second half of the lookup key.
    /// An unrecognized pair therefore falls back to showing that same raw text instead of returning
    /// null.
    /// </summary>
    public static string? Message(Exception error) => error is SocialRequestException social
        ? Known(social.Code, error.Message) ?? error.Message : error.Message;

    /// <summary>
    /// Both parts of the pair must equal the constants exactly, using ordinal case-sensitive string
    /// comparison, before a localized string is chosen. One code can lead to several texts
    /// depending on the message. For instance, the Validation code alone gives different strings
    /// for too few players, field length, delivery position, read position and invite selection,
    /// and Restriction splits four ways. Any pair not listed reaches the discard arm and yields
    /// null, which Message replaces with the raw text. A new mapping needs its own arm placed
    /// before the discard arm.
    /// </summary>
    public static string? Known(string code, string message) => (code, message) switch {
        (SocialErrorCodes.Login, SocialErrorCodes.ContentRejected) => L.Safety_ContentRejected,
        (SocialErrorCodes.Request, SocialErrorCodes.SignedOut) => L.SocialError_SignIn,
        (SocialErrorCodes.Cloud, SocialErrorCodes.AccountUnavailable) => L.SocialError_Account,
        (SocialErrorCodes.Call, SocialErrorCodes.LineBusy) => L.SocialError_Busy,
        (SocialErrorCodes.Access, SocialErrorCodes.GroupDenied) => L.SocialError_GroupAccess,
        (SocialErrorCodes.Restriction, SocialErrorCodes.Restricted) => L.SocialError_Restricted,
        (SocialErrorCodes.Validation, SocialErrorCodes.TooFewPlayers) => L.SocialError_Incomplete,
        (SocialErrorCodes.Validation, SocialErrorCodes.FieldLength) => L.SocialError_Fields,
        (SocialErrorCodes.Conflict, SocialErrorCodes.InvitesUnsent) => L.SocialError_Conflict,
        (SocialErrorCodes.Text, SocialErrorCodes.Length) => L.SocialError_Characters,
        (SocialErrorCodes.Friends, SocialErrorCodes.Exists) => L.SocialError_Exists,
        (SocialErrorCodes.Access, SocialErrorCodes.Unavailable) => L.SocialError_Unavailable,
        (SocialErrorCodes.Join, SocialErrorCodes.Closed) => L.SocialError_Join,
        (SocialErrorCodes.Group, SocialErrorCodes.NotOwner) => L.SocialError_Owner,
        (SocialErrorCodes.Request, SocialErrorCodes.NoFriend) => L.SocialError_ChooseFriend,
        (SocialErrorCodes.Capacity, SocialErrorCodes.Full) => L.SocialError_Full,
        (SocialErrorCodes.Invitation, SocialErrorCodes.Missing) => L.SocialError_Invitation,
        (SocialErrorCodes.Ownership, SocialErrorCodes.Unanswered) => L.SocialError_OwnerClose,
        (SocialErrorCodes.Request, SocialErrorCodes.NoOtherMember) => L.SocialError_OtherMember,
        (SocialErrorCodes.Text, SocialErrorCodes.WriteFirst) => L.SocialError_WriteFirst,
        (SocialErrorCodes.GroupName, SocialErrorCodes.NameTaken) => L.SocialError_GroupName,
        (SocialErrorCodes.GroupLimit, SocialErrorCodes.LimitReached) => L.SocialError_GroupLimit,
        (SocialErrorCodes.GroupCall, SocialErrorCodes.TooManyPlayers) => L.SocialError_Players,
        (SocialErrorCodes.Follow, SocialErrorCodes.VersionChanged) => L.SocialError_UpdateMessages,
        (SocialErrorCodes.Message, SocialErrorCodes.MessageMissing) => L.SocialError_MessageUnavailable,
        (SocialErrorCodes.Restriction, SocialErrorCodes.SourceLimits) => L.SocialError_MediaRestricted,
        (SocialErrorCodes.Media, SocialErrorCodes.AudioFormat) => L.SocialError_MediaInvalid,
        (SocialErrorCodes.Upload, SocialErrorCodes.Busy) => L.SocialError_MediaBusy,
        (SocialErrorCodes.Media, SocialErrorCodes.ImageFormat) => L.SocialError_MediaFormat,
        (SocialErrorCodes.Conflict, SocialErrorCodes.Unsent) => L.SocialError_MediaConflict,
        (SocialErrorCodes.MediaDaily, SocialErrorCodes.DailyLimit) => L.SocialError_MediaDaily,
        (SocialErrorCodes.MediaClaim, SocialErrorCodes.StorageFull) => L.SocialError_MediaStorage,
        (SocialErrorCodes.MediaSend, SocialErrorCodes.MediaMissing) => L.SocialError_MediaMissing,
        (SocialErrorCodes.FriendLimit, SocialErrorCodes.TooManyFriends) => L.SocialError_FriendsLimit,
        (SocialErrorCodes.Dm, SocialErrorCodes.NotFriends) => L.SocialError_FriendRequired,
        (SocialErrorCodes.Restriction, SocialErrorCodes.MessagesLimited) => L.SocialError_MessageRestricted,
        (SocialErrorCodes.Restriction, SocialErrorCodes.InvitesLimited) => L.SocialError_InvitesRestricted,
        (SocialErrorCodes.Conflict, SocialErrorCodes.RequestUnsent) => L.SocialError_RequestConflict,
        (SocialErrorCodes.Text, SocialErrorCodes.InvalidText) => L.SocialError_TextCharacters,
        (SocialErrorCodes.GiftSelect, SocialErrorCodes.NoGift) => L.SocialError_GiftSelection,
        (SocialErrorCodes.GiftPrice, SocialErrorCodes.Invalid) => L.SocialError_GiftPrice,
        (SocialErrorCodes.GiftBuy, SocialErrorCodes.Funds) => L.SocialError_GiftFunds,
        (SocialErrorCodes.GiftLock, SocialErrorCodes.LockedCode) => L.Growth_Error_GiftLocked,
        (SocialErrorCodes.GiftFreeze, SocialErrorCodes.Frozen) => L.Growth_Error_GiftsFrozen,
        (SocialErrorCodes.Text, SocialErrorCodes.BlankOrLength) => L.SocialError_MessageLength,
        (SocialErrorCodes.Reaction, SocialErrorCodes.ReactionInvalid) => L.SocialError_Reaction,
        (SocialErrorCodes.Validation, SocialErrorCodes.DeliveryPosition) => L.SocialError_DeliveryPosition,
        (SocialErrorCodes.Validation, SocialErrorCodes.ReadPosition) => L.SocialError_ReadPosition,
        (SocialErrorCodes.Profile, SocialErrorCodes.InvalidCharacters) => L.SocialError_Nickname,
        (SocialErrorCodes.Report, SocialErrorCodes.ReportReason) => L.SocialError_Report,
        (SocialErrorCodes.Privacy, SocialErrorCodes.InvitesOff) => L.SocialError_InvitesDisabled,
        (SocialErrorCodes.Council, SocialErrorCodes.CouncilClosed) => L.SocialError_Council,
        (SocialErrorCodes.Validation, SocialErrorCodes.InviteSelection) => L.SocialError_InviteSelection,
        (SocialErrorCodes.Dm, SocialErrorCodes.InviteChanged) => L.SocialError_InviteChanged,
        (SocialErrorCodes.Council, SocialErrorCodes.NotInCouncil) => L.SocialError_EnterCouncil,
        _ => null
    };
}
