/*
 * Immutable records for the recharge flow: priced packs with an optional discount, a versioned
 * catalog with a checkout switch, player identity, lookup by identifier, order creation and order
 * access.
 */
namespace Alsatix.Contracts;

public sealed record RechargePack(
    string Id,
    int PriceCents,
    string Currency,
    long Diamonds,
    long Gold)
{
    /// <summary>Price shown before any discount. Defaults to PriceCents.</summary>
    public int OriginalPriceCents { get; init; } = PriceCents;

    /// <summary>Discount in percent. 0 means no discount.</summary>
    public int DiscountPercent { get; init; }
}

public sealed record RechargeCatalogView(string Version, bool CheckoutEnabled, RechargePack[] Packs);
public sealed record RechargePlayer(System.Guid Id, string UserName, string DisplayName, long Number);
public sealed record RechargeLookup(string Identifier);
public sealed record RechargeCreate(System.Guid OrderId, System.Guid PlayerId, string PackId, string AccessToken, string Language, int PriceCents, string CatalogVersion);
/// <summary>
/// Pairs an order id with an access token, the same two values that RechargeCreate carries as
/// OrderId and AccessToken.
/// </summary>
public sealed record RechargeAccess(System.Guid OrderId, string AccessToken);
