/*
 * Immutable records describe a closed room, a case that pairs it with its owner, an owner's
 * follow-up approval and a restore review. The static policy supplies the restore window and the
 * tier-based restore fee.
 */
namespace Alsatix.Contracts;

/// <summary>Closed Council room that remains manageable if its owner regains Diamonds.</summary>
public sealed record CouncilClosedRoom(
    Guid Id,
    long Number,
    string Name,
    long Version,
    string State,
    DateTimeOffset? DeletedAt,
    DateTimeOffset? RestoreUntil,
    long RestoreDiamonds,
    string Review,
    Guid? SupportRequestId,
    string DecisionReason,
    bool CanRequestRestore,
    long DeleteRestoreDiamonds = 75);

/// <summary>User-submitted restore proposal; balance is always read and debited by the server at decision time.</summary>
public sealed record CouncilRestoreReview(
    Guid RequestId,
    Guid SupportRequestId,
    long ExpectedVersion,
    bool Approve,
    string Reason);

/// <summary>
/// Pairs a closed room with its owner's id and name; FollowUpClosed defaults to false and
/// OtherOpenRoomNumber to null when the caller omits them.
/// </summary>
public sealed record CouncilRestoreCase(
    CouncilClosedRoom Room,
    Guid OwnerId,
    string OwnerName,
    bool FollowUpClosed = false,
    long? OtherOpenRoomNumber = null);

/// <summary>Second owner approval restores the follow-up and charges the closed room's restore fee.</summary>
public sealed record CouncilRestoreFollowUp(
    Guid RequestId,
    Guid SupportRequestId,
    long ExpectedVersion,
    Guid? ExpectedOtherOpenRoomId,
    string Reason);

/// <summary>
/// RestorePrice takes a twentieth of the tier price using integer division, then clamps it to
/// 75–2,000. For example, a price of 1,000 gives 50, raised to 75; 10,000 gives 500; 100,000 gives
/// 5,000, capped at 2,000.
/// </summary>
public static class CouncilLifecyclePolicy
{
    public const string Version = "ryvo-council-lifecycle-v1";
    /// <summary>
    /// Restore window length in days.
    /// </summary>
    public const int RestoreDays = 30;

    // Restoring a room restores its ownership/share infrastructure, not the original private protection service.
    // We therefore charge a small reactivation fee tied to the room's own tier, capped so Base/Operational late
    // restores stay practical and Network/Sovereign restores cannot unlock the protected topic by brute payment.
    public static long RestorePrice(string tier) => Math.Clamp(CouncilEconomy.Get(tier).Price / 20L, 75L, 2_000L);
}
