namespace Alsatix.Contracts;

using System;

/// <summary>The abuse policy: accounts allowed per device, whether the welcome gift is locked,
/// whether daily rewards are tied to the device, and the integrity mode.</summary>
public sealed record OperatorAbuseSettings(
    int MaxAccountsPerDevice,
    bool WelcomeGiftLock,
    bool DeviceDailyRewards,
    string IntegrityMode);

/// <summary>An abuse-settings change: the new settings plus a request id and a reason.</summary>
public sealed record OperatorAbuseSettingsChange(Guid RequestId, string Reason, OperatorAbuseSettings Settings);
