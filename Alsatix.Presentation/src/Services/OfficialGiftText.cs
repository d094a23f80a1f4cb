/*
 * Builds one localized line describing an official message's gift. Gold and diamonds are formatted
 * with the om.apj.Fi() format and the UI culture. Then either an XP-boost description or an
 * item-count suffix is attached.
 */
namespace Alsatix.Presentation.Services;

/// <summary>Rend les cadeaux de la messagerie officielle dans la langue du joueur.</summary>
public static class OfficialGiftText
{
    public static string Describe(Alsatix.Contracts.OfficialMessage message)
    {
        string currencies = Alsatix.Localization.L.OfficialInbox_Gift(
            message.Gold.ToString(om.apj.Fi(),
                Localization.UiText.Culture),
            message.Diamonds.ToString(om.apj.Fi(),
                Localization.UiText.Culture));
        if (message.Quantity > 0
            && Alsatix.Contracts.XpBoostCatalog.Find(message.ItemId)
                is { } boost)
        {
            // The currency text is prefixed only if gold or diamonds is positive. The checked
            // products throw OverflowException instead of wrapping when quantity times the boost's
            // XP exceeds the range of their type.
            return (message.Gold > 0 || message.Diamonds > 0
                    ? currencies + om.apj.gv()
                    : om.apj.k())
                + Alsatix.Localization.L.OfficialInbox_XpGift(
                    message.Quantity,
                    checked(boost.XpPerMatch * message.Quantity),
                    checked(boost.TotalXp * message.Quantity));
        }
        return currencies + (message.ItemId is null
            ? om.apj.GW()
            : Alsatix.Localization.L.OfficialInbox_GiftItems(
                message.Quantity));
    }
}
