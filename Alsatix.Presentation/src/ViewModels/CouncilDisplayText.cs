/*
 * Maps club room data to localized text: feed modes, member roles and microphone states, seats,
 * gifts and room upgrade tiers. Modes, badges and tier names are translated only when the incoming
 * value matches a bundled catalog entry. Anything else passes through unchanged as server-supplied
 * text. A tier name is localized only if its catalog entry, or the legacy tier for the legacy id,
 * carries the same name. Seat composes MicState, Role and Badge into one line. Gift and upgrade
 * texts format amounts through GrowthAmountText, and a bag purchase's total is price times
 * quantity.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

using L = Alsatix.Localization.L;

/// <summary>Reusable public wording for club feeds, seats, members, and gifts.</summary>
public static class CouncilDisplayText
{
    /// <summary>Translates canonical feed modes; unknown server text remains visible.</summary>
    public static string Mode(string code) => code switch
    {
        CouncilModes.Chat5 => L.LoungeDisplay_Chat5,
        CouncilModes.Chat7 => L.LoungeDisplay_Chat7,
        CouncilModes.Chat10 => L.LoungeDisplay_Chat10,
        CouncilModes.Chat15 => L.LoungeDisplay_Chat15,
        CouncilModes.Broadcast5 => L.LoungeDisplay_Broadcast5,
        CouncilModes.Broadcast11 => L.LoungeDisplay_Broadcast11,
        CouncilModes.Team10 => L.LoungeDisplay_Team10,
        _ => code
    };

    /// <summary>Translates bundled badge names; legacy supplied badges remain unchanged.</summary>
    public static string Badge(int level, string source)
    {
        // A badge differing from the catalog name for this level is treated as custom and returned
        // as-is.
        if (source != CouncilProgressCatalog.Badge(level)) return source;
        // Thresholds are checked from highest down. For example, level 20 is at least 18 but below
        // 27, so it reads Ambassador, while levels below 7 read Member.
        return level switch
        {
            >= 27 => L.LoungeDisplay_BadgeElite,
            >= 18 => L.LoungeDisplay_BadgeAmbassador,
            >= 13 => L.LoungeDisplay_BadgeSenior,
            >= 7 => L.LoungeDisplay_BadgeAdvanced,
            _ => L.LoungeDisplay_BadgeMember
        };
    }

    /// <summary>Localized role preserving deputy information for moderators.</summary>
    public static string Role(CouncilMember member) =>
        member.Role == CouncilRole.Owner ? L.LoungeDisplay_Owner
        : member.IsDeputy ? L.LoungeDisplay_Deputy
        : member.Role == CouncilRole.Moderator ? L.LoungeDisplay_Moderator
        : L.LoungeDisplay_Member;

    /// <summary>Distinguishes open seats from seats locked by management.</summary>
    public static string MicState(CouncilMember member) => member.Muted
        ? L.LoungeDisplay_Muted
        : member.VoiceMuted ? L.LoungeDisplay_VoiceMutedByManagement
        : L.LoungeDisplay_OnMic;

    /// <summary>Localized administrative restriction suffix, owned by the client.</summary>
    public static string MuteSuffix(CouncilMember member)
    {
        // A full mute overrides the partial states, and voice plus text together gets one combined
        // label. Priority runs full mute, both, voice only, text only, then none.
        string state = member.Muted ? L.LoungeDisplay_Muted
            : member.VoiceMuted && member.TextMuted ? L.LoungeDisplay_VoiceTextMuted
            : member.VoiceMuted ? L.LoungeDisplay_VoiceMuted
            : member.TextMuted ? L.LoungeDisplay_TextMuted
            : "";
        // An empty state yields an empty suffix, so callers can append it without checking.
        return state.Length == 0 ? "" : L.LoungeDisplay_MutedState(state);
    }

    /// <summary>Formats an occupied seat with optional club-progression state.</summary>
    public static string Seat(int index, CouncilMember? member, bool locked)
    {
        // Seat numbers shown are one-based. An empty seat reads as locked or open depending on the
        // flag.
        if (member is null)
            return locked
                ? L.LoungeDisplay_LockedSeat(index + 1)
                : L.LoungeDisplay_EmptySeat(index + 1);
        // Occupied seats combine the one-based number, the name, the microphone state and the
        // role, with the role keeping deputy status ahead of moderator.
        string text = L.LoungeDisplay_OccupiedSeat(index + 1, member.Name,
            MicState(member), Role(member));
        // Club progress is optional. Without it the seat text stands alone. With it, the level,
        // the catalog-checked badge and the lit or dim state are added.
        CouncilLevelProgress? club = member.Club;
        return club is null ? text : L.LoungeDisplay_ClubSeat(text, club.Level,
            Badge(club.Level, club.Badge),
            club.Lit ? L.LoungeDisplay_Lit : L.LoungeDisplay_Dim);
    }

    /// <summary>Localized line under a finished council gift.</summary>
    public static string GiftLine(CouncilMessage message, string recipient) =>
        L.LoungeDisplay_GiftLine(GrowthCatalogText.Title(
            CouncilProgressCatalog.InventoryId(message.Item ?? ""), message.Text), message.Quantity, recipient);

    /// <summary>Confirmation for one catalog-validated council gift.</summary>
    public static string GiftConfirmation(CouncilGift gift, int quantity, string recipient, bool fromBag) =>
        fromBag
            ? L.LoungeDisplay_GiftFromBag(GrowthCatalogText.Gift(gift), quantity, recipient,
                GiftText.CouncilSettlement)
            : L.LoungeDisplay_GiftPurchase(GrowthCatalogText.Gift(gift), quantity, recipient,
                GrowthAmountText.Amount(gift.Currency, (decimal)gift.Price * quantity), GiftText.CouncilSettlement);

    /// <summary>Accessible price label for one catalog-backed council gift.</summary>
    public static string GiftPrice(CouncilGift gift) =>
        L.LoungeDisplay_GiftPrice(GrowthCatalogText.Gift(gift), GrowthAmountText.Amount(gift.Currency, gift.Price));

    /// <summary>Compact warehouse label for one catalog-backed held gift.</summary>
    public static string GiftBag(CouncilGift gift, int quantity) =>
        L.LoungeDisplay_GiftBag(GrowthCatalogText.Gift(gift), quantity);
}

/// <summary>Presentation text for club room upgrade tiers.</summary>
public static class CouncilEconomyText
{
    /// <summary>Localized unified economy tier label.</summary>
    public static string TierName(CouncilTier tier) =>
        (tier.Id == EconomyTiers.LegacySevenDayPaid
            ? CouncilEconomy.Legacy
            : CouncilEconomy.Tiers.FirstOrDefault(item => item.Id == tier.Id))?.Name == tier.Name ? tier.Id switch
        {
            EconomyTiers.FiveDayLimited => L.LoungeTier_Start5,
            EconomyTiers.SevenDayLimited => L.LoungeTier_Start7,
            EconomyTiers.TenDayLimited => L.LoungeTier_Start10,
            EconomyTiers.Standard => L.LoungeTier_Standard,
            EconomyTiers.Superior => L.LoungeTier_Superior,
            EconomyTiers.Luxury => L.LoungeTier_Luxury,
            EconomyTiers.Premium => L.LoungeTier_Premium,
            EconomyTiers.Suite => L.LoungeTier_Suite,
            EconomyTiers.Villa => L.LoungeTier_Villa,
            _ when tier.Id == EconomyTiers.LegacySevenDayPaid => L.LoungeTier_Legacy,
            _ => tier.Name
        } : tier.Name;

    /// <summary>One-line localized capacity and popularity summary.</summary>
    public static string Capacity(CouncilTier tier) => tier.Id == EconomyTiers.LegacySevenDayPaid
        ? L.LoungeEconomy_LegacyCapacity(tier.Guests, tier.Microphones,
            tier.PopularityPercent / 100m)
        : L.LoungeEconomy_Capacity(tier.Guests, tier.Microphones,
            tier.PopularityPercent / 100m);

    /// <summary>Localized complete seat, operator, and popularity tier description.</summary>
    public static string UpgradeDetails(CouncilTier tier) => L.LoungeEconomy_UpgradeDetails(tier.Guests, tier.Microphones,
        tier.Moderators, tier.Members, tier.PopularityPercent / 100m);

    /// <summary>Accessible exact-cost confirmation for one catalog-backed upgrade tier.</summary>
    public static string UpgradeConfirmation(CouncilUpgradeQuote quote) =>
        L.LoungeEconomy_UpgradeConfirmation(TierName(quote.Tier), quote.Tier.Guests,
            GrowthAmountText.Amount(GrowthCatalog.Diamonds, quote.Diamonds));
}
