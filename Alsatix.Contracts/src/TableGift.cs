using System;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// A player gifting a gift to a named recipient at the same table in a match,
/// stating the price and currency the player expects to pay.
/// </summary>
public sealed record TableGiftRequest(
    Guid RequestId,
    Guid MatchId,
    Guid RecipientId,
    string GiftId,
    long ExpectedPrice,
    string ExpectedCurrency);

/// <summary>Result envelope for a table-gift request.</summary>
public sealed record TableGiftResult(bool Success, string? ErrorCode = null, bool Replayed = false);

/// <summary>
/// One sent table gift in the match's gift transcript.
/// </summary>
public sealed record TableGiftEntry(
    long Sequence,
    Guid SenderId,
    string SenderName,
    Guid RecipientId,
    string RecipientName,
    string GiftName,
    string Currency,
    long Value);
