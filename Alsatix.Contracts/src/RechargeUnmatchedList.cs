/*
 * Defines a paged result of unmatched payment events, each carrying its transaction, sale and
 * order identifiers, amount and review reason.
 */
namespace Alsatix.Contracts;

public sealed record RechargeUnmatchedList(RechargeUnmatchedEvent[] Events, long Total,
    int Page, int PageSize);

/// <summary>
/// Amount is a decimal, unlike the integer cents used for packs.
/// </summary>
public sealed record RechargeUnmatchedEvent(long ProjectId, string TransactionId,
    string SaleId, Guid OrderId, string Event, decimal Amount, string Currency,
    DateTimeOffset ReceivedAt, DateTimeOffset? ProcessedAt, string ReviewReason);
