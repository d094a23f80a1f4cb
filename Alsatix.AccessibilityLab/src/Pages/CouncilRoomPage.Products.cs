/*
 * Fills a gift row's stock label and buy button from the council progress snapshot.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    /// <summary>
    /// First throws if the bag lacks the gift's id; expiry is shown at a fixed UTC+3 offset, and
    /// buying needs both CanAct and availability, otherwise the button shows the required level
    /// instead of the price.
    /// </summary>
    void Gift(Alsatix.Contracts.CouncilProgressSnapshot progress, Alsatix.Contracts.CouncilGift gift, Microsoft.Maui.Controls.Label count, Microsoft.Maui.Controls.Button buy) { var item = progress.Bag.First(x => x.Gift.Id == gift.Id); count.Text = Alsatix.Localization.L.LoungeProgress_Stock(Alsatix.Presentation.Services.GrowthCatalogText.Gift(gift), item.Quantity) + (item.ExpiresAt is { } e ? Alsatix.Localization.L.LoungeProgress_Expiry(e.ToOffset(TimeSpan.FromHours(3))) : string.Empty); buy.IsEnabled = _model.CanAct && item.Available; buy.Text = item.Available ? Alsatix.Localization.L.LoungeProgress_UnitPrice(Alsatix.Presentation.Services.GrowthAmountText.Amount(gift.Currency, gift.Price)) : Alsatix.Localization.L.LoungeProgress_RequiredLevel(item.RequiredLevel); }
    /// <summary>
    /// Returns the RefreshGifts task without awaiting it.
    /// </summary>
    Task SendGift() => RefreshGifts(null, true, null);
}
