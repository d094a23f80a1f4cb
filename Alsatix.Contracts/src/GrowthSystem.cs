/*
 * Lists the growth commands a player can issue (rewards, purchases, equipping, profile and
 * cosmetic changes) and the outcomes such a command can report.
 */
namespace Alsatix.Contracts;

public enum GrowthCommandKind
{
    DailyReward,
    LevelReward,
    EventReward,
    Purchase,
    Equip,
    UpdateProfile,
    UpdateAppearance,
    RedeemFragments,
    Unequip,
    VipDailyReward,
    CompleteDailyMissions,
    UpgradeCosmetic
}

public enum GrowthOutcome
{
    Accepted,
    Replayed,
    InvalidRequest,
    RequestConflict,
    VersionConflict,
    NotEligible,
    InsufficientFunds,
    NotOwned,
    Unsupported,
    Busy
}
