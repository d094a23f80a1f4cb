/*
 * Defines a purchasable pack whose listed original price can differ from its charged price.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record RechargePack(string Id, int PriceCents, string Currency,
    long Diamonds, long Gold)
{
    /// <summary>
    /// Defaults to PriceCents when left unset.
    /// </summary>
    public int OriginalPriceCents { get; init; } = PriceCents;
    public int DiscountPercent { get; init; }
}
