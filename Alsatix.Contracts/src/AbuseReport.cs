/*
 * Immutable value records for an operator abuse report, grouping per-recipient sender funnels,
 * devices shared by many accounts and address-prefix bursts with a generation time, plus a
 * support-work item.
 */
namespace Alsatix.Contracts;

public sealed record OperatorFunnel(Guid RecipientId, string Name, int Senders, long Gold, long Diamonds, int SendersActiveUnderOneDay, int SendersUsernameOnly, int SendersSameDevice, int SendersSamePhoneModel);

public sealed record OperatorCrowdedDevice(string Device, int Accounts, OperatorLinkedAccount[] Sample);

public sealed record OperatorAddressBurst(string Prefix, int Accounts, DateTimeOffset First, DateTimeOffset Last);

public sealed record OperatorAbuseReport(OperatorFunnel[] Funnels, OperatorCrowdedDevice[] Devices, OperatorAddressBurst[] Bursts, DateTimeOffset GeneratedAt);

/// <summary>
/// Reassign defaults to false, so callers may omit it.
/// </summary>
public sealed record OperatorSupportWork(Guid RequestId, string Reason, string Status, string Priority, bool Reassign = false);
