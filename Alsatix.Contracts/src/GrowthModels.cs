/*
 * Lists the account growth commands, such as rewards, purchases and cosmetic changes, and the
 * outcomes a command can end with.
 */
namespace Alsatix.Contracts;

public enum GrowthCommandKind
{
    DailyReward, LevelReward, EventReward, Purchase, Equip,
    UpdateProfile, UpdateAppearance, RedeemFragments, Unequip,
    VipDailyReward, CompleteDailyMissions, UpgradeCosmetic,
    InviteReward
}

public enum GrowthOutcome
{
    Accepted, Replayed, InvalidRequest, RequestConflict, VersionConflict,
    NotEligible, InsufficientFunds, NotOwned, Unsupported, Busy
}
