/*
 * Rewrites server-supplied catalog, offer and wallet-ledger text into the active UI language, but
 * only where that text exactly equals what the localization table renders for the same key in the
 * language set up by `UseLanguage`. The public methods hand `Translate` a lambda built on one of
 * the private lookups (`TitleFor`, `DescriptionFor`, `UnavailableReasonFor`, `ReasonFor`). Each
 * lookup compares an id, category or reason code by ordinal string equality against values from
 * `om.apj` and returns null when nothing matches. A null lookup, or text that differs from the
 * reference rendering, leaves the incoming string unchanged. Records are never mutated; `with`
 * expressions return copies, and no state outlives a call.
 */
using System;
using System.Globalization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Stateless, so every method may be called from any thread as far as this class is concerned; all
/// tables are fixed if/return chains rather than dictionaries.
/// </summary>
public static class GrowthCatalogText
{
    /// <summary>
    /// Calls `render` twice: once inside a `UseLanguage` scope to get the reference text, and once
    /// after the scope is disposed, so the second call renders in whatever language was active
    /// before. `render` must therefore be a pure lookup with no side effects. Example: a title
    /// equal to the reference rendering of `Catalog_Title_Rose` is replaced by the current-language
    /// `Catalog_Title_Rose`, while a custom name comes back untouched.
    /// </summary>
    private static string Translate(string value, Func<string> render)
    {
        string canonical;
        // The scope must close before the second `render()`; otherwise the result would stay in
        // the reference language.
        using (global::Alsatix.Localization.UiText.UseLanguage(om.apj.eg()))
        {
            canonical = render();
        }
        // Plain string equality, so any difference in case, spacing or punctuation counts as
        // custom text and is kept as is. A lookup with no entry (null) also keeps the input.
        if (canonical == null || !(value == canonical))
        {
            return value;
        }
        // Falls back to `value` in case the second rendering yields null even though the first did
        // not.
        return render() ?? value;
    }
    /// <summary>
    /// `id` must be non-null, because `TitleFor` may reach `NumberSuffix`, which calls `StartsWith`
    /// on it.
    /// </summary>
    public static string Title(string id, string title)
    {
        return Translate(title, () => TitleFor(id));
    }
    /// <summary>
    /// The title lookup uses the result of `CouncilProgressCatalog.InventoryId(gift.Id)`, not
    /// `gift.Id` itself, so `TitleFor` must hold entries for those converted ids.
    /// </summary>
    public static string Gift(global::Alsatix.Contracts.CouncilGift gift)
    {
        return Title(global::Alsatix.Contracts.CouncilProgressCatalog.InventoryId(gift.Id), gift.Name);
    }
    /// <summary>
    /// The reason code chooses the reference text; a code missing from `ReasonFor` or a null code
    /// leaves `Description` unchanged.
    /// </summary>
    public static string Ledger(global::Alsatix.Contracts.WalletActivityEntry entry)
    {
        return Translate(entry.Description, () => ReasonFor(entry.ReasonCode));
    }
    /// <summary>
    /// The title and description are checked independently against their fixed localization
    /// entries; all other fields of the offer are copied unchanged by the `with` expression.
    /// </summary>
    public static global::Alsatix.Contracts.FirstRechargeOffer Localize(global::Alsatix.Contracts.FirstRechargeOffer offer)
    {
        return offer with { Title = Translate(offer.Title, () => global::Alsatix.Localization.L.Catalog_Recharge_Title), Description = Translate(offer.Description, () => global::Alsatix.Localization.L.Catalog_Recharge_Description) };
    }
    /// <summary>
    /// The description goes through `Translate` first, but the XP-card check below can overwrite
    /// that result. The title and unavailable reason are handled last, in the returned copy.
    /// </summary>
    public static global::Alsatix.Contracts.GrowthProduct Localize(global::Alsatix.Contracts.GrowthProduct product)
    {
        string description = Translate(product.Description, () => DescriptionFor(product));
        // Only products whose id is found in `XpBoostCatalog` enter the XP branch; a null `card`
        // skips it.
        global::Alsatix.Contracts.XpBoostCard card = global::Alsatix.Contracts.XpBoostCatalog.Find(product.Id);
        // Only five-match cards get this special handling. A card with any other `Matches` value
        // keeps whatever `Translate` produced.
        if (card != null && card.Matches == 5)
        {
            // Builds the exact string the product would carry by default, from fixed pieces plus
            // both numbers. The numbers are formatted with the `om.apj.Fi()` format under the
            // invariant culture, so the current culture's digit or group settings cannot break the
            // match.
            string defaultDescription = om.apj.FI() + card.XpPerMatch.ToString(om.apj.Fi(), CultureInfo.InvariantCulture) + om.apj.FJ() + card.TotalXp.ToString(om.apj.Fi(), CultureInfo.InvariantCulture) + om.apj.Fj();
            // Compares against the raw incoming description, not the translated one. Example: a
            // card with `XpPerMatch` 40 and `TotalXp` 200 whose description equals the built
            // string is replaced by `Catalog_Xp_Description(40, 200)`; a reworded description is
            // left as `Translate` returned it.
            if (product.Description == defaultDescription)
            {
                description = global::Alsatix.Localization.L.Catalog_Xp_Description(card.XpPerMatch, card.TotalXp);
            }
        }
        // A null `UnavailableReason` stays null and no lookup is attempted. A non-null one is
        // matched by product category, not by id, so every product in a category shares one
        // reference reason.
        return product with { Title = Title(product.Id, product.Title), Description = description, UnavailableReason = product.UnavailableReason != null ? Translate(product.UnavailableReason, () => UnavailableReasonFor(product.Category)) : null };
    }

