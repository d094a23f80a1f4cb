/*
 * Records for closed rooms, restore reviews and restore cases, plus a policy setting a 30-day
 * restore window and a tier-based restore price.
 */
namespace Alsatix.Contracts;

public sealed record CouncilClosedRoom(Guid Id, long Number, string Name, long Version, string State, DateTimeOffset? DeletedAt, DateTimeOffset? RestoreUntil, long RestoreDiamonds, string Review, Guid? SupportRequestId, string DecisionReason, bool CanRequestRestore, long DeleteRestoreDiamonds = 75);
public sealed record CouncilRestoreReview(Guid RequestId, Guid SupportRequestId, long ExpectedVersion, bool Approve, string Reason);
public sealed record CouncilRestoreCase(CouncilClosedRoom Room, Guid OwnerId, string OwnerName);

public static class CouncilLifecyclePolicy
{
    public const string Version = "ryvo-council-lifecycle-v1";
    public const int RestoreDays = 30;
    /// <summary>
    /// Tier price divided by 20 (integer division), kept within 75 to 2000; a price of 10000 gives
    /// 500, while 1000 gives 50, raised to 75.
    /// </summary>
    public static long RestorePrice(string tier) => Math.Clamp(CouncilEconomy.Get(tier).Price / 20L, 75L, 2000L);
}
