/*
 * Immutable record with value equality, describing a gift with its price and points.
 */
namespace Alsatix.Contracts;

/// <summary>
/// An omitted Category becomes "classic" and an omitted Purchasable becomes true.
/// </summary>
public sealed record CouncilGift(
    string Id,
    string Name,
    string Asset,
    string Currency,
    long Price,
    long Points,
    string Category = "classic",
    bool Purchasable = true);
