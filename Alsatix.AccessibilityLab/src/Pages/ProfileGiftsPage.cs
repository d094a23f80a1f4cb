/*
 * Shows the gifts on a player's profile and lets the viewer buy and send gifts from a shop. The
 * base page builds a ProfileGiftsViewModel, with callbacks run on the main thread, for the given
 * player or for the viewer's own profile. RenderSnapshot rebuilds the shop rows from the community
 * gift catalog, but only when that catalog has changed, and then calls Refresh. Refresh syncs the
 * showcase list, the status text and the shop controls with the view model. It runs both after
 * each snapshot and whenever the view model reports a Showcase change. ClearSnapshot resets the
 * page to its signed-out state.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class ProfileGiftsPage : SocialPage
{
    private readonly VerticalStackLayout _shop;
    private readonly Label _empty;
    private readonly Button _toggle;
    private readonly GrowthList<ProfileGift> _gifts;
    private CouncilGift[] _catalog = [];
    private ProfileGiftsViewModel Model => (ProfileGiftsViewModel)ViewModel;

    public ProfileGiftsPage(Guid? player = null)
        : base(dialogs => new ProfileGiftsViewModel(OnlineServices.Current, dialogs,
            action => MainThread.BeginInvokeOnMainThread(action), player))
    {
        Title = L.ProfileGifts_Title;
        // A null player means the viewer's own profile, which gets its own heading. Any other id
        // gets the public heading.
        AddCentered(GameStyle.Title(player is null ? L.ProfileGifts_Heading : L.ProfileGifts_PublicHeading));
        var help = Label(L.ProfileGifts_Help);
        StyleMessage(help);
        AddCentered(help);
        _empty = Label(L.ProfileGifts_Loading);
        AddCentered(_empty);
        _gifts = new GrowthList<ProfileGift>(gift => gift.Id, _ => new GiftCard(), (view, gift) => ((GiftCard)view).Set(gift));
        AddCentered(_gifts);
        _shop = new VerticalStackLayout { Spacing = Spacing, IsVisible = false };
        // The button only shows or hides the shop rows. Buying happens through each row's own
        // action button.
        _toggle = GameStyle.Button(L.ProfileGifts_Choose, "ProfileGifts_Choose", () => _shop.IsVisible = !_shop.IsVisible);
        _toggle.IsVisible = false;
        AddCentered(_toggle);
        AddCentered(_shop);
        AddCentered(SecondaryActions());
        Model.PropertyChanged += (_, e) =>
        {
            // Only Showcase changes start a Refresh here, and it is dispatched to the UI thread.
            // Changes to CanAct or PendingCommunity show up on the next snapshot render.
            if (e.PropertyName == nameof(ProfileGiftsViewModel.Showcase)) Dispatcher.Dispatch(Refresh);
        };
    }
    protected override void RenderSnapshot(SocialSnapshot snapshot)
    {
        var catalog = snapshot.Community?.Gifts ?? [];
        // The rows are rebuilt only when the catalog differs element by element. Clearing first
        // keeps a rebuild from stacking duplicate rows.
        if (!_catalog.SequenceEqual(catalog))
        {
            _catalog = catalog; _shop.Clear();
            foreach (var gift in catalog)
            {
                var row = new Grid { ColumnSpacing = 8 };
                row.ColumnDefinitions.Add(new(GridLength.Auto)); row.ColumnDefinitions.Add(new(GridLength.Star));
                row.Add(GrowthVisual.Art(gift.Asset + AlsatixAssets.Growth.ArtExtension, 44));
                // Each row's button sends that gift through the view model and is identified as
                // "Gift." followed by the gift id.
                row.Add(ActionButton(L.ProfileGifts_Price(GrowthCatalogText.Gift(gift), GrowthAmountText.Amount(gift.Currency, gift.Price)), "Gift." + gift.Id, () => Model.SendAsync(gift), true), 1, 0);
                _shop.Add(row);
            }
        }
        Refresh();
    }
    private void Refresh()
    {
        _gifts.Sync(Model.Showcase?.Gifts ?? []);
        // The text has three states: still loading while there is no showcase, empty when the
        // showcase has zero gifts, and a caption otherwise.
        _empty.Text = Model.Showcase == null ? L.ProfileGifts_Loading : Model.Showcase.Gifts.Length == 0 ? L.ProfileGifts_Empty : L.ProfileGifts_Caption;
        // The shop is enabled only when the model can act and no community action is pending.
        // Hiding the toggle also collapses the shop, so it cannot stay open once sending is not
        // allowed.
        _toggle.IsVisible = Model.Showcase?.CanSendGift == true; _shop.IsEnabled = Model.CanAct && Model.PendingCommunity == null; if (!_toggle.IsVisible) _shop.IsVisible = false;
    }
    protected override void ClearSnapshot() { _gifts.Sync([]); _shop.IsVisible = false; _toggle.IsVisible = false; _empty.Text = L.ProfileGifts_SignIn; }
    private sealed class GiftCard : ContentView
    {
        private readonly Image image = GrowthVisual.Art(AlsatixAssets.Growth.GiftDefault, 64);
        private readonly Label label = GameStyle.Label(string.Empty, 20, null, true);
        public GiftCard() { var row = new HorizontalStackLayout { Spacing = 14 }; row.Add(image); row.Add(label); Content = GameStyle.Surface(row, null, 12); }
        /// <summary>
        /// The label gets the quantity and a catalog title looked up from the gift's inventory id,
        /// with the item name passed along as well.
        /// </summary>
        public void Set(ProfileGift item) { image.Source = item.Asset + AlsatixAssets.Growth.ArtExtension; label.Text = L.Store_RewardItem(item.Quantity, GrowthCatalogText.Title(CouncilProgressCatalog.InventoryId(item.Id), item.Name)); }
    }
}
