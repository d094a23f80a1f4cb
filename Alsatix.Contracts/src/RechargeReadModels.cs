/*
 * Immutable records for the order review screen: a paged list carries orders with aggregate counts
 * and cent totals, and a detail record joins one order with its provider events and staff audit
 * entries.
 */
namespace Alsatix.Contracts;

public sealed record RechargeAdminList(
    RechargeAdminOrder[] Orders,
    long Total,
    long ConfirmedCount,
    long GrossCents,
    long RefundedCents,
    long AttentionCount,
    int Page,
    int PageSize);

/// <summary>
/// Amounts here are decimal with their own Currency, unlike the long whole-cent totals in the list
/// record.
/// </summary>
public sealed record RechargeAdminEvent(
    string TransactionId,
    string SaleId,
    string Event,
    decimal Amount,
    decimal Refunded,
    string Currency,
    DateTimeOffset ReceivedAt,
    DateTimeOffset? ProcessedAt,
    string ReviewReason);

/// <summary>
/// PaidAt is nullable, so an audit entry can be recorded with no payment time.
/// </summary>
public sealed record RechargeAdminAudit(
    Guid Id,
    string Kind,
    string OperatorName,
    string Reason,
    string Evidence,
    DateTimeOffset CreatedAt,
    string SaleId,
    DateTimeOffset? PaidAt,
    string WorkState);

public sealed record RechargeAdminDetail(
    RechargeAdminOrder Order,
    RechargeAdminEvent[] Events,
    RechargeAdminAudit[] Actions);
