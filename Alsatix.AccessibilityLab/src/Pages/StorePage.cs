/*
 * Shows a store page with gold and diamond balances, a grid of category tiles built from the
 * catalog, and a grid of product cards for the selected category. Render refreshes all of it. It
 * rebuilds the category tiles only when the column count or the category list changes. It reuses
 * product cards by id and drops cards whose product is no longer in the selection. Render runs
 * after layout gives the body a width and after a category tap. Each card's buy action checks live
 * catalog and session state again after the confirmation dialog before calling BuyAsync.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class StorePage : GrowthPage
{
    private readonly CurrencyBalanceView _gold;
    private readonly CurrencyBalanceView _gems;
    private readonly Grid _categories = new() { RowSpacing = 6, ColumnSpacing = 6, Margin = 12 };
    private readonly Label _categoryTitle = GameStyle.Label("", 20, null, true);
    private readonly Label _boost = GameStyle.Label(Alsatix.Localization.L.Store_BoostHelp, 13, GameStyle.Muted);
    private readonly Grid _products = new() { RowSpacing = 8, ColumnSpacing = 8, Margin = new Thickness(12, 4, 12, 24) };
    /// <summary>
    /// Cards are keyed by product id and kept across renders, so a card is built once and then only
    /// updated.
    /// </summary>
    private readonly Dictionary<string, ProductCard> _productViews = [];
    /// <summary>
    /// Render compares these keys, in enumeration order, with the current category list to decide
    /// whether to rebuild the tiles.
    /// </summary>
    private readonly Dictionary<string, Button> _categoryButtons = [];
    private readonly View _empty = GrowthVisual.EmptyState(Alsatix.Localization.L.Store_Empty);
    /// <summary>
    /// Stays null until Render picks a category; Render replaces it with the first category when it
    /// is missing from the catalog.
    /// </summary>
    private string? _category;
    /// <summary>
    /// Starts at -1 so the first Render always builds the tiles, because the computed count is
    /// always 2 or 3.
    /// </summary>
    private int _categoryColumns = -1;
    /// <summary>
    /// Set only when a starting category is passed in, and cleared after the first render that has
    /// products, so the delayed reveal happens once.
    /// </summary>
    private bool _reveal;

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Skips rendering while the body has no width, since the column counts depend on it.
        if (width > 0 && Body.Width > 0) Render();
    }

    public StorePage() : this(null) { }

    public StorePage(string? category) : base(L.Store_Title)
    {
        _category = category;
        _reveal = category is not null;
        _gold = new CurrencyBalanceView(false, "StoreGold", L.Store_OpenWallet, () => Open(new WalletPage()));
        _gems = new CurrencyBalanceView(true, "StoreGems", L.Store_OpenWallet, () => Open(new WalletPage()));
        var balances = new Grid { ColumnSpacing = 10 };
        balances.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        balances.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        balances.Add(_gold);
        // Gems go in column 1, row 0, beside gold.
        balances.Add(_gems, 1, 0);
        Body.Add(balances);
        Body.Add(_categories);
        Body.Add(_categoryTitle);
        Body.Add(_boost);
        Body.Add(_products);
        Body.Add(_empty);
    }
    protected override void Render()
    {
        _gold.Update(Model.Wallet?.Gold);
        _gems.Update(Model.Wallet?.Diamonds);
        WebsiteTopUp.Observe(Model.Profile!);
        var growthScale = 1.0;
        // Before layout, 360 is used, which gives one product column and three category columns.
        var width = Body.Width > 0 ? Body.Width : 360;
        // For example, a width of 500 gives two product columns and 400 gives one.
        var productColumns = width < 440 * growthScale ? 1 : 2;
        // Columns are rebuilt only when the count changes, so existing cards keep their cells
        // otherwise.
        if (_products.ColumnDefinitions.Count != productColumns)
        {
            _products.ColumnDefinitions.Clear();
            for (var i = 0; i < productColumns; i++) _products.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        }
        var productCategories = Model.Catalog?.Products ?? [];
        var categoryColumns = width < 340 * growthScale ? 2 : 3;
        // Bundle and canvas products get no tile; categories keep the order of their first
        // product.
        var categories = productCategories.Where(p => p.Category != GrowthCategories.Bundle && p.Category != GrowthCategories.Canvas).Select(p => p.Category).Distinct().ToArray();
        if (_categoryColumns != categoryColumns || !_categoryButtons.Keys.SequenceEqual(categories))
        {
            _categoryColumns = categoryColumns;
            _categories.ColumnDefinitions.Clear();
            for (var i = 0; i < categoryColumns; i++) _categories.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            _categories.Clear(); _categories.RowDefinitions.Clear(); _categoryButtons.Clear();
            for (var i = 0; i < categories.Length; i++)
            {
                var category = categories[i];
                // A row is added every categoryColumns items, so five categories in three columns
                // give two rows, and the fifth sits at column 1, row 1.
                if (i % categoryColumns == 0) _categories.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                // The tile art comes from the first product in that category; the catalog is
                // non-null here because the categories came from it.
                var asset = Model.Catalog!.Products.First(p => p.Category == category).AssetId;
                _categories.Add(CategoryButton(category, GrowthVisual.PurchaseArt(asset, category)), i % categoryColumns, i / categoryColumns);
            }
        }
        // If there are no categories, the previous selection is left as it is.
        if (categories.Length > 0 && (_category == null || !categories.Contains(_category))) _category = categories.FirstOrDefault();
        foreach (var pair in _categoryButtons)
        {
            pair.Value.BorderColor = pair.Key == _category ? GameStyle.Gold : Colors.Transparent;
            // Screen readers hear the selected state through the description, because the button
            // has no text.
            SemanticProperties.SetDescription(pair.Value, pair.Key == _category ? L.Store_Selected(GrowthVisual.CategoryName(pair.Key)) : GrowthVisual.CategoryName(pair.Key));
        }
        _categoryTitle.Text = _category == null ? "" : GrowthVisual.CategoryName(_category);
        _boost.IsVisible = _category == GrowthCategories.XpCards;
        _boost.Text = Model.XpBoost is { } boost ? GrowthProgressText.Boost(boost) : L.Store_BoostHelp;

        // Products that upgrade another product are left out of the grid.
        var products = (Model.Catalog?.Products ?? []).Where(p => p.Category == _category && p.UpgradeFrom == null).ToArray();
        var keys = products.Select(p => p.Id).ToHashSet(StringComparer.Ordinal);
        // The keys are copied to an array before the loop, so the dictionary is not changed while
        // it is being enumerated.
        foreach (var old in _productViews.Keys.Where(id => !keys.Contains(id)).ToArray())
        {
            _products.Remove(_productViews[old]);
            _productViews.Remove(old);
        }
        while (_products.RowDefinitions.Count < (products.Length + productColumns - 1) / productColumns) _products.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        for (var i = 0; i < products.Length; i++)
        {
            var product = products[i];
            if (!_productViews.TryGetValue(product.Id, out var card))
            {
                // The buy callback holds only the id and looks up the live product when tapped, so
                // it acts on current price and availability.
                card = new ProductCard(product.Id, () => Open(new ProductPreviewPage(product.Id)), async () =>
                {
                    var catalog = Model.Catalog;
                    var live = catalog?.Products.FirstOrDefault(p => p.Id == product.Id);
                    if (live is null || !live.Available || !Model.CanAct) return;
                    var priced = GrowthCatalogText.Localize(live);
                    // Player, server and policy version are captured before awaiting the dialog so
                    // they can be compared afterwards.
                    var profile = Model.Profile?.PlayerId;
                    var server = OnlineServices.Current.Server;
                    var generation = Model.Catalog?.PolicyVersion;
                    if (!await DisplayAlertAsync(L.Store_BuyTitle, L.Store_ConfirmPurchase(priced.Title, priced.Description, GrowthVisual.Amount(live.Currency, live.Price)), L.Store_Buy, L.Store_Cancel)) return;
                    // The purchase is dropped if the session, server or catalog policy changed
                    // while the dialog was open.
                    if (!Model.CanAct || profile != Model.Profile?.PlayerId || server != OnlineServices.Current.Server || generation != Model.Catalog?.PolicyVersion) return;
                    await Model.BuyAsync(live.Id);
                });
                _productViews.Add(product.Id, card);
                _products.Add(card, i % productColumns, i / productColumns);
            }
            // Positions are set on every render because a reused card's index can shift when other
            // products leave the list.
            Grid.SetColumn(card, i % productColumns);
            Grid.SetRow(card, i / productColumns);
            // A product counts as owned when any inventory entry with its id has a quantity above
            // zero.
            card.Update(product, Model.CanAct, Model.Inventory.Any(item => item.ItemId == product.Id && item.Quantity > 0));
        }
        // The empty state shows only once data has loaded.
        _empty.IsVisible = Model.HasData && products.Length == 0;
        if (_reveal && products.Length != 0)
        {
            _reveal = false;
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(350), () => Reveal(_categoryTitle));
        }
    }
    private View CategoryButton(string category, string image)
    {
        var stack = new VerticalStackLayout { Spacing = 2, Padding = new Thickness(3, 4) };
        var icon = GrowthVisual.Art(image, 66);
        icon.HorizontalOptions = LayoutOptions.Center;
        stack.Add(icon);
        var text = GameStyle.Label(GrowthVisual.CategoryName(category), 13, GameStyle.OnFelt, true);
        // The visible name is hidden from the accessibility tree; the overlaid button's
        // description carries it instead.
        AutomationProperties.SetIsInAccessibleTree(text, false);
        stack.Add(text);
        var tile = new Grid { MinimumHeightRequest = 118, BackgroundColor = Color.FromArgb(GrowthVisual.CategoryColor(category)) };
        tile.Add(stack);
        // The transparent button covers the tile; tapping it selects the category and renders
        // again.
        var button = GameStyle.Button("", "growth-category-" + category.ToLowerInvariant(), () => { _category = category; Render(); });
        button.SetAppThemeColor(Button.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        button.BorderWidth = 2;
        button.Padding = 0;
        button.SetAppThemeColor(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        // Categories are distinct, so each key is added once per rebuild after the dictionary is
        // cleared.
        _categoryButtons.Add(category, button);
        tile.Add(button);
        return tile;
    }
    /// <summary>
    /// A reusable card with art, name, detail, status line, a preview button and a price button,
    /// refreshed through Update.
    /// </summary>
    private sealed class ProductCard : ContentView
    {
        private readonly Image _art = GrowthVisual.Art(GrowthVisual.PlaceholderAsset, 96);
        private readonly Label _name = GameStyle.Label("", 17, null, true);
        private readonly Label _detail = GameStyle.Label("", 13, GameStyle.Muted); // localised in Update
        private readonly Label _reason = GameStyle.Label("", 13, GameStyle.Muted);
        private readonly Button _buy;
        public ProductCard(string itemId, Action preview, Func<Task> buy)
        {
            _art.HorizontalOptions = LayoutOptions.Center;
            var stack = new VerticalStackLayout { Spacing = 7 };
            stack.Add(_art); stack.Add(_name); stack.Add(_detail); stack.Add(_reason);
            _buy = GameStyle.Button("", "growth-buy-" + itemId, async () => await buy());
            _buy.Padding = new Thickness(6, 10); _buy.FontSize = 15;
            stack.Add(GameStyle.Button(L.Store_Preview, "growth-preview-" + itemId, preview, true));
            stack.Add(_buy);
            Content = GrowthVisual.Card(stack, 10);
        }
        public void Update(GrowthProduct product, bool canAct, bool ownsFinite)
        {
            // The localized copy supplies every text set below.
            product = GrowthCatalogText.Localize(product);
            _art.Source = GrowthVisual.PurchaseArt(product.AssetId, product.Category);
            _name.Text = product.Title;
            _detail.Text = product.Description + (product.FragmentCost > 0 ? " · " + L.Store_Alternative(L.Growth_Fragments(product.FragmentCost)) : "");
            // Precedence: unavailable shows its reason or a generic message; an owned item with an
            // equip slot shows Owned; a grant of more than one shows the quantity; otherwise the
            // line is empty and hidden.
            _reason.Text = product.Available ? ownsFinite && product.EquipSlot != null ? L.Store_Owned : product.GrantQuantity > 1 ? L.Store_Quantity(product.GrantQuantity) : "" : product.UnavailableReason ?? L.Store_Unavailable;
            _reason.IsVisible = !string.IsNullOrEmpty(_reason.Text);
            _buy.Text = GrowthVisual.FormatWhole(product.Price);
            // The currency match ignores case; any currency other than diamonds shows the coin
            // icon.
            _buy.ImageSource = product.Currency.Equals(GrowthCatalog.Diamonds, StringComparison.OrdinalIgnoreCase) ? "diamond.svg" : "coin.svg";
            _buy.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 3);
            // Owned items with an equip slot can't be bought again, but owned items without a slot
            // stay buyable.
            _buy.IsEnabled = canAct && product.Available && (!ownsFinite || product.EquipSlot == null);
            // The spoken label adds the description when the product has a gameplay effect.
            SemanticProperties.SetDescription(_buy, product.GameplayEffect == null ? L.Store_BuySpeech(product.Title, GrowthVisual.Amount(product.Currency, product.Price)) : L.Store_BuyEffectSpeech(product.Title, GrowthVisual.Amount(product.Currency, product.Price), product.Description));
        }
    }
}
