/*
 * Holds a plan id, an expiry time and a daily-claimed flag.
 */
namespace Alsatix.Contracts;

public sealed record VipMembership(string PlanId, DateTimeOffset ExpiresAt, bool DailyClaimed);
