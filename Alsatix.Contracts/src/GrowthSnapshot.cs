using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>Display data for a growth track.</summary>
/// <param name="UnitGold">Gold price per unit, when known.</param>
/// <param name="CalculationLevel">Track level used for the calculation.</param>
/// <param name="BonusPercent">Bonus percent, when any.</param>
/// <param name="PaidUnits">Units already paid on the card.</param>
/// <param name="Frozen">Whether the track is frozen.</param>
public sealed record GrowthDisplayInfo(
    string Kind,
    long? UnitGold = null,
    int? CalculationLevel = null,
    int? BonusPercent = null,
    int? PaidUnits = null,
    bool Frozen = false);

/// <summary>Read-only growth view.</summary>
public sealed record GrowthSnapshot(
    GrowthCapabilities Capabilities,
    PlayerProfileView Profile,
    WalletView Wallet,
    ProgressView Progress,
    GrowthRewardView DailyReward,
    IReadOnlyList<GrowthRewardView> LevelRewards,
    DateTimeOffset ServerTime,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] XpBoostView? XpBoost = null);