    /// <summary>
    /// Checks explicit ids first and stops at the first match; numbered ids not in this list are
    /// handled by the suffix rule at the end. Returning null means no localized title exists, which
    /// makes `Translate` keep the incoming title.
    /// </summary>
    private static string TitleFor(string id)
    {
        if (id == om.apj.FK()) return global::Alsatix.Localization.L.Catalog_Title_DiceWood;
        if (id == om.apj.Fk()) return global::Alsatix.Localization.L.Catalog_Title_DiceJade;
        if (id == om.apj.FL()) return global::Alsatix.Localization.L.Catalog_Title_TokenPearl;
        if (id == om.apj.Fl()) return global::Alsatix.Localization.L.Catalog_Title_TokenCrown;
        if (id == om.apj.FM()) return global::Alsatix.Localization.L.Catalog_Title_BubbleOcean;
        if (id == om.apj.Fm()) return global::Alsatix.Localization.L.Catalog_Title_BubbleRose;
        if (id == om.apj.FN()) return global::Alsatix.Localization.L.Catalog_Title_CardAurora;
        if (id == om.apj.Fn()) return global::Alsatix.Localization.L.Catalog_Title_CardRoyal;
        if (id == om.apj.FD()) return global::Alsatix.Localization.L.Catalog_Title_EntryStars;
        if (id == om.apj.FE()) return global::Alsatix.Localization.L.Catalog_Title_EntryGarden;
        if (id == om.apj.FO()) return global::Alsatix.Localization.L.Catalog_Title_DominoPearl;
        if (id == om.apj.Fo()) return global::Alsatix.Localization.L.Catalog_Title_DominoSand;
        if (id == om.apj.FP()) return global::Alsatix.Localization.L.Catalog_Title_JackarooJade;
        if (id == om.apj.Fp()) return global::Alsatix.Localization.L.Catalog_Title_JackarooPearl;
        if (id == om.apj.FQ()) return global::Alsatix.Localization.L.Catalog_Title_WallGarden;
        if (id == om.apj.Fq()) return global::Alsatix.Localization.L.Catalog_Title_WallMoon;
        if (id == om.apj.FR()) return global::Alsatix.Localization.L.Catalog_Title_RoomPalace;
        if (id == om.apj.Fr()) return global::Alsatix.Localization.L.Catalog_Title_RoomOasis;
        if (id == om.apj.FF()) return global::Alsatix.Localization.L.Catalog_Title_VehicleCarriage;
        if (id == om.apj.Ff()) return global::Alsatix.Localization.L.Catalog_Title_VehicleAirship;
        if (id == om.apj.FG()) return global::Alsatix.Localization.L.Catalog_Title_VehicleSportscar;
        if (id == om.apj.Fe()) return global::Alsatix.Localization.L.Catalog_Title_VehicleLion;
        if (id == om.apj.Fd()) return global::Alsatix.Localization.L.Catalog_Title_VehicleJet;
        if (id == om.apj.Fg()) return global::Alsatix.Localization.L.Catalog_Title_VehicleDragon;
        if (id == om.apj.FS()) return global::Alsatix.Localization.L.Catalog_Title_RoomPromotionWeek;
        if (id == om.apj.Fs()) return global::Alsatix.Localization.L.Catalog_Title_StyleFragment;
        if (id == om.apj.FT()) return global::Alsatix.Localization.L.Catalog_Title_AvatarCrown;
        if (id == om.apj.Ft()) return global::Alsatix.Localization.L.Catalog_Title_FrameGold;
        if (id == om.apj.FU()) return global::Alsatix.Localization.L.Catalog_Title_BoardOcean;
        if (id == om.apj.Fu()) return global::Alsatix.Localization.L.Catalog_Title_BoardSunset;
        if (id == om.apj.FV()) return global::Alsatix.Localization.L.Catalog_Title_StickerJoy;
        if (id == om.apj.Fv()) return global::Alsatix.Localization.L.Catalog_Title_LudoGoldenDie;
        if (id == om.apj.FW()) return global::Alsatix.Localization.L.Catalog_Title_LudoRocket;
        if (id == om.apj.Fw()) return global::Alsatix.Localization.L.Catalog_Title_XpCardCopper;
        if (id == om.apj.FX()) return global::Alsatix.Localization.L.Catalog_Title_XpCardBronze;
        if (id == om.apj.Fx()) return global::Alsatix.Localization.L.Catalog_Title_XpCardSilver;
        if (id == om.apj.FY()) return global::Alsatix.Localization.L.Catalog_Title_XpCardGold;
        if (id == om.apj.Fy()) return global::Alsatix.Localization.L.Catalog_Title_XpCardRoyal;
        if (id == om.apj.FZ()) return global::Alsatix.Localization.L.Catalog_Title_Rose;
        if (id == om.apj.Fz()) return global::Alsatix.Localization.L.Catalog_Title_Heart;
        if (id == om.apj.fA()) return global::Alsatix.Localization.L.Catalog_Title_Crown;
        if (id == om.apj.fa()) return global::Alsatix.Localization.L.Catalog_Title_Castle;
        if (id == om.apj.fB()) return global::Alsatix.Localization.L.Catalog_Title_Star;
        if (id == om.apj.fb()) return global::Alsatix.Localization.L.Catalog_Title_Coffee;
        if (id == om.apj.fC()) return global::Alsatix.Localization.L.Catalog_Title_Cake;
        if (id == om.apj.fc()) return global::Alsatix.Localization.L.Catalog_Title_Bouquet;
        if (id == om.apj.fD()) return global::Alsatix.Localization.L.Catalog_Title_Balloon;
        if (id == om.apj.fd()) return global::Alsatix.Localization.L.Catalog_Title_Peace;
        if (id == om.apj.fE()) return global::Alsatix.Localization.L.Catalog_Title_Warrior;
        if (id == om.apj.fe()) return global::Alsatix.Localization.L.Catalog_Title_Tea;
        if (id == om.apj.fF()) return global::Alsatix.Localization.L.Catalog_Title_Sunset;
        if (id == om.apj.ff()) return global::Alsatix.Localization.L.Catalog_Title_Fireworks;
        if (id == om.apj.fG()) return global::Alsatix.Localization.L.Catalog_Title_Tambourine;
        if (id == om.apj.fg()) return global::Alsatix.Localization.L.Catalog_Title_Speedboat;
        if (id == om.apj.fH()) return global::Alsatix.Localization.L.Catalog_Title_Nice;
        if (id == om.apj.fh()) return global::Alsatix.Localization.L.Catalog_Title_Light;
        if (id == om.apj.fI()) return global::Alsatix.Localization.L.Catalog_Title_Flame;
        if (id == om.apj.fi()) return global::Alsatix.Localization.L.Catalog_Title_Fruit;
        if (id == om.apj.fJ()) return global::Alsatix.Localization.L.Catalog_Title_FalconPendant;
        if (id == om.apj.fj()) return global::Alsatix.Localization.L.Catalog_Title_Eagle;
        if (id == om.apj.fK()) return global::Alsatix.Localization.L.Catalog_Title_Phoenix;
        if (id == om.apj.fk()) return global::Alsatix.Localization.L.Catalog_Title_Train;
        if (id == om.apj.fL()) return global::Alsatix.Localization.L.Catalog_Title_Lantern;
        if (id == om.apj.fl()) return global::Alsatix.Localization.L.Catalog_Title_Orchid;
        if (id == om.apj.fM()) return global::Alsatix.Localization.L.Catalog_Title_Perfume;
        if (id == om.apj.fm()) return global::Alsatix.Localization.L.Catalog_Title_Oud;
        if (id == om.apj.fN()) return global::Alsatix.Localization.L.Catalog_Title_Lion;
        if (id == om.apj.fn()) return global::Alsatix.Localization.L.Catalog_Title_Palace;
        if (id == om.apj.fO()) return global::Alsatix.Localization.L.Catalog_Title_Galaxy;
        if (id == om.apj.fo()) return global::Alsatix.Localization.L.Catalog_Title_Yacht;
        if (id == om.apj.fP()) return global::Alsatix.Localization.L.Catalog_Title_RocketHorse;
        if (id == om.apj.fp()) return global::Alsatix.Localization.L.Catalog_Title_RocketTelescope;
        if (id == om.apj.fQ()) return global::Alsatix.Localization.L.Catalog_Title_CardAuroraTier2;
        if (id == om.apj.fq()) return global::Alsatix.Localization.L.Catalog_Title_CardAuroraTier3;
        if (id == om.apj.fR()) return global::Alsatix.Localization.L.Catalog_Title_CardRoyalTier2;
        if (id == om.apj.fr()) return global::Alsatix.Localization.L.Catalog_Title_CardRoyalTier3;
        if (id == om.apj.fS()) return global::Alsatix.Localization.L.Catalog_Title_WallGardenTier2;
        if (id == om.apj.fs()) return global::Alsatix.Localization.L.Catalog_Title_WallGardenTier3;
        if (id == om.apj.fT()) return global::Alsatix.Localization.L.Catalog_Title_WallMoonTier2;
        if (id == om.apj.ft()) return global::Alsatix.Localization.L.Catalog_Title_WallMoonTier3;
        if (id == om.apj.fU()) return global::Alsatix.Localization.L.Catalog_Title_RoomPalaceTier2;
        if (id == om.apj.fu()) return global::Alsatix.Localization.L.Catalog_Title_RoomPalaceTier3;
        if (id == om.apj.fV()) return global::Alsatix.Localization.L.Catalog_Title_RoomOasisTier2;
        if (id == om.apj.fv()) return global::Alsatix.Localization.L.Catalog_Title_RoomOasisTier3;

        // Runs only for ids that matched none of the entries above, so an explicitly listed id
        // never gets the generic numbered title.
        string number = NumberSuffix(id);
        if (number == null)
        {
            // Null here makes `Translate` return the incoming title unchanged.
            return null;
        }
        // The title is built from the digit string itself, so leading zeros in the id are kept in
        // the displayed title.
        return global::Alsatix.Localization.L.Catalog_Number_Title(number);
    }

