/*
 * Value records for a private gift order, with expected price and currency, and a receipt with
 * total and points.
 */
using System;

namespace Alsatix.Contracts;

public sealed record PrivateGiftOrder(
    string Id,
    int Quantity,
    long ExpectedPrice,
    string ExpectedCurrency);

public sealed record PrivateGiftReceipt(
    Guid RequestId,
    string Id,
    string Name,
    string Asset,
    int Quantity,
    string Currency,
    long Total,
    long Points);
