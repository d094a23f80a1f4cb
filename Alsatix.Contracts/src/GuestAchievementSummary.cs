/*
 * Declares immutable, value-compared records for a growth catalog of products, free avatar ids and
 * an optional first-recharge offer, plus an inventory item view.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Omitted trailing arguments default to null text, a FragmentCost of 0 and a CosmeticTier of 1.
/// </summary>
public sealed record GrowthProduct(string Id, string Title, string Description, string Category, string AssetId, string Currency, long Price, string EquipSlot, int GrantQuantity, bool Available, string? UnavailableReason = null, string? GameplayEffect = null, int FragmentCost = 0, string? UpgradeFrom = null, int CosmeticTier = 1);
public sealed record GrowthCatalog(string PolicyVersion, IReadOnlyList<GrowthProduct> Products, IReadOnlyList<string> FreeAvatarIds, FirstRechargeOffer? FirstRecharge = null)
{
    public const string Gold = "gold";
    public const string Diamonds = "diamonds";
}
public sealed record FirstRechargeOffer(string Title, string Description, GrowthReward Reward, bool Available);
/// <summary>
/// When omitted, ExpiresAt is null and TemporaryQuantity is 0.
/// </summary>
public sealed record InventoryItemView(string ItemId, string Title, string Category, string AssetId, int Quantity, bool Equipped, string EquipSlot, bool Usable, string? GameplayEffect = null, DateTimeOffset? ExpiresAt = null, int TemporaryQuantity = 0);
