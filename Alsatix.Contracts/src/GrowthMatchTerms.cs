/*
 * Immutable record with value equality that groups a match's id, policy version, gold amounts,
 * payment and reward flags, and optional daily XP limits.
 */
namespace Alsatix.Contracts;

/// <summary>
/// The trailing parameters default to false, zero or null, so callers may leave them out.
/// </summary>
public sealed record GrowthMatchTerms(
    Guid MatchId,
    string PolicyVersion,
    long TableEntryGold,
    long MatchWinGold,
    bool RewardEligible,
    bool EntryPaid,
    bool GameplayConsumablesEnabled = false,
    long MatchLossGold = 0,
    long? XpRemainingToday = null,
    DateTimeOffset? XpResetsAt = null,
    bool EveryPlayerPays = false);