    /// <summary>
    /// Returns the characters from index 7 onward when the id starts with the `om.apj.fW()` prefix
    /// (ordinal, case-sensitive) and that tail is all ASCII digits; otherwise returns null. The
    /// caller must pass a non-null id.
    /// </summary>
    private static string NumberSuffix(string id)
    {
        if (id.StartsWith(om.apj.fW(), StringComparison.Ordinal))
        {
            int length = id.Length;
            // Length above 7 requires at least one character at index 7 or later, and at most 25
            // caps the tail at 18 characters. `IndexOfAnyExceptInRange` returns -1 only when every
            // character lies in '0'..'9'. Example: a matching 12-character id with five digits
            // after index 7 yields those five digits, while a single letter among them yields
            // null.
            if (length > 7 && length <= 25 && MemoryExtensions.IndexOfAnyExceptInRange(MemoryExtensions.AsSpan(id, 7), '0', '9') < 0)
            {
                return id.Substring(7);
            }
        }
        return null;
    }

    /// <summary>
    /// Tries three rules in order: numbered items in one category, listed gift titles in another,
    /// then a per-style or per-id table. Returns null when none applies, so the incoming
    /// description is kept.
    /// </summary>
    private static string DescriptionFor(global::Alsatix.Contracts.GrowthProduct product)
    {
        // Needs both conditions; a numbered id in any other category falls through to the later
        // rules.
        if (NumberSuffix(product.Id) != null && product.Category == om.apj.fw())
        {
            return global::Alsatix.Localization.L.Catalog_Number_Description;
        }
        // Reuses `TitleFor` only as a membership test, so any id with a known title in this
        // category, including numbered ones, gets the shared gift description.
        if (product.Category == om.apj.fX() && TitleFor(product.Id) != null)
        {
            return global::Alsatix.Localization.L.Catalog_Description_CouncilGift;
        }
        // A cosmetic style whose category agrees with the product lets the whole category share
        // one description. A missing style, or a category mismatch, falls back to looking up the
        // product id directly.
        global::Alsatix.Contracts.CosmeticStyle style = global::Alsatix.Contracts.CosmeticCatalog.Find(product.Id);
        string key;
        // Combines the null check and the category check, so `style.Category` is read only when
        // `style` exists.
        if (style == null || !(style.Category == product.Category))
        {
            key = product.Id;
        }
        else
        {
            key = style.Category;
        }

        // `key` can only be null here if the product id or category is null; the null check
        // returns early before any comparison.
        if (key == null) return null;
        // The entries from here down to the room-theme line match category values, reached through
        // the style branch.
        if (key == om.apj.fx()) return global::Alsatix.Localization.L.Catalog_Description_DiceSkin;
        if (key == om.apj.fY()) return global::Alsatix.Localization.L.Catalog_Description_TokenSkin;
        if (key == om.apj.fz()) return global::Alsatix.Localization.L.Catalog_Description_DominoSkin;
        if (key == om.apj.Ga()) return global::Alsatix.Localization.L.Catalog_Description_JackarooSkin;
        if (key == om.apj.fy()) return global::Alsatix.Localization.L.Catalog_Description_WallDecor;
        if (key == om.apj.fZ()) return global::Alsatix.Localization.L.Catalog_Description_RoomTheme;
        if (key == om.apj.GB()) return global::Alsatix.Localization.L.Catalog_Description_RoyalVehicle;
        if (key == om.apj.GA()) return global::Alsatix.Localization.L.Catalog_Description_ChatBubble;
        if (key == om.apj.Gb()) return global::Alsatix.Localization.L.Catalog_Description_ProfileCard;
        if (key == om.apj.GC()) return global::Alsatix.Localization.L.Catalog_Description_EntryEffect;
        // From here on the keys are product ids, the same values `TitleFor` checks for these
        // items, reached when no matching cosmetic style exists.
        if (key == om.apj.FS()) return global::Alsatix.Localization.L.Catalog_Description_RoomPromotionWeek;
        if (key == om.apj.Fs()) return global::Alsatix.Localization.L.Catalog_Description_StyleFragment;
        if (key == om.apj.FT()) return global::Alsatix.Localization.L.Catalog_Description_AvatarCrown;
        if (key == om.apj.Ft()) return global::Alsatix.Localization.L.Catalog_Description_FrameGold;
        if (key == om.apj.FU()) return global::Alsatix.Localization.L.Catalog_Description_BoardOcean;
        if (key == om.apj.Fu()) return global::Alsatix.Localization.L.Catalog_Description_BoardSunset;
        if (key == om.apj.FV()) return global::Alsatix.Localization.L.Catalog_Description_StickerJoy;
        if (key == om.apj.Fv()) return global::Alsatix.Localization.L.Catalog_Description_LudoGoldenDie;
        if (key == om.apj.FW()) return global::Alsatix.Localization.L.Catalog_Description_LudoRocket;
        return null;
    }

