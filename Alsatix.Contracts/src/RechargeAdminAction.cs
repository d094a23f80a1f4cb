/*
 * Defines an admin request against a payment, needing only a request id, kind, expected version
 * and reason.
 */
using System.Collections.Immutable;

namespace Alsatix.Contracts;

/// <summary>
/// The trailing fields default to null, so callers can omit them.
/// </summary>
public sealed record RechargeAdminAction(Guid RequestId, string Kind,
    string ExpectedVersion, string Reason, string? SaleId = null,
    int? AmountCents = null, string? Currency = null, string? Evidence = null,
    DateTimeOffset? PaidAt = null, string? WorkState = null);
