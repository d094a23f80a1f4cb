/*
 * Defines one immutable record describing a rewarded-ad ticket's grant and hourly availability.
 */
using System;

namespace Alsatix.Contracts;

/// <summary>
/// Only the first four fields are required; the rest default to null, zero or false.
/// </summary>
public sealed record RewardedAdTicket(Guid TicketId, int Gold, int RemainingThisHour, DateTimeOffset? NextAvailableAt, string? ErrorCode = null, int Diamonds = 0, bool Unlimited = false, int DiamondEvery = 0, int TowardDiamond = 0);