    /// <summary>
    /// Maps three categories to fixed reasons and returns null for any other, which keeps the
    /// server's reason text.
    /// </summary>
    private static string UnavailableReasonFor(string category)
    {
        // The first category is tested on its own; the other two are tested only when it does not
        // match. The result is the same as three flat checks.
        if (!(category == om.apj.Gc()))
        {
            if (category == om.apj.GD())
            {
                return global::Alsatix.Localization.L.Catalog_Unavailable_Tools;
            }
            // This is the same category value that `DescriptionFor` treats as council gifts.
            if (category == om.apj.fX())
            {
                return global::Alsatix.Localization.L.Catalog_Unavailable_Gifts;
            }
        }
        else
        {
            return global::Alsatix.Localization.L.Catalog_Unavailable_Fragments;
        }
        return null;
    }

    /// <summary>
    /// Maps a ledger reason code to the reference description used by `Ledger`. The null guard lets
    /// null codes skip every comparison.
    /// </summary>
    private static string ReasonFor(string reasonCode)
    {
        if (reasonCode == null) return null;
        if (reasonCode == om.apj.Gd()) return global::Alsatix.Localization.L.ApplePurchase_LedgerCredit;
        if (reasonCode == om.apj.Ge()) return global::Alsatix.Localization.L.ApplePurchase_LedgerRefund;
        if (reasonCode == om.apj.GJ()) return global::Alsatix.Localization.L.Wallet_Reason_GiftReceived;
        if (reasonCode == om.apj.GK()) return global::Alsatix.Localization.L.Wallet_Reason_GiftOwnerReceived;
        if (reasonCode == om.apj.GL()) return global::Alsatix.Localization.L.Wallet_Reason_TableGiftSent;
        if (reasonCode == om.apj.GF()) return global::Alsatix.Localization.L.Wallet_Reason_CouncilDice;
        if (reasonCode == om.apj.GE()) return global::Alsatix.Localization.L.Wallet_Reason_DailyActivity;
        if (reasonCode == om.apj.Gl()) return global::Alsatix.Localization.L.Wallet_Reason_NameChange;
        if (reasonCode == om.apj.Gm()) return global::Alsatix.Localization.L.Wallet_Reason_CosmeticUpgrade;
        if (reasonCode == om.apj.GN()) return global::Alsatix.Localization.L.Wallet_Reason_MissionsComplete;
        if (reasonCode == om.apj.Gk()) return global::Alsatix.Localization.L.Wallet_Reason_FragmentRedemption;
        if (reasonCode == om.apj.Gn()) return global::Alsatix.Localization.L.Wallet_Reason_VipDaily;
        if (reasonCode == om.apj.Gp()) return global::Alsatix.Localization.L.Wallet_Reason_Welcome;
        if (reasonCode == om.apj.Gg()) return global::Alsatix.Localization.L.Wallet_Reason_DailyReward;
        if (reasonCode == om.apj.GO()) return global::Alsatix.Localization.L.Wallet_Reason_AdReward;
        if (reasonCode == om.apj.GH()) return global::Alsatix.Localization.L.Wallet_Reason_LevelReward;
        if (reasonCode == om.apj.Gh()) return global::Alsatix.Localization.L.Wallet_Reason_EventReward;
        if (reasonCode == om.apj.Go()) return global::Alsatix.Localization.L.Wallet_Reason_MatchWin;
        if (reasonCode == om.apj.GQ()) return global::Alsatix.Localization.L.Wallet_Reason_MatchLoss;
        if (reasonCode == om.apj.GP()) return global::Alsatix.Localization.L.Wallet_Reason_MatchFee;
        if (reasonCode == om.apj.GM()) return global::Alsatix.Localization.L.Wallet_Reason_TableEntry;
        if (reasonCode == om.apj.Gq()) return global::Alsatix.Localization.L.Wallet_Reason_Spectating;
        if (reasonCode == om.apj.GI()) return global::Alsatix.Localization.L.Wallet_Reason_TableRefund;
        if (reasonCode == om.apj.GR()) return global::Alsatix.Localization.L.Wallet_Reason_Purchase;
        if (reasonCode == om.apj.Gr()) return global::Alsatix.Localization.L.Wallet_Reason_ToolUse;
        if (reasonCode == om.apj.Gi()) return global::Alsatix.Localization.L.Wallet_Reason_PrivateGift;
        if (reasonCode == om.apj.Gf()) return global::Alsatix.Localization.L.Wallet_Reason_CouncilGift;
        if (reasonCode == om.apj.GS()) return global::Alsatix.Localization.L.Wallet_Reason_CouncilMembership;
        if (reasonCode == om.apj.Gj()) return global::Alsatix.Localization.L.Wallet_Reason_CouncilStock;
        if (reasonCode == om.apj.GG()) return global::Alsatix.Localization.L.Wallet_Reason_CouncilVote;
        // An unknown code yields null, so the ledger entry keeps its original description.
        return null;
    }
}
