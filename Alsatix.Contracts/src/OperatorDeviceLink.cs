namespace Alsatix.Contracts;

using System;

/// <summary>One device's relation to this account: when it was first and last seen here, its
/// integrity result, any ban standing on the device, and the accounts linked to it.</summary>
public sealed record OperatorDeviceLink(
    string Device,
    string Platform,
    DateTimeOffset FirstSeen,
    DateTimeOffset LastSeen,
    string Integrity,
    DateTimeOffset? IntegrityAt,
    OperatorDeviceBan Ban,
    OperatorLinkedAccount[] Accounts);
