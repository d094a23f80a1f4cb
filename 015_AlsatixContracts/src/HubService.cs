using System;

namespace Alsatix.Contracts;

public sealed record RewardedAdTicket(Guid TicketId, int Gold, int RemainingThisHour, DateTimeOffset? NextAvailableAt, string? ErrorCode = null, int Diamonds = 0, bool Unlimited = false, int DiamondEvery = 0, int TowardDiamond = 0);

/// <summary>
/// What the player is owed, how much of this hour's allowance remains, and when the next grant opens.
/// </summary>
public sealed record RewardedAdStatus(
    bool Available,
    bool Credited,
    int Gold,
    int RemainingThisHour,
    DateTimeOffset? NextAvailableAt,
    int Diamonds = 0,
    bool Unlimited = false,
    int DiamondEvery = 0,
    int TowardDiamond = 0,
    int CreditedDiamonds = 0);
