namespace Alsatix.Contracts;

/// <summary>A single account's device links, plus the account-level picture
/// (shared-address accounts, gift gold and diamonds locked).</summary>
public sealed record OperatorPlayerLinks(
    OperatorDeviceLink[] Devices,
    int SharedAddressAccounts,
    long GiftLockedGold,
    long GiftLockedDiamonds);
