/*
 * Builds a fixed catalog of seven USD recharge packs from dollar amounts, offers lookup by pack
 * id, and declares records for orders, discounts, discount changes and reviews.
 */
namespace Alsatix.Contracts;

public static class RechargeCatalog
{
    public const string Version = "ryvo-web-usd-100-2000-v2";
    /// <summary>
    /// Each access builds a new array, so for 5 dollars the pack is usd-5, 500, USD, 500, 10000.
    /// </summary>
    public static RechargePack[] Packs =>
    new[] {
        2, 5, 10, 20, 50, 100, 200,
    }
        .Select(dollars => new RechargePack(
            "usd-" + dollars,
            dollars * 100,
            "USD",
            dollars * 100L,
            dollars * 2000L))
        .ToArray();
    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public static RechargePack? Find(string id) =>
        Packs.SingleOrDefault(p => p.Id == id);
}

public sealed record RechargeOrderView(
    Guid Id,
    RechargePlayer Player,
    RechargePack Pack,
    string State,
    string CheckoutUrl,
    DateTimeOffset CreatedAt,
    DateTimeOffset? CreditedAt);
public sealed record RechargeDiscount(Guid Id, int Percent, DateTimeOffset? EndsAt, string OperatorId, DateTimeOffset UpdatedAt);
public sealed record RechargeDiscountChange(Guid RequestId, Guid ExpectedId, int Percent, DateTimeOffset? EndsAt, string Reason);
public sealed record RechargeReview(Guid OrderId, string TransactionId, string Reason, long MissingGold, long MissingDiamonds);
