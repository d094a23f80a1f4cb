/*
 * Two immutable records carry data for the recharge admin screen: one holds the search filters an
 * admin submits and the other holds one purchase order as listed. Both use init-only properties,
 * so a changed copy is made with a with expression.
 */
namespace Alsatix.Contracts;

public sealed record RechargeAdminQuery
{
    public string Query { get; init; } = "";
    /// <summary>
    /// Unset state filters default to "all", unset text to empty, and the page to 1.
    /// </summary>
    public string Payment { get; init; } = "all";
    public string Delivery { get; init; } = "all";
    public string Review { get; init; } = "all";
    public string DateField { get; init; } = "created";
    public DateTimeOffset? From { get; init; }
    public DateTimeOffset? To { get; init; }
    public int Page { get; init; } = 1;
}

public sealed record RechargeAdminOrder
{
    public Guid Id { get; init; }
    public Guid PlayerId { get; init; }
    public string UserName { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public long PlayerNumber { get; init; }
    /// <summary>
    /// Money amounts are whole cents in an int, so one field tops out at 2,147,483,647 cents.
    /// </summary>
    public int PriceCents { get; init; }
    public int OriginalPriceCents { get; init; }
    public int DiscountPercent { get; init; }
    public string Currency { get; init; } = "USD";
    public string PackId { get; init; } = "";
    public long Diamonds { get; init; }
    public long Gold { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    /// <summary>
    /// These timestamps are nullable and stay null unless set.
    /// </summary>
    public DateTimeOffset? ConfirmedAt { get; init; }
    public DateTimeOffset? PaidAt { get; init; }
    public DateTimeOffset? CreditedAt { get; init; }
    /// <summary>
    /// SaleId and ReviewReason have no initializer, so they default to null while the other strings
    /// default to empty or a named state.
    /// </summary>
    public string SaleId { get; init; }
    public string ConfirmationSource { get; init; } = "none";
    public string PaymentState { get; init; } = "unconfirmed";
    public string DeliveryState { get; init; } = "not_delivered";
    public bool NeedsReview { get; init; }
    public string ReviewReason { get; init; }
    public string WorkState { get; init; } = "open";
    public int RefundedCents { get; init; }
    public long RemovedGold { get; init; }
    public long RemovedDiamonds { get; init; }
    public long ShortfallGold { get; init; }
    public long ShortfallDiamonds { get; init; }
    public string Version { get; init; } = "";
}
