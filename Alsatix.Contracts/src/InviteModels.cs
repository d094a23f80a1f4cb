/*
 * Holds invite state strings, lower-case and hyphenated, and acceptance result codes written in
 * PascalCase.
 */
namespace Alsatix.Contracts;

public static class InviteStates
{
    public const string Playing = "playing";
    public const string Ready = "ready";
    public const string Collected = "collected";
    public const string Expired = "expired";
    public const string DeviceRefused = "device-refused";
}

/// <summary>
/// Each value spells its constant's name exactly, so a received code maps back to its field by
/// name.
/// </summary>
public static class InviteAcceptCodes
{
    public const string Accepted = "Accepted";
    public const string UnknownCode = "UnknownCode";
    public const string OwnCode = "OwnCode";
    public const string NotNewAccount = "NotNewAccount";
    public const string DeviceRequired = "DeviceRequired";
    public const string DeviceUsed = "DeviceUsed";
    public const string AlreadyInvited = "AlreadyInvited";
    public const string Busy = "Busy";
}
