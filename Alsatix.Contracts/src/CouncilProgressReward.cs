/*
 * Immutable record describing a reward by id, text, gift, quantity, eligibility and claimed state.
 */
namespace Alsatix.Contracts;

public sealed record CouncilProgressReward(
    string Id,
    string Name,
    string Description,
    CouncilGift Gift,
    int Quantity,
    bool Eligible,
    bool Claimed
);
