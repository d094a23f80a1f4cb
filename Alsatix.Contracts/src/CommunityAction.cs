/*
 * Names community actions on messages, gifts and reports, and the friend-count and message-length
 * limits.
 */
namespace Alsatix.Contracts;

public enum CommunityAction
{
    Message, Read, Preferences, Report, InviteCouncil, DismissInvitation,
    InviteCouncilMany, Gift, ProfileGift, React, Delivered, DeleteForMe, DeleteForEveryone
}

public static class CommunityLimits
{
    public const int Friends = 300;
    public const int MessageLength = 1000;
}
