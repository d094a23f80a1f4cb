/*
 * Turns server invite results into localized text: Accept maps the result code of an invite
 * acceptance to its message, and State describes how far one invited friend has got in the
 * tutorial.
 */
using Alsatix.Contracts;
using static Alsatix.Localization.L;
namespace Alsatix.Presentation.ViewModels;

public static class InviteText
{
    /// <summary>
    /// Codes are matched with when guards, so they need not be compile-time constants. Any
    /// unrecognized code falls back to the busy status text.
    /// </summary>
    public static string Accept(string code) => code switch
    {
        var value when value == InviteAcceptCodes.Accepted
            => Invite_Accepted,
        var value when value == InviteAcceptCodes.UnknownCode
            => Invite_Accept_UnknownCode,
        var value when value == InviteAcceptCodes.OwnCode
            => Invite_Accept_OwnCode,
        var value when value == InviteAcceptCodes.NotNewAccount
            => Invite_Accept_NotNew,
        var value when value == InviteAcceptCodes.DeviceRequired
            => Invite_Accept_DeviceRequired,
        var value when value == InviteAcceptCodes.DeviceUsed
            => Invite_Accept_DeviceUsed,
        var value when value == InviteAcceptCodes.AlreadyInvited
            => Invite_Accept_AlreadyInvited,
        _ => Growth_Status_Busy
    };

    /// <summary>
    /// The listed states get fixed text, and any other state reports progress, for example 2
    /// matches played with 3 required.
    /// </summary>
    public static string State(InviteFriendView friend, int required)
        => friend.State switch
        {
            InviteStates.Ready => Invite_State_Ready,
            InviteStates.Collected => Invite_State_Collected,
            InviteStates.Expired => Invite_State_Expired,
            InviteStates.DeviceRefused
                => Invite_State_DeviceRefused,
            _ => Invite_State_Playing(friend.Matches, required)
        };
}
