/*
 * Immutable records that carry wallet balances, experience progress, per-game results and
 * appearance expiry times as plain data for JSON serialization.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// The two gift-locked amounts default to null and are omitted from serialized JSON when null, so a
/// plain wallet serializes with only its version, gold and diamond fields.
/// </summary>
public sealed record WalletView(
    long Version, long Gold, long Diamonds,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? GiftLockedGold = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? GiftLockedDiamonds = null);

public sealed record ProgressCategoryView(string GameCode, long EarnedToday, long DailyLimit);

public sealed record ProgressView(
    long TotalXp, int Level, long LevelXp, long NextLevelXp,
    long EarnedToday, long DailyLimit, DateTimeOffset ResetsAt,
    IReadOnlyList<ProgressCategoryView> Categories);

public sealed record PlayerGameStats(string GameCode, int Played, int Wins, int Losses, int Draws, int Withdrawals);

public sealed record RocketAppearance(DateTimeOffset? TitleUntil, DateTimeOffset? CardUntil);
