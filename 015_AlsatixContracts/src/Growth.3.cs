namespace Alsatix.Contracts;

public enum GrowthOutcome
{
    Committed = 0,
    AlreadyApplied = 1,
    InsufficientFunds = 2,
    Disabled = 3,
    ReceiptRejected = 4,
    Unauthorized = 5,
    Conflict = 6,
    UnsupportedProtocol = 7
}

public sealed record GrowthCommandResult(
    GrowthOutcome Outcome,
    Guid RequestId,
    long? Version = null,
    string? ErrorCode = null)
{
    public bool IsSuccess => Outcome is GrowthOutcome.Committed or GrowthOutcome.AlreadyApplied;
}

public sealed record GrowthCapabilities(
    int ProtocolVersion,
    string PolicyVersion,
    bool Enabled,
    bool RealPurchasesEnabled,
    bool GameplayConsumablesEnabled,
    long TableEntryGold = 0,
    long MatchWinGold = 0,
    long MatchLossGold = 0,
    bool ProfileAppearanceEnabled = false,
    long? NameChangeDiamonds = null,
    bool ProfileGenderEnabled = false,
    bool ProfileGenderVisibilityEnabled = false,
    bool EveryPlayerPays = false);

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
