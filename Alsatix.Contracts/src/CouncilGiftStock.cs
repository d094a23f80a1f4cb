/*
 * Immutable record of a gift with quantity, required level and availability; expiry defaults to
 * null.
 */
namespace Alsatix.Contracts;

public sealed record CouncilGiftStock(
    CouncilGift Gift,
    int Quantity,
    int RequiredLevel,
    bool Available,
    DateTimeOffset? ExpiresAt = null
);
