/*
 * Immutable records carried between service and device: a player's rewarded-ad status, with gold
 * and diamond credit and when the next ad opens, and rocket launches handed out in pages.
 */
namespace Alsatix.Contracts;

/// <summary>The player's rewarded-ad position: what was credited and when the next ad is available.</summary>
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
    int CreditedDiamonds = 0,
    string? TicketState = null);

/// <summary>A rocket launch: who launched it, and in which council.</summary>
public sealed record RocketMoment(
    long Sequence,
    Guid Id,
    Guid Launcher,
    string Name,
    Guid CouncilId,
    string CouncilName,
    DateTimeOffset At);

/// <summary>
/// One page of launches; Next is nullable, so a page may carry no follow-on value.
/// </summary>
public sealed record RocketMomentsPage(RocketMoment[] Items, long? Next);
