/*
 * Immutable records describe council tiers and their limits, upgrade prices in diamonds, a
 * snapshot pairing the current tier with its upgrade quotes, and rocket chest claim state.
 */
namespace Alsatix.Contracts;

public sealed record CouncilTier(string Id,string Name,long Price,int Guests,int Microphones,int Moderators,int Members,int PopularityPercent);
public sealed record CouncilUpgradeQuote(CouncilTier Tier,long Diamonds);
public sealed record CouncilEconomySnapshot(string Policy,CouncilTier Tier,long PaidDiamonds,CouncilUpgradeQuote[] Upgrades);
public sealed record CouncilRocketChest(System.Guid Id,System.Guid CouncilId,string RoomName,string LauncherName,System.DateTimeOffset ExpiresAt,int Remaining,bool Claimed);
